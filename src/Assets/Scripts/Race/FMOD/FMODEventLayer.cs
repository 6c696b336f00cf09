/*
 * Builds an audio layer from an XML description and switches its child sounds on and off as a
 * control parameter moves. Initialise creates a "Sounds" child with one FMODLayerSound per sound
 * node. Those sounds are sorted by X so that overlapping neighbours get crossfade points. It also
 * creates an "Envelopes" child with one FMODLayerEnvelope per envelope node. UpdateParameter
 * normalises the parameter, multiplies volume envelope values into a gain, starts or stops sounds
 * whose X to X+Width range holds the value, and pushes the gain to every sound.
 */
using System.Xml;
using System.Collections;
using UnityEngine;

public class FMODEventLayer : MonoBehaviour
{
	public string Name{ get; private set; }
	public string ControlParam{ get; private set; }
	public bool isPlaying { get; private set; }
	
	/// <summary>
	/// Only marks the layer as playing; no sound starts until UpdateParameter finds the control
	/// value inside a sound's range.
	/// </summary>
	public void Play()
    {
		isPlaying = true;
	}
	
	public void Stop()
    {
		isPlaying = false;
		
		// Searches the whole child hierarchy, so every sound under the Sounds object is stopped,
		// in range or not.
		foreach(FMODLayerSound s in GetComponentsInChildren<FMODLayerSound>())
	    {
			s.Stop();
	    }
	}

		/// <summary>
		/// Must run before UpdateParameter, which reads ControlParam and looks up the sound and
		/// envelope children created here.
		/// </summary>
		public void Initialise(XmlNode node)
		 {
				Name = node.SelectSingleNode("name").InnerText;
				ControlParam =  node.SelectSingleNode("controlparameter").InnerText;
				
                GameObject go = new GameObject();
                go.transform.parent = gameObject.transform;
                go.name = "Sounds";
				XmlNodeList sounds = node.SelectNodes("sound");
				
                ArrayList soundsOrdered= new ArrayList();
                foreach(XmlNode s in sounds)
				{
                    GameObject go2 = new GameObject();
                    go2.transform.parent = go.transform;
					FMODLayerSound sound = go2.AddComponent<FMODLayerSound>();
					sound.Initialise(s);
					go2.name = sound.Name;
                    
                    //insert into list
                    soundsOrdered.Add(sound);
				}
                //sort list      
                soundsOrdered.Sort(new FMODLayerSoundComparer());
                
                //do crossfades
                FMODLayerSound previousLayerSound = null;
                // Walks the sounds in ascending X so each is paired only with its left neighbour;
                // with sounds A, B, C sorted that way the pairs are (B, A) and (C, B).
                foreach(FMODLayerSound sound in soundsOrdered)
                {
                    if (previousLayerSound!=null)
                    {
                        SetupCrossFade(sound,previousLayerSound);
                    }
                    previousLayerSound = sound;
                }
				
                GameObject go3 = new GameObject();
                go3.transform.parent = gameObject.transform;
                go3.name = "Envelopes";
                
                XmlNodeList Envelopes = node.SelectNodes("envelope");
				foreach(XmlNode e in Envelopes)
				{
                    GameObject go4 = new GameObject();
                    go4.transform.parent = go3.gameObject.transform;
					FMODLayerEnvelope env = go4.AddComponent<FMODLayerEnvelope>();
					env.Initialise(e);
					go4.name = env.Name;
				}
		}
	
		private void SetupCrossFade(FMODLayerSound newsound,FMODLayerSound previousLayerSound)
		{
			// Example: a previous sound at X 0.2 with Width 0.5 ends at 0.7, and a new sound at X
			// 0.6 overlaps it, so the previous FadeOut becomes 0.6 and the new FadeIn becomes 0.7;
			// a sound starting at 0.7 or later leaves both unchanged.
			float end = previousLayerSound.X+previousLayerSound.Width;
			
			// If we are starting before the tail end of the previous sound...Fade out/in both.
			if(end > newsound.X)
			{
				previousLayerSound.FadeOut = newsound.X;
				newsound.FadeIn = end;
			}
		}
        
        public void UpdateParameter(FMODEventParameter parameter, FMODEventParameter[] allParameters)
        {
			// Puts the value on the same scale as sound X and Width; a Value of 30 with Max 60
			// gives 0.5.
			float value = (parameter.Value/parameter.Max); 
			
			// Evaluate Envelopes
			float newVolume = 1.0f;
			// The gain is the product of every VOLUME envelope's value for every parameter; an
			// envelope bound to another parameter returns 1.0 and leaves the product unchanged.
			foreach(FMODLayerEnvelope e in GetComponentsInChildren<FMODLayerEnvelope>())
			{
				foreach(FMODEventParameter par in allParameters)
				{
				    float val = e.GetValue(par);
				    if(e.DSPName.ToUpper()== "VOLUME")
				    {
					    newVolume *= val;
				    }
				}
			}
			
			// Update Sounds
			foreach(FMODLayerSound s in GetComponentsInChildren<FMODLayerSound>())
			{
				// Only the layer's own control parameter moves sounds in or out of range; updates
				// for other parameters just reapply the envelope gain below.
				if(ControlParam.ToUpper() == parameter.Name.ToUpper())
				{
					// Both bounds are inclusive, so with X 0.2 and Width 0.3 the sound is active
					// for values from 0.2 to 0.5.
					if(value >= s.X && value <= (s.X+s.Width))
					{
                        {  
						    // A stopped layer still forwards the value to in-range sounds but
						    // never starts them.
						    if(isPlaying && !s.IsPlaying())
						    {
							    s.Play();
						    }
                            
						    s.UpdateParameter(value);
                        }
					}
					else
					{
						if(s.IsPlaying())
							s.Stop();
					}
				}
				// Applied to every sound, including ones outside their range.
				s.VolumeEnvelope = newVolume;
			}
        }
    
    
    /// <summary>
    /// Orders sounds by X alone; sounds sharing an X compare equal, and ArrayList.Sort does not
    /// keep their original order.
    /// </summary>
    internal class FMODLayerSoundComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            FMODLayerSound first = (FMODLayerSound)x;
            FMODLayerSound second = (FMODLayerSound)y;
            
            if ( first.X > second.X )
            {
                return 1;
            } 
            else if ( first.X < second.X ) 
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }
}
