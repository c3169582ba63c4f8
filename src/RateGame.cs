/*
 * Both choices save RemindRateCount as 0, which stops LevelListManager from prompting again; the
 * rate choice also opens the store page.
 */
using UnityEngine;

public class RateGame : MonoBehaviour
{
    private int remindRateCount;

    public void RateButtonHandler()
    {
        remindRateCount = 0;
        PlayerPrefs.SetInt("RemindRateCount", remindRateCount);
        Application.OpenURL("market://details?id=com.RenreRex.Game1121");
    }

    public void NoButtonHandler()
    {
        remindRateCount = 0;
        PlayerPrefs.SetInt("RemindRateCount", remindRateCount);
    }
}
