/*
 * Training variant of an upgrade specialisation that holds per-level mistake chances and
 * efficiencies. ChanceOfMistake and Efficiency index these arrays by level, logging an error and
 * returning 0 for a level outside the array.
 */
using UnityEngine;

public class TrainingSpecialisation : UpgradeSpecialisation
{
    public string efficiencyLabel = "TRAINING_EFFICIENCY_REFUEL";
    public string mistakeLabel = "TRAINING_MISTAKE_LABEL";

    /// <summary>
    /// Indexed by level, where each level halves the chance: 0.32 at level 0 down to 0.02 at level
    /// 4.
    /// </summary>
    public float[] chanceOfMistakePerLevel =
        {
            0.32f, 0.16f, 0.08f, 0.04f, 0.02f,
        };

    public float[] efficiencyPerLevel =
        {
            0.15f, 0.3f, 0.5f, 0.7f, 0.9f,
        };

    public float ChanceOfMistake (int level)
    {
        if (level >= 0 && level < chanceOfMistakePerLevel.Length) {
            return chanceOfMistakePerLevel[level];
        }

        DebugOut.LogError ("Level out of range for ChanceOfMistake");
        return 0.0f;
    }

    public float Efficiency (int level)
    {
        if (level >= 0 && level < efficiencyPerLevel.Length) {
            return efficiencyPerLevel[level];
        }

        DebugOut.LogError ("Level out of range for Efficiency");
        return 0.0f;
    }
}
