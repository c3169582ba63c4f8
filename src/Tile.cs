/*
 * Drives one board cell's look from a number code. The Number setter maps the code to a style
 * index in TileStyleHolder and to a GameObject tag, and later writes read the current tag to
 * decide how the new value is shown. Static-tile and filled-arrow cells keep their type: writing 0
 * resets them to their base code, while other values get that value's style plus an overlay tint
 * and, for arrows, a state mark. Any other tag takes the new code's tag and style directly. All
 * three images are disabled in Start.
 */
using UnityEngine.UI;
using UnityEngine;

public class Tile : MonoBehaviour {

	/// <summary>
	/// Grid position; within this class it only picks the wall checkerboard colour.
	/// </summary>
	public int indRow;
	public int indCol;

    public Image TileImage { get; set; }
    public Image MarkedCellImage { get; set; }
    public Image StateMark { get; set; }
    public Animator Anim { get; set; }

	/// <summary>
	/// Fully transparent, used to hide the state mark.
	/// </summary>
	private Color32 transparent = new Color32 (0, 0, 0, 0);
    private int number;
    public int Number
    {
        get
        {
            return number;
        }
        set
        {
            number = value;
            switch (tag)
            {
                case "Static Tile":
                    // Writing 0 to a static tile turns it back into its base code -9 with no mark;
                    // other values keep the Static Tile tag but show that value's style, tinted
                    // with style 10's marked-cell colour.
                    if (number == 0)
                    {
                        number = -9;
                        ApplyStyle(number);
                        StateMark.sprite = null;
                        StateMark.color = transparent;
                    }
                    else
                    {
                        ApplyStyle(number);
                        if (number != -9)
                            TileImage.color = TileStyleHolder.Instance.TileStyles[10].MarkedCellColor;
                    }
                    break;
                // Each arrow tag follows one pattern, with base codes -5 to -8 and style indexes 6
                // to 9. On a ▲ cell, writing 0 stores -5 and clears the mark. Writing 1 applies
                // style 0, tints the tile with style 6's marked colour, shows style 6's marked
                // sprite as the state mark and colours it with style 0's marked colour. The tag
                // stays ▲ in both cases.
                case "▲":
                    if (number == 0)
                    {
                        number = -5;
                        ApplyStyle(number);
                        StateMark.sprite = null;
                        StateMark.color = transparent;
                    }
                    else
                    {
                        ApplyStyle(number);
                        if (number != -5)
                        {
                            TileImage.color = TileStyleHolder.Instance.TileStyles[6].MarkedCellColor;
                            StateMark.sprite = TileStyleHolder.Instance.TileStyles[6].MarkedCellImageSprite;
                            StateMark.color = TileStyleHolder.Instance.TileStyles[0].MarkedCellColor;
                        }
                    }
                    break;
                case "▼":
                    if (number == 0)
                    {
                        number = -6;
                        ApplyStyle(number);
                        StateMark.sprite = null;
                        StateMark.color = transparent;
                    }
                    else
                    {
                        ApplyStyle(number);
                        if (number != -6)
                        {
                            TileImage.color = TileStyleHolder.Instance.TileStyles[7].MarkedCellColor;
                            StateMark.sprite = TileStyleHolder.Instance.TileStyles[7].MarkedCellImageSprite;
                            StateMark.color = TileStyleHolder.Instance.TileStyles[0].MarkedCellColor;
                        }
                    }
                    break;
                case "◄":
                    if (number == 0)
                    {
                        number = -7;
                        ApplyStyle(number);
                        StateMark.sprite = null;
                        StateMark.color = transparent;
                    }
                    else
                    {
                        ApplyStyle(number);
                        if (number != -7)
                        {
                            TileImage.color = TileStyleHolder.Instance.TileStyles[8].MarkedCellColor;
                            StateMark.sprite = TileStyleHolder.Instance.TileStyles[8].MarkedCellImageSprite;
                            StateMark.color = TileStyleHolder.Instance.TileStyles[0].MarkedCellColor;
                        }
                    }
                    break;
                case "►":
                    if (number == 0)
                    {
                        number = -8;
                        ApplyStyle(number);
                        StateMark.sprite = null;
                        StateMark.color = transparent;
                    }
                    else
                    {
                        ApplyStyle(number);
                        if (number != -8)
                        {
                            TileImage.color = TileStyleHolder.Instance.TileStyles[9].MarkedCellColor;
                            StateMark.sprite = TileStyleHolder.Instance.TileStyles[9].MarkedCellImageSprite;
                            StateMark.color = TileStyleHolder.Instance.TileStyles[0].MarkedCellColor;
                        }
                    }
                    break;
                default:
                    // Any other tag takes the new code's tag; writing 0 only sets tag "0", so the
                    // previous sprites and colours stay.
                    if (number == 0)
                    {
                        tag = TagTile(number);
                    }
                    else if (number == -9)
                    {
                        tag = TagTile(number);
                        ApplyStyle(number);
                    }
                    else
                    {
                        ApplyStyle(number);
                        tag = TagTile(number);
                    }
                    break;
            }
        }
    }

 
	/// <summary>
	/// Children are found by path, so the prefab needs MarkedCell and MarkedCell/StateMark.
	/// </summary>
	void Awake () {
        Anim = GetComponent<Animator>();
        TileImage = GetComponent<Image>();
        MarkedCellImage = transform.Find("MarkedCell").GetComponent<Image>();
        StateMark = transform.Find("MarkedCell/StateMark").GetComponent<Image>();
    }

    void Start()
    {
        StateMark.enabled = false;
        MarkedCellImage.enabled = false;
        TileImage.enabled = false;
    }

  
    /// <summary>
    /// Copies one TileStyle's two sprites and two colours onto the tile and its marked-cell image;
    /// the index must exist in TileStyles.
    /// </summary>
    private void ApplyStyleFromHolder(int index)
    {
        TileImage.sprite = TileStyleHolder.Instance.TileStyles[index].TileImageSprite;
        TileImage.color = TileStyleHolder.Instance.TileStyles[index].TileColor;
        MarkedCellImage.sprite = TileStyleHolder.Instance.TileStyles[index].MarkedCellImageSprite;
        MarkedCellImage.color = TileStyleHolder.Instance.TileStyles[index].MarkedCellColor;
    }

    /// <summary>
    /// Sets the GameObject tag as a side effect and also returns it; codes outside -12 to 2 give
    /// null.
    /// </summary>
    private string TagTile(int num)
    {
        switch (num)
        {
            case 0: tag = "0"; break;
            case 1: tag = "1"; break;
            case 2: tag = "2"; break;
            case -1: tag = "∧"; break;
            case -2: tag = "∨"; break;
            case -3: tag = "＜"; break;
            case -4: tag = "＞"; break;
            case -5: tag = "▲"; break;
            case -6: tag = "▼"; break;
            case -7: tag = "◄"; break;
            case -8: tag = "►"; break;
            case -9: tag = "Static Tile"; break;
            case -10: tag = "Wall"; break;
            case -11: tag = "‖"; break;
            case -12: tag = "＝"; break;
            default: tag = null; break;                     
        }
        return tag;
    }

    /// <summary>
    /// Maps a code to its TileStyles index: 1 and 2 go to 0 and 1, and each negative code -n goes
    /// to n + 1, so -5 uses index 6 and -12 uses index 13; 0 and unknown codes leave the look
    /// unchanged.
    /// </summary>
    private void ApplyStyle(int num)
    {
        switch (num)
        {
            case 1: ApplyStyleFromHolder(0); break;
            case 2: ApplyStyleFromHolder(1); break;
            case -1: ApplyStyleFromHolder(2); break;
            case -2: ApplyStyleFromHolder(3); break;
            case -3: ApplyStyleFromHolder(4); break;
            case -4: ApplyStyleFromHolder(5); break;
            case -5: ApplyStyleFromHolder(6); break;
            case -6: ApplyStyleFromHolder(7); break;
            case -7: ApplyStyleFromHolder(8); break;
            case -8: ApplyStyleFromHolder(9); break;
            case -9: ApplyStyleFromHolder(10); break;
            case -10:
                {
                    ApplyStyleFromHolder(11);
                    // Walls alternate two colours in a checkerboard: row 2, column 3 sums to 5 and
                    // uses colour 1, while row 2, column 2 uses colour 0.
                    TileImage.color = ColorSelector.colorArray[(indCol + indRow) % 2];
                }
                break;
            case -11: ApplyStyleFromHolder(12); break;
            case -12: ApplyStyleFromHolder(13); break;
            default: break;
        }
    }  
}
