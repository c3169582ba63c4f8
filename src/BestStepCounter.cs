using UnityEngine;
using UnityEngine.UI;
using Lean.Localization;

/// <summary>
/// Shows the level's best step count in two texts: the bare number and a localized sentence.
/// </summary>
public class BestStepCounter : MonoBehaviour
{
    private int bestStepCount;
    public Text[] BestStepCountText = new Text[2];
    public static BestStepCounter Instance;

    public int BestStepCount
    {
        get
        {
            return bestStepCount;
        }
        set
        {
            bestStepCount = value;
            BestStepCountText[0].text = bestStepCount.ToString();
            // The translated text is used as a format string: {0} takes the best count.
            BestStepCountText[1].text = string.Format(LeanLocalization.GetTranslationText("BestStepsText"), bestStepCount.ToString());
        }
    }

    void Awake()
    {
        Instance = this;
    }
}
