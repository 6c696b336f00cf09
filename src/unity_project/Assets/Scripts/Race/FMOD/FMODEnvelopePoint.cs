/*
 * Holds one point of a parameter envelope, read from comma-separated XML text, and computes the
 * curve value between the previous point and this one. X is the parameter position and Y is the
 * value there. GetValue is called on the point that ends a segment, with the point before it.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;

public class FMODEnvelopePoint : MonoBehaviour
{
    public float X { get; private set; }
    public float Y { get; private set; }

    delegate float CalcValueDelegate(float fadeprogress, FMODEnvelopePoint previous);
    private CalcValueDelegate CalcValue;

    public void Initialise(XmlNode node)
    {
        string text = node.InnerText;
        // The fields are X, Y and, in the fourth field, the envelope type; a field that fails to
        // parse is logged and its property keeps its previous value.
        string[] values = text.Split(',');

        DebugOut.Log("Initalising " + name);

        float x;
        if (!float.TryParse(values[0].Replace(",", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out x))
        {
            DebugOut.Log("Couldn't get X from " + values[0].Replace(",", string.Empty));
        }
        else
        {
            X = x;
        }

        float y;
        if (!float.TryParse(values[1].Replace(",", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out y))
        {
            DebugOut.Log("Couldn't get Y from " + values[1].Replace(",", string.Empty));
        }
        else
        {
            Y = y;
        }

        int envelopeType=0;                                                        
        if (!int.TryParse(values[3].Replace(",", string.Empty), out envelopeType))
        {
            DebugOut.Log("Couldn't get envelopetype from " + values[3].Replace(",", string.Empty));
        }

        switch (envelopeType)
        {
            case 1:
                CalcValue = this.Bezier;
                break;
            case 2:
                CalcValue = this.Linear;
                break;
            case 4:
                CalcValue = this.Pow2Standard;
                break;
            case 8:
                CalcValue = this.FlatMiddle;
                break;
            default:
                CalcValue = this.Linear;
                break;
        }
        //Linear as defalt type seems to work for all unsupported modes
        //parameter is in 0-.. range will be normalized to also 0-.. but relative from previous point to this one
        CalcValue = this.Linear;
    }

    /// <summary>
    /// Runs the curve held in CalcValue for a value lying between previous.X and this point's X.
    /// </summary>
    public float GetValue(float value, FMODEnvelopePoint previous)
    {
        return CalcValue(value, previous);
    }

    private float Linear(float value, FMODEnvelopePoint previous)
    {
        // Position within the segment, 0 at previous.X and 1 at X. For example, previous (0, 0),
        // this (10, 1) and value 5 give 0.5 and return 0.5. Equal X values make this float
        // division give infinity or NaN.
        float relative = (value - previous.X) / (X - previous.X);
        float returnValue = previous.Y + relative * (Y - previous.Y);
        return returnValue;
    }

    private float Bezier(float value, FMODEnvelopePoint previous)
    {
        DebugOut.LogError("Event envelope uses unsupported Bezier curve!");
        return 0f;
    }

    private float Pow2Standard(float value, FMODEnvelopePoint previous)
    {
        float relative = (value - previous.X) / (X - previous.X);

        float min, width;
        // For a falling segment, relative is flipped so the curve still rises from min and is
        // mirrored when Y is the lower end.
        if (Y > previous.Y)
        {
            min = previous.Y;
            width = Y - previous.Y;
        }
        else
        {
            min = Y;
            width = previous.Y - Y;
            relative = 1f - relative;
        }

        float db = 1024f;
        // logstep is log2(1025), so 2^(logstep*relative) - 1 runs from 0 at relative 0 to 1024 at
        // relative 1. Divided by 1024 this spans the full width, and relative 0.5 reaches only
        // about 3 percent of it.
        float logstep = Mathf.Log(1.0f + db) / Mathf.Log(2.0f);
        float offset = -1.0f;
        float result = min + (Mathf.Pow(2.0f, logstep * relative) + offset) * width / db;

        return result;
    }

    private float FlatMiddle(float value, FMODEnvelopePoint previous)
    {
        float relative = (value - previous.X) / (X - previous.X);

        float min, width;
        if (Y > previous.Y)
        {
            min = previous.Y;
            width = Y - previous.Y;
            relative = 1f - relative;
        }
        else
        {
            min = Y;
            width = previous.Y - Y;
        }

        // A cubic around the midpoint: relative 0 gives min + width, 0.5 gives min + width/2 and 1
        // gives min, with a flat stretch in the middle. The flip above for a rising segment makes
        // the curve start at previous.Y and end at Y.
        float temp = (relative - 0.5f);
        float result = min + width * (0.5f - 4 * (temp * temp * temp));

        return result;
    }
}
