using UnityEngine;

/// <summary>
/// Static state that survives scene loads and passes context from one scene to the next.
/// </summary>
public class PublicInfo
{
    public static string previousSceneName;
    public static bool DisableSwipeTiles = false;
    public static bool WillResetTutorialTiles = false;
    public static bool FirstLoadCover = true;
    public static bool AdIsOnPlaying;
    public static bool IsOnBuying;
    public static int AllFrameRate = 60;
    /// <summary>
    /// Normalized position: 1 is the top of the list.
    /// </summary>
    public static float scrollRectPosition = 1f;
    public static Vector2 zeroSizeDelta = new Vector2(0, 0);

    /// <summary>
    /// Hint points that an ad or a purchase gives; each value is its number of points.
    /// </summary>
    public enum RewardType { FiveHintPoints = 5, TwentyHintPoints = 20, FiftyHintPoints = 50, HundredHintPoints = 100 }
    public enum TileNumbers { Zero, One, Two }
}
