using UnityEngine;

/// <summary>
/// The crew chief's speech bubble on screens and popups. SetText takes either a StringDB id or text that the caller
/// has already localised (StringDB.Get returns unknown ids unchanged).
/// </summary>
public class CrewChiefHelper : MonoBehaviour
{
    public UILabel textLabel;

    public void SetText(string text)
    {
        if (textLabel != null)
        {
            textLabel.mPreLocalised = true;
            textLabel.text = StringDB.Get(text);
        }
    }
}
