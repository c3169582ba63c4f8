/*
 * Runs the cover screen of a one-row, six-cell tile puzzle. On first load it plays a short
 * self-playing demo, then shows the menu, store, credits and wall-colour panels. Awake caches
 * scene objects by name. Start restores sound and hint-point settings, then chains coroutines
 * through the shared State field: generate a blueprint row, wait for Playing, auto-move along
 * path, and repeat until State is Clear. A move first rewrites the Tile numbers
 * (MakeRowMoveLeft/Right) and records where each moved tile's pooled object must go. Coroutines
 * then animate those objects, merge overlapping ones, eliminate matched triples and return dead
 * objects to TileObjectPool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

using Lean.Localization;
using ExtensionMethods;

/// <summary>
/// Tile values as the code reads them: 0 is an empty cell; -5..-10 are fixed cells with objects
/// under fixedTileObjects; other non-zero values of -4 or more, plus -11 and -12, are movable.
/// Objects are indexed by column, parallel to allTiles.
/// </summary>
public class CoverManager : MonoBehaviour
{
    /// <summary>
    /// The four wait fields, plus the three after moveFraction, are all passed to WaitForSeconds,
    /// so they are seconds in the 0..1 range.
    /// </summary>
    [Range(0, 1)] public float waitBeforeSwipeTitleIn;
    [Range(0, 1)] public float waitBeforeGenerateTile;
    [Range(0, 1)] public float waitBetweenGenerateTile;
    [Range(0, 1)] public float waitAfterGenerateTile;

    /// <summary>
    /// Lerp fraction per frame for sliding tile objects; TileMoveAnimationCoroutine adds 0.01 more
    /// each frame on top of it.
    /// </summary>
    [Range(0, 1)] public float moveFraction;
    /// <summary>
    /// World-space distance used in two ways: a sliding object snaps to its target once it is
    /// closer than this, and two movable objects closer than this are treated as one merged pair.
    /// </summary>
    [Range(0, 5)] public float distBetweenStartAndTarget;

    [Range(0, 1)] public float intervalTimeInAutoPlay;
    [Range(0, 1)] public float waitAfterElimination;
    [Range(0, 1)] public float waitForUpdateHintPoint;

    /// <summary>
    /// Shared phase flag that the coroutines poll to hand control to each other: Generating,
    /// Playing, Moving, Eliminating or Clear.
    /// </summary>
    public GameState State;

    /// <summary>
    /// Pooled UI objects for each column, index = Tile.indCol; null means that column has no object
    /// of that kind.
    /// </summary>
    GameObject[] allMovableTileObjects = new GameObject[6];
    GameObject[] allFixedTileObjects = new GameObject[6];
    /// <summary>
    /// Scratch array built during a move: slot k gets the object that will sit in column k once the
    /// move ends, and MoveCoroutine copies it back into allMovableTileObjects.
    /// </summary>
    GameObject[] cacheAllMovableTileObjects = new GameObject[6];

    Canvas mainCanvas;
    Canvas popCanvas;

    BlurOptimized blurOptimized;

    GameObject airWallPanel;
    GameObject movableTileObjects;
    GameObject fixedTileObjects;

    /// <summary>
    /// Every Tile in the scene as FindObjectsOfType returns it, in no guaranteed order;
    /// InitializeAllTiles re-sorts it into allTiles by column.
    /// </summary>
    Tile[] allTilesOneDim;
    Tile[] allTiles = new Tile[6];

    List<Tile> tileListInBoard = new List<Tile>();
    List<Tile> matchedTiles = new List<Tile>();

    /// <summary>
    /// numberListInBluePrint holds the blueprint row being generated; numberList holds the column
    /// indices in the order they will be visited.
    /// </summary>
    List<int> numberListInBluePrint = new List<int>();
    List<int> numberList = new List<int>();

    /// <summary>
    /// Demo rows for the intro, one value per column: row 0 is used before the first auto-move, row
    /// 1 before the second.
    /// </summary>
    int[][] bluePrint = new int[][]{//int[1~6]
                            new int[]{1,0,1,0,0,0},new int[]{2,0,0,-4,0,1}
                        };

    byte airWallPanelImageAlpha;

    /// <summary>
    /// Columns the current generation pass has not handled yet; callers set it to 6 and poll it
    /// until it reaches 0.
    /// </summary>
    int notGenerateTileCount;
    /// <summary>
    /// These three counters let MoveCoroutine wait on child coroutines. Each child increments its
    /// counter before its first yield, so the counter is already non-zero when the parent checks
    /// it.
    /// </summary>
    int tileMoveAnimationCoroutineRunningCount;
    int tileMergeAnimationCoroutineRunningCount;
    int eliminateAndDestroyObjectCoroutineCount;

    int totalSteps;
    int totalClearCount;
    int totalChallengeAchieveCount;

    /// <summary>
    /// Per-column transforms filled during a move: startPosition[k] and endPosition[k] are the cell
    /// a tile left and the cell it ends in. A null endPosition means that column's object does not
    /// slide.
    /// </summary>
    Transform[] startPosition;
    Transform[] endPosition;

    bool RunIsOver;
    bool MoveComplete;
    bool WereTilesMatch;

    Image prefabTileImage;
    Image prefabMarkedCellImage;
    Image prefabStateMark;

    Image airPanelImage;
    Image soundButtonImage;

    Text clearChallengeTotalRatio;

    Text currentProgressLevel;

    Text playerHintPointsText;
    Text priceOf20HintPointsText;
    Text priceOf50HintPointsText;
    Text priceOf100HintPointsText;
    Text receiveMessageText;

    Animator animPanel;
    Animator animTitleText;
    Animator animClearChallengeTotalRatioText;

    Animator animMainPanel;
    Animator animStorePanel;
    Animator animReceivePanel;
    Animator animCreditsPanel;
    Animator animWallColorPanel;

    /// <summary>
    /// Auto-play script for the intro, one move per character; RunCoroutine(0) plays 'L' and
    /// RunCoroutine(1) plays 'R'.
    /// </summary>
    string path = "LR";

    /// <summary>
    /// Looks up every UI object by its scene name, so each named object must exist and be active
    /// when Awake runs, or Find returns null and the GetComponent call throws.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = PublicInfo.AllFrameRate;

        mainCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        popCanvas = GameObject.Find("PopCanvas").GetComponent<Canvas>();

        blurOptimized = GameObject.Find("MainCamera").GetComponent<BlurOptimized>();

        // The lookup order here is arbitrary; allTiles gets its column ordering later, in
        // InitializeAllTiles.
        allTilesOneDim = FindObjectsOfType<Tile>();

        fixedTileObjects = GameObject.Find("FixedTileObjects");
        movableTileObjects = GameObject.Find("MovableTileObjects");

        airWallPanel = GameObject.Find("AirWallPanel");

        clearChallengeTotalRatio = GameObject.Find("ClearChallengeTotalRatioText").GetComponent<Text>();

        currentProgressLevel = GameObject.Find("CurrentProgressLevelText").GetComponent<Text>();

        playerHintPointsText = GameObject.Find("PlayerHintPointsText").GetComponent<Text>();
        priceOf20HintPointsText = GameObject.Find("PriceOf20HintPointsText").GetComponent<Text>();
        priceOf50HintPointsText = GameObject.Find("PriceOf50HintPointsText").GetComponent<Text>();
        priceOf100HintPointsText = GameObject.Find("PriceOf100HintPointsText").GetComponent<Text>();
        receiveMessageText = GameObject.Find("ReceiveMessageText").GetComponent<Text>();

        animPanel = GameObject.Find("Panel").GetComponent<Animator>();
        animTitleText = GameObject.Find("TitleText").GetComponent<Animator>();
        animClearChallengeTotalRatioText = GameObject.Find("ClearChallengeTotalRatioText").GetComponent<Animator>();

        animMainPanel = GameObject.Find("MainPanel").GetComponent<Animator>();
        animStorePanel = GameObject.Find("StorePanel").GetComponent<Animator>();
        animReceivePanel = GameObject.Find("ReceivePanel").GetComponent<Animator>();
        animCreditsPanel = GameObject.Find("CreditsPanel").GetComponent<Animator>();
        animWallColorPanel = GameObject.Find("WallColorPanel").GetComponent<Animator>();

        soundButtonImage = GameObject.Find("SoundButton").GetComponent<Image>();
        airPanelImage = airWallPanel.GetComponent<Image>();
    }

    /// <summary>
    /// Start runs as a coroutine. It restores saved settings first, then either plays the full
    /// intro or only swipes the panel in.
    /// </summary>
    IEnumerator Start()
    {
        //载入时刷新
        if (PlayerPrefs.GetInt("AudioListenerVolume", 1) == 1)
        {
            PlayerPrefs.SetInt("AudioListenerVolume", 1);
            soundButtonImage.sprite = SoundButtonSprite.instance.unmuteSprite;
            AudioListener.volume = 1;
        }
        else
        {
            soundButtonImage.sprite = SoundButtonSprite.instance.muteSprite;
            AudioListener.volume = 0;
        }
        UpdateClearChallengeTotalRatioText();
        //取出并更新玩家关卡进度数
        currentProgressLevel.text = PlayerPrefs.GetInt("CurrentProgressLevel", 1).ToString();
        //取出并更新玩家提示点数
        PlayerHintPoints.PlayerHintPointsNumber = PlayerPrefs.GetInt("PlayerHintPoints", 100);
        // Writes the value back so the default of 100 is saved on first launch.
        PlayerPrefs.SetInt("PlayerHintPoints", PlayerHintPoints.PlayerHintPointsNumber);
        playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);

        // Puts the screen back in its unblurred state (overlay canvas, blur off, air wall and pop
        // canvas hidden), matching what UndoBlurCanvas leaves behind.
        mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        blurOptimized.enabled = false;

        airWallPanel.SetActive(false);

        popCanvas.enabled = false;

        animCreditsPanel.Play("OutIdle");
        animWallColorPanel.Play("OutIdle");

        #region 封面信息进场动画
        // The intro plays only while PublicInfo.FirstLoadCover is true; it is cleared at the end,
        // so later cover loads in the same session skip straight to the swipe-in.
        if (PublicInfo.FirstLoadCover)
        {
            animTitleText.Play("OutIdle");
            animPanel.Play("Idle");
            animClearChallengeTotalRatioText.Play("Disappeared");
            animMainPanel.Play("OutIdle");
            yield return new WaitForSeconds(waitBeforeSwipeTitleIn);
            // Must run before any generation, because GenerateTilesAndTileObjectsCoroutine indexes
            // tileListInBoard by column.
            InitializeAllTiles();
            animTitleText.Play("CenterFadeIn");
            // Spins once per frame until the title's Animator reaches its Center state, so tiles
            // appear only after the title has settled.
            while (!(animTitleText.GetCurrentAnimatorStateInfo(0).IsName("Center")))
            {
                yield return null;
            }
            yield return new WaitForSeconds(waitBeforeGenerateTile);
            // Generates blueprint row 0 ({1,0,1,0,0,0}). GenerateAndRunCoroutine sets State to
            // Playing when done, and that releases the loop below.
            StartCoroutine(GenerateAndRunCoroutine());
            while (State != GameState.Playing)
            {
                yield return null;
            }
            // Auto-moves left. MakeRowMoveLeft slides the 1 in column 2 into column 1, then merges
            // it with column 0, leaving {2,0,0,0,0,0}.
            StartCoroutine(RunCoroutine(0));
            while (RunIsOver == false)
            {
                yield return null;
            }
            // This generation pass is started directly rather than through
            // GenerateAndRunCoroutine, so the counter has to be set here. Column 0 already holds
            // 2, as blueprint row 1 asks, so that cell is skipped and keeps its object.
            notGenerateTileCount = allTiles.Length;
            StartCoroutine(GenerateTilesAndTileObjectsCoroutine(1));
            while (notGenerateTileCount > 0)
            {
                yield return null;
            }
            yield return new WaitForSeconds(waitAfterGenerateTile);
            // Auto-moves right on {2,0,0,-4,0,1}; the loop then waits until elimination leaves no
            // movable tile and MoveCoroutine sets State to Clear.
            StartCoroutine(RunCoroutine(1));
            while (State != GameState.Clear)
            {
                yield return null;
            }
            // Empties both object arrays back to the pool so the menu is shown over an empty
            // board.
            BackAllTileObjectsToPool();
            yield return new WaitForSeconds(waitAfterElimination);
            animTitleText.Play("CenterToTop");
            while (!(animTitleText.GetCurrentAnimatorStateInfo(0).IsName("Idle")))
            {
                yield return null;
            }
            animClearChallengeTotalRatioText.Play("FadeIn");
            animMainPanel.Play("SwipeInFromBottom");
        }
        else
        {
            animPanel.Play("SwipeInFromLeft");
        }
        // Both animators must report Idle before the theme starts and the intro flag is cleared.
        while (!(animMainPanel.GetCurrentAnimatorStateInfo(0).IsName("Idle")) || !(animClearChallengeTotalRatioText.GetCurrentAnimatorStateInfo(0).IsName("Idle")))
        {
            yield return null;
        }
        AudioManager.Instance.PlaySound("Theme");
        PublicInfo.FirstLoadCover = false;
        #endregion
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.D))
        {
            PlayerPrefs.DeleteAll();
        }
        if (Input.GetKeyDown(KeyCode.P))
        {
            PlayerHintPoints.PlayerHintPointsNumber = 0;
            PlayerPrefs.SetInt("PlayerHintPoints", PlayerHintPoints.PlayerHintPointsNumber);
        }
        if (Input.GetKeyDown(KeyCode.G))
        {
            PlayerPrefs.SetInt("CurrentProgressLevel", 100);
        }
    }

    /// <summary>
    /// Checks levels 1 through 100, adding up the saved per-level clear and goal flags (each read
    /// with a default of 0), and shows them as "clears/goals/100".
    /// </summary>
    void UpdateClearChallengeTotalRatioText()
    {
        for (int j = 1; j <= 100; j++)
        {
            Level.level.Id = j;
            totalSteps += Level.level.stepCounts;
            totalClearCount += PlayerPrefs.GetInt($"Level_{j}_Clear", 0);
            totalChallengeAchieveCount += PlayerPrefs.GetInt($"Level_{j}_Goal", 0);
        }
        clearChallengeTotalRatio.text = $"{totalClearCount}/{totalChallengeAchieveCount}/100";
    }

    /// <summary>
    /// Fills the three price labels from the store controller's product metadata as localized price
    /// plus ISO currency code. It then starts the blur and the panel animation in parallel.
    /// </summary>
    public void PopUpStorePanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);
        priceOf20HintPointsText.text = $"{IAPManager.m_StoreController.products.WithID("hint_points_20").metadata.localizedPrice} {IAPManager.m_StoreController.products.WithID("hint_points_20").metadata.isoCurrencyCode}";
        priceOf50HintPointsText.text = $"{IAPManager.m_StoreController.products.WithID("hint_points_50").metadata.localizedPrice} {IAPManager.m_StoreController.products.WithID("hint_points_50").metadata.isoCurrencyCode}";
        priceOf100HintPointsText.text = $"{IAPManager.m_StoreController.products.WithID("hint_points_100").metadata.localizedPrice} {IAPManager.m_StoreController.products.WithID("hint_points_100").metadata.isoCurrencyCode}";

        StartCoroutine(BlurCanvasCoroutine());
        StartCoroutine(ShowStorePanelCoroutine());
    }

    public void CloseStorePanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");

        StartCoroutine(CloseStorePanelAndUndoBlurCanvasCoroutine());
    }

    public void WatchRewardedAdButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");

        animReceivePanel.Play("OutIdle");

        StartCoroutine(WatchRewardedAdAndGetHintPointsCoroutine());
    }

    /// <summary>
    /// Waits for the ad flag to drop, then pauses waitForUpdateHintPoint so the hint-point total
    /// has time to change before the label reads it.
    /// </summary>
    IEnumerator WatchRewardedAdAndGetHintPointsCoroutine()
    {
        AdManager.Instance.ShowRewardedAd();
        while (PublicInfo.AdIsOnPlaying)
        {
            yield return null;
        }
        yield return new WaitForSeconds(waitForUpdateHintPoint);

        playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);

        // The amount shown in the message is the integer value of RewardType.FiveHintPoints.
        receiveMessageText.text = string.Format(LeanLocalization.GetTranslationText("ReceiveMessageText"), (int)PublicInfo.RewardType.FiveHintPoints);

        animReceivePanel.Play("ShowMessage");
    }

    public void BuyHintPointsButtonHandler(int num)
    {
        AudioManager.Instance.PlaySound("Click");

        animReceivePanel.Play("OutIdle");

        StartCoroutine(BuyAndGetHintPointsCoroutine(num));
    }

    /// <summary>
    /// num is matched against the integer values of PublicInfo.RewardType. Any other value starts
    /// no purchase but still waits, refreshes the label and shows the message with num.
    /// </summary>
    IEnumerator BuyAndGetHintPointsCoroutine(int num)
    {
        switch (num)
        {
            case (int)PublicInfo.RewardType.TwentyHintPoints:
                IAPManager.Instance.Buy20HintPoints();
                break;
            case (int)PublicInfo.RewardType.FiftyHintPoints:
                IAPManager.Instance.Buy50HintPoints();
                break;
            case (int)PublicInfo.RewardType.HundredHintPoints:
                IAPManager.Instance.Buy100HintPoints();
                break;
            default:
                break;
        }
        // Polls until the purchase flag clears, then waits waitForUpdateHintPoint before reading
        // PlayerHintPointsNumber.
        while (PublicInfo.IsOnBuying)
        {
            yield return null;
        }

        yield return new WaitForSeconds(waitForUpdateHintPoint);

        playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);

        receiveMessageText.text = string.Format(LeanLocalization.GetTranslationText("ReceiveMessageText"), num);

        animReceivePanel.Play("ShowMessage");
    }

    /// <summary>
    /// Toggles by reading the saved flag rather than AudioListener.volume, so the saved key is what
    /// decides the state.
    /// </summary>
    public void SwitchAudioListenerButtonHandler()
    {
        if (PlayerPrefs.GetInt("AudioListenerVolume") == 1)
        {
            soundButtonImage.sprite = SoundButtonSprite.instance.muteSprite;
            PlayerPrefs.SetInt("AudioListenerVolume", 0);
            AudioListener.volume = 0;
        }
        else
        {
            soundButtonImage.sprite = SoundButtonSprite.instance.unmuteSprite;
            PlayerPrefs.SetInt("AudioListenerVolume", 1);
            AudioListener.volume = 1;
        }
    }

    /// <summary>
    /// Toggles only between English and Chinese; any other current language is left as it is.
    /// </summary>
    public void SwicthLanguageButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");

        if (LeanLocalization.CurrentLanguage == "English")
        {
            LeanLocalization.CurrentLanguage = "Chinese";
        }
        else if (LeanLocalization.CurrentLanguage == "Chinese")
        {
            LeanLocalization.CurrentLanguage = "English";
        }
    }

    /// <summary>
    /// Plays the outgoing panel's swipe-out and waits for its OutIdle state before swiping in the
    /// other panel. Leaving the main panel also fades out the clear ratio and moves the title down;
    /// any other outgoing panel reverses both.
    /// </summary>
    IEnumerator SwitchPanelCoroutine(Animator outAnim, Animator InAnim)
    {
        outAnim.Play("SwipeOutToRight");
        while (!(outAnim.GetCurrentAnimatorStateInfo(0).IsName("OutIdle")))
        {
            yield return null;
        }
        if (outAnim == animMainPanel)
        {
            animClearChallengeTotalRatioText.Play("FadeOut");
            animTitleText.Play("MoveDown");
        }
        else
        {
            animClearChallengeTotalRatioText.Play("FadeIn");
            animTitleText.Play("MoveUp");
        }
        InAnim.Play("SwipeInFromRight");
    }

    public void SwitchToWallColorPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");

        StartCoroutine(SwitchPanelCoroutine(animMainPanel, animWallColorPanel));
    }

    public void SwitchWallColorToMainPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");

        StartCoroutine(SwitchPanelCoroutine(animWallColorPanel, animMainPanel));
    }

    public void SwitchToCreditsPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");

        StartCoroutine(SwitchPanelCoroutine(animMainPanel, animCreditsPanel));
    }

    public void SwitchCreditsToMainPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");

        StartCoroutine(SwitchPanelCoroutine(animCreditsPanel, animMainPanel));
    }

    /// <summary>
    /// The main canvas is switched to ScreenSpaceCamera because a ScreenSpaceOverlay canvas is not
    /// drawn by the camera, so the camera's BlurOptimized would not reach it.
    /// </summary>
    IEnumerator BlurCanvasCoroutine()
    {
        airWallPanel.SetActive(true);
        airWallPanelImageAlpha = 0;

        mainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        blurOptimized.enabled = true;
        blurOptimized.downsample = 2;
        blurOptimized.blurSize = 0;

        // blurSize rises by 0.5 per frame from 0, so the loop runs 8 frames. Alpha rises by 10
        // each frame and ends at 80, darkening the air wall while the blur builds.
        while (blurOptimized.blurSize < 4)
        {
            airWallPanelImageAlpha += 10;
            blurOptimized.blurSize += 0.5f;
            airPanelImage.color = new Color32(0, 0, 0, airWallPanelImageAlpha);
            yield return null;
        }
    }

    /// <summary>
    /// Reverses BlurCanvasCoroutine: blur off, overlay mode back, air wall hidden.
    /// </summary>
    void UndoBlurCanvas()
    {
        blurOptimized.enabled = false;
        //将画面进行模糊的主Canvas是Overlay的
        mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;

        airWallPanel.SetActive(false);
    }

    IEnumerator ShowStorePanelCoroutine()
    {
        popCanvas.enabled = true;

        animReceivePanel.Play("OutIdle");

        animStorePanel.Play("Appear");
        // Skips one frame so the Animator has time to enter Appear; until it updates, the state
        // info can still report Idle from before.
        yield return null;
        while (!(animStorePanel.GetCurrentAnimatorStateInfo(0).IsName("Idle")))
        {
            yield return null;
        }
    }

    /// <summary>
    /// The pop canvas and blur are removed only after the store panel reaches OutIdle, so the
    /// disappear animation stays visible.
    /// </summary>
    IEnumerator CloseStorePanelAndUndoBlurCanvasCoroutine()
    {
        animStorePanel.Play("Disappear");
        while (!(animStorePanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle")))
        {
            yield return null;
        }
        popCanvas.enabled = false;
        //关闭模糊
        UndoBlurCanvas();
    }

    /// <summary>
    /// Zeroes every tile and places it in allTiles at its indCol. This expects six tiles with
    /// indCol 0..5, since allTiles and the loop below are both fixed at 6.
    /// </summary>
    void InitializeAllTiles()
    {
        for (int i = 0; i < allTilesOneDim.Length; i++)
        {
            allTilesOneDim[i].Number = 0;
            allTiles[allTilesOneDim[i].indCol] = allTilesOneDim[i];
        }
        for (int i = 0; i < 6; i++)
        {
            tileListInBoard.Add(allTiles[i]);
        }
    }

    /// <summary>
    /// Fills numberList with 0 up to length - start - 1; GenerateNumberList(0, 6) gives 0..5.
    /// </summary>
    void GenerateNumberList(int start, int length)
    {
        //Initialize
        numberList.Clear();

        for (int i = 0; i < length - start; i++)
        {
            numberList.Add(i);
        }
    }

    /// <summary>
    /// Takes a pooled object, parents it under parent, places and sizes it over the tile, and
    /// copies the tile's three images onto it.
    /// </summary>
    GameObject GenerateTileObject(Tile tile, GameObject parent)
    {
        GameObject go = TileObjectPool.instance.TakeFromPool(parent.transform);

        go.transform.position = tile.transform.position;
        (go.transform as RectTransform).sizeDelta = (tile.transform as RectTransform).sizeDelta;

        prefabTileImage = go.GetComponent<Image>();
        prefabMarkedCellImage = go.transform.Find("MarkedCell").GetComponent<Image>();
        prefabStateMark = go.transform.Find("MarkedCell/StateMark").GetComponent<Image>();

        prefabTileImage.sprite = tile.TileImage.sprite;
        prefabTileImage.color = tile.TileImage.color;

        prefabMarkedCellImage.sprite = tile.MarkedCellImage.sprite;
        prefabMarkedCellImage.color = tile.MarkedCellImage.color;

        prefabStateMark.sprite = tile.StateMark.sprite;
        prefabStateMark.color = tile.StateMark.color;

        return go;
    }

    /// <summary>
    /// Restyles an existing object from tile[i] without moving it; the move and merge code call
    /// this once an object has landed on its new cell.
    /// </summary>
    GameObject UpdateTileObject(GameObject go, Tile[] tile, int i)
    {
        prefabTileImage = go.GetComponent<Image>();
        prefabMarkedCellImage = go.transform.Find("MarkedCell").GetComponent<Image>();
        prefabStateMark = go.transform.Find("MarkedCell/StateMark").GetComponent<Image>();

        prefabTileImage.sprite = tile[i].TileImage.sprite;
        prefabTileImage.color = tile[i].TileImage.color;

        prefabMarkedCellImage.sprite = tile[i].MarkedCellImage.sprite;
        prefabMarkedCellImage.color = tile[i].MarkedCellImage.color;

        prefabStateMark.sprite = tile[i].StateMark.sprite;
        prefabStateMark.color = tile[i].StateMark.color;

        return go;
    }

    /// <summary>
    /// Checks all six columns of both arrays and nulls each slot after pooling it, so a second call
    /// does nothing.
    /// </summary>
    void BackAllTileObjectsToPool()
    {
        for (int i = 0; i < 6; i++)
        {
            if (allMovableTileObjects[i] != null)
            {
                TileObjectPool.instance.BackToPool(allMovableTileObjects[i]);
                allMovableTileObjects[i] = null;
            }
            if (allFixedTileObjects[i] != null)
            {
                TileObjectPool.instance.BackToPool(allFixedTileObjects[i]);
                allFixedTileObjects[i] = null;
            }
        }
    }

    /// <summary>
    /// Wraps a generation pass with the state changes. Generating lasts until every column has been
    /// handled, then Playing lets waiting code continue.
    /// </summary>
    IEnumerator GenerateAndRunCoroutine()
    {
        State = GameState.Generating;

        notGenerateTileCount = allTiles.Length;

        StartCoroutine(GenerateTilesAndTileObjectsCoroutine(0));

        while (notGenerateTileCount > 0)
        {
            yield return null;
        }

        State = GameState.Playing;
    }

    /// <summary>
    /// index picks the blueprint row. Columns are visited in the order numberList holds after
    /// numberList.Shuffle(). Each visit writes the blueprint value into that column's tile and
    /// spawns an object for any non-zero value, then decrements notGenerateTileCount.
    /// </summary>
    IEnumerator GenerateTilesAndTileObjectsCoroutine(int index)
    {
        AudioManager.Instance.PlaySound("Click");

        for (int i = 0; i < 6; i++)
        {
            numberListInBluePrint.Add(bluePrint[index][i]);
        }

        GenerateNumberList(0, 6);

        numberList.Shuffle();

        foreach (int i in numberList)
        {
            // A column already holding its blueprint value is counted as done without a new
            // object. This keeps carried-over tiles, such as the 2 in column 0 before row 1, on
            // their existing object.
            if (tileListInBoard[i].Number == numberListInBluePrint[i])
            {
                // The last column to be handled pauses waitAfterGenerateTile before its decrement,
                // so whoever waits on the counter also waits out this pause.
                if (notGenerateTileCount == 1)
                {
                    yield return new WaitForSeconds(waitAfterGenerateTile);
                }
                notGenerateTileCount -= 1;
                continue;
            }

            tileListInBoard[i].Number = numberListInBluePrint[i];

            if (tileListInBoard[i].Number != 0)
            {
                // Values -5..-10 become fixed objects; the movable range goes to
                // movableTileObjects. Each spawn is followed by waitBetweenGenerateTile so the
                // tiles appear one at a time.
                if (tileListInBoard[i].Number <= -5 && tileListInBoard[i].Number >= -10)
                {
                    allFixedTileObjects[tileListInBoard[i].indCol] = GenerateTileObject(tileListInBoard[i], fixedTileObjects);
                    allFixedTileObjects[tileListInBoard[i].indCol].GetComponent<Animator>().Play("Appear");
                    yield return new WaitForSeconds(waitBetweenGenerateTile);
                }
                else if (tileListInBoard[i].Number >= -4 && tileListInBoard[i].Number != 0 ||
                    tileListInBoard[i].Number == -11 || tileListInBoard[i].Number == -12)
                {
                    allMovableTileObjects[tileListInBoard[i].indCol] = GenerateTileObject(tileListInBoard[i], movableTileObjects);
                    allMovableTileObjects[tileListInBoard[i].indCol].GetComponent<Animator>().Play("Appear");
                    yield return new WaitForSeconds(waitBetweenGenerateTile);
                }
            }

            if (notGenerateTileCount == 1)
            {
                yield return new WaitForSeconds(waitAfterGenerateTile);
            }
            notGenerateTileCount -= 1;
        }
        // Clears the row so the next pass's Add calls start from index 0.
        numberListInBluePrint.Clear();
    }

    public void Move(MoveDriection md)
    {
        StartCoroutine(MoveCoroutine(md));
    }

    #region Move逻辑

    /// <summary>
    /// A move runs in fixed phases, each waiting for its children to finish: rewrite numbers and
    /// plan positions, slide objects, merge overlapping objects, commit the cache, eliminate, then
    /// restyle. Only Left and Right have a branch.
    /// </summary>
    IEnumerator MoveCoroutine(MoveDriection md)
    {
        State = GameState.Moving;
        PublicInfo.WillResetTutorialTiles = false;

        // Fresh position arrays and a cleared cache, so slots from the previous move cannot mark a
        // column as moving again.
        startPosition = new Transform[6];
        endPosition = new Transform[6];
        for (int i = 0; i < 6; i++)
        {
            cacheAllMovableTileObjects[i] = null;
        }

        switch (md)
        {
            case MoveDriection.Left:
                AudioManager.Instance.PlaySound("Move");

                MoveComplete = false;

                MakeRowMoveLeft();

                // Reset before starting the children: only columns with an endPosition increment
                // it, so with no slides it stays 0 and the wait ends at once.
                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < allTiles.Length; i++)
                {
                    StartCoroutine(TileMoveAnimationCoroutine(i));
                }
                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                // The merge coroutine holds the counter above 0 from the first merge until the
                // last one ends, because nothing yields between one pair's decrement and the next
                // pair's increment.
                tileMergeAnimationCoroutineRunningCount = 0;
                StartCoroutine(MergeAndDestroyObjectAfterMoveLeftCoroutine());
                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                MoveComplete = true;
                break;
            case MoveDriection.Right:
                AudioManager.Instance.PlaySound("Move");

                MoveComplete = false;

                MakeRowMoveRight();

                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < allTiles.Length; i++)
                {
                    StartCoroutine(TileMoveAnimationCoroutine(i));
                }
                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                tileMergeAnimationCoroutineRunningCount = 0;
                StartCoroutine(MergeAndDestroyObjectAfterMoveRightCoroutine());
                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                MoveComplete = true;
                break;
            default:
                break;
        }

        while (!MoveComplete)
        {
            yield return null;
        }

        // Commits the cache, so each column now points at the object that slid into it, or null if
        // the column emptied.
        for (int i = 0; i < allTiles.Length; i++)
        {
            if (allTiles[i].Number != 10)
            {
                allMovableTileObjects[i] = cacheAllMovableTileObjects[i];
                cacheAllMovableTileObjects[i] = null;
            }
        }

        // Eliminate zeroes matched tiles' numbers. The per-column coroutines then remove the
        // objects of every column whose number is now 0 or -5..-9.
        Eliminate();

        WereTilesMatch = false;
        eliminateAndDestroyObjectCoroutineCount = 0;
        for (int i = 0; i < allTiles.Length; i++)
        {
            StartCoroutine(EliminateAndDestroyObjectCoroutine(i));
        }
        while (eliminateAndDestroyObjectCoroutineCount != 0)
        {
            yield return null;
        }

        // Surviving movable objects take their images from their tile's current value.
        for (int i = 0; i < allTiles.Length; i++)
        {
            if (TileNumberIsMovable(allTiles, i))
            {
                UpdateTileObject(allMovableTileObjects[i], allTiles, i);
            }
        }

        // Only a row with no movable value left counts as Clear, which is what the intro waits
        // for.
        if (MovableTileIsZero())
        {
            State = GameState.Clear;
        }
        else
        {
            State = GameState.Playing;
        }
    }

    bool TileNumberIsMovable(Tile[,] tile, int i)
    {
        if (allTiles[i].Number >= -4 && allTiles[i].Number != 0 ||
            (allTiles[i].Number == -11 || allTiles[i].Number == -12))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True for non-zero values of -4 or more and for -11 and -12. This matches the spawn rule that
    /// puts an object under movableTileObjects.
    /// </summary>
    bool TileNumberIsMovable(Tile[] LineOfTiles, int i)
    {
        if (LineOfTiles[i].Number >= -4 && LineOfTiles[i].Number != 0 ||
            (LineOfTiles[i].Number == -11 || LineOfTiles[i].Number == -12))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True for any value outside -5..-10; 0 also passes, so callers check for 0 separately.
    /// </summary>
    bool TileNumberIsNotStaticType(Tile[] LineOfTiles, int i)
    {
        if (LineOfTiles[i].Number != -5 &&
            LineOfTiles[i].Number != -6 &&
            LineOfTiles[i].Number != -7 &&
            LineOfTiles[i].Number != -8 &&
            LineOfTiles[i].Number != -9 &&
            LineOfTiles[i].Number != -10)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A tile may be pushed in a direction when it is non-empty, has no fixed value, is not tagged
    /// "Static Tile", and carries no arrow tag other than the one for that direction.
    /// </summary>
    bool TileIsMovableAndTagIsItSelfOrOneWay(Tile[] LineOfTiles, int i, string oneWay)
    {
        if (LineOfTiles[i].Number != 0 && TileNumberIsNotStaticType(LineOfTiles, i) && TileTagIsNotStaticTypeExceptOneWay(LineOfTiles, i, oneWay))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// An unknown oneWay string, or any "Static Tile" tag, gives false.
    /// </summary>
    bool TileTagIsNotStaticTypeExceptOneWay(Tile[] LineOfTiles, int i, string oneWay)
    {
        if (LineOfTiles[i].tag != "Static Tile")
        {
            //方向通过
            switch (oneWay)
            {
                case "▲":
                    if ((LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "◄" && LineOfTiles[i].tag != "►"))
                    {
                        return true;
                    }
                    break;
                case "▼":
                    if ((LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "◄" && LineOfTiles[i].tag != "►"))
                    {
                        return true;
                    }
                    break;
                case "◄":
                    if ((LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "►"))
                    {
                        return true;
                    }
                    break;
                case "►":
                    if ((LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "◄"))
                    {
                        return true;
                    }
                    break;
                default: return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike the method above, this one ignores "Static Tile". It gives false only for an arrow
    /// tag other than oneWay, and true for an unknown oneWay.
    /// </summary>
    bool TileTagIfHaveOneWayIsThat(Tile[] LineOfTiles, int i, string oneWay)
    {
        switch (oneWay)
        {
            case "▲":
                if ((LineOfTiles[i].tag == "▼" || LineOfTiles[i].tag == "◄" || LineOfTiles[i].tag == "►"))
                {
                    return false;
                }
                break;
            case "▼":
                if ((LineOfTiles[i].tag == "▲" || LineOfTiles[i].tag == "◄" || LineOfTiles[i].tag == "►"))
                {
                    return false;
                }
                break;
            case "◄":
                if ((LineOfTiles[i].tag == "▲" || LineOfTiles[i].tag == "▼" || LineOfTiles[i].tag == "►"))
                {
                    return false;
                }
                break;
            case "►":
                if ((LineOfTiles[i].tag == "▲" || LineOfTiles[i].tag == "▼" || LineOfTiles[i].tag == "◄"))
                {
                    return false;
                }
                break;
            default:
                break;
        }
        return true;
    }

    bool MovableTileIsZero()
    {
        int movableTileCount = 0;
        for (int i = 0; i < allTiles.Length; i++)
        {
            if (TileNumberIsMovable(allTiles, i))
            {
                movableTileCount++;
            }
        }
        if (movableTileCount == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Overwrites the target's number, including a -7, -8 or -9 cell the tile is allowed to enter.
    /// </summary>
    void MoveTileFromTo(Tile[] LineOfTiles, int from, int to)
    {
        LineOfTiles[to].Number = LineOfTiles[from].Number;
        //总之会有一个是0
        LineOfTiles[from].Number = 0;
    }

    /// <summary>
    /// Doubles the target and empties the source. Callers only use it when both cells hold 1, so
    /// the result is 2.
    /// </summary>
    void MergeTileFromTo(Tile[] LineOfTiles, int from, int to)
    {
        LineOfTiles[to].Number *= 2;
        LineOfTiles[from].Number = 0;
    }

    /// <summary>
    /// i + j + 1 is the cell the sliding tile started from, and j is how many cells it has already
    /// slid. A tile slid from 2 to 1 (j = 1) and then merged into 0 is recorded at index 2, with
    /// end cell 0.
    /// </summary>
    void UpdateStartEndPositionOfLeftMoveRow(Tile[] LineOfTiles, int i, int j)
    {
        startPosition[i + j + 1] = LineOfTiles[i + j + 1].transform;
        endPosition[i + j + 1] = LineOfTiles[i].transform;
    }

    void UpdateStartEndPositionOfRightMoveRow(Tile[] LineOfTiles, int i, int j)
    {
        startPosition[i - j - 1] = LineOfTiles[i - j - 1].transform;
        endPosition[i - j - 1] = LineOfTiles[i].transform;
    }

    /// <summary>
    /// A cell can be entered if it is empty, holds -9, or holds the one-way value for this
    /// direction (-7 for left, -8 for right).
    /// </summary>
    bool TileOrOneWayTileIsReplaceable(Tile[] LineOfTiles, int i, int oneWayNumber)
    {
        if (LineOfTiles[i].Number == 0 || LineOfTiles[i].Number == -9 || LineOfTiles[i].Number == oneWayNumber)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Visits cells left to right and pulls the right neighbour into cell i when it can enter. When
    /// a tile keeps sliding, i is rewound so the tile is tested against the next cell; j counts the
    /// slide so the original object and start cell can still be found. Two 1s merge into a 2.
    /// </summary>
    void MakeRowMoveLeft()
    {
        int j = 0;
        for (int i = 0; i < allTiles.Length - 1; i++)
        {
            //如果该列为t或者单行道，则应该替代该列，如果该列为旗子，则分给前一列，吃掉后一列
            if (TileOrOneWayTileIsReplaceable(allTiles, i, -7) && TileIsMovableAndTagIsItSelfOrOneWay(allTiles, i + 1, "◄"))
            {
                MoveTileFromTo(allTiles, i + 1, i);
                UpdateStartEndPositionOfLeftMoveRow(allTiles, i, j);
                j++;

                if (i == 0)
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i + j];
                    j = 0;
                    continue;
                }

                if ((TileOrOneWayTileIsReplaceable(allTiles, i - 1, -7)|| (allTiles[i - 1].Number == 1 && allTiles[i].Number == 1)) && allTiles[i].tag != "Static Tile" && TileTagIfHaveOneWayIsThat(allTiles, i - 1, "◄"))
                {
                    // The net effect is i - 1 after the loop's increment. The same tile is then
                    // tested against the cell to its left, either to slide further or to merge
                    // with a 1 there.
                    i = i - 2;
                    continue;
                }

                // The slide has stopped: the object that started at column i + j now belongs to
                // column i.
                cacheAllMovableTileObjects[i] = allMovableTileObjects[i + j];
                j = 0;
            }
            else if (allTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(allTiles, i, "◄") && allTiles[i + 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(allTiles, i + 1, "◄"))
            {
                MergeTileFromTo(allTiles, i + 1, i);
                UpdateStartEndPositionOfLeftMoveRow(allTiles, i, j);
                j++;

                // j == 1 means the merging tile had not slid before. Either way, the object from
                // column i + j is the one that ends in column i.
                if (j == 1)
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i];
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i + j];
                }
                else
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i + j];
                }
                j = 0;
            }
            else
            {
                //保留该位置的牌
                if (TileNumberIsMovable(allTiles, i))
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i];
                }
                // On the last pass, the final column is never the left cell of a pair, so its
                // unmoved object is kept here.
                if (i == allTiles.Length - 2 && TileNumberIsMovable(allTiles, i + 1))
                {
                    cacheAllMovableTileObjects[i + 1] = allMovableTileObjects[i + 1];
                }
            }
        }
    }

    /// <summary>
    /// The mirror of MakeRowMoveLeft, scanning right to left. Example {2,0,0,-4,0,1}: -4 slides to
    /// column 4. Then 2 slides from 0 to 3, with j reaching 3 so startPosition[0] ends at column 3.
    /// Result: {0,0,0,2,-4,1}.
    /// </summary>
    void MakeRowMoveRight()
    {
        int j = 0;
        for (int i = allTiles.Length - 1; i > 0; i--)
        {
            //如果该列为t或者单行道，则应该替代该列，如果该列为旗子，则分给前一列，吃掉后一列
            if (TileOrOneWayTileIsReplaceable(allTiles, i, -8) && TileIsMovableAndTagIsItSelfOrOneWay(allTiles, i - 1, "►"))
            {
                MoveTileFromTo(allTiles, i - 1, i);
                UpdateStartEndPositionOfRightMoveRow(allTiles, i, j);
                j++;

                if (i == allTiles.Length - 1)
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i - j];
                    j = 0;
                    continue;
                }

                if ((TileOrOneWayTileIsReplaceable(allTiles, i + 1, -8)|| (allTiles[i + 1].Number == 1 && allTiles[i].Number == 1)) && allTiles[i].tag != "Static Tile" && TileTagIfHaveOneWayIsThat(allTiles, i + 1, "►"))
                {
                    // Net i + 1 after the loop's decrement, so the tile that just moved is tested
                    // against its right neighbour.
                    i = i + 2;
                    continue;
                }

                cacheAllMovableTileObjects[i] = allMovableTileObjects[i - j];
                j = 0;
            }
            else if (allTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(allTiles, i, "►") && allTiles[i - 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(allTiles, i - 1, "►"))
            {
                MergeTileFromTo(allTiles, i - 1, i);
                UpdateStartEndPositionOfRightMoveRow(allTiles, i, j);
                j++;

                if (j == 1)
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i];
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i - j];
                }
                else
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i - j];
                }
                j = 0;
            }
            else
            {
                //保留该位置的牌
                if (TileNumberIsMovable(allTiles, i))
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i];
                }
                // On the last pass, column 0 is never the right cell of a pair, so its unmoved
                // object is kept here.
                if (i == 1 && TileNumberIsMovable(allTiles, i - 1))
                {
                    cacheAllMovableTileObjects[i - 1] = allMovableTileObjects[i - 1];
                }
            }
        }
    }

    /// <summary>
    /// After sliding, a merged pair is two objects on one cell. For each pair closer than
    /// distBetweenStartAndTarget, the lower-index object goes back to the pool and the other plays
    /// Merge.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveLeftCoroutine()
    {
        for (int i = 0; i < allMovableTileObjects.Length; i++)
        {
            if (allMovableTileObjects[i] != null)
            {
                for (int j = i + 1; j < allMovableTileObjects.Length; j++)
                {
                    if (allMovableTileObjects[i] != null && allMovableTileObjects[j] != null)
                    {
                        Vector3 deltaDistance = allMovableTileObjects[i].transform.position - allMovableTileObjects[j].transform.position;
                        if (deltaDistance.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[i]);
                            allMovableTileObjects[i] = null;

                            tileMergeAnimationCoroutineRunningCount++;

                            Animator anim = allMovableTileObjects[j].GetComponent<Animator>();
                            anim.Play("Merge");
                            AudioManager.Instance.PlaySound("Merge");

                            // Waits one frame before restyling from the cell holding 2 under the
                            // survivor, then waits until the Animator leaves Merge before counting
                            // the pair as done.
                            yield return null;
                            for (int n = 0; n < allTiles.Length; n++)
                            {
                                if (allTiles[n].Number == 2)
                                {
                                    if ((allTiles[n].transform.position - allMovableTileObjects[j].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[j], allTiles, n);
                                    }
                                }
                            }

                            while (anim.GetCurrentAnimatorStateInfo(0).IsName("Merge"))
                            {
                                yield return null;
                            }

                            tileMergeAnimationCoroutineRunningCount--;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The mirror of the left version. It scans from the right, so the higher-index object of each
    /// pair is the one pooled.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveRightCoroutine()
    {
        for (int i = allMovableTileObjects.Length - 1; i >= 0; i--)
        {
            if (allMovableTileObjects[i] != null)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (allMovableTileObjects[i] != null && allMovableTileObjects[j] != null)
                    {
                        Vector3 deltaDistance = allMovableTileObjects[i].transform.position - allMovableTileObjects[j].transform.position;
                        if (deltaDistance.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[i]);
                            allMovableTileObjects[i] = null;

                            tileMergeAnimationCoroutineRunningCount++;

                            Animator anim = allMovableTileObjects[j].GetComponent<Animator>();
                            anim.Play("Merge");
                            AudioManager.Instance.PlaySound("Merge");

                            yield return null;
                            for (int n = 0; n < allTiles.Length; n++)
                            {
                                if (allTiles[n].Number == 2)
                                {
                                    if ((allTiles[n].transform.position - allMovableTileObjects[j].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[j], allTiles, n);
                                    }
                                }
                            }

                            while (anim.GetCurrentAnimatorStateInfo(0).IsName("Merge"))
                            {
                                yield return null;
                            }

                            tileMergeAnimationCoroutineRunningCount--;
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region 消除逻辑
    /// <summary>
    /// These three tests look only at the cells on either side of i, so callers must keep 1 &lt;= i
    /// &lt;= Length - 2.
    /// </summary>
    bool LeftHandIsGreaterThanRightHand(Tile[] LineOfTiles, int i)
    {
        if (LineOfTiles[i - 1].Number == (int)PublicInfo.TileNumbers.Two &&
            LineOfTiles[i + 1].Number == (int)PublicInfo.TileNumbers.One)
        {
            return true;
        }
        return false;
    }

    bool LeftHandIsLessThanRightHand(Tile[] LineOfTiles, int i)
    {
        if (LineOfTiles[i - 1].Number == (int)PublicInfo.TileNumbers.One &&
            LineOfTiles[i + 1].Number == (int)PublicInfo.TileNumbers.Two)
        {
            return true;
        }
        return false;
    }

    bool LeftHandIsEqualToRightHand(Tile[] LineOfTiles, int i)
    {
        if ((LineOfTiles[i - 1].Number == (int)PublicInfo.TileNumbers.One &&
            LineOfTiles[i + 1].Number == (int)PublicInfo.TileNumbers.One) ||
            (LineOfTiles[i - 1].Number == (int)PublicInfo.TileNumbers.Two &&
            LineOfTiles[i + 1].Number == (int)PublicInfo.TileNumbers.Two))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds the whole triple; overlapping triples can add the same middle or edge tile twice.
    /// </summary>
    void AddMatchedTileToList(Tile[] LineOfTiles, int i)
    {
        matchedTiles.Add(LineOfTiles[i - 1]);
        matchedTiles.Add(LineOfTiles[i]);
        matchedTiles.Add(LineOfTiles[i + 1]);
    }

    /// <summary>
    /// A -3 between One and Two, a -4 between Two and One, or a -12 between two equal values marks
    /// all three cells. Checks run for each interior cell, so several triples can match in one
    /// pass.
    /// </summary>
    void CheckRowTileRelevance(Tile[] LineOfTiles)
    {
        for (int i = 1; i < LineOfTiles.Length - 1; i++)
        {
            if (LineOfTiles[i].Number == -3 && LeftHandIsLessThanRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
            if (LineOfTiles[i].Number == -4 && LeftHandIsGreaterThanRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
            if (LineOfTiles[i].Number == -12 && LeftHandIsEqualToRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
        }
    }

    void Eliminate()
    {
        CheckRowTileRelevance(allTiles);

        if (WereTilesMatch == true)
        {
            State = GameState.Eliminating;

            AudioManager.Instance.PlaySound("Eliminate");

            // Duplicates are removed first so each tile is zeroed once. The list is then emptied
            // back to front so it starts empty on the next move.
            for (int i = 0; i < matchedTiles.Count; i++)
            {
                for (int j = matchedTiles.Count - 1; j > i; j--)
                {
                    if (matchedTiles[i] == matchedTiles[j])
                    {
                        matchedTiles.RemoveAt(j);
                    }
                }
            }
            for (int i = matchedTiles.Count - 1; i >= 0; i--)
            {
                matchedTiles[i].Number = 0;
                matchedTiles.RemoveAt(i);
            }

        }
    }

    /// <summary>
    /// Only columns with an endPosition slide. The Lerp fraction grows by 0.01 each frame, so a
    /// long slide speeds up instead of creeping in at the end.
    /// </summary>
    IEnumerator TileMoveAnimationCoroutine(int i)
    {
        if (endPosition[i] != null)
        {
            float speedCorrectionFactor = 0;

            tileMoveAnimationCoroutineRunningCount++;

            while ((allMovableTileObjects[i].transform.position - endPosition[i].position).magnitude > distBetweenStartAndTarget)
            {
                float deltaDistance = (allMovableTileObjects[i].transform.position - endPosition[i].position).magnitude;

                allMovableTileObjects[i].transform.position = Vector2.Lerp(allMovableTileObjects[i].transform.position, endPosition[i].position, moveFraction + speedCorrectionFactor);

                speedCorrectionFactor += 0.01f;
                // deltaDistance is measured before the Lerp step; when it was already inside the
                // snap distance the object is placed exactly and the loop ends without another
                // frame.
                if (deltaDistance < distBetweenStartAndTarget)
                {
                    allMovableTileObjects[i].transform.position = endPosition[i].position;
                }
                else
                {
                    yield return null;
                }
            }
            allMovableTileObjects[i].transform.position = endPosition[i].position;

            // Restyles from whichever tile lies within 0.1 units of the landed object, so it takes
            // on the cell's new value.
            for (int n = 0; n < allTiles.Length; n++)
            {
                if ((allTiles[n].transform.position - allMovableTileObjects[i].transform.position).magnitude < 0.1f)
                {
                    UpdateTileObject(allMovableTileObjects[i], allTiles, n);
                }
            }
            tileMoveAnimationCoroutineRunningCount--;
        }
    }

    /// <summary>
    /// Removes the object of a column that became empty or holds -5..-9. The start is staggered by
    /// i / 20 seconds, so column 5 starts 0.25 s after column 0.
    /// </summary>
    IEnumerator EliminateAndDestroyObjectCoroutine(int i)
    {
        if (allMovableTileObjects[i] != null)
        {
            if (allTiles[i].Number == (int)PublicInfo.TileNumbers.Zero || (allTiles[i].Number <= -5 && allTiles[i].Number >= -9))
            {
                eliminateAndDestroyObjectCoroutineCount++;

                Animator anim = allMovableTileObjects[i].GetComponent<Animator>();

                yield return new WaitForSeconds(i / 20f);
                anim.Play("Eliminate");

                // The object is pooled only once its Eliminate clip has reached the Empty state;
                // Idle is played first so a reused object does not start in the Empty state.
                while (!(anim.GetCurrentAnimatorStateInfo(0).IsName("Empty")))
                {
                    yield return null;
                }
                anim.Play("Idle");

                TileObjectPool.instance.BackToPool(allMovableTileObjects[i]);
                allMovableTileObjects[i] = null;

                eliminateAndDestroyObjectCoroutineCount--;
            }
        }
    }
    #endregion

    #region 跑机逻辑
    /// <summary>
    /// Waits for Playing and pauses intervalTimeInAutoPlay before playing path[i]. The State wait
    /// afterwards cannot pass at once, because MoveCoroutine sets Moving before its first yield and
    /// Move starts it synchronously.
    /// </summary>
    IEnumerator RunCoroutine(int i)
    {
        RunIsOver = false;
        while (State != GameState.Playing)
        {
            yield return null;
        }
        yield return new WaitForSeconds(intervalTimeInAutoPlay);
        GoMoveDriection(path[i]);
        while (State != GameState.Playing && State != GameState.Clear)
        {
            yield return null;
        }
        RunIsOver = true;
    }

    /// <summary>
    /// Turns a path character into a move; any character other than U, D, L or R does nothing.
    /// </summary>
    void GoMoveDriection(char moveDirection)
    {
        switch (moveDirection)
        {
            case 'U':
                Move(MoveDriection.Up);
                break;
            case 'D':
                Move(MoveDriection.Down);
                break;
            case 'L':
                Move(MoveDriection.Left);
                break;
            case 'R':
                Move(MoveDriection.Right);
                break;
            default:
                break;
        }
    }
    #endregion
}
