using UnityEngine;

/// <summary>
/// Shows how well the player did in an action sequence or tuning stage ("Awesome!", "Poor"...).
/// </summary>
public class FeedbackLabel : MonoBehaviour
{
    // None shows nothing; Null is a stage that has no result yet (TuningStageIndicator shows the stage name instead)
    public enum Feedback
    {
        None,
        Null,
        Awful,
        Poor,
        OK,
        Good,
        Great,
        Awesome,
    }

    public UILabel label;

    public Color goodColour = ColourHelper.standardGreen;
    public Color badColour = ColourHelper.standardRed;

    public static string TextForFeedback(Feedback feedback)
    {
        switch (feedback)
        {
            case Feedback.None:
            case Feedback.Null:
                return string.Empty;
            default:
                return StringDB.Get("FEEDBACK_" + feedback.ToString().ToUpper());
        }
    }

    static bool IsPositive(Feedback feedback)
    {
        return feedback == Feedback.Good || feedback == Feedback.Great || feedback == Feedback.Awesome;
    }

    public void SetFeedback(Feedback feedback)
    {
        if (label == null)
        {
            label = GetComponent<UILabel>();
        }

        if (label != null)
        {
            label.text = TextForFeedback(feedback);
            label.color = IsPositive(feedback) ? goodColour : badColour;
            label.enabled = feedback != Feedback.None && feedback != Feedback.Null;
        }
    }
}
