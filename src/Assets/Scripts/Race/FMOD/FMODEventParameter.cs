/*
 * Holds one event parameter read from XML and keeps its value inside a range; setting Value
 * notifies the owning FMODEvent so that its layers update.
 */
using UnityEngine;
using System.Xml;

public class FMODEventParameter : MonoBehaviour
{
    private float _value;
    public string Name{ get; private set; }
    public float Value
    {
        get
        {
           return _value;
        }
        set
        {
            // Clamps to [Min, Max]: with Min 0 and Max 100, 150 becomes 100. Before Initialise
            // both bounds are 0, so every value becomes 0.
            _value = value;
			if(_value>Max)
				_value = Max;
			if(_value<Min)
				_value = Min;

            // Calls UpdateParameterInternal on components of this GameObject and its ancestors,
            // which is how FMODEvent learns of the change.
            SendMessageUpwards("UpdateParameterInternal", this);
        }
    }
    public float Min
    {
        get; private set;
    }
    public float Max
    {
        get; private set;
    }

    public void Initialise(XmlNode node)
    {
        Name = node.SelectSingleNode("name").InnerText;
        Min = float.Parse(node.SelectSingleNode("rangemin").InnerText, System.Globalization.CultureInfo.InvariantCulture);
		Max = float.Parse(node.SelectSingleNode("rangemax").InnerText, System.Globalization.CultureInfo.InvariantCulture);
    }
}
