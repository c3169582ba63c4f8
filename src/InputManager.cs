using UnityEngine;

/// <summary>
/// Turns a swipe into a move: a touch pressed and released at least minSwipeDistance apart moves
/// the tiles along its longer axis, while the board is playing and swipes are not disabled.
/// </summary>
public class InputManager : MonoBehaviour
{
    public float minSwipeDistance = 50f;
    private GameManager gameManager;
    private Vector2 touchStartPosition;

    void Awake()
    {
        gameManager = FindObjectOfType<GameManager>();
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            touchStartPosition = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0))
        {
            Vector2 swipe = (Vector2)Input.mousePosition - touchStartPosition;
            if (swipe.magnitude >= minSwipeDistance && gameManager.State == GameState.Playing && !PublicInfo.DisableSwipeTiles)
            {
                // Screen y grows upward, so a positive y is a swipe up.
                if (System.Math.Abs(swipe.x) > System.Math.Abs(swipe.y))
                {
                    gameManager.Move(swipe.x > 0 ? MoveDriection.Right : MoveDriection.Left);
                }
                else
                {
                    gameManager.Move(swipe.y > 0 ? MoveDriection.Up : MoveDriection.Down);
                }
            }
        }
    }
}
