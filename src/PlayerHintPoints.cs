using UnityEngine;

/// <summary>
/// The player's hint balance, kept across scenes; callers save it under "PlayerHintPoints".
/// </summary>
public class PlayerHintPoints
{
    private static int playerHintPointsNumber;

    public static int PlayerHintPointsNumber
    {
        get
        {
            return playerHintPointsNumber;
        }
        set
        {
            playerHintPointsNumber = value;
        }
    }
}
