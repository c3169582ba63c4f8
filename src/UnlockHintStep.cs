/*
 * Every assignment to the step count rewrites two Text fields, plain and localized, against
 * Level.level.stepCounts.
 */
using UnityEngine;
using UnityEngine.UI;
using Lean.Localization;
public class UnlockHintStep : MonoBehaviour
{
    public static UnlockHintStep Instance;
    private int unlockHintStepCount = 0;
    public Text[] UnlockHintStepCountText = new Text[2];

    public int UnlockHintStepCount
    {
        get
        {
            return unlockHintStepCount;
        }
        set
        {
            unlockHintStepCount = value;
            // Example: count 3 with stepCounts 10 shows "3/10".
            UnlockHintStepCountText[0].text = string.Format("{0}/{1}", unlockHintStepCount.ToString(), Level.level.stepCounts);
            // The UnlockedStepsText translation is the format string: {0} count, {1} total.
            UnlockHintStepCountText[1].text = string.Format(LeanLocalization.GetTranslationText("UnlockedStepsText"), unlockHintStepCount.ToString(), Level.level.stepCounts);
        }
    }

    void Awake()
    {
        Instance = this;
    }
}
