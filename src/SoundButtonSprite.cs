/*
 * Holds the mute and unmute sprites, reachable through a static instance set in Awake.
 */
using UnityEngine;

public class SoundButtonSprite : MonoBehaviour
{
    public Sprite unmuteSprite;
    public Sprite muteSprite;
    public static SoundButtonSprite instance;

    private void Awake() {
        instance = this;
    }
}
