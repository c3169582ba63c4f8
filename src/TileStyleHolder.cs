/*
 * An inspector-edited table of tile looks; Tile reads entries by index 0 to 13 through the static
 * Instance, so the array's order matters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class TileStyle
{
    public int Number;
    public string Mark;
    public Sprite TileImageSprite;
    public Color32 TileColor;
    public Sprite MarkedCellImageSprite;
    public Color32 MarkedCellColor;
}


public class TileStyleHolder : MonoBehaviour
{
    public TileStyle[] TileStyles;
    public static TileStyleHolder Instance;

    void Awake()
    {
        Instance = this;
    }
}
