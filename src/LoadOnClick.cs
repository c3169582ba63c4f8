/*
 * Handles scene-changing button clicks. Each public handler plays a click sound, blocks further
 * clicks and starts a coroutine. The coroutine records the current scene in
 * PublicInfo.previousSceneName and begins loading the target scene with activation held back. It
 * then plays the panel's slide-out animation and activates the new scene once the animator reaches
 * OutIdle. The recorded scene lets the next scene pick its entry slide, as LevelListManager does,
 * and level choices travel through Level.level.Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadOnClick : MonoBehaviour
{
    /// <summary>
    /// Set false by the first accepted click and never reset here, so a second tap during a
    /// transition starts no second load.
    /// </summary>
    private bool buttonIsCanClick = true;
    private int buttonLevel;
    private AsyncOperation async;

    private void OnClicked(Button button)
    {
        // The text inside the clicked button is its level number; the scroll position is saved so
        // the level list reopens where it was left.
        buttonLevel = Int32.Parse(button.GetComponentInChildren<Text>().text);
        PublicInfo.scrollRectPosition = LevelListManager.levelScrollRect.verticalNormalizedPosition; 
    }

    public void LoadCurrentLevelScene() {
        if (buttonIsCanClick)
        {
            FindObjectOfType<AudioManager>().PlaySound("Click");
            PublicInfo.DisableSwipeTiles = false;
            buttonIsCanClick = false;
            StartCoroutine(LoadCurrentLevelSceneCoroutine());
        }
    }

    public void LoadLevelScene(Button button)
    {
        if (buttonIsCanClick)
        {
            FindObjectOfType<AudioManager>().PlaySound("Click");
            PublicInfo.DisableSwipeTiles = false;
            buttonIsCanClick = false;
            OnClicked(button);
            StartCoroutine(LoadLevelSceneCoroutine(buttonLevel));
        }
    }

    public void LoadTutorialScene() {
        if (buttonIsCanClick)
        {
            FindObjectOfType<AudioManager>().PlaySound("Click");
            PublicInfo.DisableSwipeTiles = false;
            buttonIsCanClick = false;
            Tutorial.tutorial.Id = 1;
            StartCoroutine(LoadTutorialSceneCoroutine());
        }
    }

    public void LoadLevelListScene()
    {
        if (buttonIsCanClick)
        {
            FindObjectOfType<AudioManager>().PlaySound("Click");
            buttonIsCanClick = false;
            StartCoroutine(LoadLevelListSceneCoroutine());
        }
    }

    public void LoadCoverScene()
    {
        if (buttonIsCanClick)
        {
            FindObjectOfType<AudioManager>().PlaySound("Click");
            PublicInfo.DisableSwipeTiles = false;
            buttonIsCanClick = false;
            StartCoroutine(LoadCoverSceneCoroutine());
        }
    }

    /// <summary>
    /// With allowSceneActivation false, the load halts at 0.9 progress and isDone stays false until
    /// a caller sets activation true. StartCoroutine runs this body up to its first yield
    /// immediately, so async is assigned before the caller's next line reads it.
    /// </summary>
    private IEnumerator LoadSceneAsyncCoroutine(string sceneName)
    {
        async = SceneManager.LoadSceneAsync(sceneName);
        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            yield return null;
        }
    }

    private IEnumerator LoadCoverSceneCoroutine() {
        PublicInfo.previousSceneName = SceneManager.GetActiveScene().name;
        StartCoroutine(LoadSceneAsyncCoroutine("Cover"));

        // Coming from the level list, the back button is moved into the panel so it slides out
        // with it.
        if (PublicInfo.previousSceneName == "LevelList")
        {
            GameObject.Find("BackButton").transform.SetParent(GameObject.Find("Panel").transform, false);
        }
        Animator panelAnim = GameObject.Find("Panel").GetComponent<Animator>();
        if (PublicInfo.previousSceneName == "LevelList" || PublicInfo.previousSceneName == "Main" || PublicInfo.previousSceneName == "Tutorial")
        {
            panelAnim.Play("SwipeOutToRight");
        }

        // Activation is released only once the slide-out ends in OutIdle, so the new scene never
        // appears mid-slide.
        while (!panelAnim.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }

        async.allowSceneActivation = true;
    }


    private IEnumerator LoadTutorialSceneCoroutine() {
        PublicInfo.previousSceneName = SceneManager.GetActiveScene().name;
        Animator panelAnim = GameObject.Find("Panel").GetComponent<Animator>();

        StartCoroutine(LoadSceneAsyncCoroutine("Tutorial"));

        panelAnim.Play("SwipeOutToLeft");
        while (!panelAnim.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }

        async.allowSceneActivation = true;
    }

    private IEnumerator LoadCurrentLevelSceneCoroutine() {
        PublicInfo.previousSceneName = SceneManager.GetActiveScene().name;
        // Missing progress defaults to level 1.
        Level.level.Id = PlayerPrefs.GetInt("CurrentProgressLevel", 1);
        StartCoroutine(LoadSceneAsyncCoroutine("Main"));

        Animator panelAnim = GameObject.Find("Panel").GetComponent<Animator>();
        panelAnim.Play("SwipeOutToLeft");
        while (!panelAnim.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }

        async.allowSceneActivation = true;
    }

    

    private IEnumerator LoadLevelListSceneCoroutine() {
        PublicInfo.previousSceneName = SceneManager.GetActiveScene().name;
        Animator panelAnim = GameObject.Find("Panel").GetComponent<Animator>();

        StartCoroutine(LoadSceneAsyncCoroutine("LevelList"));
        if (PublicInfo.previousSceneName == "Cover")
        {
            panelAnim.Play("SwipeOutToLeft");
        }
        else if (PublicInfo.previousSceneName == "Main")
        {
            // Leaving Main, the back button is parked at its fixed spot and disabled before the
            // slide-out; the level list enables its own back button after its entry slide.
            GameObject backButton = GameObject.Find("BackButton");
            backButton.transform.SetParent(GameObject.Find("RegularButtonPosition").transform, false);
            backButton.GetComponent<Button>().enabled = false;
            panelAnim.Play("SwipeOutToRight");
        }

        while (!panelAnim.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }

        async.allowSceneActivation = true;
    }

    private IEnumerator LoadLevelSceneCoroutine(int level) {
        PublicInfo.previousSceneName = SceneManager.GetActiveScene().name;
        // The chosen level reaches the Main scene through Level.level.Id.
        Level.level.Id = level;
        StartCoroutine(LoadSceneAsyncCoroutine("Main"));

        if (PublicInfo.previousSceneName == "LevelList")
        {
            // Leaving the list for a level, the back button is parked at RegularButtonPosition and
            // disabled so it can't be tapped mid-slide.
            GameObject backButton = GameObject.Find("BackButton");
            backButton.transform.SetParent(GameObject.Find("RegularButtonPosition").transform, false);
            backButton.GetComponent<Button>().enabled = false;
        }

        Animator panelAnim = GameObject.Find("Panel").GetComponent<Animator>();
        panelAnim.Play("SwipeOutToLeft");
        while (!panelAnim.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }

        async.allowSceneActivation = true;
    }
}
