/*
 * Shows the step count twice, as a bare number and inside a localized sentence fetched once in
 * Start; setting StepCount updates both texts, and the last awakened counter is Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class StepCounter: MonoBehaviour
{
    private int stepCount;
    private string translationText;
    public Text[] StepCountText = new Text[2];
    public static StepCounter Instance;

    public int StepCount
    {
        get
        {
            return stepCount;
        }
        set
        {
            stepCount = value;
            StepCountText[0].text = stepCount.ToString();
            // translationText is loaded in Start, so StepCount must only be set after Start has
            // run.
            StepCountText[1].text = string.Format(translationText, stepCount.ToString());
        }
    }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        translationText = Lean.Localization.LeanLocalization.GetTranslationText("ThisTurnSteps");
    }
}
