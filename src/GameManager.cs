/*
 * Runs one level of a 6x6 sliding-number puzzle. It loads a level's blueprint into the grid of
 * Tile cells, spawns pooled tile objects to show them, and applies swipe moves that slide and
 * merge numbers along columns or rows. After each move it clears matched triples and checks
 * whether any movable numbers are left to end the level. Tile.Number is the board model;
 * allMovableTileObjects and allFixedTileObjects are the visuals, kept in step through
 * cacheAllMovableTileObjects and coroutines that match objects to cells by position. State gates
 * the handlers, and per-level progress (best steps, unlocked hint steps, clear and goal flags) is
 * stored in PlayerPrefs. The hint system replays a stored step path by feeding its letters back
 * into Move.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using Lean.Localization;
using ExtensionMethods;
using UnityStandardAssets.ImageEffects;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Delay used only when generation is started with IsWaitBeforeGenerate true (the pop-up Next
    /// and Restart buttons), before the old board is reset.
    /// </summary>
    [Range(0f, 2f)]
    public float waitBeforeGenerate;
    /// <summary>
    /// Pause after spawning a tile object whose cell is visited while notGenerateTileCount is even,
    /// so tiles pop in at a staggered pace rather than all in one frame.
    /// </summary>
    [Range(0f, 1f)]
    public float waitBetweenGenerateTile;
    /// <summary>
    /// Extra pause taken once, while the last of the 36 cells is being processed, before generation
    /// reports completion and State becomes Playing.
    /// </summary>
    [Range(0f, 2f)]
    public float waitAfterGenerate;
    /// <summary>
    /// Base Lerp fraction per frame in TileMoveAnimationCoroutine; each frame adds 0.01 to it, so a
    /// tile covers a growing share of the remaining distance.
    /// </summary>
    [Range(0f, 1f)]
    public float moveFraction;
    /// <summary>
    /// Distance below which a moving object snaps onto its target, and below which two objects in
    /// one line count as overlapping and are merged into one.
    /// </summary>
    [Range(0f, 5f)]
    public float distBetweenStartAndTarget;
    /// <summary>
    /// Delay between the last move of a finished level and the switch to State Clear and the clear
    /// pop-up.
    /// </summary>
    [Range(0f, 2f)]
    public float waitBeforePopUpClearPanel;
    /// <summary>
    /// Spacing between the stages of the clear pop-up: unlocked-steps text, clear badge, goal badge
    /// and the one-time all-levels and all-goals panels.
    /// </summary>
    [Range(0f, 1f)]
    public float waitBeforeShowUI;
    /// <summary>
    /// Delay before each replayed step when unlocked hint steps are auto-played.
    /// </summary>
    [Range(0f, 1f)]
    public float intervalTimeInAutoPlay;
    /// <summary>
    /// Wait after an ad or purchase finishes before the hint-point texts are refreshed from
    /// PlayerHintPoints.
    /// </summary>
    [Range(0f, 1f)]
    public float waitForUpdateHintPoint;
    /// <summary>
    /// Gates every button handler, which act only in Playing or Clear, and the auto-play loop,
    /// which waits for Playing. Generation sets Generating, MoveCoroutine sets Moving, and
    /// Eliminate sets Eliminating.
    /// </summary>
    public GameState State;

    Canvas mainCanvas;
    Canvas popCanvas;
    CanvasGroup board;
    GameObject previousLevelButton;
    GameObject nextLevelButton;
    GameObject movableTileObjects;
    GameObject fixedTileObjects;
    GameObject airWallPanel;
    GameObject clearPanel;
    GameObject runButtonObjectOnPopUI;
    GameObject restartButtonObjectOnPopUI;
    GameObject nextLevelButtonObjectOnPopUI;
    GameObject backButtonObject;
    GameObject undoButtonObject;
    GameObject hintNextStepButtonObject;
    GameObject runButtonObject;
    GameObject restartButtonObject;
    GameObject regularButtonPosition;
    /// <summary>
    /// Layout and aspect fitters are collected once and switched off after the board first appears,
    /// so later position changes to tile objects are not redone by the layout components.
    /// </summary>
    VerticalLayoutGroup[] allVerticalLayoutGroup;
    HorizontalLayoutGroup[] allHorizontalLayoutGroup;
    AspectRatioFitter[] allAspectRatioFitter;
    /// <summary>
    /// Every Tile found in the scene, in no guaranteed order; InitializeAllTiles places each one
    /// into allTiles by its own indRow and indCol.
    /// </summary>
    Tile[] allTilesOneDim;
    /// <summary>
    /// Single letter (U, D, L or R) of the move being processed; it is appended to tracks only when
    /// the move changed the board.
    /// </summary>
    string moveDirection;
    string levelBestStepsKey;
    string levelUnlockHintStepsKey;
    string mostMatchedChallengeStepsKey;
    string mostMatchedChallengePathIndexKey;
    /// <summary>
    /// Letters of every move that changed the board since the last generation. Undo removes the
    /// last letter, and AnalyzePlayerTracks and the hint handler compare it with the level's stored
    /// paths. It starts as null, and appending to null yields just the letter.
    /// </summary>
    string tracks;
    /// <summary>
    /// Prefix of the chosen stored path, trimmed to the player's current step count, used to test
    /// whether the player is still on that path.
    /// </summary>
    string standardRoute;
    /// <summary>
    /// Cleared in Move before each move and set by any of the four line methods when a tile slides
    /// or merges; it decides whether the move counts as a step.
    /// </summary>
    bool moveMade;
    bool MoveComplete;
    /// <summary>
    /// Set by the relevance checks when a triple is found; MoveCoroutine clears it after each
    /// Eliminate call.
    /// </summary>
    bool WereTilesMatch;
    bool FirstTimeClear;
    bool FirstTimeAchieveGoal;
    /// <summary>
    /// Set by AnalyzePlayerTracks when a finish unlocked more hint steps; ShowClearPanelCoroutine
    /// uses it to play the unlocked-steps text.
    /// </summary>
    bool UpdateUnlockHintStepCount;
    /// <summary>
    /// Copy of Level.level.Id taken at generation, sent with analytics events and tested for the
    /// final-level panel.
    /// </summary>
    int currentLevel;
    /// <summary>
    /// Countdown of grid cells that generation still has to visit; the outer generation coroutine
    /// polls it until it reaches 0.
    /// </summary>
    int notGenerateTileCount;
    /// <summary>
    /// Latest board snapshot. A new array is made on each copy, so snapshots already in
    /// TilesNumberRecordList are never overwritten.
    /// </summary>
    int[,] tilesNumberRecord;
    int MovableTileCount;
    /// <summary>
    /// Join counters. Each animation coroutine increments its counter before its first yield and
    /// decrements it when done; MoveCoroutine waits for 0. The increment counts because
    /// StartCoroutine runs a coroutine synchronously up to its first yield.
    /// </summary>
    int tileMoveAnimationCoroutineRunningCount;
    int tileMergeAnimationCoroutineRunningCount;
    int eliminateAndDestroyObjectCoroutineCount;
    /// <summary>
    /// Best-matching stored path for this level and how many of its leading steps the player has
    /// matched, both loaded from and saved to PlayerPrefs.
    /// </summary>
    int mostMatchedChallengeSteps;
    int mostMatchedChallengePathIndex;
    /// <summary>
    /// Alpha of the dark overlay behind pop-ups; BlurCanvasCoroutine raises it by 10 per frame from
    /// 0 to 80.
    /// </summary>
    byte airWallPanelImageAlpha;
    BlurOptimized blurOptimized;
    Image prefabTileImage;
    Image prefabMarkedCellImage;
    Image prefabStateMark;
    Image airPanelImage;
    /// <summary>
    /// Colors recorded in Awake from each button's first Image, restored whenever a button is
    /// enabled again after being greyed with disableColor.
    /// </summary>
    Color32 enableHintNextStepButtonColor;
    Color32 enableRunButtonColor;
    Color32 enableUndoButtonColor;
    Color32 enableRestartButtonColor;
    Color32 enableRunButtonOnPopUI_Color;
    Color32 enableNextLevelButtonOnPopUI_Color;
    /// <summary>
    /// Rebuilt on every move and indexed by the cell where a moving tile started; a non-null
    /// endPosition entry marks an object that must animate to that cell.
    /// </summary>
    Transform[,] startPosition;
    Transform[,] endPosition;
    Animator panelAnim;
    Animator animClearPanel;
    Animator animUnlockedStepsText;
    Animator animClearFrameImage;
    Animator animAchieveClearImage;
    Animator animGoalFrameImage;
    Animator animAchieveGoalImage;
    Animator animAllGoalsAchievePanel;
    Animator animAllLevelsClearPanel;
    Animator animStorePanel;
    Animator animReceivePanel;
    Text hintPointsNumberText;
    Text playerHintPointsText;
    Text priceOf20HintPointsText;
    Text priceOf50HintPointsText;
    Text priceOf100HintPointsText;
    Text receiveMessageText;
    /// <summary>
    /// Visual objects for movable numbers, indexed [row, column] like allTiles; a null entry means
    /// no movable object stands there.
    /// </summary>
    GameObject[,] allMovableTileObjects = new GameObject[6, 6];
    /// <summary>
    /// Filled by the line methods during a move so that each object is stored at the index of the
    /// cell it ends in; after the animations it replaces allMovableTileObjects.
    /// </summary>
    GameObject[,] cacheAllMovableTileObjects = new GameObject[6, 6];
    /// <summary>
    /// Objects for static cell types (-5 to -10); they are kept across restarts and are only
    /// recycled when a different level loads.
    /// </summary>
    GameObject[,] allFixedTileObjects = new GameObject[6, 6];
    Tile[,] allTiles = new Tile[6, 6];
    /// <summary>
    /// columns[c][r] and rows[r][c] both refer to allTiles[r, c], so line methods can treat a
    /// column or a row as one array ordered from top or from left.
    /// </summary>
    List<Tile[]> columns = new List<Tile[]>();
    List<Tile[]> rows = new List<Tile[]>();
    /// <summary>
    /// Tiles found in matched triples during Eliminate; a tile can be added more than once when it
    /// belongs to two triples.
    /// </summary>
    List<Tile> matchedTiles = new List<Tile>();
    /// <summary>
    /// Row-major list of all 36 cells: index = row * 6 + column, so cell (2, 3) is at index 15.
    /// </summary>
    List<Tile> tileListInBoard = new List<Tile>();
    List<int> numberList = new List<int>();
    /// <summary>
    /// Row-major blueprint values appended at each generation; the level-change handlers clear it
    /// first, and generation reads only its first 36 entries.
    /// </summary>
    List<int> numberListInBluePrint = new List<int>();
    /// <summary>
    /// Undo stack of board snapshots; the first entry is the board as generated, and undo needs at
    /// least two entries.
    /// </summary>
    List<int[,]> TilesNumberRecordList = new List<int[,]>();
    Color32 transparent = new Color32(0, 0, 0, 0);
    Color32 disableColor = new Color32(200, 200, 200, 255);

    // 僅在Start執行一次
    void Awake()
    {
        Application.targetFrameRate = PublicInfo.AllFrameRate;

        // GameObject.Find returns only active objects, so each named object must be active in the
        // scene when Awake runs or the GetComponent call after it fails.
        mainCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        popCanvas = GameObject.Find("PopCanvas").GetComponent<Canvas>();
        board = GameObject.Find("Board").GetComponent<CanvasGroup>();
        // FindObjectsOfType also returns only active components, so the layout components and Tile
        // cells collected here are the ones active at load.
        allVerticalLayoutGroup = FindObjectsOfType<VerticalLayoutGroup>();
        allHorizontalLayoutGroup = FindObjectsOfType<HorizontalLayoutGroup>();
        allAspectRatioFitter = FindObjectsOfType<AspectRatioFitter>();
        allTilesOneDim = FindObjectsOfType<Tile>();
        previousLevelButton = GameObject.Find("PreviousLevelButton");
        nextLevelButton = GameObject.Find("NextLevelButton");
        fixedTileObjects = GameObject.Find("FixedTileObjects");
        movableTileObjects = GameObject.Find("MovableTileObjects");
        airWallPanel = GameObject.Find("AirWallPanel");
        clearPanel = GameObject.Find("ClearPanel");
        runButtonObjectOnPopUI = GameObject.Find("RunButtonOnPopUI");
        restartButtonObjectOnPopUI = GameObject.Find("RestartButtonOnPopUI");
        nextLevelButtonObjectOnPopUI = GameObject.Find("NextButtonOnPopUI");
        backButtonObject = GameObject.Find("BackButton");
        undoButtonObject = GameObject.Find("UndoButton");
        hintNextStepButtonObject = GameObject.Find("HintNextStepButton");
        runButtonObject = GameObject.Find("RunButton");
        restartButtonObject = GameObject.Find("RestartButton");
        regularButtonPosition = GameObject.Find("RegularButtonPosition");
        blurOptimized = GameObject.Find("MainCamera").GetComponent<BlurOptimized>();
        panelAnim = GameObject.Find("Panel").GetComponent<Animator>();
        animClearPanel = clearPanel.GetComponent<Animator>();
        animUnlockedStepsText = GameObject.Find("UnlockedStepsText").GetComponent<Animator>();
        animClearFrameImage = GameObject.Find("ClearFrameImage").GetComponent<Animator>();
        animAchieveClearImage = GameObject.Find("AchieveClearImage").GetComponent<Animator>();
        animGoalFrameImage = GameObject.Find("GoalFrameImage").GetComponent<Animator>();
        animAchieveGoalImage = GameObject.Find("AchieveGoalImage").GetComponent<Animator>();
        animAllGoalsAchievePanel = GameObject.Find("AllGoalsAchievePanel").GetComponent<Animator>();
        animAllLevelsClearPanel = GameObject.Find("AllLevelsClearPanel").GetComponent<Animator>();
        animStorePanel = GameObject.Find("StorePanel").GetComponent<Animator>();
        animReceivePanel = GameObject.Find("ReceivePanel").GetComponent<Animator>();
        // Each button's starting Image color is kept as its enabled color, because
        // ChangeButtonColorAndEnabled overwrites the color when greying a button.
        enableHintNextStepButtonColor = hintNextStepButtonObject.GetComponentInChildren<Image>().color;
        enableRunButtonColor = runButtonObject.GetComponentInChildren<Image>().color;
        enableUndoButtonColor = undoButtonObject.GetComponentInChildren<Image>().color;
        enableRestartButtonColor = restartButtonObject.GetComponentInChildren<Image>().color;
        enableRunButtonOnPopUI_Color = runButtonObjectOnPopUI.GetComponentInChildren<Image>().color;
        enableNextLevelButtonOnPopUI_Color = nextLevelButtonObjectOnPopUI.GetComponentInChildren<Image>().color;
        airPanelImage = airWallPanel.GetComponent<Image>();
        hintPointsNumberText = GameObject.Find("HintPointsNumberText").GetComponent<Text>();
        playerHintPointsText = GameObject.Find("PlayerHintPointsText").GetComponent<Text>();
        priceOf20HintPointsText = GameObject.Find("PriceOf20HintPointsText").GetComponent<Text>();
        priceOf50HintPointsText = GameObject.Find("PriceOf50HintPointsText").GetComponent<Text>();
        priceOf100HintPointsText = GameObject.Find("PriceOf100HintPointsText").GetComponent<Text>();
        receiveMessageText = GameObject.Find("ReceiveMessageText").GetComponent<Text>();
    }

    IEnumerator Start()
    {
        // When the scene was entered from the LevelList scene, the back button is moved under
        // regularButtonPosition; passing false keeps its local layout values so it takes that
        // parent's placement.
        if (PublicInfo.previousSceneName == "LevelList")
        {
            backButtonObject.transform.SetParent(regularButtonPosition.transform, false);
        }
        State = GameState.Initializing;
        // Hint points are loaded into the shared static counter and shown before any handler can
        // spend them.
        PlayerHintPoints.PlayerHintPointsNumber = PlayerPrefs.GetInt("PlayerHintPoints");
        hintPointsNumberText.text = PlayerHintPoints.PlayerHintPointsNumber.ToString();

        // 確定音效有打開 (不知道為什麼有時AudioListener會被關閉)
        if (PlayerPrefs.GetInt("AudioListenerVolume") == 1)
        {
           AudioListener.volume = 1;
        }
        else
        {
            AudioListener.volume = 0;
        }

        // 設定初始參數
        mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // The board starts fully transparent and is faded in only after the opening panel
        // animation finishes.
        board.alpha = 0;
        // The back button stays inert until the opening panel animation reaches its Idle state.
        backButtonObject.GetComponent<Button>().enabled = false;
        blurOptimized.enabled = false;
        airWallPanel.SetActive(false);
        popCanvas.enabled = false;
        // Swiping is allowed at start; auto-play and the store panel set this flag to block it.
        PublicInfo.DisableSwipeTiles = false;

        // The previous-level button is shown only above level 1.
        if (Level.level.Id > 1)
        { 
            previousLevelButton.SetActive(true);
        }
        else
        {
            previousLevelButton.SetActive(false);
        }
        // The next-level button is shown only below level 100 and only once this level's Clear
        // flag is stored as 1.
        if (Level.level.Id < 100 && PlayerPrefs.GetInt("Level_" + Level.level.Id + "_Clear") == 1)
        {
            nextLevelButton.SetActive(true);
        }
        else
        {
            nextLevelButton.SetActive(false);
        }

        // Per-level PlayerPrefs keys are built from the level Id, e.g. level 7 gives "level_7_BS"
        // for best steps. GetInt returns 0 for a missing key, so 0 means nothing saved yet.
        mostMatchedChallengeStepsKey = "level_" + Level.level.Id + "_MMS";
        mostMatchedChallengeSteps = PlayerPrefs.GetInt(mostMatchedChallengeStepsKey);
        mostMatchedChallengePathIndexKey = "level_" + Level.level.Id + "_MMCPI";
        mostMatchedChallengePathIndex = PlayerPrefs.GetInt(mostMatchedChallengePathIndexKey);
        levelBestStepsKey = "level_" + Level.level.Id + "_BS";
        BestStepCounter.Instance.BestStepCount = PlayerPrefs.GetInt(levelBestStepsKey);
        levelUnlockHintStepsKey = "level_" + Level.level.Id + "_UHS";
        UnlockHintStep.Instance.UnlockHintStepCount = PlayerPrefs.GetInt(levelUnlockHintStepsKey);

        // With no unlocked hint steps the run button is greyed out; when every challenge step is
        // already unlocked, the hint button is greyed out instead.
        if (UnlockHintStep.Instance.UnlockHintStepCount == 0)
        {
            ChangeButtonColorAndEnabled(runButtonObject, disableColor, false);
        }
        else if(UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
        {
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);
        }

        if (StepCounter.Instance.StepCount == 0)
        {
            ChangeButtonColorAndEnabled(undoButtonObject, disableColor, false);
        }

        // Must run before generation, because every later grid access goes through allTiles,
        // columns, rows and tileListInBoard.
        InitializeAllTiles();

        // 等待pop panel動畫播放完成
        while (!panelAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }

        backButtonObject.GetComponent<Button>().enabled = true;

        // Layouts are switched off only after the panel animation has placed the cells, so the
        // positions that pooled tile objects copy stay fixed.
        DisableLayoutGroupAndAspectRatioFitter();
        StartCoroutine(FadeBoardFromTo(0, 1));

        // FadeBoardFromTo ends by assigning exactly the target value 1, so this exact comparison
        // ends once the fade completes.
        while (board.alpha != 1)
        {
            yield return null;
        }

        // The first load recycles every object and regenerates without the pop-up delay.
        StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, true, false));
    }

    /// <summary>
    /// Requires 36 Tile components whose indRow and indCol cover 0 to 5 each with no repeats; each
    /// cell's Number is zeroed before use.
    /// </summary>
    void InitializeAllTiles()
    {
        for (int i = 0; i < allTilesOneDim.Length; i++)
        {
            allTilesOneDim[i].Number = 0;
            allTiles[allTilesOneDim[i].indRow, allTilesOneDim[i].indCol] = allTilesOneDim[i];
        }

        // Column lists run from row 0 down to row 5, so index 0 of a column is the top cell that
        // an up move slides toward.
        columns.Add(new Tile[] { allTiles[0, 0], allTiles[1, 0], allTiles[2, 0], allTiles[3, 0], allTiles[4, 0], allTiles[5, 0] });
        columns.Add(new Tile[] { allTiles[0, 1], allTiles[1, 1], allTiles[2, 1], allTiles[3, 1], allTiles[4, 1], allTiles[5, 1] });
        columns.Add(new Tile[] { allTiles[0, 2], allTiles[1, 2], allTiles[2, 2], allTiles[3, 2], allTiles[4, 2], allTiles[5, 2] });
        columns.Add(new Tile[] { allTiles[0, 3], allTiles[1, 3], allTiles[2, 3], allTiles[3, 3], allTiles[4, 3], allTiles[5, 3] });
        columns.Add(new Tile[] { allTiles[0, 4], allTiles[1, 4], allTiles[2, 4], allTiles[3, 4], allTiles[4, 4], allTiles[5, 4] });
        columns.Add(new Tile[] { allTiles[0, 5], allTiles[1, 5], allTiles[2, 5], allTiles[3, 5], allTiles[4, 5], allTiles[5, 5] });

        // Row lists run from column 0 to column 5, so index 0 of a row is the left cell that a
        // left move slides toward.
        rows.Add(new Tile[] { allTiles[0, 0], allTiles[0, 1], allTiles[0, 2], allTiles[0, 3], allTiles[0, 4], allTiles[0, 5] });
        rows.Add(new Tile[] { allTiles[1, 0], allTiles[1, 1], allTiles[1, 2], allTiles[1, 3], allTiles[1, 4], allTiles[1, 5] });
        rows.Add(new Tile[] { allTiles[2, 0], allTiles[2, 1], allTiles[2, 2], allTiles[2, 3], allTiles[2, 4], allTiles[2, 5] });
        rows.Add(new Tile[] { allTiles[3, 0], allTiles[3, 1], allTiles[3, 2], allTiles[3, 3], allTiles[3, 4], allTiles[3, 5] });
        rows.Add(new Tile[] { allTiles[4, 0], allTiles[4, 1], allTiles[4, 2], allTiles[4, 3], allTiles[4, 4], allTiles[4, 5] });
        rows.Add(new Tile[] { allTiles[5, 0], allTiles[5, 1], allTiles[5, 2], allTiles[5, 3], allTiles[5, 4], allTiles[5, 5] });

        // Row-major order makes a tileListInBoard index match the blueprint list index, which
        // generation relies on.
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                tileListInBoard.Add(allTiles[i, j]);
            }
        }
    }

    /// <summary>
    /// Fills numberList with length - start values counting up from 0; the call with (0, 36) gives
    /// 0 to 35, one per grid cell.
    /// </summary>
    void GenerateNumberList(int start, int length)
    {
        numberList.Clear();
        for (int i = 0; i < length - start; i++)
        {
            numberList.Add(i);
        }
    }

    void DisableLayoutGroupAndAspectRatioFitter()
    {
        for (int i = 0; i < allVerticalLayoutGroup.Length; i++)
        {
            allVerticalLayoutGroup[i].enabled = false;
        }

        for (int i = 0; i < allHorizontalLayoutGroup.Length; i++)
        {
            allHorizontalLayoutGroup[i].enabled = false;
        }

        for (int i = 0; i < allAspectRatioFitter.Length; i++)
        {
            allAspectRatioFitter[i].enabled = false;
        }
    }

    /// <summary>
    /// Linear fade over a curve from the given alpha to the target. Time advances by twice
    /// deltaTime, so the fade lasts about half a second, and the last line sets the exact end
    /// value.
    /// </summary>
    IEnumerator FadeBoardFromTo(float from, float to)
    {
        AnimationCurve curve = new AnimationCurve(new Keyframe(0, from), new Keyframe(1, to));
        float time = 0;
        while (time < 1)
        {
            board.alpha = curve.Evaluate(time);
            time += Time.deltaTime * 2;
            yield return null;
        }
        board.alpha = curve.Evaluate(1);
    }

    /// <summary>
    /// Enables or disables the Button component and tints its first child Image (which can be the
    /// button's own Image) and every child Text with the same color, so disabled text greys out
    /// together with the image.
    /// </summary>
    void ChangeButtonColorAndEnabled(GameObject button, Color color, bool enabled)
    {
        button.GetComponent<Button>().enabled = enabled;
        button.GetComponentInChildren<Image>().color = color;
        Text[] texts = button.GetComponentsInChildren<Text>();
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].color = color;
        }
    }

    /// <summary>
    /// Blocks or restores all navigation and action buttons around auto-play. Enabling restores all
    /// four action buttons to their recorded colors, so callers must re-grey any button whose rule
    /// still applies.
    /// </summary>
    void ChangeButtonGroupEnabled(bool enabled)
    {
        backButtonObject.GetComponent<Button>().enabled = enabled;
        previousLevelButton.GetComponent<Button>().enabled = enabled;
        nextLevelButton.GetComponent<Button>().enabled = enabled;
        if (enabled)
        {
            ChangeButtonColorAndEnabled(restartButtonObject, enableRestartButtonColor, enabled);
            ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, enabled);
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, enableHintNextStepButtonColor, enabled);
            ChangeButtonColorAndEnabled(runButtonObject, enableRunButtonColor, enabled);
        }
        else
        {
            ChangeButtonColorAndEnabled(restartButtonObject, disableColor, enabled);
            ChangeButtonColorAndEnabled(undoButtonObject, disableColor, enabled);
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, enabled);
            ChangeButtonColorAndEnabled(runButtonObject, disableColor, enabled);
        }
    }

    public void PreviousLevelButtonHandler()
    {
        // Level switching is ignored while generating, moving or eliminating.
        if (State == GameState.Playing || State == GameState.Clear)
        {
            if (Level.level.Id > 1)
            {
                // Stops any running move, generation or auto-play coroutine first, so none of them
                // keeps changing the board after the level Id changes.
                StopAllCoroutines();
                AudioManager.Instance.PlaySound("Click");
                Level.level.Id --;
                // Cleared so the new level's blueprint is appended at index 0, where generation
                // reads it.
                numberListInBluePrint.Clear();
                StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, true, false));
            }
        }
    }

    public void NextLevelButtonHandler()
    {
        if (State == GameState.Playing || State == GameState.Clear)
        {
            if (Level.level.Id < 100)
            {
                StopAllCoroutines();
                AudioManager.Instance.PlaySound("Click");
                Level.level.Id ++;
                numberListInBluePrint.Clear();
                StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, true, false));
            }
        }
    }

    /// <summary>
    /// Regenerates the same level with IsResetAll false, so only movable tiles are recycled and
    /// respawned while fixed objects stay in place.
    /// </summary>
    public void RestartButtonHandler()
    {
        if (State == GameState.Playing || State == GameState.Clear)
        {
            AudioManager.Instance.PlaySound("Click");
            StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, false, false));
        }
    }

    public void UndoButtonHandler()
    {
        if (State == GameState.Playing || State == GameState.Clear)
        {
            // Undo needs the generated snapshot plus at least one move snapshot; with only the
            // starting board nothing happens.
            if (TilesNumberRecordList.Count > 1)
            {
                AudioManager.Instance.PlaySound("Click");
                // Order matters: the objects are recycled, the second-to-last snapshot is written
                // into the cells and the objects are rebuilt from it, and only then is the last
                // snapshot removed. Example: after 3 moves the list holds 4 entries; index 2 is
                // pasted and index 3 removed.
                ResetAllMovableTileObjects();
                PasteRecordToAlltiles();
                GenerateMovableTileObjectFromAllTile();
                PlayStateMarkAnimationOnOneWayTile();
                TilesNumberRecordList.RemoveAt(TilesNumberRecordList.Count - 1);
                StepCounter.Instance.StepCount --;
                // Removes the letter of the undone move so tracks keeps one letter per step.
                tracks = tracks.Remove(tracks.Length - 1 ,1);
                if(StepCounter.Instance.StepCount == 0)
                {
                    ChangeButtonColorAndEnabled(undoButtonObject, disableColor, false);
                }
                else
                {
                    ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, true);
                }
                // Undoing from the Clear state puts the level back into play.
                State = GameState.Playing;
            }
        }
    }

    public void HintNextStepButtonHandler()
    {
        // A hint can be bought when the level has never been completed (best steps 0) or when
        // fewer steps are unlocked than the challenge step count.
        if(BestStepCounter.Instance.BestStepCount == 0 || UnlockHintStep.Instance.UnlockHintStepCount < ChallengeStepCounter.Instance.ChallengeStepCount)
        {
            AndroidJavaClass unityXmSdkApi = new AndroidJavaClass("com.google.utils.XmApi"); //這個類別為android行銷助手所提供。
            unityXmSdkApi.CallStatic("postShowBanner");    // 呼叫android，顯示行銷助手行銷位置 

            AudioManager.Instance.PlaySound("Click");
            // One point is spent and saved right away; with no points the store opens instead.
            if (PlayerHintPoints.PlayerHintPointsNumber > 0)
            {
                PlayerHintPoints.PlayerHintPointsNumber --;
                hintPointsNumberText.text = PlayerHintPoints.PlayerHintPointsNumber.ToString();
                PlayerPrefs.SetInt("PlayerHintPoints", PlayerHintPoints.PlayerHintPointsNumber);
                // This check runs before the increment below, comparing the unlocked count from
                // before this purchase.
                if (UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
                {
                    ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);
                }
                UnlockHintStep.Instance.UnlockHintStepCount ++;
                PlayerPrefs.SetInt(levelUnlockHintStepsKey, UnlockHintStep.Instance.UnlockHintStepCount);
                ChangeButtonColorAndEnabled(runButtonObject, enableRunButtonColor, true);
                Analytics.CustomEvent("spend_hint_point", new Dictionary<string, object>
                {
                    { "level_index", currentLevel }
                });

                // Three replay cases: at step 0 all unlocked steps play from the start; when the
                // player is exactly one step short of the new unlocked count and still on the
                // stored path, only the next step plays from the current position; otherwise the
                // level restarts and all unlocked steps replay.
                if (StepCounter.Instance.StepCount == 0)
                {
                    StartCoroutine(RunUnlockedStepsCoroutine(false, 0, UnlockHintStep.Instance.UnlockHintStepCount));
                }
                else if (StepCounter.Instance.StepCount == UnlockHintStep.Instance.UnlockHintStepCount - 1)
                {
                    standardRoute = Level.level.stepPath[mostMatchedChallengePathIndex];
                    // Removes the last (stepCounts - StepCount) letters. For example path "UDLRU"
                    // with stepCounts 5 and StepCount 2 removes 3 letters and leaves "UD", which
                    // is compared with tracks. This keeps StepCount letters when the path's length
                    // equals stepCounts.
                    standardRoute = standardRoute.Remove(standardRoute.Length - (Level.level.stepCounts - StepCounter.Instance.StepCount), (Level.level.stepCounts - StepCounter.Instance.StepCount));
                    if (string.Equals(tracks, standardRoute))
                    {
                        StartCoroutine(RunUnlockedStepsCoroutine(false, StepCounter.Instance.StepCount, 1));
                    }
                    else
                    {
                        StartCoroutine(RunUnlockedStepsCoroutine(true, 0, UnlockHintStep.Instance.UnlockHintStepCount));
                    }
                }
                else
                {
                    StartCoroutine(RunUnlockedStepsCoroutine(true, 0, UnlockHintStep.Instance.UnlockHintStepCount));
                }
            }
            else
            {
                // Blur and store panel start together; the store coroutine also blocks swiping
                // until the panel is closed.
                StartCoroutine(BlurCanvasCoroutine());
                StartCoroutine(ShowStorePanelCoroutine());
            }
        }
    }

    public void RunUnlockedStepsButtonHandler()
    {
        // Does nothing until at least one hint step is unlocked.
        if (UnlockHintStep.Instance.UnlockHintStepCount > 0)
        {
            AudioManager.Instance.PlaySound("Click");
            // 表示從頭開始
            if (StepCounter.Instance.StepCount == 0)
            {
                StartCoroutine(RunUnlockedStepsCoroutine(false, 0, UnlockHintStep.Instance.UnlockHintStepCount));
            }
            else
            {
                // With moves already made, the board is restarted before the unlocked steps replay
                // from step 0.
                StartCoroutine(RunUnlockedStepsCoroutine(true, 0, UnlockHintStep.Instance.UnlockHintStepCount));
            }
        }
    }

    /// <summary>
    /// Checks the goal flags Level_1_Goal through Level_100_Goal and returns false at the first one
    /// that is missing or 0.
    /// </summary>
    bool AllGoalsWereAchieved()
    {
        for (int i = 0; i < 100; i ++)
        {
            if (PlayerPrefs.GetInt("Level_" + (i + 1) + "_Goal", 0) == 0)
            {
                return false;
            }
        }
        return true;
    }

    void EnablePopUpUI_Button(bool enable)
    {
        runButtonObjectOnPopUI.GetComponent<Button>().enabled = enable;
        restartButtonObjectOnPopUI.GetComponent<Button>().enabled = enable;
        nextLevelButtonObjectOnPopUI.GetComponent<Button>().enabled = enable;
    }

    /// <summary>
    /// Switching the main canvas to ScreenSpaceCamera lets the camera's blur effect reach the UI,
    /// which an overlay canvas would skip. Blur size rises by 0.5 per frame from 0 to 4, i.e. 8
    /// frames, while the overlay alpha climbs to 80.
    /// </summary>
    IEnumerator BlurCanvasCoroutine()
    {
        airWallPanel.SetActive(true);
        airWallPanelImageAlpha = 0;
        mainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        blurOptimized.enabled = true;
        blurOptimized.downsample = 2;
        blurOptimized.blurSize = 0;
        while(blurOptimized.blurSize < 4)
        {
            airWallPanelImageAlpha += 10;
            blurOptimized.blurSize += 0.5f;
            airPanelImage.color = new Color32(0, 0, 0, airWallPanelImageAlpha);
            yield return null;
        }
    }

    /// <summary>
    /// Reverses the blur setup at once, with no fade.
    /// </summary>
    void UndoBlurCanvas()
    {   
        blurOptimized.enabled = false;
        mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        airWallPanel.SetActive(false);
    }

    /// <summary>
    /// Sets each badge's starting animator state, swipes the clear panel in, plays the unlock,
    /// clear and goal reveals in turn, then shows the one-time all-levels and all-goals panels.
    /// Pop-up buttons are enabled only after all of this is done.
    /// </summary>
    IEnumerator ShowClearPanelCoroutine()
    {
        popCanvas.enabled = true;
        
        // The pop-up run button mirrors the main one: greyed while no hint steps are unlocked.
        if (UnlockHintStep.Instance.UnlockHintStepCount == 0)
        {
            ChangeButtonColorAndEnabled(runButtonObjectOnPopUI, disableColor, false);
        }
        else
        {
            ChangeButtonColorAndEnabled(runButtonObjectOnPopUI, enableRunButtonOnPopUI_Color, true);
        }

        if (UpdateUnlockHintStepCount)
        {
            animUnlockedStepsText.Play("Idle");
        }
        else
        {
            animUnlockedStepsText.Play("ImageIdle");
        }

        if (!FirstTimeClear)
        {
            animClearFrameImage.Play("Idle");
            animAchieveClearImage.Play("ImageIdle");
        }
        else
        {
            animClearFrameImage.Play("ImageIdle");
            animAchieveClearImage.Play("Idle");
        }

        // A goal stored earlier and not newly reached this run uses the opposite pair of starting
        // states from a goal that is new or not reached.
        if (PlayerPrefs.GetInt("Level_" + Level.level.Id + "_Goal") == 1 && !FirstTimeAchieveGoal)
        {
            animGoalFrameImage.Play("Idle");
            animAchieveGoalImage.Play("ImageIdle");
        }
        else
        {
            animGoalFrameImage.Play("ImageIdle");  
            animAchieveGoalImage.Play("Idle");
        }

        animClearPanel.Play("SwipeInFromTop");
        // One frame passes so the Animator has entered the played state before it is polled for
        // Idle.
        yield return null;

        while (!animClearPanel.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }

        yield return new WaitForSeconds(waitBeforeShowUI);

        if (UpdateUnlockHintStepCount)
        {
            AudioManager.Instance.PlaySound("Unlock");
            animUnlockedStepsText.Play("Appear");            
        }

        if (FirstTimeClear)
        {
            yield return new WaitForSeconds(waitBeforeShowUI);
            animClearFrameImage.Play("Disappear");

            yield return null;
            animAchieveClearImage.Play("Appear");
            AudioManager.Instance.PlaySound("Achieve1");
        }

        // The goal reveal plays only when this run used exactly the challenge step count and the
        // goal was first achieved now.
        if (StepCounter.Instance.StepCount == ChallengeStepCounter.Instance.ChallengeStepCount && FirstTimeAchieveGoal)
        {
            yield return new WaitForSeconds(waitBeforeShowUI);
            animGoalFrameImage.Play("Disappear");

            yield return null;
            animAchieveGoalImage.Play("Appear");
            AudioManager.Instance.PlaySound("Achieve2");
        }

        // 等待當前動畫播放完成
        while (!animAchieveClearImage.GetCurrentAnimatorStateInfo(0).IsName("Idle") && 
               !animAchieveClearImage.GetCurrentAnimatorStateInfo(0).IsName("ImageIdle") || 
               !animAchieveGoalImage.GetCurrentAnimatorStateInfo(0).IsName("Idle") && 
               !animAchieveGoalImage.GetCurrentAnimatorStateInfo(0).IsName("ImageIdle"))
        {
            yield return null;
        }

        // The all-levels panel appears once ever, on clearing level 100, guarded by a stored flag.
        if (currentLevel == 100 && PlayerPrefs.GetInt("AlreadyShowAllLevelsClear", 0) == 0)
        {
            yield return new WaitForSeconds(waitBeforeShowUI);
            AudioManager.Instance.PlaySound("AllComplete");
            animAllLevelsClearPanel.Play("SwipeInFromTop");
            PlayerPrefs.SetInt("AlreadyShowAllLevelsClear", 1);

            yield return null;
        }

        // Relies on this panel resting in OutIdle when closed or never shown; once shown, the loop
        // waits until CloseAllLevelsClearPanel has played its Disappear animation through to
        // OutIdle.
        while (!animAllLevelsClearPanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }

        if (PlayerPrefs.GetInt("AlreadyShowAllGoalsAchieve", 0) == 0 && AllGoalsWereAchieved())
        {
            yield return new WaitForSeconds(waitBeforeShowUI);
            AudioManager.Instance.PlaySound("AllComplete");
            animAllGoalsAchievePanel.Play("SwipeInFromTop");
            PlayerPrefs.SetInt("AlreadyShowAllGoalsAchieve", 1);

            yield return null;
        }

        // Both one-time panels must be back in OutIdle before the pop-up buttons become clickable.
        while (!animAllGoalsAchievePanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle") || 
                        !animAllLevelsClearPanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }

        EnablePopUpUI_Button(true);
    }

    public void CloseAllLevelsClearPanel()
    {
        AudioManager.Instance.PlaySound("Click");
        animAllLevelsClearPanel.Play("Disappear");
    }

    public void CloseAllGoalsAchievePanel()
    {
        AudioManager.Instance.PlaySound("Click");
        animAllGoalsAchievePanel.Play("Disappear");
    }

    /// <summary>
    /// The pop-up canvas is disabled only after the panel reaches OutIdle, so the exit animation
    /// stays visible.
    /// </summary>
    IEnumerator CloseClearPanelCoroutine()
    {
        animClearPanel.Play("Disappear");
        while (!animClearPanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }
        popCanvas.enabled = false;
    }

    /// <summary>
    /// The old board is cleared at once while the panel closes; generation then waits
    /// waitBeforeGenerate and resets again before spawning the next level.
    /// </summary>
    public void NextLevelButtonOnPopUI()
    {
        if (Level.level.Id < 100)
        {
            AudioManager.Instance.PlaySound("Click");
            StartCoroutine(CloseClearPanelCoroutine());
            UndoBlurCanvas();
            ResetTilesAndAllTileObjects();
            Level.level.Id++;
            numberListInBluePrint.Clear();
            StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, true, true));
        }
    }

    /// <summary>
    /// State is Clear here and StepCount is above 0, so the handler restarts the board and replays
    /// all unlocked steps.
    /// </summary>
    public void RunUnlockedStepsButtonOnPopUI()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(CloseClearPanelCoroutine());
        UndoBlurCanvas();
        RunUnlockedStepsButtonHandler();
    }

    public void RestartButtonOnPopUI()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(CloseClearPanelCoroutine());
        UndoBlurCanvas();
        StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, false, true));
    }

    /// <summary>
    /// Blocks swiping, resets the receive message panel, and fills the player's point count and the
    /// three localized prices from the store controller's product metadata before the panel
    /// appears.
    /// </summary>
    IEnumerator ShowStorePanelCoroutine()
    {
        PublicInfo.DisableSwipeTiles = true;
        animReceivePanel.Play("OutIdle");
        popCanvas.enabled = true;
        // The translated template's first slot receives the stored point count.
        playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerPrefs.GetInt("PlayerHintPoints").ToString());
        priceOf20HintPointsText.text = string.Format("{0} {1}", IAPManager.m_StoreController.products.WithID("hint_points_20").metadata.localizedPrice, IAPManager.m_StoreController.products.WithID("hint_points_20").metadata.isoCurrencyCode);
        priceOf50HintPointsText.text = string.Format("{0} {1}", IAPManager.m_StoreController.products.WithID("hint_points_50").metadata.localizedPrice, IAPManager.m_StoreController.products.WithID("hint_points_50").metadata.isoCurrencyCode);
        priceOf100HintPointsText.text = string.Format("{0} {1}", IAPManager.m_StoreController.products.WithID("hint_points_100").metadata.localizedPrice, IAPManager.m_StoreController.products.WithID("hint_points_100").metadata.isoCurrencyCode);
        animStorePanel.Play("Appear");
        yield return null;

        while (!animStorePanel.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Swiping is allowed again only after the store panel has fully closed and the blur is
    /// removed.
    /// </summary>
    IEnumerator CloseStorePanelAndUndoBlurCanvasCoroutine()
    {
        animStorePanel.Play("Disappear");
        while (!animStorePanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }
        popCanvas.enabled = false;
        UndoBlurCanvas();
        PublicInfo.DisableSwipeTiles = false;
    }

    public void CloseStorePanelButtonHandler()
    {
        StartCoroutine(CloseStorePanelAndUndoBlurCanvasCoroutine());
    }

    public void WatchRewardedAdButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        animReceivePanel.Play("OutIdle");
        StartCoroutine(WatchRewardedAdAndGetHintPointsCoroutine());
    }

    /// <summary>
    /// Waits while the ad flag stays set, then waitForUpdateHintPoint, and then reads the current
    /// PlayerHintPoints for the texts; the points themselves are not changed here.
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
        hintPointsNumberText.text = PlayerHintPoints.PlayerHintPointsNumber.ToString();
        // The message shows the integer value of RewardType.FiveHintPoints as the amount received.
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
    /// num is matched against the integer values of the RewardType members; a value matching none
    /// buys nothing but still waits and shows num in the message.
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
        
        // If the buying flag is already false, this loop ends at once and only the fixed wait
        // remains.
        while(PublicInfo.IsOnBuying)
        {
            yield return null;
        }
        yield return new WaitForSeconds(waitForUpdateHintPoint);

        playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);
        hintPointsNumberText.text = PlayerHintPoints.PlayerHintPointsNumber.ToString();
        receiveMessageText.text = string.Format(LeanLocalization.GetTranslationText("ReceiveMessageText"), num);
        animReceivePanel.Play("ShowMessage");
    }

    void CopyAlltilesToRecord()
    {
        // A new array each time, so snapshots already pushed to TilesNumberRecordList keep their
        // values.
        tilesNumberRecord = new int[6, 6];
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < columns.Count; j++)
            {
                tilesNumberRecord[i, j] = allTiles[i, j].Number;
            }
        }
    }

    /// <summary>
    /// Writes the second-to-last snapshot back into the cells, so at least two snapshots must
    /// exist. Cells whose current Number is -10 are left unchanged.
    /// </summary>
    void PasteRecordToAlltiles()
    {
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < columns.Count; j++)
            {
                if (allTiles[i, j].Number != -10)
                {
                    allTiles[i, j].Number = TilesNumberRecordList[TilesNumberRecordList.Count - 2][i, j];
                }
            }
        }
    }

    /// <summary>
    /// Takes a pooled object under the given parent, places it on the cell's world position with
    /// the cell's size, and copies the cell's three image sprites and colors onto it. The prefab
    /// image fields are shared scratch references that each call overwrites.
    /// </summary>
    GameObject GenerateTileObject(Tile tile, GameObject parent)
    {
        GameObject prefab;
        prefab = TileObjectPool.instance.TakeFromPool(parent.transform);
        prefab.transform.position = tile.transform.position;
        ((RectTransform)prefab.transform).sizeDelta = ((RectTransform)tile.transform).sizeDelta;
        prefabTileImage = prefab.GetComponent<Image>();
        prefabMarkedCellImage = prefab.transform.Find("MarkedCell").GetComponent<Image>();
        prefabStateMark = prefab.transform.Find("MarkedCell/StateMark").GetComponent<Image>();
        prefabTileImage.sprite = tile.TileImage.sprite;
        prefabTileImage.color = tile.TileImage.color;
        prefabMarkedCellImage.sprite = tile.MarkedCellImage.sprite;
        prefabMarkedCellImage.color = tile.MarkedCellImage.color;
        prefabStateMark.sprite = tile.StateMark.sprite;
        prefabStateMark.color = tile.StateMark.color;
        return prefab;
    }

    /// <summary>
    /// Refreshes an existing object's three images from the cell at [i, j], used once an object has
    /// arrived on a new cell or after a merge or elimination.
    /// </summary>
    GameObject UpdateTileObject(GameObject go, Tile[,] tile, int i, int j)
    {
        prefabTileImage = go.GetComponent<Image>();
        prefabMarkedCellImage = go.transform.Find("MarkedCell").GetComponent<Image>();
        prefabStateMark = go.transform.Find("MarkedCell/StateMark").GetComponent<Image>();
        prefabTileImage.sprite = tile[i, j].TileImage.sprite;
        prefabTileImage.color = tile[i, j].TileImage.color;
        prefabMarkedCellImage.sprite = tile[i, j].MarkedCellImage.sprite;
        prefabMarkedCellImage.color = tile[i, j].MarkedCellImage.color;
        prefabStateMark.sprite = tile[i, j].StateMark.sprite;
        prefabStateMark.color = tile[i, j].StateMark.color;
        return go;
    }

    void ResetAllMovableTileObjects()
    {
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                if (allMovableTileObjects[i, j] != null)
                {
                    // The Animator is reset to Idle before pooling so a reused object does not
                    // start in a leftover merge or one-way animation.
                    allMovableTileObjects[i, j].GetComponent<Animator>().Play("Idle");
                    TileObjectPool.instance.BackToPool(allMovableTileObjects[i, j]);
                    allMovableTileObjects[i, j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Spawns objects only for cells holding movable numbers; fixed objects are untouched.
    /// </summary>
    void GenerateMovableTileObjectFromAllTile()
    {
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                if (TileNumberIsMovable(allTiles, i, j))
                {
                    allMovableTileObjects[i, j] = GenerateTileObject(allTiles[i, j], movableTileObjects);
                }
            }
        }
    }

    /// <summary>
    /// Clears every non-empty cell, including resetting its tag to "0" and blanking its state mark,
    /// then recycles both movable and fixed objects; used when a different level is loaded.
    /// </summary>
    void ResetTilesAndAllTileObjects()
    {
        for (int i = 0; i < tileListInBoard.Count; i++)
        {
            if (tileListInBoard[i].Number != 0)
            {
                tileListInBoard[i].tag = "0";
                tileListInBoard[i].Number = 0;
                tileListInBoard[i].StateMark.sprite = null;
                tileListInBoard[i].StateMark.color = transparent;
            }
        }
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                if (allMovableTileObjects[i, j] != null)
                {
                    TileObjectPool.instance.BackToPool(allMovableTileObjects[i, j]);
                    allMovableTileObjects[i, j] = null;
                }
                if (allFixedTileObjects[i, j] != null)
                {
                    TileObjectPool.instance.BackToPool(allFixedTileObjects[i, j]);
                    allFixedTileObjects[i, j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Same cell reset as above, but keeps fixed objects, for restarts of the same level where the
    /// static layout is unchanged.
    /// </summary>
    void ResetTilesAndMovableTileObjects()
    {
        for (int i = 0; i < tileListInBoard.Count; i++)
        {
            if (tileListInBoard[i].Number != 0)
            {
                tileListInBoard[i].tag = "0";
                tileListInBoard[i].Number = 0;
                tileListInBoard[i].StateMark.sprite = null;
                tileListInBoard[i].StateMark.color = transparent;
            }
        }
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                if (allMovableTileObjects[i, j] != null)
                {
                    TileObjectPool.instance.BackToPool(allMovableTileObjects[i, j]);
                    allMovableTileObjects[i, j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Loads or reloads a level: updates navigation buttons, counters, titles and the saved
    /// per-level values, resets the board, then waits for the spawning coroutine before taking the
    /// first undo snapshot and setting State to Playing. IsResetAll decides whether fixed objects
    /// are also rebuilt.
    /// </summary>
    IEnumerator GenerateCoroutineWithDestroyAndDelay(Level level, bool IsResetAll, bool IsWaitBeforeGenerate)
    {
        // Generating blocks all button handlers and holds the auto-play loop until the board is
        // ready.
        State = GameState.Generating;
        currentLevel = Level.level.Id;

        if (level.Id > 1)
        {
            previousLevelButton.SetActive(true);
        }
        else
        {
            previousLevelButton.SetActive(false);
        }
        if (level.Id < 100 && PlayerPrefs.GetInt("Level_" + level.Id + "_Clear") == 1)
        {
            nextLevelButton.SetActive(true);
        }
        else
        {
            nextLevelButton.SetActive(false);
        }
        // The pop-up next button exists only below level 100.
        if (level.Id < 100)
        {
            nextLevelButtonObjectOnPopUI.SetActive(true);
        }
        else
        {
            nextLevelButtonObjectOnPopUI.SetActive(false);
        }

        // The level-start analytics event fires only on the first load of each level, tracked by a
        // stored flag.
        if (PlayerPrefs.GetInt("FirstLoadLevel_" + level.Id) == 0)
        {
            AnalyticsEvent.LevelStart(Level.level.Id);
            PlayerPrefs.SetInt("FirstLoadLevel_" + level.Id, 1);
        }
        FirstTimeClear = false;
        FirstTimeAchieveGoal = false;
        // A fresh attempt starts at step 0 with undo greyed and no recorded track.
        StepCounter.Instance.StepCount = 0;
        ChangeButtonColorAndEnabled(undoButtonObject, disableColor, false);
        tracks = null;
        standardRoute = null;
        moveDirection = null;
        LevelTitle.Instance.LevelTitleText[0].text = level.Id.ToString();    // 用來設定左上角的關卡編號，一種為純數字，另一就為 xxx level
        LevelTitle.Instance.LevelTitleText[1].text = string.Format(LeanLocalization.GetTranslationText("LevelTitleText"), level.Id.ToString());
        ChallengeStepCounter.Instance.ChallengeStepCountText[0].text = level.stepCounts.ToString();
        ChallengeStepCounter.Instance.ChallengeStepCountText[1].text = string.Format(LeanLocalization.GetTranslationText("ChallengeSteps"), level.stepCounts.ToString());

        mostMatchedChallengeStepsKey = "level_" + level.Id + "_MMS";
        mostMatchedChallengeSteps = PlayerPrefs.GetInt(mostMatchedChallengeStepsKey);
        mostMatchedChallengePathIndexKey = "level_" + level.Id + "_MMCPI";
        mostMatchedChallengePathIndex = PlayerPrefs.GetInt(mostMatchedChallengePathIndexKey);
        levelBestStepsKey = "level_" + level.Id + "_BS";
        BestStepCounter.Instance.BestStepCount = PlayerPrefs.GetInt(levelBestStepsKey);
        levelUnlockHintStepsKey = "level_" + level.Id + "_UHS";
        UnlockHintStep.Instance.UnlockHintStepCount = PlayerPrefs.GetInt(levelUnlockHintStepsKey);

        // During auto-play, ChangeButtonGroupEnabled has already greyed these buttons, so they are
        // only updated when swiping is allowed.
        if (!PublicInfo.DisableSwipeTiles)
        {
            if (UnlockHintStep.Instance.UnlockHintStepCount == 0)
            {
                ChangeButtonColorAndEnabled(runButtonObject, disableColor, false);
            }
            else
            {
                ChangeButtonColorAndEnabled(runButtonObject, enableRunButtonColor, true);
            }

            if(UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
            {
                ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);    
            }
            else
            {
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, enableHintNextStepButtonColor, true);
            }
        }

        if (IsWaitBeforeGenerate)
        {
            yield return new WaitForSeconds(waitBeforeGenerate);
        }

        // Cells must be emptied before spawning, since generation writes blueprint numbers over
        // them.
        if (IsResetAll)
        {
            ResetTilesAndAllTileObjects();
        }
        else
        {
            ResetTilesAndMovableTileObjects();
        }

        // allTiles.Length is 36; the child coroutine counts this down once per cell, and this loop
        // waits until it reaches 0.
        this.notGenerateTileCount = allTiles.Length;
        StartCoroutine(GenerateTilesAndTileObjectsCoroutine(this.allTiles, level, IsResetAll));
        while (notGenerateTileCount > 0)
        {
            yield return null;
        }

        // The generated board becomes the only snapshot, the floor that undo cannot go below.
        TilesNumberRecordList.Clear();
        CopyAlltilesToRecord();
        TilesNumberRecordList.Add(tilesNumberRecord);
        State = GameState.Playing;
    }

    /// <summary>
    /// Visits all 36 cells in shuffled order, writes each cell's blueprint value into its Number,
    /// and spawns an object with an Appear animation for non-empty cells.
    /// </summary>
    IEnumerator GenerateTilesAndTileObjectsCoroutine(Tile[,] allTiles, Level level, bool IsResetAll)
    {
        // 先把BluePrint裡的數字房進list
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                numberListInBluePrint.Add(level.BluePrint[i, j]);
            }
        }

        // 將list生成0~35亂數
        GenerateNumberList(0, 36);
        numberList.Shuffle();
        for (int i = 0; i < numberList.Count; i++)
        {
            int number = numberList[i];
            // The shuffled value is used both as the tileListInBoard index and as the blueprint
            // index, which match because both are row-major: value 15 sets cell (2, 3) from
            // BluePrint[2, 3].
            tileListInBoard[number].Number = numberListInBluePrint[number];
            if (tileListInBoard[number].Number != 0)
            {
                // Static values -5 to -10 get a fixed object only on a full reset; on a restart
                // the Number is still written but the existing fixed object is reused.
                if (IsResetAll && tileListInBoard[number].Number <= -5 && tileListInBoard[number].Number >= -10)
                {
                    allFixedTileObjects[tileListInBoard[number].indRow, tileListInBoard[number].indCol] = GenerateTileObject(tileListInBoard[number], fixedTileObjects);
                    allFixedTileObjects[tileListInBoard[number].indRow, tileListInBoard[number].indCol].GetComponent<Animator>().Play("Appear");
                    // The counter drops once per visited cell, spawned or not, so a pause happens
                    // only for spawned cells visited at an even remaining count; the first cell
                    // visited sees 36.
                    if (notGenerateTileCount % 2 == 0)
                    {
                        yield return new WaitForSeconds(waitBetweenGenerateTile);
                    }
                }
                else if(tileListInBoard[number].Number >= -4 && tileListInBoard[number].Number != 0 || 
                        tileListInBoard[number].Number == -11  || tileListInBoard[number].Number == -12)
                {
                    allMovableTileObjects[tileListInBoard[number].indRow, tileListInBoard[number].indCol] = GenerateTileObject(tileListInBoard[number], movableTileObjects);
                    allMovableTileObjects[tileListInBoard[number].indRow, tileListInBoard[number].indCol].GetComponent<Animator>().Play("Appear");
                    if (notGenerateTileCount % 2 == 0)
                    {
                        yield return new WaitForSeconds(waitBetweenGenerateTile);
                    }
                }
            }
            // The wait happens before the final decrement, so the caller is still held while the
            // last tile appears.
            if (notGenerateTileCount == 1)
            {
                yield return new WaitForSeconds(waitAfterGenerate);
            }
            notGenerateTileCount--;
        }
    }

    /// <summary>
    /// Entry point for a swipe or a replayed step; moveMade is cleared before the coroutine runs so
    /// only this move can set it.
    /// </summary>
    public void Move(MoveDriection md)
    {
        moveMade = false;
        StartCoroutine(MoveCoroutine(md));
    }

    /// <summary>
    /// Each direction runs the same phases: update the numbers line by line, count the step if
    /// anything changed, animate moved objects to their targets, then merge overlapping objects.
    /// After that the cache becomes the live object array, matched triples are removed, visuals are
    /// refreshed and an undo snapshot is saved.
    /// </summary>
    IEnumerator MoveCoroutine(MoveDriection md)
    {
        State = GameState.Moving;
        startPosition = new Transform[6, 6];
        endPosition = new Transform[6, 6];

        // The cache is cleared so entries from a previous move cannot survive into this one.
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                cacheAllMovableTileObjects[i, j] = null;
            }
        }

        switch (md)
        {
            case MoveDriection.Up :

                moveDirection = "U";
                MoveComplete = false;

                for(int i=0; i<columns.Count; i++)
                {
                    MakeColumnMoveUp(columns[i], i);
                }
                
                // Only a move that changed the board counts as a step and adds its letter to
                // tracks.
                if (moveMade)
                {
                    StepCounter.Instance.StepCount ++;
                    tracks += moveDirection;
                    AudioManager.Instance.PlaySound("Move");
                    // Undo is not re-enabled during auto-play, where the button group stays
                    // greyed.
                    if (!PublicInfo.DisableSwipeTiles)
                    {
                        ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, true);
                    }
                }

                tileMoveAnimationCoroutineRunningCount = 0;
                // A coroutine starts for every cell, but only cells with an endPosition entry
                // animate and count toward the join.
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        StartCoroutine(TileMoveAnimationCoroutine(i, j));
                    }
                }

                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                tileMergeAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    // One merge coroutine per column; merges are handled only after every slide
                    // animation has ended.
                    StartCoroutine(MergeAndDestroyObjectAfterMoveUpCoroutine(i));
                }

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }
                MoveComplete = true;
                break;
            case MoveDriection.Down :

                moveDirection = "D";
                MoveComplete = false;

                for(int i=0; i<columns.Count; i++)
                {
                    MakeColumnMoveDown(columns[i], i);
                }
                
                if (moveMade)
                {
                    StepCounter.Instance.StepCount ++;
                    tracks += moveDirection;
                    AudioManager.Instance.PlaySound("Move");
                    if (!PublicInfo.DisableSwipeTiles)
                    {
                        ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, true);
                    }
                }

                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        StartCoroutine(TileMoveAnimationCoroutine(i, j));
                    }
                }

                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                tileMergeAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    StartCoroutine(MergeAndDestroyObjectAfterMoveDownCoroutine(i));
                }

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }   
                MoveComplete = true;
                break;
            
            case MoveDriection.Left :

                moveDirection = "L";
                MoveComplete = false;

                for(int i=0; i<rows.Count; i++)
                {
                    MakeRowMoveLeft(rows[i], i);
                }
                
                if (moveMade)
                {
                    StepCounter.Instance.StepCount ++;
                    tracks += moveDirection;
                    AudioManager.Instance.PlaySound("Move");
                    if (!PublicInfo.DisableSwipeTiles)
                    {
                        ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, true);
                    }
                }

                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        StartCoroutine(TileMoveAnimationCoroutine(i, j));
                    }
                }

                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                tileMergeAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    StartCoroutine(MergeAndDestroyObjectAfterMoveLeftCoroutine(i));
                }

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }
                MoveComplete = true;
                break;

            case MoveDriection.Right :

                moveDirection = "R";
                MoveComplete = false;

                for(int i=0; i<rows.Count; i++)
                {
                    MakeRowMoveRight(rows[i], i);
                }
                
                if (moveMade)
                {
                    StepCounter.Instance.StepCount ++;
                    tracks += moveDirection;
                    AudioManager.Instance.PlaySound("Move");
                    if (!PublicInfo.DisableSwipeTiles)
                    {
                        ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, true);
                    }
                }

                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        StartCoroutine(TileMoveAnimationCoroutine(i, j));
                    }
                }

                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                tileMergeAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    StartCoroutine(MergeAndDestroyObjectAfterMoveRightCoroutine(i));
                }

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }
                MoveComplete = true;
                break;

            default :
                break;
        }

        while(!MoveComplete)
        {
            yield return null;
        }

        // After a real move, the cache (objects stored by destination cell) replaces the live
        // array. Cells whose Number is 10 keep their current entry.
        if (moveMade)
        {
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (allTiles[i, j].Number != 10)
                    {
                        allMovableTileObjects[i, j] = cacheAllMovableTileObjects[i, j];
                        cacheAllMovableTileObjects[i, j] = null;
                    }
                }
            }

            // One-way animations are played before matches are removed.
            PlayStateMarkAnimationOnOneWayTile();
            // Eliminate zeroes matched cells; the coroutines below then fade out and recycle any
            // object whose cell is now 0 or -5 to -9.
            Eliminate();
            WereTilesMatch = false;
            eliminateAndDestroyObjectCoroutineCount = 0;
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    StartCoroutine(EliminateAndDestroyObjectCoroutine(i, j));
                }
            }

            while (eliminateAndDestroyObjectCoroutineCount != 0)
            {
                yield return null;
            }

            // Surviving movable objects are refreshed from their cells' final numbers.
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if(TileNumberIsMovable(allTiles, i, j))
                    {
                        UpdateTileObject(allMovableTileObjects[i, j], allTiles, i, j);
                    }
                }
            }
            CopyAlltilesToRecord();
            TilesNumberRecordList.Add(tilesNumberRecord);
        }
        else
        {
            // With no change, the cache is discarded, the object array stays as it was, and no
            // step or snapshot is recorded.
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    cacheAllMovableTileObjects[i, j] = null;
                }
            }
        }

        // The level ends when no movable numbers remain; otherwise play resumes.
        if (MovableTileIsZero())
        {
            StartCoroutine(FinishLevelCoroutine());
        }
        else
        {
            State = GameState.Playing;
        }
    }

    /// <summary>
    /// Movable values are positives, -1 to -4, -11 and -12; e.g. 2 and -3 qualify while 0 and -7 do
    /// not. The &amp;&amp; binds before the ||, and the check reads allTiles at [i, j].
    /// </summary>
    bool TileNumberIsMovable(Tile[,] tile, int i, int j)
    {
        return allTiles[i, j].Number >= -4 && allTiles[i, j].Number != 0 
        || allTiles[i, j].Number == -11  || allTiles[i, j].Number == -12 ? true : false;
    }

    bool TileNumberIsMovable(Tile[] LineOfTiles, int i)
    {
        return LineOfTiles[i].Number >= -4 && LineOfTiles[i].Number != 0 
        || LineOfTiles[i].Number == -11  || LineOfTiles[i].Number == -12 ? true : false;
    }

    /// <summary>
    /// True for everything except the static values -5 to -10, so an empty cell also returns true.
    /// </summary>
    bool TileNumberIsNotStaticType(Tile[] LineOfTiles, int i)
    {
        return LineOfTiles[i].Number != -5 && LineOfTiles[i].Number != -6 && LineOfTiles[i].Number != -7 &&
                LineOfTiles[i].Number != -8 && LineOfTiles[i].Number != -9 && LineOfTiles[i].Number != -10? true : false;
    }

    /// <summary>
    /// A cell may slide in the given direction when it is non-empty, not a static value, and its
    /// tag allows that direction.
    /// </summary>
    bool TileIsMovableAndTagIsItSelfOrOneWay(Tile[] LineOfTiles, int i, string oneWay)
    {
        return LineOfTiles[i].Number != 0 && TileNumberIsNotStaticType(LineOfTiles, i)
        && TileTagIsNotStaticTypeExceptOneWay(LineOfTiles, i, oneWay) ? true : false;
    }

    /// <summary>
    /// A "Static Tile" tag never moves; an arrow tag blocks movement in every direction but its
    /// own; any other tag allows movement. An unknown direction string returns false.
    /// </summary>
    bool TileTagIsNotStaticTypeExceptOneWay(Tile[] LineOfTiles, int i, string oneWay)
    {
        if(LineOfTiles[i].tag != "Static Tile")
        {
            switch (oneWay)
            {
                case "▲" :  
                    return LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "◄" && LineOfTiles[i].tag != "►" ? true : false;
                case "▼" :  
                    return LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "◄" && LineOfTiles[i].tag != "►" ? true : false;
                case "◄" :  
                    return LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "►" ? true : false;
                case "►" :  
                    return LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "◄" ? true : false;
                default : return false;
            }
        }
        return false;                
    }

    /// <summary>
    /// Same arrow rule without the static-tag check: false only when the tag is a different arrow,
    /// and true for an unknown direction string.
    /// </summary>
    bool TileTagIfHaveOneWayIsThat(Tile[] LineOfTiles, int i, string oneWay)
    {
        switch(oneWay)
        {
            case "▲" :  
                return LineOfTiles[i].tag == "▼" || LineOfTiles[i].tag == "◄" || LineOfTiles[i].tag == "►" ? false : true;
            case "▼" :  
                return LineOfTiles[i].tag == "▲" || LineOfTiles[i].tag == "◄" || LineOfTiles[i].tag == "►" ? false : true;
            case "◄" :  
                return LineOfTiles[i].tag == "▲" || LineOfTiles[i].tag == "▼" || LineOfTiles[i].tag == "►" ? false : true;
            case "►" :  
                return LineOfTiles[i].tag == "▲" || LineOfTiles[i].tag == "▼" || LineOfTiles[i].tag == "◄" ? false : true;
            default : return true;
        }
    }

    /// <summary>
    /// The source cell is emptied after its number is copied, so the move leaves exactly one copy.
    /// </summary>
    void MoveTileFromTo(Tile[] LineOfTiles, int from, int to)
    {
        LineOfTiles[to].Number = LineOfTiles[from].Number;
        LineOfTiles[from].Number = 0;
    }

    /// <summary>
    /// Doubles the destination and empties the source without reading it; callers merge only when
    /// both hold 1, so the result is 2.
    /// </summary>
    void MergeTileFromTo(Tile[] LineOfTiles, int from, int to)
    {
        LineOfTiles[to].Number *= 2;
        LineOfTiles[from].Number = 0;
    }

    //向上移動的時候，起始/目的位置\靠攏的是哪一格
    void UpdateStartEndPositionOfUpMoveColumn(Tile[] LineOfTiles, int index, int i, int j)
    {
        // Both entries are keyed by the tile's starting cell, i + j + 1, where j is how many cells
        // it has already slid. Repeated calls during one slide overwrite the end with the newest
        // destination, leaving the final target.
        startPosition[i + j + 1, index] = LineOfTiles[i + j + 1].transform;
        endPosition[i + j + 1, index] = LineOfTiles[i].transform;
    }

    void UpdateStartEndPositionOfLeftMoveRow(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[index, i + j + 1] = LineOfTiles[i + j + 1].transform;
        endPosition[index, i + j + 1] = LineOfTiles[i].transform;
    }

    void UpdateStartEndPositionOfDownMoveColumn(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[i - j - 1, index] = LineOfTiles[i - j - 1].transform;
        endPosition[i - j - 1, index] = LineOfTiles[i].transform;
    }

    void UpdateStartEndPositionOfRightMoveRow(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[index, i - j - 1] = LineOfTiles[i - j - 1].transform;
        endPosition[index, i - j - 1] = LineOfTiles[i].transform;
    }

    bool TileOrOneWayTileIsReplaceable(Tile[] LineOfTiles, int i, int oneWayNumber)
    {
        if(LineOfTiles[i].Number == 0 || LineOfTiles[i].Number == -9 || LineOfTiles[i].Number == oneWayNumber)
        {
            return true;
        } 
        return false;
    }

    /// <summary>
    /// Walks neighbour pairs (i, i + 1) from the top. A tile slides up into an empty, -9 or -5
    /// cell; two 1s merge into a 2; otherwise objects stay in their cells. The cache entry at each
    /// destination receives the object that started tileMoveSteps cells lower.
    /// </summary>
    void MakeColumnMoveUp(Tile[] LineOfTiles, int index)
    {
        int tileMoveSteps = 0;
        for(int i=0; i<LineOfTiles.Length-1; i++)
        {
            // -5 is the up value accepted as a free destination, alongside empty and -9.
            if(TileOrOneWayTileIsReplaceable(LineOfTiles, i, -5) && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "▲"))
            {
                MoveTileFromTo(LineOfTiles, i + 1, i);     
                UpdateStartEndPositionOfUpMoveColumn(LineOfTiles, index, i, tileMoveSteps);  
                moveMade = true;
                tileMoveSteps ++;
                if(i == 0)
                {
                    // At the top cell the slide can go no further, so the object that started
                    // tileMoveSteps rows below is filed under row 0.
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i + tileMoveSteps, index];
                    tileMoveSteps = 0;    
                }
                else
                {
                    // Keeps sliding the same tile while the next cell up is free, or holds a 1 the
                    // moved 1 can merge with.
                    if(TileOrOneWayTileIsReplaceable(LineOfTiles, i-1, -5) || (LineOfTiles[i-1].Number == 1 && LineOfTiles[i].Number == 1))
                    {
                        if(LineOfTiles[i].tag != "Static Tile" && TileTagIfHaveOneWayIsThat(LineOfTiles, i-1, "▲"))
                        {
                            // Steps i back so the loop re-checks the same tile one cell higher.
                            // Example: a tile at row 3 below empty rows 2, 1 and 0 moves to 2,
                            // then 1, then 0; endPosition[3] ends on row 0 and cache[0] gets the
                            // object from row 0 + 3.
                            i -= 2;
                            continue;
                        }
                    }
    
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i + tileMoveSteps, index];
                    tileMoveSteps = 0;
                }
            }

            else if(LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "▲") && 
            LineOfTiles[i+1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "▲")) 
            {
                // Merge case: destination and source both hold 1 and both tags allow up; the
                // destination becomes 2.
                MergeTileFromTo(LineOfTiles, i + 1, i);
                UpdateStartEndPositionOfUpMoveColumn(LineOfTiles, index, i, tileMoveSteps);
                moveMade = true;
                tileMoveSteps ++;
                // Both branches leave cache[i] holding the object that slid in; the object already
                // at i is later recycled by the merge coroutine when the two overlap.
                if (tileMoveSteps == 1)
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i, index];
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i + tileMoveSteps, index];
                }
                else 
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i + tileMoveSteps, index];
                }
                tileMoveSteps = 0;
            }

            else
            {
                // Nothing moves at this pair, so a movable tile keeps its own object in the cache.
                if(TileNumberIsMovable(LineOfTiles, i))
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i, index];
                }
                
                // The loop stops one cell before the end, so the last pair also files the bottom
                // cell's object.
                if(i == LineOfTiles.Length-2 && TileNumberIsMovable(LineOfTiles, i+1))
                {
                    cacheAllMovableTileObjects[i+1, index] = allMovableTileObjects[i+1, index];
                }
            }
        }
    }

    /// <summary>
    /// Left-move version of the up scan: walks (i, i + 1) from column 0, uses -7 as the accepted
    /// one-way destination and "◄" as the direction, and files objects by [row index, destination
    /// column].
    /// </summary>
    void MakeRowMoveLeft(Tile[] LineOfTiles, int index)
    {
        int tileMoveSteps = 0;
        for(int i=0; i<LineOfTiles.Length-1; i++)
        {
            if(TileOrOneWayTileIsReplaceable(LineOfTiles, i, -7) && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "◄"))
            {
                MoveTileFromTo(LineOfTiles, i + 1, i);
                UpdateStartEndPositionOfLeftMoveRow(LineOfTiles, index, i, tileMoveSteps);
                moveMade = true;
                tileMoveSteps ++;
                if(i == 0)
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i + tileMoveSteps];
                    tileMoveSteps = 0;    
                }
                else
                {
                    if(TileOrOneWayTileIsReplaceable(LineOfTiles, i-1, -7) || (LineOfTiles[i-1].Number == 1 && LineOfTiles[i].Number == 1))
                    {
                        if(LineOfTiles[i].tag != "Static Tile" && TileTagIfHaveOneWayIsThat(LineOfTiles, i-1, "◄"))
                        {
                            i -= 2;
                            continue;
                        }
                    }
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i + tileMoveSteps];
                    tileMoveSteps = 0;
                }
            }

            else if(LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "◄") && 
            LineOfTiles[i + 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "◄"))
            {
                MergeTileFromTo(LineOfTiles, i + 1, i);
                UpdateStartEndPositionOfLeftMoveRow(LineOfTiles, index, i, tileMoveSteps);
                moveMade = true;
                tileMoveSteps ++;
                if (tileMoveSteps == 1)
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i];
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i + tileMoveSteps];
                }
                else 
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i + tileMoveSteps];
                }
                tileMoveSteps = 0;
            }
            
            else
            {
                if(TileNumberIsMovable(LineOfTiles, i))
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i];
                }
                
                if(i == LineOfTiles.Length-2 && TileNumberIsMovable(LineOfTiles, i+1))
                {
                    cacheAllMovableTileObjects[index, i+1] = allMovableTileObjects[index, i+1];
                }
            }
        }
    }

    /// <summary>
    /// Down-move version: walks pairs (i - 1, i) from the bottom row upward, uses -6 and "▼", and
    /// steps i forward by 2 to keep sliding a tile further down.
    /// </summary>
    void MakeColumnMoveDown(Tile[] LineOfTiles, int index)
    {
        int tileMoveSteps = 0;
        for(int i=LineOfTiles.Length-1; i>0; i--)
        {
            if(TileOrOneWayTileIsReplaceable(LineOfTiles, i, -6) && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "▼"))
            {
                MoveTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfDownMoveColumn(LineOfTiles, index, i, tileMoveSteps);
                moveMade = true;
                tileMoveSteps ++;
                if(i == LineOfTiles.Length-1)
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i - tileMoveSteps, index];
                    tileMoveSteps = 0;    
                }
                else
                {
                    if(TileOrOneWayTileIsReplaceable(LineOfTiles, i+1, -6) || (LineOfTiles[i+1].Number == 1 && LineOfTiles[i].Number == 1))
                    {
                        if(LineOfTiles[i].tag != "Static Tile" && TileTagIfHaveOneWayIsThat(LineOfTiles, i+1, "▼"))
                        {
                            i += 2;
                            continue;
                        }
                    }
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i - tileMoveSteps, index];
                    tileMoveSteps = 0;
                }
            }

            else if(LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "▼") && LineOfTiles[i-1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "▼"))
            {
                MergeTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfDownMoveColumn(LineOfTiles, index, i, tileMoveSteps);
                moveMade = true;
                tileMoveSteps ++;
                if (tileMoveSteps == 1)
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i, index];
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i - tileMoveSteps, index];
                }
                else 
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i - tileMoveSteps, index];
                }
                tileMoveSteps = 0;
            }

            else
            {
                if(TileNumberIsMovable(LineOfTiles, i))
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i, index];
                }
                // The loop stops at i = 1, so the top cell's object is filed here.
                if(i == 1 && TileNumberIsMovable(LineOfTiles, i-1))
                {
                    cacheAllMovableTileObjects[i-1, index] = allMovableTileObjects[i-1, index];
                }
            }
        }
    }

    /// <summary>
    /// Right-move version: walks from the last column leftward, uses -8 and "►", and files objects
    /// under [row index, destination column].
    /// </summary>
    void MakeRowMoveRight(Tile[] LineOfTiles, int index)
    {
        int tileMoveSteps = 0;
        for(int i=LineOfTiles.Length-1; i>0; i--)
        {
            if(TileOrOneWayTileIsReplaceable(LineOfTiles, i, -8) && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "►"))
            {
                MoveTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfRightMoveRow(LineOfTiles, index, i, tileMoveSteps);
                moveMade = true;
                tileMoveSteps ++;
                if(i == LineOfTiles.Length-1)
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i - tileMoveSteps];
                    tileMoveSteps = 0;    
                }
                else
                {
                    if(TileOrOneWayTileIsReplaceable(LineOfTiles, i+1, -8) || (LineOfTiles[i+1].Number == 1 && LineOfTiles[i].Number == 1))
                    {
                        if(LineOfTiles[i].tag != "Static Tile" && TileTagIfHaveOneWayIsThat(LineOfTiles, i+1, "►"))
                        {
                            i += 2;
                            continue;
                        }
                    }
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i - tileMoveSteps];
                    tileMoveSteps = 0;
                }
            }

            else if(LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "►") && LineOfTiles[i-1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "►"))
            {
                MergeTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfRightMoveRow(LineOfTiles, index, i, tileMoveSteps);
                moveMade = true;
                tileMoveSteps ++;
                if (tileMoveSteps == 1)
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i];
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i - tileMoveSteps];
                }
                else 
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i - tileMoveSteps];
                }
                tileMoveSteps = 0;
            }

            else
            {
                if(TileNumberIsMovable(LineOfTiles, i))
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i];
                }
                if(i == 1 && TileNumberIsMovable(LineOfTiles, i-1))
                {
                    cacheAllMovableTileObjects[index, i-1] = allMovableTileObjects[index, i-1];
                }
            }
        }
    }

    /// <summary>
    /// After the slide, two objects in one column closer than distBetweenStartAndTarget came from a
    /// merge. The one at the lower index (the cell that was merged into) is pooled, and the other
    /// plays Merge and takes the visuals of the cell under it that now holds 2.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveUpCoroutine(int index)
    {
        for (int i = 0; i < 6; i++)
        {
            if (allMovableTileObjects[i, index] != null)
            {
                for (int j = i + 1; j < 6; j++)
                {
                    if (allMovableTileObjects[i, index] != null && allMovableTileObjects[j, index] != null)
                    {
                        Vector3 deltadist = allMovableTileObjects[i, index].transform.position - allMovableTileObjects[j, index].transform.position;
                        if (deltadist.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[i, index]);
                            allMovableTileObjects[i, index] = null;
                            // The counter rises before the first yield, so MoveCoroutine's join
                            // already sees it.
                            tileMergeAnimationCoroutineRunningCount++;
                            var anim = allMovableTileObjects[j, index].GetComponent<Animator>();
                            anim.Play("Merge");
                            AudioManager.Instance.PlaySound("Merge");
                            // One frame passes so the Merge state is active before its end is
                            // awaited.
                            yield return null;
                            for (int m = 0; m < 6; m ++)
                            {
                                if (allTiles[m, index].Number == 2)
                                {
                                    if((allTiles[m, index].transform.position - allMovableTileObjects[j, index].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[j, index], allTiles, m, index);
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
    /// Down version: scans from row 5 upward and pools the lower object of an overlapping pair,
    /// since that cell was the merge destination.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveDownCoroutine(int index)
    {
        for (int i = 5; i >= 0; i--)
        {
            if (allMovableTileObjects[i, index] != null)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (allMovableTileObjects[i, index] != null && allMovableTileObjects[j, index] != null)
                    {
                        Vector3 deltadist = allMovableTileObjects[i, index].transform.position - allMovableTileObjects[j, index].transform.position;
                        if (deltadist.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[i, index]);
                            allMovableTileObjects[i, index] = null;
                            tileMergeAnimationCoroutineRunningCount++;
                            var anim = allMovableTileObjects[j, index].GetComponent<Animator>();
                            anim.Play("Merge");
                            AudioManager.Instance.PlaySound("Merge");
                            yield return null;
                            for (int k = 0; k < 6; k ++)
                            {
                                if (allTiles[k, index].Number == 2)
                                {
                                    if((allTiles[k, index].transform.position - allMovableTileObjects[j, index].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[j, index], allTiles, k, index);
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
    /// Left version working on a row: pools the object at the lower column index and keeps the one
    /// that slid in.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveLeftCoroutine(int index)
    {
        for (int i = 0; i < 6; i++)
        {
            if (allMovableTileObjects[index, i] != null)
            {
                for (int j = i + 1; j < 6; j++)
                {
                    if (allMovableTileObjects[index, i] != null && allMovableTileObjects[index, j] != null)
                    {
                        Vector3 deltadist = allMovableTileObjects[index, i].transform.position - allMovableTileObjects[index, j].transform.position;
                        if (deltadist.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[index, i]);
                            allMovableTileObjects[index, i] = null;
                            tileMergeAnimationCoroutineRunningCount++;
                            var anim = allMovableTileObjects[index, j].GetComponent<Animator>();
                            anim.Play("Merge");
                            AudioManager.Instance.PlaySound("Merge");
                            yield return null;
                            for (int m = 0; m < 6; m ++)
                            {
                                if (allTiles[index, m].Number == 2)
                                {
                                    if((allTiles[index, m].transform.position - allMovableTileObjects[index, j].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[index, j], allTiles, index, m);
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
    /// Right version: scans from column 5 leftward and pools the object at the higher column index.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveRightCoroutine(int index)
    {
        for (int i = 5; i >= 0; i--)
        {
            if (allMovableTileObjects[index, i] != null)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (allMovableTileObjects[index, i] != null && allMovableTileObjects[index, j] != null)
                    {
                        Vector3 deltadist = allMovableTileObjects[index, i].transform.position - allMovableTileObjects[index, j].transform.position;
                        if (deltadist.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[index, i]);
                            allMovableTileObjects[index, i] = null;
                            tileMergeAnimationCoroutineRunningCount++;
                            var anim = allMovableTileObjects[index, j].GetComponent<Animator>();
                            anim.Play("Merge");
                            AudioManager.Instance.PlaySound("Merge");
                            yield return null;
                            for (int k = 0; k < 6; k ++)
                            {
                                if (allTiles[index, k].Number == 2)
                                {
                                    if((allTiles[index, k].transform.position - allMovableTileObjects[index, j].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[index, j], allTiles, index, k);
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
    /// Tests the cells before and after i (above and below in a column, left and right in a row):
    /// true when the earlier one holds 2 and the later one holds 1.
    /// </summary>
    bool LeftHandIsGreaterThanRightHand(Tile[] LineOfTiles, int i)
    {
        return LineOfTiles[i - 1].Number == 2 && LineOfTiles[i + 1].Number == 1 ? true : false;
    }

    /// <summary>
    /// True when the earlier neighbour holds 1 and the later one holds 2.
    /// </summary>
    bool LeftHandIsLessThanRightHand(Tile[] LineOfTiles, int i)
    {
        return LineOfTiles[i - 1].Number == 1 && LineOfTiles[i + 1].Number == 2 ? true : false;
    }

    /// <summary>
    /// True when both neighbours hold 1, or both hold 2.
    /// </summary>
    bool LeftHandIsEqualToRightHand(Tile[] LineOfTiles, int i)
    {
        return LineOfTiles[i - 1].Number == 1 && LineOfTiles[i + 1].Number == 1 || 
                LineOfTiles[i - 1].Number == 2 && LineOfTiles[i + 1].Number == 2? true : false;
    }

    void AddMatchedTileToList(Tile[] LineOfTiles, int i)
    {
        matchedTiles.Add(LineOfTiles[i - 1]);
        matchedTiles.Add(LineOfTiles[i]);
        matchedTiles.Add(LineOfTiles[i + 1]);
    }

    /// <summary>
    /// Only interior cells 1 to 4 are tested, since each test needs both neighbours. Example: a
    /// column holding 1, -1, 2 in rows 2 to 4 adds those three cells as a triple.
    /// </summary>
    void CheckColTileRelevance(Tile[] LineOfTiles)
    {
        for (int i = 1; i < LineOfTiles.Length - 1; i++)
        {
            if (LineOfTiles[i].Number == -1 && LeftHandIsLessThanRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
            if (LineOfTiles[i].Number == -2 && LeftHandIsGreaterThanRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
            if (LineOfTiles[i].Number == -11 && LeftHandIsEqualToRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
        }
    }

    /// <summary>
    /// Rows use -3, -4 and -12 for the same three neighbour tests that columns run with -1, -2 and
    /// -11.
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

    /// <summary>
    /// The grid is square, so rows.Count also bounds the column index.
    /// </summary>
    void Eliminate()
    {   
        for (int i = 0; i < rows.Count; i++)
        {
            CheckColTileRelevance(columns[i]);
            CheckRowTileRelevance(rows[i]);
        }

        if (WereTilesMatch)
        {   
            State = GameState.Eliminating;

            AudioManager.Instance.PlaySound("Eliminate");

            // Removes later duplicates and keeps the first copy; a cell in both a vertical and a
            // horizontal triple would otherwise be listed twice.
            for (int i = 0; i < matchedTiles.Count; i ++)
            {
                for (int j = matchedTiles.Count - 1; j > i; j --)
                {
                    if (matchedTiles[i] == matchedTiles[j])
                    {
                        matchedTiles.RemoveAt(j);
                    }
                }
            }

            // Each matched cell is emptied and removed from the list, so the list is empty for the
            // next move.
            for (int i = matchedTiles.Count - 1; i >= 0; i --)
            {
                matchedTiles[i].Number = 0;
                matchedTiles.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Moves the object that started at [i, j] toward its end cell by a Lerp whose fraction grows
    /// each frame. With moveFraction 0.2 it covers 20%, 21%, 22% ... of the remaining gap until it
    /// is close enough to snap. Then it takes the visuals of the cell it landed on.
    /// </summary>
    IEnumerator TileMoveAnimationCoroutine(int i, int j)
    {
        if (endPosition[i, j] != null)
        {
            float speedCorrectionFactor = 0;
            tileMoveAnimationCoroutineRunningCount ++;
            while ((allMovableTileObjects[i, j].transform.position - endPosition[i, j].position).magnitude > distBetweenStartAndTarget)
            {   
                float deltaDistance = (allMovableTileObjects[i, j].transform.position - endPosition[i, j].position).magnitude;
                allMovableTileObjects[i, j].transform.position = Vector2.Lerp(allMovableTileObjects[i, j].transform.position, endPosition[i, j].position, moveFraction + speedCorrectionFactor);
                speedCorrectionFactor += 0.01f;
                if (deltaDistance < distBetweenStartAndTarget)
                {
                    allMovableTileObjects[i, j].transform.position = endPosition[i, j].position;
                }
                else
                {
                    yield return null;
                }
            }
            allMovableTileObjects[i, j].transform.position = endPosition[i, j].position;
            for (int x = 0; x < 6; x ++)
            {
                for (int y = 0; y < 6; y ++)
                {
                    // Finds the cell whose position is within 0.1 of the landed object and copies
                    // that cell's images onto it.
                    if ((allTiles[x, y].transform.position - allMovableTileObjects[i, j].transform.position).magnitude < 0.1f)
                    {
                        UpdateTileObject(allMovableTileObjects[i, j], allTiles, x, y);
                    }
                }
            }
            tileMoveAnimationCoroutineRunningCount --;
        }
    }

    IEnumerator EliminateAndDestroyObjectCoroutine(int i, int j)
    {
        if (allMovableTileObjects[i, j] != null)
        {
            // Recycles objects whose cell is now empty (eliminated) or holds -5 to -9.
            if (allTiles[i, j].Number == 0 || (allTiles[i, j].Number <= -5 && allTiles[i, j].Number >= -9))
            {
                eliminateAndDestroyObjectCoroutineCount ++;
                var anim = allMovableTileObjects[i, j].GetComponent<Animator>();
                // Staggers the fade by the row/column gap: cell (1, 4) waits 3 * 2 / 20 = 0.3 s,
                // while cells with equal row and column start at once.
                yield return new WaitForSeconds(System.Math.Abs(i - j) * 2 / 20f);
                anim.Play("Eliminate");
                // Waits until the Eliminate animation reaches its Empty state, then resets to Idle
                // before pooling.
                while (!anim.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
                {
                    yield return null;
                }
                anim.Play("Idle");
                TileObjectPool.instance.BackToPool(allMovableTileObjects[i, j]);
                allMovableTileObjects[i, j] = null;
                eliminateAndDestroyObjectCoroutineCount --;
            }
        }
    }

    /// <summary>
    /// For cells tagged with an arrow whose Number differs from that arrow's own value (-5 to -8),
    /// plays the matching one-way animation on the movable object at that cell.
    /// </summary>
    void PlayStateMarkAnimationOnOneWayTile()
    {
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < columns.Count; j++)
            {
                switch (allTiles[i, j].tag)
                {
                    case "▲":
                        if (allTiles[i, j].Number != -5)
                        {
                            allMovableTileObjects[i, j].GetComponent<Animator>().Play("OneWayUp");
                        }
                        break;
                    case "▼":
                        if (allTiles[i, j].Number != -6)
                        {
                            allMovableTileObjects[i, j].GetComponent<Animator>().Play("OneWayDown");
                        }
                        break;
                    case "◄":
                        if (allTiles[i, j].Number != -7)
                        {
                            allMovableTileObjects[i, j].GetComponent<Animator>().Play("OneWayLeft");
                        }
                        break;
                    case "►":
                        if (allTiles[i, j].Number != -8)
                        {
                            allMovableTileObjects[i, j].GetComponent<Animator>().Play("OneWayRight");
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Counts cells with movable numbers; zero means the board is solved.
    /// </summary>
    bool MovableTileIsZero()
    {
        MovableTileCount = 0;
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < columns.Count; j++)
            {
                if (TileNumberIsMovable(allTiles, i, j))
                {
                    MovableTileCount++;
                }
            }

        }

        if (MovableTileCount == 0)
        {
            return true;
        }
        return false;
    }

    IEnumerator FinishLevelCoroutine()
    {
        // Best steps are updated when this run used fewer steps or none are stored yet (0).
        if (StepCounter.Instance.StepCount < PlayerPrefs.GetInt(levelBestStepsKey) || PlayerPrefs.GetInt(levelBestStepsKey) == 0)
        {
            BestStepCounter.Instance.BestStepCount = StepCounter.Instance.StepCount;
            PlayerPrefs.SetInt(levelBestStepsKey, StepCounter.Instance.StepCount);
        }
        AnalyzePlayerTracks();

        if (PlayerPrefs.GetInt("Level_" + Level.level.Id + "_Clear") == 0)
        {
            FirstTimeClear = true;
            AnalyticsEvent.LevelComplete(Level.level.Id);
            PlayerPrefs.SetInt("Level_" + Level.level.Id + "_Clear", 1);
        }
        else
        {
            FirstTimeClear = false;
        }

        if (PlayerPrefs.GetInt("Level_" + Level.level.Id + "_Goal") == 0)
        {
            // The goal is reached by finishing in exactly the challenge step count; it is recorded
            // once and reported once.
            if (StepCounter.Instance.StepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
            {
                FirstTimeAchieveGoal = true;
                Analytics.CustomEvent("achieve_goal", new Dictionary<string, object>
                {
                    { "level_index", currentLevel }
                });
                PlayerPrefs.SetInt("Level_" + Level.level.Id + "_Goal", 1);
            }
        }
        else
        {
            FirstTimeAchieveGoal = false;
        }

        if (UnlockHintStep.Instance.UnlockHintStepCount == 0)
        {
            ChangeButtonColorAndEnabled(runButtonObject, disableColor, false);
        }
        else
        {
            ChangeButtonColorAndEnabled(runButtonObject, enableRunButtonColor, true);
        }

        if (UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
        {
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);
        }
        else
        {
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, enableHintNextStepButtonColor, true);
        }

        // Progress advances by one only when the cleared level equals the stored progress level,
        // and only below 100: progress 7 and clearing level 7 stores 8, while clearing level 5
        // leaves it alone.
        if (PlayerPrefs.GetInt("CurrentProgressLevel", 1) == Level.level.Id && PlayerPrefs.GetInt("CurrentProgressLevel") < 100)
        {
            PlayerPrefs.SetInt("CurrentProgressLevel", Level.level.Id + 1);
        }

        yield return new WaitForSeconds(waitBeforePopUpClearPanel);
        State = GameState.Clear;
        AudioManager.Instance.PlaySound("Clear");
        if (Level.level.Id < 100)
        {
            nextLevelButton.SetActive(true);
            ChangeButtonColorAndEnabled(nextLevelButtonObjectOnPopUI, enableNextLevelButtonOnPopUI_Color, true);
        }
        else
        {
            ChangeButtonColorAndEnabled(nextLevelButtonObjectOnPopUI, disableColor, false);
        }

        // Pop-up buttons stay disabled until ShowClearPanelCoroutine finishes its sequence.
        EnablePopUpUI_Button(false);
        StartCoroutine(BlurCanvasCoroutine());
        StartCoroutine(ShowClearPanelCoroutine());
    }
    /// <summary>
    /// Counts, for each stored path, how many leading letters match tracks, stopping at the first
    /// difference. Example: tracks "UDLL" against path "UDRL" gives 2. When the best count beats
    /// the unlocked count, it becomes the new unlocked count and its path is chosen.
    /// </summary>
    void AnalyzePlayerTracks()
    {
        int[] count = new int[Level.level.stepPath.Length];

        for (int i = 0; i < Level.level.stepPath.Length; i ++)
        {
            for (int j = 0; j < Level.level.stepCounts; j ++)
            {
                if (tracks[j].Equals(Level.level.stepPath[i][j]))
                {
                    count[i] ++;
                }
                else
                {
                    break;
                }
            }
        }

        UpdateUnlockHintStepCount = false;

        if (count.Max() > UnlockHintStep.Instance.UnlockHintStepCount)
        {
            mostMatchedChallengeSteps = count.Max();
            PlayerPrefs.SetInt(mostMatchedChallengeStepsKey, mostMatchedChallengeSteps);
            // IndexOf returns the first path with the best count, so ties go to the lowest index;
            // counts {2, 4, 4} choose index 1.
            mostMatchedChallengePathIndex = System.Array.IndexOf(count, mostMatchedChallengeSteps);
            PlayerPrefs.SetInt(mostMatchedChallengePathIndexKey, mostMatchedChallengePathIndex);
            UnlockHintStep.Instance.UnlockHintStepCount = count.Max();
            PlayerPrefs.SetInt(levelUnlockHintStepsKey, UnlockHintStep.Instance.UnlockHintStepCount);
            UpdateUnlockHintStepCount = true;
        }
    }

    /// <summary>
    /// Maps a path letter to a move; any other character is ignored.
    /// </summary>
    void GoMoveDriection(char moveDirection)
    {
        switch(moveDirection)
        {
            case 'U' :
                Move(MoveDriection.Up);
                break;
            case 'D' :
                Move(MoveDriection.Down);
                break;
            case 'L' :
                Move(MoveDriection.Left);
                break;
            case 'R' :
                Move(MoveDriection.Right);
                break;
            default : 
                break;
        }
    }

    /// <summary>
    /// Replays steps start to start + steps - 1 of the chosen path with swiping and buttons
    /// blocked. Before each step it waits for Playing, so a restart or the previous move has
    /// finished.
    /// </summary>
    IEnumerator RunUnlockedStepsCoroutine(bool restart, int start, int steps)
    {
        ChangeButtonGroupEnabled(false);
        PublicInfo.DisableSwipeTiles = true;

        if (restart)
        {
            // StartCoroutine runs generation synchronously until its first yield, so State is
            // already Generating when the loop below checks it.
            RestartButtonHandler();
        }
        
        for (int i = start; i < start + steps; i ++)
        {
            while (State != GameState.Playing)
            {
                yield return null;
            }
            yield return new WaitForSeconds(intervalTimeInAutoPlay);
            GoMoveDriection(Level.level.stepPath[mostMatchedChallengePathIndex][i]);
        }

        // The last replayed move may end the level, so Clear also ends this wait.
        while (State != GameState.Playing && State != GameState.Clear)
        {
            yield return null;
        }

        PublicInfo.DisableSwipeTiles = false;
        ChangeButtonGroupEnabled(true);

        // Restoring the group enabled the hint button, so it is greyed again when every challenge
        // step is unlocked.
        if(UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
        {
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);
        }
    }
}
