/*
 * Builds one sound event from an XML node and drives it as a unit. Initialise reads the name and
 * volume, adds one parameter component per "parameter" node to this GameObject, and adds one child
 * GameObject holding a layer per "layer" node. Play, Stop and IsPlaying fan out to the child
 * layers. A parameter change comes back through UpdateParameterInternal, which passes it on to
 * each layer.
 */
using UnityEngine;
using System.Xml;

public class FMODEvent : MonoBehaviour
{
	public string Name{ get; private set; }
	public float Volume{ get; private set; }
	public void Initialise(XmlNode node)
    {
        // Stops any layers already under this object before new ones are added from the node.
        Stop();
		Name = node.SelectSingleNode("name").InnerText;
		float db = float.Parse(node.SelectSingleNode("volume_db").InnerText, System.Globalization.CultureInfo.InvariantCulture);
		
		// Decibels become linear gain as 10^(db/20), so -6 dB gives about 0.5 and 0 dB gives 1;
		// -60 dB or lower is treated as silence.
		if(db <= -60.0f)
			Volume = 0.0f;
		else
			Volume = Mathf.Pow(10.0f, db / 20.0f);
		
		XmlNodeList parameters = node.SelectNodes("parameter");
		foreach(XmlNode p in parameters)
		{
            FMODEventParameter par = gameObject.AddComponent<FMODEventParameter>();
            par.Initialise(p);
		}
		
		XmlNodeList layers = node.SelectNodes("layer");
		foreach(XmlNode l in layers)
        {
			GameObject go = new GameObject();
            go.transform.parent = gameObject.transform;
            FMODEventLayer layer = go.AddComponent<FMODEventLayer>();
            layer.Initialise(l);
            go.name = layer.Name;
		}
    }

    public FMODEventParameter GetParameter(string name)
    {
        foreach (FMODEventParameter parameter in GetComponentsInChildren<FMODEventParameter>())
        {
            // The name match ignores case and the first match wins; if nothing matches, an error
            // is logged and null is returned.
            if (parameter.Name.ToUpper() == name.ToUpper())
            {
                return parameter;
            }
        }
        DebugOut.LogError(string.Format("FMOD Event {0} does not have parameter {1}", Name,name));
		return null;
	}
	
	/// <summary>
	/// Reached by name through SendMessageUpwards from FMODEventParameter.Value; each layer gets
	/// the changed parameter plus every parameter component on this object.
	/// </summary>
	void UpdateParameterInternal(FMODEventParameter parameter)
    {
		foreach(FMODEventLayer layer in GetComponentsInChildren<FMODEventLayer>())
        {
			layer.UpdateParameter(parameter, GetComponents<FMODEventParameter>());
        }
    }
	
	public bool  IsPlaying()
    {
		foreach(FMODEventLayer layer in GetComponentsInChildren<FMODEventLayer>())
        {
			if(layer.isPlaying)
				return true;
        }
		return false;
	}
	
	public void  Play()
    {
		foreach(FMODEventLayer layer in GetComponentsInChildren<FMODEventLayer>())
        {
			layer.Play();
        }
	}
	
	public void Stop()
    {
		foreach(FMODEventLayer layer in GetComponentsInChildren<FMODEventLayer>())
	    {
			layer.Stop();
	    }
    }
}
