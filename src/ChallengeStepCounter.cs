using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the challenge texts: the bare step count and a localized sentence. The count is the
/// loaded level's stepCounts, so Level.level must be loaded before it is read.
/// </summary>
public class ChallengeStepCounter : MonoBehaviour
{
    public Text[] ChallengeStepCountText = new Text[2];
    public static ChallengeStepCounter Instance;

    public int ChallengeStepCount
    {
        get
        {
            return Level.level.stepCounts;
        }
    }

    void Awake()
    {
        Instance = this;
    }
}
