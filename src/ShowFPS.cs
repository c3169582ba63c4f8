/*
 * Measures frames per second over spans of updateInterval seconds of real time and draws the
 * latest value in grey near the top right corner.
 */
using UnityEngine;

public class ShowFPS : MonoBehaviour
{
    private double lastInterval;
    private int frames = 0;
    private float fps;

    public float updateInterval = 0.5f;

    void Start()
    {
        lastInterval = Time.realtimeSinceStartup;
        frames = 0;
    }

    void OnGUI()
    {
        GUIStyle style = new GUIStyle();
        style.fontSize = 40;
        style.normal.textColor = new Color32(100, 100, 100, 255);
        GUI.Label(new Rect(Screen.width-120, 20, 100, 100), fps.ToString("f2"), style);
    }

    void Update()
    {
        ++frames;
        float timeNow = Time.realtimeSinceStartup;
        if (timeNow > lastInterval + updateInterval)
        {
            // Example: 31 frames over 0.52 s gives about 59.6; between spans the label keeps
            // showing the previous value.
            fps = (float)(frames / (timeNow - lastInterval));
            frames = 0;
            lastInterval = timeNow;
        }
    }
}
