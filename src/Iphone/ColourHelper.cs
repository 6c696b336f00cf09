/*
 * Shared UI colours, each channel given as a 0–255 value divided by 255, with alpha at 1.
 */
using UnityEngine;

public static class ColourHelper
{
    public static readonly Color standardWhite = Color.white;
    public static readonly Color standardRed = new Color(241f / 255f, 28f / 255f, 28f / 255f);
    public static readonly Color standardBlue = new Color(0f / 255f, 122f / 255f, 193f / 255f);
    public static readonly Color standardDark = new Color(47f / 255f, 47f / 255f, 47f / 255f);
    public static readonly Color standardGreen = new Color(29f / 255f, 170f / 255f, 4f / 255f);
}
