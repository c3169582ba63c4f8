/*
 * Writes the level id from Level.level.Id into the first title text and exposes the last awakened
 * instance statically.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelTitle : MonoBehaviour
{
    public Text[] LevelTitleText = new Text[2];
    public static LevelTitle Instance;

    void Start()
    {

        LevelTitleText[0].text = Level.level.Id.ToString();
    }

    void Awake()
    {
        Instance = this;
    }
}
