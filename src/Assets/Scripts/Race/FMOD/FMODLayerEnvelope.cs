/*
 * Maps a normalised control parameter through a piecewise curve of FMODEnvelopePoint components
 * built from XML point nodes, returning 1.0 when the parameter name does not match or there are no
 * points.
 */
using System.Xml;
using UnityEngine;

public class FMODLayerEnvelope : MonoBehaviour
{
	public string Name{ get; private set; }
	public string DSPName{ get; private set; }
	public string ControlParameter{ get; private set; }
	
	public void Initialise(XmlNode node)
	{
		Name = node.SelectSingleNode("name").InnerText;
		DSPName = node.SelectSingleNode("dsp_name").InnerText;
		ControlParameter = node.SelectSingleNode("controlparameter").InnerText;
        
		XmlNodeList points = node.SelectNodes("point");
		foreach(XmlNode p in points)
		{
            FMODEnvelopePoint po = gameObject.AddComponent<FMODEnvelopePoint>();
			po.Initialise(p);
		}
	}
	
	public float GetValue(FMODEventParameter parameter)
	{
		if(ControlParameter.ToUpper() == parameter.Name.ToUpper())
		{
	    	float value = (parameter.Value / parameter.Max);
		
	    	FMODEnvelopePoint previous = null;
	    	// Points are read in the order they were added, so the lookup relies on the XML
	    	// listing them by rising X; the first point above the value is evaluated against its
	    	// predecessor, and a value past the last point gets that point's Y.
	    	foreach(FMODEnvelopePoint p in GetComponents<FMODEnvelopePoint>())
		    {
			    if(p.X > value && previous != null)
			    {
				    return p.GetValue(value, previous);
			    }
			    previous = p;
		    }
		    if(previous!=null)
			   return previous.Y;
		}
		return 1.0f; //Default value
	}
}
