using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Shows rewarded ads through Unity Ads; one instance lives across scenes.
/// </summary>
public class AdManager : MonoBehaviour
{
    public static AdManager Instance;

    private const string rewardedVideo = "rewardedVideo";

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// PublicInfo.AdIsOnPlaying stays set until the ad reports how it ended.
    /// </summary>
    public void ShowRewardedAd()
    {
        PublicInfo.AdIsOnPlaying = true;
        Advertisement.Show(rewardedVideo, new ShowOptions { resultCallback = HandleShowResult });
    }

    /// <summary>
    /// Only an ad watched to the end gives its hint points.
    /// </summary>
    void HandleShowResult(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            PlayerHintPoints.PlayerHintPointsNumber += (int)PublicInfo.RewardType.FiveHintPoints;
            PlayerPrefs.SetInt("PlayerHintPoints", PlayerHintPoints.PlayerHintPointsNumber);
        }
        PublicInfo.AdIsOnPlaying = false;
    }
}
