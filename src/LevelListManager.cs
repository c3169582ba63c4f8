/*
 * Builds the level-select screen. It sorts the scene's level buttons by their number labels, locks
 * levels past the saved progress, and shows clear and goal marks from saved preferences, then
 * plays an entry slide chosen by the previous scene. The back button stays disabled until the
 * panel animator reaches Idle, and after that a rate-the-game popup may appear. Showing the popup
 * blurs the main canvas through the camera's blur effect while coroutines animate the popup in,
 * and the close handler reverses both. A static ScrollRect lets LoadOnClick save the list's scroll
 * position before leaving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;


public class LevelListManager : MonoBehaviour
{
    private Canvas mainCanvas;
    private Canvas popCanvas;
    private BlurOptimized blurOptimized;
    private GameObject airWallPanel; 
    private GameObject backButton;
    private GameObject panel;
    private GameObject regularButtonPosition;

    private Animator panelAnim;
    private Animator animRateGamePanel;
    private LevelButton[] levelButtonArray;
    /// <summary>
    /// Indexed by level number minus one, so at most 100 levels fit; the button labelled "7" lands
    /// at index 6.
    /// </summary>
    private LevelButton[] sortLevelButtonArray = new LevelButton[100];
    /// <summary>
    /// Light grey tint marking locked level buttons.
    /// </summary>
    private Color32 disableColor = new Color32(200, 200, 200, 255);

    private byte airWallPanelImageAlpha;
    private int currentLevel;
    private int remindRateCount;

    private Image airPanelImage;

    /// <summary>
    /// Static so LoadOnClick can read the scroll position when a level is picked; Start restores it
    /// from PublicInfo.scrollRectPosition.
    /// </summary>
    public static ScrollRect levelScrollRect;

    void Awake()
    {
        Application.targetFrameRate = PublicInfo.AllFrameRate;

        mainCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        popCanvas = GameObject.Find("PopCanvas").GetComponent<Canvas>();
        blurOptimized = GameObject.Find("MainCamera").GetComponent<BlurOptimized>();
        airWallPanel = GameObject.Find("AirWallPanel");
        backButton = GameObject.Find("BackButton");
        panel = GameObject.Find("Panel");
        regularButtonPosition = GameObject.Find("RegularButtonPosition");

        panelAnim = panel.GetComponent<Animator>();
        animRateGamePanel = GameObject.Find("RateGamePanel").GetComponent<Animator>();
        levelButtonArray = FindObjectsOfType<LevelButton>();
        levelScrollRect = GameObject.Find("LevelScroll").GetComponent<ScrollRect>();
        airPanelImage = airWallPanel.GetComponent<Image>();
    }

	IEnumerator Start()
    {
        airWallPanel.SetActive(false);

        // A missing key reads as 0, so sound stays muted until the preference is set to 1.
        if (PlayerPrefs.GetInt("AudioListenerVolume") == 1) {
            AudioListener.volume = 1.0f;
        } else
        {
            AudioListener.volume = 0.0f;
        }

        levelScrollRect.verticalNormalizedPosition = PublicInfo.scrollRectPosition;

        for (int i = 0; i < levelButtonArray.Length; i++)
        {
            // Each button's label must be a whole number from 1 to 100; Parse throws on anything
            // else.
            sortLevelButtonArray[Int32.Parse(levelButtonArray[i].Text.text) - 1] = levelButtonArray[i];
        }

        currentLevel = PlayerPrefs.GetInt("CurrentProgressLevel", 1);

        // currentLevel is a 1-based level number used here as a 0-based index, so the loop starts
        // at the first locked slot: with progress 3, levels 1 to 3 stay playable and level 4
        // onward is greyed and disabled.
        for (int i = currentLevel; i < sortLevelButtonArray.Length; i++) { 
            sortLevelButtonArray[i].ButtonImage.color = disableColor;
            sortLevelButtonArray[i].Button.enabled = false;
        }

        // Preference keys use the 1-based level number, so slot 6 reads Level_7_Clear and
        // Level_7_Goal; a missing key counts as not achieved.
        for (int i = 0; i < sortLevelButtonArray.Length; i++) {

            if (PlayerPrefs.GetInt(string.Format("Level_{0}_Clear", i + 1), 0) == 0)
            {
                sortLevelButtonArray[i].ClearMark.enabled = false;
            } else
            {
                sortLevelButtonArray[i].ClearMark.enabled = true;
            }

            if (PlayerPrefs.GetInt(string.Format("Level_{0}_Goal", i + 1), 0) == 0)
            {
                sortLevelButtonArray[i].GoalMark.enabled = false;
            }
            else
            {
                sortLevelButtonArray[i].GoalMark.enabled = true;
            }
        }

        // Held off during the entry slide so the player can't leave mid-animation; it is
        // re-enabled once the panel is Idle.
        backButton.GetComponent<Button>().enabled = false;

        if (PublicInfo.previousSceneName == "Cover")
        {
            // From Cover the back button rides inside the sliding panel; from Main it sits at the
            // fixed position, matching how LoadOnClick left it.
            backButton.transform.SetParent(panel.transform, false);
            panelAnim.Play("SwipeInFromRight");
        }
        else if (PublicInfo.previousSceneName == "Main")
        {
            backButton.transform.SetParent(regularButtonPosition.transform, false);
            panelAnim.Play("SwipeInFromLeft");
        }
        else
        {
            panelAnim.Play("Idle");
        }

        // Polls once per frame until the entry animation settles in Idle.
        while (!panelAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }

        backButton.GetComponent<Button>().enabled = true;

        CheckAndShowRateGamePanel();
    }

    /// <summary>
    /// Prompts only when returning from Main, at tiers given by currentLevel / 10: tiers 1, 3, 5,
    /// 7, 9 and 10 (level 100), while other tiers do nothing. RemindRateCount starts at 6, and each
    /// tier lowers it to a fixed value below its own threshold, so each tier prompts at most once
    /// and earlier tiers can't fire afterwards; 0 stops all prompts. Example: currentLevel 35 with
    /// count 6 passes count &gt; 4, so the panel shows and 4 is saved.
    /// </summary>
    private void CheckAndShowRateGamePanel()
    {
        remindRateCount = PlayerPrefs.GetInt("RemindRateCount", 6);
        if (remindRateCount > 0 && PublicInfo.previousSceneName == "Main")
        {
            switch (currentLevel / 10)
            {
                case 1:
                    if (remindRateCount > 5)
                    {
                        PopUpRateGamePanel();
                        remindRateCount = 5;
                        PlayerPrefs.SetInt("RemindRateCount", remindRateCount);
                    }
                    break;
                case 3:
                    if (remindRateCount > 4)
                    {
                        PopUpRateGamePanel();
                        remindRateCount = 4;
                        PlayerPrefs.SetInt("RemindRateCount", remindRateCount);
                    }
                    break;
                case 5:
                    if (remindRateCount > 3)
                    {
                        PopUpRateGamePanel();
                        remindRateCount = 3;
                        PlayerPrefs.SetInt("RemindRateCount", remindRateCount);
                    }
                    break;
                case 7:
                    if (remindRateCount > 2)
                    {
                        PopUpRateGamePanel();
                        remindRateCount = 2;
                        PlayerPrefs.SetInt("RemindRateCount", remindRateCount);
                    }
                    break;
                case 9:
                    if (remindRateCount > 1)
                    {
                        PopUpRateGamePanel();
                        remindRateCount = 1;
                        PlayerPrefs.SetInt("RemindRateCount", remindRateCount);
                    }
                    break;
                case 10:
                    if (remindRateCount > 0)
                    {
                        PopUpRateGamePanel();
                        remindRateCount = 0;
                        PlayerPrefs.SetInt("RemindRateCount", remindRateCount);
                    }
                    break;
                default:
                    break;
            }
        }
    }

    private IEnumerator BlurCanvasCoroutine()
    {
        airWallPanel.SetActive(true);
        airWallPanelImageAlpha = 0;
        // A ScreenSpaceCamera canvas is drawn by the camera, so the camera's blur image effect
        // reaches the UI, which an overlay canvas would bypass.
        mainCanvas.renderMode = RenderMode.ScreenSpaceCamera;

        blurOptimized.enabled = true;
        blurOptimized.downsample = 2;
        blurOptimized.blurSize = 0.0f;
        // Each frame adds 0.5 blur and 10 alpha, so after 8 frames the blur is 4.0 and the dark
        // overlay's alpha is 80 of 255.
        while (blurOptimized.blurSize < 4.0f)
        {
            airWallPanelImageAlpha += 10;
            blurOptimized.blurSize += 0.5f;
            airPanelImage.color = new Color32(0, 0, 0, airWallPanelImageAlpha);
            yield return null;
        }
    }

    /// <summary>
    /// Reverses BlurCanvasCoroutine: blur off, canvas back to overlay, dark panel hidden.
    /// </summary>
    private void UndoBlurCanvas()
    {
        blurOptimized.enabled = false;
        mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        airWallPanel.SetActive(false);
    }

    private IEnumerator ShowRateGamePanelCoroutine()
    {
        popCanvas.enabled = true;
        animRateGamePanel.Play("Appear");
        // Play takes effect on the next animator update, so one frame is skipped before polling;
        // otherwise the state still being reported could end the wait at once.
        yield return null;

        while (!animRateGamePanel.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }
    }

    private IEnumerator CloseRateGamePanelAndUndoBlurCanvasCoroutine()
    {
        animRateGamePanel.Play("Disappear");
        // Waits for OutIdle, the state after Disappear, before hiding the pop canvas and removing
        // the blur.
        while (!animRateGamePanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }
        popCanvas.enabled = false;
        UndoBlurCanvas();
    }

    /// <summary>
    /// The back button is disabled while the popup is up; the blur and the popup animation run as
    /// two parallel coroutines.
    /// </summary>
    private void PopUpRateGamePanel()
    {
        backButton.GetComponent<Button>().enabled = false;
        StartCoroutine(BlurCanvasCoroutine());
        StartCoroutine(ShowRateGamePanelCoroutine());
    }

    /// <summary>
    /// Re-enables the back button straight away rather than after the close animation finishes.
    /// </summary>
    public void CloseRateGamePanelButtonHandler()
    {
        FindObjectOfType<AudioManager>().PlaySound("Click");
        backButton.GetComponent<Button>().enabled = true;
        StartCoroutine(CloseRateGamePanelAndUndoBlurCanvasCoroutine());
    }
}
