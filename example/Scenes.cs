// The scenes, as Unity loads them: each builder creates and wires all the scene's objects (the
// director first), then the engine sends Awake and OnEnable in creation order. Buttons carry a
// caption; they are clicked through the public method they call (see the README).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.U2D;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// The same five names that Register binds to builders, in the same order.
    /// </summary>
    public static readonly string[] Names = { "Intro", "Game", "CharacterSelect", "Gacha", "Test" };

    public static void Register()
    {
        // Each name is bound to the builder below that creates that scene's objects;
        // Prefabs.Register runs after all five are bound.
        Host.RegisterScene("Intro", Intro);
        Host.RegisterScene("Game", Game);
        Host.RegisterScene("CharacterSelect", CharacterSelect);
        Host.RegisterScene("Gacha", Gacha);
        Host.RegisterScene("Test", Test);
        Prefabs.Register();
    }

    // The director (its InputBroadcaster comes with it), the cameras, the canvas and the message popup.
    private static T Director<T>(string canvasName, out Transform canvas) where T : SceneDirector
    {
        // Created before any other object, so by the creation-order rule its Awake and OnEnable
        // come first; the object is named after the type, e.g. "GameSceneDirector".
        var director = new GameObject(typeof(T).Name).AddComponent<T>();
        var mainCamera = Build.Object("Main Camera");
        // The tag lets Camera.main find this camera, and z = -10 puts it in front of 2D objects at
        // z = 0.
        mainCamera.tag = "MainCamera";
        mainCamera.transform.position = new Vector3(0, 0, -10);
        director.LinkedMainCamera = mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<AudioListener>();
        // The UI camera gets no position or tag.
        director.LinkedUICamera = Build.Object("UICamera").AddComponent<Camera>();

        var canvasObject = Build.UI(canvasName);
        // The canvas transform goes out to the calling builder, which hangs all of its UI under
        // it.
        canvasObject.AddComponent<Canvas>();
        canvas = canvasObject.transform;
        var popup = Build.UI("MessagePopup", canvas, false);
        // MessagePopup is created with new, not added as a component, and only holds references to
        // the pieces built under the popup object.
        director.Popup = new MessagePopup
        {
            RootObject = popup,
            MessageLabel = Build.Label("Message", popup.transform),
            ConfirmButtonObject = Build.Button("Confirm", popup.transform, "[OK]"),
            YesOrNoGroupObject = Build.UI("YesOrNo", popup.transform),
        };
        // Yes and No are not stored in MessagePopup; they hang under the YesOrNo group and are
        // reached by clicking the public method they call.
        Build.Button("Yes", director.Popup.YesOrNoGroupObject.transform, "[Yes]");
        Build.Button("No", director.Popup.YesOrNoGroupObject.transform, "[No]");
        return director;
    }

    private static void Intro()
    {
        var director = Director<IntroSceneDirector>("IntroUI_CANVAS", out var canvas);
        // Intro needs nothing beyond the common parts except this waiting label.
        director.LabelToWaiting = Build.Label("Waiting", canvas, "Signing in...");
    }

    private static void Game()
    {
        var director = Director<GameSceneDirector>("InGameUI_CANVAS", out var canvas);
        director.LevelRootObject = Build.Object("LevelRoot");
        var camera = director.LinkedMainCamera;
        // SpringCamera sits on the same object as the main camera, which PrintScreen also uses to
        // pick the nearby boxes.
        camera.gameObject.AddComponent<SpringCamera>();

        var river = Build.Object("PoisonRiver");
        // The river sits at y = -13 with an 8 by 8 trigger box.
        river.transform.position = new Vector3(0, -13f, 0);
        Build.Box(river, 8f, 8f, trigger: true);
        Build.Body(river, 0f);
        river.AddComponent<PoisonRiver>();

        Build.UI("PopupEffects", canvas);
        // InGameUI goes on the canvas object itself and receives each part built by the helpers
        // below; ReadyUI has to exist before the localizer entry at the end of this method reads
        // its StartToTouchLabel.
        var ui = canvas.gameObject.AddComponent<InGameUI>();
        director.GameUI = ui;
        ui.InGameHUD = Hud(canvas);
        ui.ReadyUI = ReadyUI(canvas);
        ui.GameOverUI = GameOverUI(canvas);
        ui.SettingPopup = SettingPopup(canvas);
        ui.LoadingScreen = Loading(canvas);
        ui.BonusCoinPopup = BonusCoinPopup(canvas);
        ui.ReviewPopupObject = Build.Button("ReviewPopup", canvas, "(review popup: rate this game?)", false);
        ui.EasterEggPageObject = Build.Button("EasterEggPage", canvas, "(easter egg page)", false);

        // The record line is a label that is given the main camera and the scene's Canvas
        // component.
        var bestRecordLine = Build.Label("BestRecordLine", canvas).gameObject.AddComponent<BestRecordLine>();
        bestRecordLine.LinkedWorldCamera = camera;
        bestRecordLine.LinkedCanvas = canvas.GetComponent<Canvas>();

        // The finger label sits under its own GuideFingerRoot, and its Animator is added before
        // GuideFinger.
        var finger = Build.Label("GuideFinger", Build.UI("GuideFingerRoot", canvas).transform, "(finger)").gameObject;
        finger.AddComponent<Animator>();
        finger.AddComponent<GuideFinger>();

        var localizer = Build.Object("UILabelLocalizer", canvas).AddComponent<UILabelLocalizer>();
        localizer.StringTableName = "UI";
        // Links the ready UI's start label to the key START_AFTER_TOUCH in the "UI" string table.
        localizer.LocalizeInfoList.Add(new UILabelLocalizer.LocalizeInfo { TargetLabel = ui.ReadyUI.StartToTouchLabel, StringKey = "START_AFTER_TOUCH" });
    }

    private static HUD Hud(Transform canvas)
    {
        var root = Build.UI("HUD", canvas).transform;
        var floorGroup = Build.UI("FloorGroup", root);
        var dim = Build.Picture("Dim", root);
        // A named sprite makes the dim show up in the screen command, which lists only images with
        // a sprite, as [Dim]; the title below is named the same way.
        dim.sprite = new Sprite { name = "Dim" };    // the full-screen dim (and the skill's blink)
        return new HUD
        {
            RootObject = root.gameObject,
            FloorGroupObject = floorGroup,
            Dim = dim,
            CoinSprite = Build.Picture("CoinIcon", root),
            CoinLabel = Build.Label("Coin", root),
            FloorLabel = Build.Label("Floor", floorGroup.transform),
            BestFloorLabel = Build.Label("BestFloor", root),
            AverageFloorLabel = Build.Label("AverageFloor", root),
            PauseButton = Build.Button("PauseButton", root, "[Pause]"),
            ResumeButton = Build.Button("ResumeButton", root, "[Resume]", false),
            NotifyingLabel = Build.Label("Notifying", root, "", false),
        };
    }

    private static GameReadyUI ReadyUI(Transform canvas)
    {
        var root = Build.UI("ReadyUI", canvas).transform;
        // Built before the title; the arrow picture hangs under this button.
        var easterEgg = Build.Button("EasterEggButton", root, "[Easter egg]", false);
        var title = Build.Picture("Title", root);
        title.sprite = new Sprite { name = "Title" };
        return new GameReadyUI
        {
            RootObject = root.gameObject,
            TitleImage = title,
            StartToTouchLabel = Build.Label("StartToTouch", root),
            CharacterButtonObject = Build.Button("CharacterButton", root, "[Characters]"),
            LeaderBoardButtonObject = Build.Button("LeaderBoardButton", root, "[Leaderboard]"),
            AchivementButtonObject = Build.Button("AchievementButton", root, "[Achievements]"),
            SettingButtonObject = Build.Button("SettingButton", root, "[Settings]"),
            EasterEggButtonObject = easterEgg,
            EasterEggArrow = Build.Picture("Arrow", easterEgg.transform),
        };
    }

    private static GameOverUI GameOverUI(Transform canvas)
    {
        var root = Build.UI("GameOverUI", canvas).transform;
        // Restart and SelectCharacter are not stored in GameOverUI; a click reaches them through
        // the method they call.
        Build.Button("RestartButton", root, "[Restart]");
        Build.Button("SelectCharacterButton", root, "[Select character]");
        // The transform is kept so the NEW! label and the ForCoin group, with its CoinsNeeded
        // label, hang under this button.
        var newCharacter = Build.Button("NewCharacterButton", root, "[New character]").transform;
        var forCoin = Build.UI("ForCoin", newCharacter);
        return new GameOverUI
        {
            _rootObject = root.gameObject,
            CoinCountText = Build.Label("Coin", root),
            BestRecordFloorText = Build.Label("BestRecord", root),
            LastFloorText = Build.Label("LastFloor", root),
            AdsButtonObject = Build.Button("AdsButton", root, "[Ad]"),
            GiftButtonObject = Build.Button("GiftButton", root, "[Gift]"),
            RemainTimeTextToNextGift = Build.Label("GiftTime", root),
            CloudButtonObject = Build.Button("CloudButton", root, "[Cloud]", false),
            NewCharacterButtonObject = newCharacter.gameObject,
            NewCharacterButtonText = Build.Label("Ready", newCharacter, "NEW!"),
            NewCharacterForCoinGroup = forCoin,
            CoinTextToNewCharacter = Build.Label("CoinsNeeded", forCoin.transform),
        };
    }

    private static SettingPopup SettingPopup(Transform canvas)
    {
        var root = Build.UI("SettingPopup", canvas, false).transform;
        var functions = Build.UI("Functions", root).transform;
        var languages = Build.UI("Languages", root, false).transform;
        // Nine function buttons, each captioned with its name in brackets, e.g. "[BGM]".
        foreach (var button in new[] { "BGM", "SFX", "Language", "Alarm", "Logout", "StaffRoll", "CloudSave", "CloudLoad", "RestorePurchases" })
        {
            Build.Button(button, functions, "[" + button + "]");
        }
        Build.Button("Close", root, "[Close]");
        var korean = Build.Button("Korean", languages, "[한국어]");
        // Korean sits 150 units left and English 150 units right of the language group's centre.
        korean.transform.localPosition = new Vector3(-150, 0, 0);
        var english = Build.Button("English", languages, "[English]");
        english.transform.localPosition = new Vector3(150, 0, 0);
        return new SettingPopup
        {
            RootObject = root.gameObject,
            RootFunctionButtons = functions.gameObject,
            RootLanguageButtons = languages.gameObject,
            SfxSoundDisabledIcon = Build.Button("SfxOff", functions, "(sfx off)", false),
            BgmSoundDisabledIcon = Build.Button("BgmOff", functions, "(bgm off)", false),
            AlarmDisabledIcon = Build.Button("AlarmOff", functions, "(alarm off)", false),
            KoreanButtonObject = korean,
            EnglishButtonObject = english,
            SelectedLanguageIconObject = Build.Picture("Selected", languages).gameObject,
            StaffRollLabel = Build.Label("StaffRoll", root, "", false),
        };
    }

    private static LoadingScreen Loading(Transform canvas)
    {
        var root = Build.UI("LoadingScreen", canvas, false);
        // Game and CharacterSelect both build their loading screen with this helper.
        return new LoadingScreen { RootObject = root, LoadingText = Build.Label("Text", root.transform) };
    }

    private static BonusCoinPopup BonusCoinPopup(Transform canvas)
    {
        var root = Build.UI("BonusCoinPopup", canvas, false);
        // The Confirm button is not stored; BonusCoinPopup keeps only the root and the two labels.
        Build.Button("Confirm", root.transform, "[OK]");
        return new BonusCoinPopup
        {
            RootObject = root,
            MessageLabel = Build.Label("Message", root.transform),
            CoinCountLabel = Build.Label("Coins", root.transform),
        };
    }

    // A character shown on the screen; its built-in look is the first character's (Edge).
    private static Character CharacterObject(Transform parent)
    {
        var go = Build.Object("Character", parent);
        var character = go.AddComponent<Character>();
        // The look root gets one child named "Edge", and that is the last child the screen command
        // prints for this character.
        character.LookObjectRoot = Build.Object("Look", go.transform);
        var look = Build.Object("Edge", character.LookObjectRoot.transform);
        Prefabs.Look(look, false);
        // The Animator is read from the look only after Prefabs.Look has run on it.
        character.LinkedAnimator = look.GetComponent<Animator>();
        return character;
    }

    private static void CharacterSelect()
    {
        var director = Director<CharacterSelectSceneDirector>("CharacterSelectUI_CANVAS", out var canvas);
        // CharacterSelectUI sits on the canvas object; the loading screen belongs to the director,
        // not to the UI.
        var ui = canvas.gameObject.AddComponent<CharacterSelectUI>();
        director.UI = ui;
        director.LoadingUI = Loading(canvas);
        ui.SelectedCharacterRoot = Build.UI("SelectedCharacter", canvas).transform;
        ui.SelectedCharacterObject = CharacterObject(ui.SelectedCharacterRoot);
        ui.SelectedCharacterName = Build.Label("Name", canvas);
        ui.SpeechLabel = Build.Label("Speech", canvas);
        ui.SkillDescLabel = Build.Label("Skill", canvas);
        ui.StartButtonObject = Build.Button("StartButton", canvas, "[Start]");
        ui.ArrowImageObject = Build.Picture("Arrow", ui.StartButtonObject.transform).gameObject;
        ui.PriceLabel = Build.Label("Price", ui.StartButtonObject.transform);
        ui.LockIconObject = Build.Button("Lock", ui.StartButtonObject.transform, "(locked)");
        Build.Button("RandomButton", canvas, "[Random]");
        ui.CollectCountLabel = Build.Label("Collected", canvas);
        ui.TotalCountLabel = Build.Label("Total", canvas);
        ui.PotraitAtlas = new SpriteAtlas();

        var content = Build.UI("Content", canvas).GetComponent<RectTransform>();
        // The scroll content is 364 by 400 UI units.
        content.sizeDelta = new Vector2(364, 400);
        ui.ScrollViewContentsRect = content;
        // A single button is built, linked back to the UI through ParentUI, and stored as
        // SelectButtonToCopy.
        var button = Build.UI("CharacterButton", content).AddComponent<CharacterSelectButton>();
        button.ParentUI = ui;
        button.FrameOnDefault = Build.Picture("Frame", button.transform);
        button.FrameOnSelect = Build.Picture("Selected", button.transform);
        button.Potrait = Build.Picture("Portrait", button.transform);
        button.MedalObject = Build.Button("Medal", button.transform, "(medal)", false);
        button.LockObject = Build.Button("Lock", button.transform, "(locked)");
        ui.SelectButtonToCopy = button;
    }

    private static void Gacha()
    {
        var director = Director<GachaSceneDirector>("GachaUI_CANVAS", out var canvas);
        // Gacha reuses CharacterSelectUI, but the shown character goes to director.CharacterObject
        // rather than to the UI's SelectedCharacterObject.
        var ui = canvas.gameObject.AddComponent<CharacterSelectUI>();
        director.UI = ui;
        ui.SelectedCharacterRoot = Build.UI("SelectedCharacter", canvas).transform;
        director.CharacterObject = CharacterObject(ui.SelectedCharacterRoot);
        ui.SelectedCharacterName = Build.Label("Name", canvas);
        ui.SpeechBaloonRoot = Build.UI("SpeechBalloon", canvas);
        // Here the speech label sits inside a balloon root, unlike in CharacterSelect.
        ui.SpeechLabel = Build.Label("Speech", ui.SpeechBaloonRoot.transform);
        ui.SkillDescLabel = Build.Label("Skill", canvas);
        ui.CountDownLabel = Build.Label("CountDown", canvas, "3");
        ui.StartButtonObject = Build.Button("PlayButton", canvas, "[Play]");
        ui.CloseButtonObject = Build.Button("CloseButton", canvas, "[Close]");
        director.BackLightObject = Build.Picture("BackLight", canvas).gameObject;
        // The same bonus coin popup builder as in Game.
        director.CoinPopup = BonusCoinPopup(canvas);
    }

    // A player standing on a floor, for trying its moves.
    private static void Test()
    {
        // Only the common director parts; the canvas transform is discarded.
        Director<TestSceneDirector>("TestUI_CANVAS", out _);
        // Both prefabs come from Resources rather than from builders here; Object is
        // UnityEngine.Object, since System is not imported in this file.
        var floor = Object.Instantiate(Resources.Load<GameObject>("Prefabs/LevelObjects/Floor"));
        floor.transform.position = new Vector3(0, -4f, 0);
        var player = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Player"));
        // The player's origin is set IntervalFromFloor above the floor's y = -4, so an interval of
        // 0.5 gives y = -3.5.
        player.transform.position = new Vector3(0, -4f + player.GetComponent<Player>().IntervalFromFloor, 0);
    }
}
