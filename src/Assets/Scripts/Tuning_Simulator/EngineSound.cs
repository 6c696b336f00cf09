using System.Xml;
using UnityEngine;

/// <summary>
/// The engine note heard while tuning: an FMOD event (the game's own emulation, see FMODEvent) whose
/// rpm parameter follows the rev counter of the tuning simulator.
/// </summary>
public class EngineSound : MonoBehaviour
{
    public FMODEvent engineevent;

    // Exported FMOD Designer XML and the event in it to use when no event object is set
    public TextAsset eventData;
    public string eventName = "engine";

    // The event parameter that the revs drive
    public string rpmParameterName = "rpm";

    private FMODEventParameter rpmParameter;

    void Awake()
    {
        if (engineevent == null)
        {
            engineevent = GetComponentInChildren<FMODEvent>();
        }

        if (engineevent == null && eventData != null)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(eventData.text);
            foreach (XmlNode node in document.SelectNodes("//event"))
            {
                XmlNode nameNode = node.SelectSingleNode("name");
                if (nameNode != null && nameNode.InnerText == eventName)
                {
                    GameObject go = new GameObject(eventName);
                    go.transform.parent = transform;
                    engineevent = go.AddComponent<FMODEvent>();
                    engineevent.Initialise(node);
                    break;
                }
            }

            if (engineevent == null)
            {
                DebugOut.LogWarning(string.Format("No FMOD event {0} in {1}", eventName, eventData.name));
            }
        }
    }

    public void Play()
    {
        if (engineevent != null)
        {
            engineevent.Play();
        }
    }

    public void Stop()
    {
        if (engineevent != null)
        {
            engineevent.Stop();
        }
    }

    // rpm: proportion of the maximum revs (0..1)
    public void UpdateRPM(float rpm)
    {
        if (engineevent == null)
        {
            return;
        }

        if (rpmParameter == null && engineevent.GetComponents<FMODEventParameter>().Length > 0)
        {
            rpmParameter = engineevent.GetParameter(rpmParameterName);
        }

        if (rpmParameter != null)
        {
            rpmParameter.Value = rpm * rpmParameter.Max;
        }
    }
}
