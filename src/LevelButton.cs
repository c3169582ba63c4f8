/*
 * Caches a level-select button's parts on Awake so LevelListManager can read its number label and
 * toggle its clear and goal marks.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{

    public Button Button { get; set; }
    public Image ButtonImage { get; set; }
    public Text Text { get; set; }
    public Image ClearMark { get; set; }
    public Image GoalMark { get; set; }

    private void Awake()
    {
        Button = GetComponent<Button>();
        ButtonImage = GetComponent<Image>();
        // The children must be named exactly ClearMark, GoalMark and Text, since each is looked up
        // by name.
        ClearMark = transform.Find("ClearMark").GetComponent<Image>();
        GoalMark = transform.Find("GoalMark").GetComponent<Image>();
        Text = transform.Find("Text").GetComponent<Text>();
    }    
}
