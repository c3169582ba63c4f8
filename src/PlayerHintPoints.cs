using UnityEngine;

/// <summary>
/// The getter always returns 10, whatever value was set.
/// </summary>
public class PlayerHintPoints
{
    private static int playerHintPointsNumber;

    public static int PlayerHintPointsNumber
    {
        get
        {
            return 10;
        }
        set
        {
            playerHintPointsNumber = value;
        }
    }
}
