using UnityEngine;

/// <summary>
/// The two wall colours; Tile gives walls one or the other like a checkerboard.
/// </summary>
public class ColorSelector
{
    public static Color32[] colorArray = new Color32[] { new Color32(96, 96, 96, 255), new Color32(128, 128, 128, 255) };
}
