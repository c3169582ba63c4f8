// The four scenes, as the Unity player would load them from their scene files: the objects that
// the scripts look up, their Inspector values, the animators' controller and first states, blank
// placeholder art, the Lean phrases, and each button wired to its handler.
using System.Linq;
using Lean.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Register fills the animator state table shared by every animator and the localized phrases, then
/// names one builder per scene; each builder creates that scene's objects, sets their Inspector
/// fields and wires button listeners, mostly through the small helpers at the end.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// BuildCover turns each name into a Sound whose clip has the same name, and
    /// AudioManager.PlaySound later finds sounds by exactly these names.
    /// </summary>
    private static readonly string[] soundNames = { "Click", "Theme", "Move", "Merge", "Eliminate", "Unlock", "Achieve1", "Achieve2", "AllComplete", "Clear" };

    /// <summary>
    /// Which state follows which when its clip ends, for every animator of the game.
    /// </summary>
    private static RuntimeAnimatorController controller = new RuntimeAnimatorController();

    /// <summary>
    /// ConsolePlayer's constructor calls this before Boot loads Cover, so the state table, the
    /// phrases and the builders all exist before any scene is built.
    /// </summary>
    public static void Register()
    {
        // Entrance animations settle in Idle and exit animations in OutIdle, the same OutIdle that
        // hidden panels are given as their first state below.
        foreach (string state in new[] { "SwipeInFromRight", "SwipeInFromLeft", "SwipeInFromBottom", "SwipeInFromTop", "Appear", "CenterToTop", "MoveUp", "FadeIn", "Merge" })
        {
            controller.next[state] = "Idle";
        }
        foreach (string state in new[] { "SwipeOutToRight", "SwipeOutToLeft", "Disappear" })
        {
            controller.next[state] = "OutIdle";
        }
        // These four states rest in a state of their own; a state with no entry, such as Idle,
        // ImageIdle or OutIdle, has no follower in this table.
        controller.next["CenterFadeIn"] = "Center";
        controller.next["MoveDown"] = "Down";
        controller.next["FadeOut"] = "Disappeared";
        controller.next["Eliminate"] = "Empty";

        // The texts are format strings: {0}, and {1} in UnlockedStepsText, are filled by
        // string.Format, as BestStepCounter does with BestStepsText; a name not added here gives
        // null from GetTranslationText.
        Phrase("PlayerHintPointsText", "Hint points: {0}", "提示点数：{0}");
        Phrase("ReceiveMessageText", "You received {0} hint points", "获得 {0} 提示点数");
        Phrase("ThisTurnSteps", "Steps: {0}", "步数：{0}");
        Phrase("UnlockedStepsText", "Unlocked steps: {0}/{1}", "已解锁步数：{0}/{1}");
        Phrase("LevelTitleText", "Level {0}", "第 {0} 关");
        Phrase("ChallengeSteps", "Challenge: {0} steps", "挑战：{0} 步");
        Phrase("BestStepsText", "Best: {0} steps", "最佳：{0} 步");

        // These names are the ones passed to Engine.LoadScene, as ConsolePlayer.Boot does with
        // Cover.
        Engine.RegisterScene("Cover", BuildCover);
        Engine.RegisterScene("LevelList", BuildLevelList);
        Engine.RegisterScene("Main", BuildMain);
        Engine.RegisterScene("Tutorial", BuildTutorial);
    }

    /// <summary>
    /// Both languages store the text under the same phrase name, so changing
    /// LeanLocalization.CurrentLanguage changes the text without changing the lookup.
    /// </summary>
    private static void Phrase(string name, string english, string chinese)
    {
        LeanLocalization.AddPhrase("English", name, english);
        LeanLocalization.AddPhrase("Chinese", name, chinese);
    }

    private static void BuildCover()
    {
        // The cover's panel starts already in Idle, while Main and Tutorial start in
        // SwipeInFromRight and reach Idle through the controller.
        LoadOnClick loader = Common("Idle");

        CoverManager cover = new GameObject("CoverManager").AddComponent<CoverManager>();
        cover.waitBeforeSwipeTitleIn = 0.1f;
        cover.waitBeforeGenerateTile = 0.1f;
        cover.waitBetweenGenerateTile = 0.02f;
        cover.waitAfterGenerateTile = 0.1f;
        cover.moveFraction = 0.3f;
        cover.distBetweenStartAndTarget = 1f;
        cover.intervalTimeInAutoPlay = 0.1f;
        cover.waitAfterElimination = 0.1f;
        cover.waitForUpdateHintPoint = 0.1f;

        // Six tiles in row 0 with no parent; MakeTile puts them at y 1500 and x from 100 to 850,
        // and ConsolePlayer.Screen prints them as a single board line.
        for (int col = 0; col < 6; col++)
        {
            MakeTile(0, col, null);
        }
        Board();

        SoundButtonSprite soundButtonSprite = new GameObject("SoundButtonSprite").AddComponent<SoundButtonSprite>();
        soundButtonSprite.unmuteSprite = new Sprite { name = "Unmute" };
        soundButtonSprite.muteSprite = new Sprite { name = "Mute" };

        Animated("TitleText", "Idle");
        // This object carries both an Animator and a Text under one name.
        Animated("ClearChallengeTotalRatioText", "Idle").gameObject.AddComponent<Text>();
        MakeText("CurrentProgressLevelText");
        Animated("MainPanel", "Idle");
        Animated("CreditsPanel", "OutIdle");
        Animated("WallColorPanel", "OutIdle");
        // The cover's store buttons call CoverManager's handlers; BuildMain passes GameManager's
        // handlers to the same layout.
        Store(cover.CloseStorePanelButtonHandler, cover.WatchRewardedAdButtonHandler, cover.BuyHintPointsButtonHandler);

        // These object names are what the console's click command matches, and it only finds
        // enabled buttons.
        Button("StoreButton", cover.PopUpStorePanelButtonHandler);
        Button("SoundButton", cover.SwitchAudioListenerButtonHandler);
        Button("LanguageButton", cover.SwicthLanguageButtonHandler);
        Button("WallColorButton", cover.SwitchToWallColorPanelButtonHandler);
        Button("WallColorBackButton", cover.SwitchWallColorToMainPanelButtonHandler);
        Button("CreditsButton", cover.SwitchToCreditsPanelButtonHandler);
        Button("CreditsBackButton", cover.SwitchCreditsToMainPanelButtonHandler);
        Button("ContinueButton", loader.LoadCurrentLevelScene);
        Button("LevelListButton", loader.LoadLevelListScene);
        Button("TutorialButton", loader.LoadTutorialScene);

        // AudioManager, IAPManager and AdManager keep their first instance across scenes; when the
        // cover is built again, the new copies find Instance already set and destroy themselves in
        // Awake.
        AudioManager audioManager = new GameObject("AudioManager").AddComponent<AudioManager>();
        // Every sound gets a clip of its own name, pitch and volume 1, and only Theme loops.
        audioManager.sounds = soundNames.Select(n => new Sound { name = n, clip = new AudioClip { name = n }, pitch = 1, volume = 1, loop = n == "Theme" }).ToArray();
        new GameObject("IAPManager").AddComponent<IAPManager>();
        new GameObject("AdManager").AddComponent<AdManager>();
        new GameObject("ShowFPS").AddComponent<ShowFPS>();
    }

    private static void BuildLevelList()
    {
        LoadOnClick loader = Common("Idle");
        LevelListManager manager = new GameObject("LevelListManager").AddComponent<LevelListManager>();
        Button("BackButton", loader.LoadCoverScene);
        new GameObject("RegularButtonPosition");
        new GameObject("LevelScroll").AddComponent<ScrollRect>();

        // RateGame sits on the panel object itself, beside the Animator that starts it hidden in
        // OutIdle.
        RateGame rateGame = Animated("RateGamePanel", "OutIdle").gameObject.AddComponent<RateGame>();
        // Button returns the button so that a second listener can follow: a click runs
        // RateButtonHandler, then CloseRateGamePanelButtonHandler, in the order they were added.
        Button("RateButton", rateGame.RateButtonHandler).onClick.AddListener(manager.CloseRateGamePanelButtonHandler);
        Button("NoButton", rateGame.NoButtonHandler).onClick.AddListener(manager.CloseRateGamePanelButtonHandler);

        // Level1 to Level100, each with a LevelButton and three children: Text holding its number,
        // ClearMark and GoalMark; ConsolePlayer shows them on its levels line and leaves them out
        // of its buttons line.
        for (int level = 1; level <= 100; level++)
        {
            // No listener yet; the one added below needs the button variable to exist for its
            // lambda.
            Button button = Button("Level" + level, null);
            button.gameObject.AddComponent<LevelButton>();
            MakeText("Text", button.transform).text = level.ToString();
            new GameObject("ClearMark").AddComponent<Image>().transform.SetParent(button.transform, false);
            new GameObject("GoalMark").AddComponent<Image>().transform.SetParent(button.transform, false);
            // button is declared inside the loop, so each lambda captures its own; clicking
            // Level37 passes Level37's button to LoadLevelScene.
            button.onClick.AddListener(() => loader.LoadLevelScene(button));
        }
    }

    private static void BuildMain()
    {
        LoadOnClick loader = Common("SwipeInFromRight");

        GameManager game = new GameObject("GameManager").AddComponent<GameManager>();
        game.waitBeforeGenerate = 0.2f;
        game.waitBetweenGenerateTile = 0.02f;
        game.waitAfterGenerate = 0.1f;
        game.moveFraction = 0.3f;
        game.distBetweenStartAndTarget = 1f;
        game.waitBeforePopUpClearPanel = 0.2f;
        game.waitBeforeShowUI = 0.1f;
        game.intervalTimeInAutoPlay = 0.1f;
        game.waitForUpdateHintPoint = 0.1f;
        new GameObject("InputManager").AddComponent<InputManager>();

        // Board holds Row0 to Row5, each with a HorizontalLayoutGroup and six tiles, so the
        // hierarchy and the positions form the same 6 by 6 grid.
        GameObject board = new GameObject("Board");
        board.AddComponent<CanvasGroup>();
        board.AddComponent<VerticalLayoutGroup>();
        board.AddComponent<AspectRatioFitter>();
        for (int row = 0; row < 6; row++)
        {
            GameObject line = new GameObject("Row" + row);
            line.AddComponent<HorizontalLayoutGroup>();
            line.transform.SetParent(board.transform, false);
            for (int col = 0; col < 6; col++)
            {
                // Row 2, column 3 lands at (550, 1200): 100 + 150 × 3 and 1500 − 150 × 2.
                MakeTile(row, col, line.transform);
            }
        }
        Board();

        // Texts gives each counter a pair: index 0 the bare number, index 1 the sentence, the
        // order that BestStepCounter's setter writes them in.
        new GameObject("StepCounter").AddComponent<StepCounter>().StepCountText = Texts("StepCountText");
        new GameObject("BestStepCounter").AddComponent<BestStepCounter>().BestStepCountText = Texts("BestStepCountText");
        new GameObject("ChallengeStepCounter").AddComponent<ChallengeStepCounter>().ChallengeStepCountText = Texts("ChallengeStepCountText");
        new GameObject("LevelTitle").AddComponent<LevelTitle>().LevelTitleText = Texts("LevelTitleText");
        UnlockHintStep unlockHintStep = new GameObject("UnlockHintStep").AddComponent<UnlockHintStep>();
        // Unlike the Texts pairs, the second text here sits on UnlockedStepsText, which is also
        // animated and starts in ImageIdle.
        unlockHintStep.UnlockHintStepCountText = new[] { MakeText("UnlockHintStepText"), Animated("UnlockedStepsText", "ImageIdle").gameObject.AddComponent<Text>() };
        MakeText("HintPointsNumberText");

        Button("BackButton", loader.LoadLevelListScene);
        new GameObject("RegularButtonPosition");
        Button("PreviousLevelButton", game.PreviousLevelButtonHandler);
        Button("NextLevelButton", game.NextLevelButtonHandler);
        Button("RestartButton", game.RestartButtonHandler);
        Button("UndoButton", game.UndoButtonHandler);
        Button("HintNextStepButton", game.HintNextStepButtonHandler);
        Button("RunButton", game.RunUnlockedStepsButtonHandler);

        Animated("ClearPanel", "OutIdle");
        // The four result images start in ImageIdle, a state that has no entry in the controller.
        foreach (string image in new[] { "ClearFrameImage", "AchieveClearImage", "GoalFrameImage", "AchieveGoalImage" })
        {
            Animated(image, "ImageIdle");
        }
        Button("NextButtonOnPopUI", game.NextLevelButtonOnPopUI);
        Button("RunButtonOnPopUI", game.RunUnlockedStepsButtonOnPopUI);
        Button("RestartButtonOnPopUI", game.RestartButtonOnPopUI);
        Animated("AllLevelsClearPanel", "OutIdle");
        Button("CloseAllLevelsClearButton", game.CloseAllLevelsClearPanel);
        Animated("AllGoalsAchievePanel", "OutIdle");
        Button("CloseAllGoalsAchieveButton", game.CloseAllGoalsAchievePanel);
        Store(game.CloseStorePanelButtonHandler, game.WatchRewardedAdButtonHandler, game.BuyHintPointsButtonHandler);
    }

    private static void BuildTutorial()
    {
        LoadOnClick loader = Common("SwipeInFromRight");
        Button("BackButton", loader.LoadCoverScene);
    }

    /// <summary>
    /// What every scene holds: the canvases (the main one carries LoadOnClick), the camera with
    /// its blur, the air wall and the panel, whose animator starts in firstState.
    /// </summary>
    private static LoadOnClick Common(string firstState)
    {
        // LoadOnClick goes on this Canvas and is returned, so each builder can wire its buttons to
        // the load methods.
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        new GameObject("PopCanvas").AddComponent<Canvas>();
        new GameObject("MainCamera").AddComponent<BlurOptimized>();
        new GameObject("AirWallPanel").AddComponent<Image>();
        Animated("Panel", firstState);
        return canvas.AddComponent<LoadOnClick>();
    }

    /// <summary>
    /// The tile parents, the pool with its prefab (an Image, an Animator and MarkedCell/StateMark,
    /// no Tile) and the 14 tile styles.
    /// </summary>
    private static void Board()
    {
        new GameObject("FixedTileObjects");
        new GameObject("MovableTileObjects");
        // The prefab has an Image, an Animator starting in Idle and the MarkedCell/StateMark
        // children, but, unlike MakeTile's objects, no Tile component.
        GameObject prefab = new GameObject("TileObject");
        prefab.AddComponent<Image>();
        Animated(prefab, "Idle");
        Cell(prefab);
        Engine.MakeAsset(prefab);
        new GameObject("TileObjectPool").AddComponent<TileObjectPool>().prefab = prefab;

        TileStyleHolder holder = new GameObject("TileStyleHolder").AddComponent<TileStyleHolder>();
        // Fourteen styles: 1, 2 and -1 to -12. Each style's Mark is its number as text and its
        // sprites are named after it, so -3 gives Mark "-3", "Tile-3" and "Mark-3"; every tile is
        // white and every marked cell light grey.
        int[] numbers = { 1, 2, -1, -2, -3, -4, -5, -6, -7, -8, -9, -10, -11, -12 };
        holder.TileStyles = numbers.Select(n => new TileStyle
        {
            Number = n,
            Mark = n.ToString(),
            TileImageSprite = new Sprite { name = "Tile" + n },
            TileColor = new Color32(255, 255, 255, 255),
            MarkedCellImageSprite = new Sprite { name = "Mark" + n },
            MarkedCellColor = new Color32(200, 200, 200, 255)
        }).ToArray();
    }

    /// <summary>
    /// Tiles sit 150 units apart from (100, 1500), x growing with the column and y falling with the
    /// row; with a null parent the tile stays at the scene root.
    /// </summary>
    private static void MakeTile(int row, int col, Transform parent)
    {
        GameObject go = new GameObject("Tile");
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(100 + 150 * col, 1500 - 150 * row, 0);
        go.AddComponent<Image>();
        Animated(go, "Idle");
        Cell(go);
        // indRow and indCol are the coordinates that ConsolePlayer sorts by, row first, when it
        // prints the board.
        Tile tile = go.AddComponent<Tile>();
        tile.indRow = row;
        tile.indCol = col;
    }

    /// <summary>
    /// StateMark is nested under MarkedCell under the tile, the same shape on board tiles and on
    /// the pool prefab.
    /// </summary>
    private static void Cell(GameObject tile)
    {
        GameObject markedCell = new GameObject("MarkedCell");
        markedCell.AddComponent<Image>();
        markedCell.transform.SetParent(tile.transform, false);
        GameObject stateMark = new GameObject("StateMark");
        stateMark.AddComponent<Image>();
        stateMark.transform.SetParent(markedCell.transform, false);
    }

    /// <summary>
    /// The shop shared by the cover and the game: the store and receive panels start hidden in
    /// OutIdle, with their texts and buttons.
    /// </summary>
    private static void Store(UnityAction close, UnityAction watchAd, System.Action<int> buy)
    {
        Animated("StorePanel", "OutIdle");
        Animated("ReceivePanel", "OutIdle");
        MakeText("PlayerHintPointsText");
        MakeText("PriceOf20HintPointsText");
        MakeText("PriceOf50HintPointsText");
        MakeText("PriceOf100HintPointsText");
        MakeText("ReceiveMessageText");
        Button("CloseStoreButton", close);
        Button("WatchAdButton", watchAd);
        foreach (int points in new[] { 20, 50, 100 })
        {
            // Each iteration has its own points, so Buy20Button calls buy(20), Buy50Button buy(50)
            // and Buy100Button buy(100).
            Button("Buy" + points + "Button", () => buy(points));
        }
    }

    private static Animator Animated(string name, string firstState)
    {
        return Animated(new GameObject(name), firstState);
    }

    /// <summary>
    /// Every animator shares the one controller, so the state table filled in Register applies to
    /// all of them.
    /// </summary>
    private static Animator Animated(GameObject go, string firstState)
    {
        Animator animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        animator.Play(firstState);
        return animator;
    }

    /// <summary>
    /// Every button also gets an Image; with a null onClick it gets no listener, which the level
    /// buttons rely on.
    /// </summary>
    private static Button Button(string name, UnityAction onClick)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    private static Text MakeText(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        // With the default null parent the text stays at the scene root.
        go.transform.SetParent(parent, false);
        return go.AddComponent<Text>();
    }

    /// <summary>
    /// A counter's two texts: the bare number and its localized sentence.
    /// </summary>
    private static Text[] Texts(string name)
    {
        // Replace changes every "Text" in the name: StepCountText gives StepCountSentenceText, and
        // LevelTitleText gives LevelTitleSentenceText.
        return new[] { MakeText(name), MakeText(name.Replace("Text", "SentenceText")) };
    }
}
