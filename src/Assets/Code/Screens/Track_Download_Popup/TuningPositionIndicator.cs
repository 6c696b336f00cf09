using UnityEngine;

public class TuningPositionIndicator : MonoBehaviour
{
    private float currentPercent = 0f;
    public int currentPosition;
    public float maximumPosition = 0.95f;
    
    private int worstPos = 43;
    private int bestPos = 26;
    
    public Color startColor;
    public Color endColor;

    public GameObject currentPositionIndicator;
    public GameObject notQuiteBestPosition;
    public UILabel positionIndicator;
    public UILabel initalPosition;
    public UILabel targetPosition;
    
    void Start()
    {
        currentPercent = 0f;
    }

    public void SetBestWorstPositions(int worst, int best)
    {
        worstPos = worst;
        bestPos = best;
        initalPosition.text = PositionFormatter.FormattedPlacing(worst);
        targetPosition.text = PositionFormatter.FormattedPlacing(best);
        currentPosition = worst;
    }

    public void UpdatePosition(float newPosition)
    {
        currentPercent = newPosition / 100f;

        if (currentPositionIndicator != null)
        {
            // If I'm not at the maximum percent, then interpolate between the initial indicator position
            // and the indicator position that signifies I just are missing out on the target position.
            // Else, interpolate between the initial indicator position and the target indicator position.
            if (currentPercent < maximumPosition)
            {
                currentPositionIndicator.transform.position = Vector3.Lerp(initalPosition.transform.position, notQuiteBestPosition.transform.position, currentPercent);
            }
            else
            {
                currentPositionIndicator.transform.position = Vector3.Lerp(initalPosition.transform.position, targetPosition.transform.position, currentPercent);
            }
        }

        if (positionIndicator != null)
        {
            // I make sure the indicator is visible if within the desired range.
            // Else, I un-render it and make sure I show the initial position in the case
            // where I'm at a very low percentage.
            if (currentPercent > 0.05f && currentPercent < maximumPosition)
            {
                positionIndicator.enabled = true;

                // Calculate current position
                currentPosition = (int)(worstPos + (bestPos + 1 - worstPos) * currentPercent);
                positionIndicator.text = PositionFormatter.FormattedPlacing(currentPosition);

                // Lerp marker color
                positionIndicator.color = Color.Lerp(startColor, endColor, currentPercent);
            }
            else
            {
                if (currentPercent > maximumPosition)
                {
                    currentPosition = bestPos;
                }
                else
                {
                    // Calculate current position
                    currentPosition = (int)(worstPos + (bestPos + 1 - worstPos) * currentPercent);
                }

                positionIndicator.enabled = false;
            }
        }
    }
}
