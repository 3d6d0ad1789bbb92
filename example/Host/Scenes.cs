// Host scene builders: build each scene in code the way the engine would load it, and register them with Engine.RegisterScene.
/*
 * Names for the host's commands (click / drag / slide / type):
 * Title (scene 1)
 *   NewGameButton, OptionsButton, PremiumButton, HelpButton, LeaderboardButton, AchievementsButton,
 *   RateButton, VisitPageButton
 *   Options:      GameTab, SocialTab, PremiumTab (toggles); BgmSlider, SfxSlider (slide);
 *                 ScalingSwitch, ColorBlindSwitch, TutorialSwitch, AccurateAISwitch, QualitySwitch,
 *                 NewGamePlusSwitch, SuddenDeathSwitch (premium tab, premium only); FacebookLogoutButton,
 *                 SocialUpButton, SocialDownButton, PurchaseButton, RestoreButton, CloseOptionsButton
 *   Help:         HelpPrevButton, HelpNextButton, HelpTutorialsTab, HelpNotesTab, CloseHelpButton
 *   Achievements: StarTab, HiddenTab (toggles), AchievementsPrevButton, AchievementsNextButton,
 *                 AchievementTable (drag: page turns), GainPointButton, CloseAchievementsButton
 *   Leaderboard (same in scene 2): WorldTab, PlayerTab, FriendTab (toggles), LeaderboardPrevButton,
 *                 LeaderboardNextButton, FacebookLoginButton, ChangeNameButton, NameField (type),
 *                 AcceptNameButton, DismissNameButton, SwitchModeButton, CloseLeaderboardButton
 *   Field:        Reflector (the AI's gates; click flips, drag moves)
 * Game (scene 2)
 *   PauseButton (hidden without premium or a Facebook id), ResumeButton, QuitButton, RetryButton,
 *   OverRetryButton, OverTitleButton, ShareButton, RankButton, FacebookShareButton, ShareBackButton (share
 *   view, opened by ShareButton), and the leaderboard's names above.
 *   Gates: Reflector, Inhibitor, Absorber (click flips / switches off; drag moves), Teleporter (drag).
 * AI debug (scene 3): Reflector1, Reflector2, Reflector3.
 * Objects sharing a name are told apart by "#2", "#3"... in the order `show` lists them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Scenes are built in code with new GameObject and AddComponent, and the fields a loaded scene
/// would hold are wired by hand. Object names are the ones the host's commands look up by name.
/// </summary>
public static class Scenes
{
    // Launch sites (x, y, z angle) on the grid's edge cells, facing inward, off the centre row and column.
    static readonly Vector3[] Sites =
    {
        new Vector3(-4, 1, 90), new Vector3(-4, -1, 90), new Vector3(4, 1, 270), new Vector3(4, -1, 270),
        new Vector3(-2, 2, 0), new Vector3(2, 2, 0), new Vector3(-2, -2, 180), new Vector3(2, -2, 180),
    };

    public static void Register()
    {
        // The numbers are the scene indexes given to SceneManager.LoadScene, and each builder runs
        // when its scene is loaded.
        Engine.RegisterScene(1, BuildTitle);
        Engine.RegisterScene(2, BuildGame);
        Engine.RegisterScene(3, BuildAIDebug);
    }

    // ---- Scenes

    static void BuildTitle()
    {
        // Persistent runs first in every builder, so the shared objects exist before the scene's
        // own.
        Persistent();
        // With AI control on, the title screen's field is played by the AI behind the menu.
        var f = Field(true, Sites);
        var title = Add<TitleController>("Title", null);
        title.gameObject.AddComponent<AudioSource>();
        title.gameModel = new GameModel();
        title.missileController = f.missileController;
        title.gateParent = f.gates;
        // The template is built like any gate, at (0, 0) with no parent, then handed to
        // Engine.Prefab and returned unchanged.
        title.reflectorPrefab = Prefab(Gate<Reflector>("Reflector", null, 0, 0));

        // A 1920 by 1080 canvas. UI elements built with no size default to 100 by 30.
        var canvas = UI("Canvas", null, 1920, 1080);
        var view = UI("TitleView", canvas);
        title.titleView = view.gameObject;
        // NewGameText is a child of NewGameButton, so the label sits inside the button.
        title.newGameText = Label("NewGameText", Btn("NewGameButton", view, title.StartGame).transform);
        Btn("OptionsButton", view, title.OpenOptions);
        title.premiumButton = Btn("PremiumButton", view, title.OpenPremium).gameObject;
        Btn("HelpButton", view, title.OpenTutorial);
        Btn("LeaderboardButton", view, title.OpenLeaderboard);
        Btn("AchievementsButton", view, title.OpenAchievement);
        Btn("RateButton", view, title.RateGame);
        Btn("VisitPageButton", view, title.VisitFacebookPage);
        title.regularGameIcon = Img("NormalModeIcon", view);
        title.deathMatchGameIcon = Img("SuddenDeathModeIcon", view);

        // Each screen is built on the same canvas. Options, help and achievements come back
        // inactive, and the leaderboard's view is hidden under an active controller, so only
        // TitleView shows at start.
        title.optionsView = Options(canvas, title);
        title.tutorialView = Help(canvas, title.CloseTutorial);
        title.achievementView = Achievements(canvas, title.CloseAchievement);
        title.leaderboardController = Leaderboard(canvas, title.CloseLeaderboard);
    }

    static void BuildGame()
    {
        Persistent();
        // AI control is off here. The AI controller is only handed to the game controller, while
        // the player places the gates.
        var f = Field(false, Sites);
        var gc = Add<GameController>("Game", null);
        gc.gameModel = new GameModel();
        gc.missileController = f.missileController;
        gc.aiController = f.ai;
        gc.centerAperture = f.center;
        gc.borders = f.borders;
        gc.gateParent = f.gates;
        gc.reflectorPrefab = Prefab(Gate<Reflector>("Reflector", null, 0, 0));
        // Each template gets the type-specific parts and sounds that Gate adds for its class.
        gc.inhibitorPrefab = Prefab(Gate<Inhibitor>("Inhibitor", null, 0, 0));
        gc.absorberPrefab = Prefab(Gate<Absorber>("Absorber", null, 0, 0));
        gc.teleporterPrefab = Prefab(Gate<Teleporter>("Teleporter", null, 0, 0));
        gc.shareLink = "http://127.0.0.1/share";

        var box = Add<MusicBox>("MusicBox", null);
        // A 9 by 5 grid from origin (-4, -2) covers x from -4 to 4 and y from -2 to 2. This is the
        // same cell grid given to the AI in Field and enclosed by its walls.
        box.gameWidth = 9;
        box.gameHeight = 5;
        box.origin = new Vector2(-4, -2);
        // Eight placeholder clips, named note0 to note7.
        box.notes = new AudioClip[8];
        for (int i = 0; i < box.notes.Length; i++) box.notes[i] = Sound("note" + i);
        box.visitorPrefab = Prefab(Dot<Visitor>("Visitor"));
        box.notePrefab = Prefab(Dot<Note>("Note"));

        var canvas = UI("Canvas", null, 1920, 1080);
        var gv = UI("GameView", canvas).gameObject.AddComponent<GameView>();
        gc.gameView = gv;
        gv.scoreText = Label("ScoreText", gv.transform, "0");
        gv.pauseButton = Btn("PauseButton", gv.transform, gc.Pause);
        // The pause label is a child of the pause button.
        gv.pauseText = Label("PauseText", gv.pauseButton.transform, "||");
        var hp = UI("HP", gv.transform).gameObject.AddComponent<HPView>();
        gv.hpView = hp;
        hp.bar1 = UI("HPBar1", hp.transform).gameObject;
        hp.bar2 = UI("HPBar2", hp.transform).gameObject;
        hp.bar3 = UI("HPBar3", hp.transform).gameObject;
        // The three HP bars start shown, and OneUpText starts hidden.
        hp.oneUpText = Hidden(Label("OneUpText", hp.transform));

        gc.pausedView = UI("Paused", canvas).gameObject.AddComponent<PausedView>();
        Btn("ResumeButton", gc.pausedView.transform, gc.Resume);
        Btn("QuitButton", gc.pausedView.transform, gc.ToTitle);
        Btn("RetryButton", gc.pausedView.transform, gc.Retry);
        // The paused view is hidden only after its buttons are added. Deactivating it makes its
        // children inactive in the hierarchy too, so show and the commands skip them.
        Hidden(gc.pausedView);

        var over = UI("Over", canvas).gameObject.AddComponent<OverView>();
        gc.overView = over;
        over.scoreText = Label("OverScoreText", over.transform);
        over.newHiscoreText = Hidden(Label("NewHiscoreText", over.transform, "New hiscore!"));
        over.worldRankText = Hidden(Label("WorldRankText", over.transform));
        var main = UI("OverMain", over.transform);
        over.mainView = main.gameObject;
        Btn("OverRetryButton", main, gc.Retry);
        Btn("OverTitleButton", main, gc.ToTitle);
        // Pressing a wobbling button puts it back at rest, as its own button event does in the engine.
        over.shareButton = Btn("ShareButton", main, () => over.ShowShareUI(true), () => over.shareButton.StopAnimation()).gameObject.AddComponent<NoticeMeView>();
        over.rankButton = Btn("RankButton", main, gc.OpenLeaderboard, () => over.rankButton.StopAnimation()).gameObject.AddComponent<NoticeMeView>();
        // The share view is a hidden label, and its two buttons are its children.
        over.shareView = Hidden(Label("OverShare", over.transform, "Share your score")).gameObject;
        Btn("FacebookShareButton", over.shareView.transform, gc.Share);
        Btn("ShareBackButton", over.shareView.transform, () => over.ShowShareUI(false));
        // The whole game-over view, with all its parts, starts hidden.
        Hidden(over);

        var diy = Add<DIYTutorialView>("DIYTutorial", null);
        // Two 1 by 1 placeholder textures.
        diy.arrowTextures = new[] { new Texture2D(1, 1), new Texture2D(1, 1) };
        // Three shown ghosts, GateGhost1 to GateGhost3, sit under the tutorial view. A parentless
        // GateGhost template follows for further ghosts.
        for (int i = 1; i <= 3; i++) Ghost("GateGhost" + i, diy.transform);
        diy.gateGhostPrefab = Prefab(Ghost("GateGhost", null));
        gc.diyTutorialView = diy;

        gc.leaderboardController = Leaderboard(canvas, gc.CloseLeaderboard);
    }

    static void BuildAIDebug()
    {
        Persistent();
        // Made before the field so that it launches before the sites update in a frame: the AI must not
        // see a missile whose launch countdown has not started.
        var debugger = Add<AIMissileDebugger>("AIMissileDebugger", null);
        // Only two launch sites, using the first and sixth positions from Sites.
        var f = Field(true, new[] { new Vector3(-4, 1, 90), new Vector3(2, 2, 0) });
        debugger.launchSite1 = f.launchSites[0];
        debugger.launchSite2 = f.launchSites[1];
        debugger.missilePrefab = f.missilePrefab;
        // Reflectors at cells (-2, 0), (2, -1) and (0, 1). Only the third is set NW; the other two
        // keep the default orientation, which show prints as NE.
        Gate<Reflector>("Reflector1", f.gates, -2, 0);
        Gate<Reflector>("Reflector2", f.gates, 2, -1);
        Gate<Reflector>("Reflector3", f.gates, 0, 1).orientationNW = true;
    }

    // The objects that live on across scene loads; their own Awake drops these copies on a reload.
    static void Persistent()
    {
        var audio = Add<AudioController>("AudioController", null);
        audio.audioSource = audio.gameObject.AddComponent<AudioSource>();

        var store = Add<AchievementStore>("AchievementStore", null);
        // Achievements.json is read from the executable's base directory each time a scene is
        // built. A missing file, or JSON without both the "normal" and "hidden" keys, throws here.
        string json = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Achievements.json"));
        var lists = JsonConvert.DeserializeObject<Dictionary<string, List<Achievement>>>(json);
        store.normalAchievements = lists["normal"];
        store.hiddenAchievements = lists["hidden"];
        // The toast sits under the store, so it is kept with it across loads.
        var toast = UI("AchievementToast", store.transform, 400, 80).gameObject.AddComponent<AchievementToastView>();
        toast.placeholderImage = Img("ToastPlaceholder", toast.transform);
        toast.borderImage = Img("ToastBorder", toast.transform);
        toast.iconImage = Img("ToastIcon", toast.transform);
        toast.titleText = Label("ToastTitle", toast.transform);
        toast.placeholderText = Label("ToastText", toast.transform, "Achievement unlocked");

        // Both controllers are added with no fields set.
        Add<FBController>("FBController", null);
        Add<ServiceController>("ServiceController", null);

        var cam = Add<Camera>("Main Camera", null);
        // The tag is what lets Camera.main find this camera, which the drag command uses to get
        // screen positions.
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        // An orthographic half-height of 3.2 shows y from -3.2 to 3.2, just past the field's walls
        // at y = ±3.
        cam.orthographicSize = 3.2f;
        cam.gameObject.AddComponent<BloomOptimized>();
        cam.gameObject.AddComponent<CameraView>();
    }

    // ---- The playing field (title, game and AI debug scenes)

    class FieldParts
    {
        /// <summary>
        /// Parent of the field's gates; the AI is given the same transform as gatesParent.
        /// </summary>
        public Transform gates;
        /// <summary>
        /// The sites in the order given to Field, shared by reference with the missile controller.
        /// </summary>
        public LaunchSite[] launchSites;
        public Missile missilePrefab;
        /// <summary>
        /// The centre aperture at (0, 0).
        /// </summary>
        public Aperture center;
        /// <summary>
        /// The four walls, in the order Walls makes them.
        /// </summary>
        public Border[] borders;
        public AIController ai;
        public MissileController missileController;
    }

    static FieldParts Field(bool aiControl, Vector3[] sites)
    {
        // All parts go under one root named Field. Launch sites are numbered from 1 in the order
        // of the sites array.
        var f = new FieldParts();
        var root = Obj("Field", null).transform;
        var missiles = Obj("Missiles", root).transform;
        // Each call builds its own missile template, with no parent.
        f.missilePrefab = MissilePrefab();
        var siteParent = Obj("LaunchSites", root).transform;
        f.launchSites = new LaunchSite[sites.Length];
        for (int i = 0; i < sites.Length; i++)
        {
            f.launchSites[i] = Site("LaunchSite" + (i + 1), siteParent, sites[i]);
            // Every launch site parents its missiles under Missiles.
            f.launchSites[i].missileParent = missiles;
        }
        f.gates = Obj("Gates", root).transform;
        f.center = Hole("CenterAperture", root, 0, 0);
        // Walls at x = ±5 and y = ±3 lie one unit outside the outermost cells at x = ±4 and y =
        // ±2.
        f.borders = Walls(root, 0, 0, 5, 3);

        f.ai = Add<AIController>("AI", root);
        // The same 9 by 5 grid as the music box in the game scene.
        f.ai.gameWidth = 9;
        f.ai.gameHeight = 5;
        f.ai.assumesControl = aiControl;
        f.ai.gatesParent = f.gates;
        // The AI is given the two parents, not the arrays.
        f.ai.launchSitesParent = siteParent;

        f.missileController = Add<MissileController>("MissileController", root);
        f.missileController.launchSites = f.launchSites;
        // The missile controller gets the same sites array and template as the launch sites.
        f.missileController.missilePrefab = f.missilePrefab;
        return f;
    }

    static Missile MissilePrefab()
    {
        var go = Obj("Missile", null);
        go.tag = "Missile";
        go.AddComponent<Rigidbody2D>();
        // A small 0.1 trigger circle, so the missile touches a cell's trigger only when it reaches
        // that cell.
        Trigger(go, .1f);
        go.AddComponent<SpriteRenderer>().sprite = Art();
        go.AddComponent<TrailRenderer>();
        return Prefab(go.AddComponent<Missile>());
    }

    static LaunchSite Site(string name, Transform parent, Vector3 at)
    {
        var s = At(Obj(name, parent), at.x, at.y, at.z).AddComponent<LaunchSite>();
        // The three indicator lights and the helper sprite all start hidden.
        s.indicatorStage1 = Hidden(Spr("Light1", s.transform));
        s.indicatorStage2 = Hidden(Spr("Light2", s.transform));
        s.indicatorStage3 = Hidden(Spr("Light3", s.transform));
        s.helperSprite = Hidden(Spr("Helper", s.transform));
        s.helpers = new[] { Art(), Art(), Art(), Art() };
        // One warning clip and one launch clip are shared by all four missile kinds.
        s.slowWarning = s.mediumWarning = s.fastWarning = s.laserWarning = Sound("warning");
        s.slowLaunch = s.mediumLaunch = s.fastLaunch = s.laserLaunch = Sound("launch");
        return s;
    }

    static Aperture Hole(string name, Transform parent, float x, float y)
    {
        var go = At(Obj(name, parent), x, y);
        go.tag = "Obstacle";
        // A radius of 0.45 keeps circles on neighbouring cells, one unit apart, from touching:
        // 0.45 + 0.45 = 0.9.
        Trigger(go, .45f);
        go.AddComponent<SpriteRenderer>().sprite = Art();
        var a = go.AddComponent<Aperture>();
        // Every aperture built here is marked as a centre, including each tutorial demo's centre.
        a.isCenter = true;
        a.sfxAbsorb = Sound("absorb");
        return a;
    }

    // Four thin trigger walls named "Border" around a field centred on (cx, cy), at ±hw and ±hh.
    static Border[] Walls(Transform parent, float cx, float cy, float hw, float hh)
    {
        // Walls 0 and 1 are the left and right sides; 2 and 3 are the bottom and top.
        var walls = new Border[4];
        for (int i = 0; i < 4; i++)
        {
            bool side = i < 2;
            float sign = i % 2 == 0 ? -1 : 1;
            // With centre (0, 0), hw 5 and hh 3, the walls are at (-5, 0), (5, 0), (0, -3) and (0,
            // 3). All are named "Border", so show numbers them Border#1 to Border#4.
            var go = At(Obj("Border", parent), side ? cx + sign * hw : cx, side ? cy : cy + sign * hh);
            go.tag = "Obstacle";
            var box = go.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            // Side walls are 0.2 wide and 2·hh + 0.2 tall (6.2 for hh 3). Top and bottom walls are
            // 2·hw + 0.2 wide (10.2 for hw 5). Each overlaps the corners by 0.1.
            box.size = side ? new Vector2(.2f, 2 * hh + .2f) : new Vector2(2 * hw + .2f, .2f);
            walls[i] = go.AddComponent<Border>();
            walls[i].sfxOut = Sound("out");
            // Each wall is also a non-centre aperture with its own absorb sound.
            go.AddComponent<Aperture>().sfxAbsorb = Sound("absorb");
        }
        return walls;
    }

    // A gate: tagged Obstacle, a trigger circle at its cell, a faded mesh and a drag indicator with four arrows.
    static T Gate<T>(string name, Transform parent, float x, float y) where T : Gate
    {
        // World position (x, y) and no rotation.
        var go = At(Obj(name, parent), x, y);
        go.tag = "Obstacle";
        Trigger(go, .45f);
        var g = go.AddComponent<T>();
        g.sfxMove = Sound("move");
        g.fader = Spr("Mesh", go.transform).gameObject.AddComponent<MeshFader>();
        var drag = Obj("DragIndicator", go.transform).AddComponent<DragIndicator>();
        // The arrows are placed in world coordinates half a unit from (x, y) in each direction,
        // using the coordinates passed in.
        drag.upIndicator = At(Spr("ArrowUp", drag.transform).gameObject, x, y + .5f);
        drag.downIndicator = At(Spr("ArrowDown", drag.transform).gameObject, x, y - .5f);
        drag.leftIndicator = At(Spr("ArrowLeft", drag.transform).gameObject, x - .5f, y);
        drag.rightIndicator = At(Spr("ArrowRight", drag.transform).gameObject, x + .5f, y);
        // The drag indicator starts hidden, and its arrows with it.
        g.dragIndicator = Hidden(drag);

        // The type checks are independent, so a gate gets every block its class matches.
        if (g is Reflector r)
        {
            r.mesh = g.fader.transform;
            r.sfxFlip = Sound("flip");
            r.sfxReflect = Sound("reflect");
        }
        if (g is Absorber a)
        {
            a.indicator = Obj("Charge", go.transform).AddComponent<TextMesh>();
        }
        if (g is Inhibitor inh)
        {
            // The inhibitor's mesh field holds a Rigidbody2D added to the fader's object.
            inh.mesh = g.fader.gameObject.AddComponent<Rigidbody2D>();
        }
        if (g is Teleporter t)
        {
            t.sfxTeleport = Sound("teleport");
        }
        return g;
    }

    // A music box visitor or note: a small trigger circle that the box's raycasts find.
    static T Dot<T>(string name) where T : Component
    {
        // Templates are built with no parent.
        var go = Obj(name, null);
        Trigger(go, .1f);
        go.AddComponent<SpriteRenderer>().sprite = Art();
        return go.AddComponent<T>();
    }

    static GateGhost Ghost(string name, Transform parent)
    {
        var g = Obj(name, parent).AddComponent<GateGhost>();
        // The ghost's mesh, tap sprite and tooltip are all its children.
        g.mesh = Spr("GhostMesh", g.transform).transform;
        g.tapSprite = Spr("GhostTap", g.transform);
        g.tooltip = Obj("GhostTooltip", g.transform).AddComponent<TextMesh>();
        return g;
    }

    // ---- Title screens

    static OptionsView Options(Transform canvas, TitleController title)
    {
        var o = UI("Options", canvas).gameObject.AddComponent<OptionsView>();
        var t = o.transform;
        var tabs = UI("OptionsTabs", t).gameObject.AddComponent<OptionsSwitchView>();
        o.tabView = tabs;
        // Only the game tab starts on. The tabs pass no handler, so no listener is added to them.
        tabs.gameOptionsToggle = Tab("GameTab", tabs.transform, null, true);
        tabs.socialToggle = Tab("SocialTab", tabs.transform, null);
        tabs.premiumToggle = Tab("PremiumTab", tabs.transform, null);
        // The ToggleGroup goes on OptionsTabs, the tabs' common parent.
        Group(tabs.gameOptionsToggle, tabs.socialToggle, tabs.premiumToggle);

        var game = UI("GameOptions", t);
        tabs.gameOptions = game.gameObject;
        // Each slider row passes its value to the row's own display first, then to the options
        // handler.
        o.bgmSliderView = SliderRow("BgmSlider", game, o.OnBGMChange);
        o.sfxSliderView = SliderRow("SfxSlider", game, o.OnSFXChange);
        o.scalingDifficultySwitchView = Switch("ScalingSwitch", game, o.OnSwitchScalingDifficulty);
        o.colorBlindnessSwitchView = Switch("ColorBlindSwitch", game, o.OnSwitchColorBlindness);
        o.tutorialSwitchView = Switch("TutorialSwitch", game, o.OnSwitchTutorial);
        o.accurateAISwitchView = Switch("AccurateAISwitch", game, o.OnSwitchAccurateAI);
        o.highQualitySwitchView = Switch("QualitySwitch", game, o.OnSwitchQuality);

        // The social tab is a table: its children are the rows, paged by the up/down buttons.
        var social = UI("SocialOptions", t, 600, 400).gameObject.AddComponent<OptionSocialView>();
        // Only the game options start shown; the social and premium panes start hidden.
        tabs.social = Hidden(social).gameObject;
        social.itemSize = new Vector2(600, 100);
        social.facebookButton = Btn("FacebookLogoutButton", social.transform, title.LogoutFacebook);
        o.gameVersionText = Label("VersionText", social.transform);
        o.gamesText = Label("GamesText", social.transform);
        o.avgText = Label("AverageText", social.transform);
        // The paging buttons are children of the options root, not of the table, and start hidden.
        social.upButton = Hidden(Btn("SocialUpButton", t, social.PageUp)).gameObject;
        social.downButton = Hidden(Btn("SocialDownButton", t, social.PageDown)).gameObject;

        var premium = UI("PremiumOptions", t);
        tabs.premium = Hidden(premium).gameObject;
        var notOwned = UI("NonPremium", premium);
        o.nonPremiumTab = notOwned.gameObject;
        // PurchaseButton and RestoreButton get no listener here.
        o.purchaseButton = Btn("PurchaseButton", notOwned);
        o.purchaseText = Label("PurchaseText", o.purchaseButton.transform);
        o.priceText = Label("PriceText", notOwned);
        o.premiumDescriptionText = Label("PremiumDescriptionText", notOwned, "Premium: more modes");
        o.premiumUnavailableText = Label("PremiumUnavailableText", notOwned, "The store is unavailable");
        o.restoreIAPButton = Btn("RestoreButton", notOwned).gameObject;
        // The owned and not-owned panels are both built under the premium pane.
        var owned = UI("Premium", premium);
        o.premiumTab = owned.gameObject;
        o.newGamePlusSwitchView = Switch("NewGamePlusSwitch", owned, o.OnSwitchNewGamePlus);
        o.suddenDeathSwitchView = Switch("SuddenDeathSwitch", owned, o.OnSwitchSuddenDeath);

        o.premiumText = Label("PremiumText", t);
        o.cogImage = Img("CogImage", t);
        Btn("CloseOptionsButton", t, title.CloseOptions);
        // The options screen is returned already inactive.
        return Hidden(o);
    }

    static GameObject Help(Transform canvas, UnityAction close)
    {
        var v = UI("Help", canvas).gameObject.AddComponent<TutorialView>();
        var t = v.transform;
        // The page buttons call the tutorial view's own methods, and only the close button calls
        // the caller's handler.
        v.leftButton = Btn("HelpPrevButton", t, v.PreviousTutorial);
        v.rightButton = Btn("HelpNextButton", t, v.NextTutorial);
        Btn("HelpTutorialsTab", t, v.SwitchToTutorial);
        Btn("HelpNotesTab", t, v.SwitchToNotes);
        Btn("CloseHelpButton", t, close);
        v.tutorialPieImage = Img("TutorialsPie", t);
        v.tutorialCountText = Label("TutorialsCount", t);
        v.notesPieImage = Img("NotesPie", t);
        v.notesCountText = Label("NotesCount", t);

        v.tutorialContainer = UI("TutorialPages", t);
        string[] pages = { "Reflector", "Laser", "Inhibitor", "Absorber", "Teleporter" };
        // Five hidden pages, TutorialPage1 to TutorialPage5, then seven hidden notes, Note1 to
        // Note7.
        for (int i = 0; i < pages.Length; i++)
            Hidden(Label("TutorialPage" + (i + 1), v.tutorialContainer, pages[i]));
        v.notesContainer = UI("Notes", t);
        for (int i = 0; i < 7; i++)
            Hidden(Label("Note" + (i + 1), v.notesContainer, "Note " + (i + 1)));
        var locked = UI("LockedNote", v.notesContainer);
        v.notesLockedText = Label("LockedNoteText", locked);
        // The locked note is built inside Notes and starts hidden.
        Hidden(locked);

        v.demonstrator = Demonstrator(t);
        // The help screen and its demonstrator start inactive.
        return Hidden(v).gameObject;
    }

    // The five tutorial demos, each a small field around (20, 0) with its own sites, gates and centre.
    static TutorialDemonstrator Demonstrator(Transform parent)
    {
        var d = Obj("Demonstrator", parent).AddComponent<TutorialDemonstrator>();
        var t = d.transform;
        // Walls around (20, 0.5) with half-sizes 5 and 3.5 span x from 15 to 25 and y from -3 to
        // 4, away from the main field around the origin.
        Walls(t, 20, .5f, 5, 3.5f);
        // One missile template serves all five demos; the laser demo uses it as its laser
        // template.
        var missile = MissilePrefab();

        var reflector = Demo<ReflectorTutorial>("ReflectorTutorial", t);
        reflector.missilePrefab = missile;
        reflector.launchSite1 = DemoSite(reflector, 19, 2, 0);
        reflector.launchSite2 = DemoSite(reflector, 22, 1, 270);
        // The demo's gates and sites are children of the demo, so hiding a demo hides them too.
        reflector.reflector = Gate<Reflector>("TutorialReflector", reflector.transform, 20, 1);

        var laser = Demo<LaserTutorial>("LaserTutorial", t);
        laser.laserPrefab = missile;
        laser.launchSite = DemoSite(laser, 18, 0, 90);

        var inhibitor = Demo<InhibitorTutorial>("InhibitorTutorial", t);
        inhibitor.missilePrefab = missile;
        inhibitor.launchSite1 = DemoSite(inhibitor, 18, 0, 90);
        inhibitor.launchSite2 = DemoSite(inhibitor, 20, 2, 0);
        inhibitor.launchSite3 = DemoSite(inhibitor, 22, 0, 270);
        Gate<Inhibitor>("TutorialInhibitor", inhibitor.transform, 19, 0);
        // The three inhibitors share one name; when shown, they are told apart as
        // TutorialInhibitor#1 to #3.
        Gate<Inhibitor>("TutorialInhibitor", inhibitor.transform, 20, 1);
        Gate<Inhibitor>("TutorialInhibitor", inhibitor.transform, 21, 0);

        var absorber = Demo<AbsorberTutorial>("AbsorberTutorial", t);
        absorber.missilePrefab = missile;
        absorber.launchSite1 = DemoSite(absorber, 18, 0, 90);
        absorber.launchSite2 = DemoSite(absorber, 20, 2, 0);
        Gate<Absorber>("TutorialAbsorber", absorber.transform, 19, 0);

        var teleporter = Demo<TeleporterTutorial>("TeleporterTutorial", t);
        teleporter.missilePrefab = missile;
        teleporter.launchSite1 = DemoSite(teleporter, 21, 3, 0);
        teleporter.launchSite2 = DemoSite(teleporter, 23, 1, 270);
        teleporter.launchSite3 = DemoSite(teleporter, 18, 0, 90);
        teleporter.launchSite4 = DemoSite(teleporter, 20, -2, 180);
        Gate<Teleporter>("TutorialTeleporter", teleporter.transform, 21, 1);

        return Hidden(d);
    }

    static T Demo<T>(string name, Transform parent) where T : Tutorial
    {
        var demo = Obj(name, parent).AddComponent<T>();
        // Each demo has its own centre aperture at (20, 0), named TutorialCenter.
        Hole("TutorialCenter", demo.transform, 20, 0);
        return Hidden(demo);
    }

    static LaunchSite DemoSite(Component demo, float x, float y, float z)
    {
        // All demo sites share the name TutorialSite and are marked as tutorial sites.
        var s = Site("TutorialSite", demo.transform, new Vector3(x, y, z));
        s.isTutorial = true;
        return s;
    }

    static GameObject Achievements(Transform canvas, UnityAction close)
    {
        var go = UI("Achievements", canvas).gameObject;
        var t = go.transform;
        // The controller and the view live on the same object.
        var c = go.AddComponent<AchievementController>();
        var v = go.AddComponent<AchievementView>();
        c.achievementView = v;

        var table = UI("AchievementTable", t).gameObject.AddComponent<AchievementTableView>();
        v.tableView = table;
        // The toggles are children of the Achievements root, so Group puts the ToggleGroup there.
        // The star tab starts on.
        table.regularToggle = Tab("StarTab", t, c.SwitchToStar, true);
        table.hiddenToggle = Tab("HiddenTab", t, c.SwitchToHidden);
        Group(table.regularToggle, table.hiddenToggle);
        for (int i = 1; i <= 4; i++)
        {
            // Four cells, each with a title, a tooltip, a locked icon and an icon, named with the
            // cell number.
            var cell = UI("AchievementCell" + i, table.transform).gameObject.AddComponent<AchievementTableCellView>();
            cell.titleText = Label("Cell" + i + "Title", cell.transform);
            cell.tooltipText = Label("Cell" + i + "Tooltip", cell.transform);
            cell.defaultIcon = Img("Cell" + i + "Locked", cell.transform);
            cell.icon = Img("Cell" + i + "Icon", cell.transform);
        }
        table.rowEnd = UI("AchievementRowEnd", table.transform).gameObject.AddComponent<LayoutElement>();

        var left = Btn("AchievementsPrevButton", t, c.PreviousPage);
        var right = Btn("AchievementsNextButton", t, c.NextPage);
        v.leftButton = left.gameObject;
        v.rightButton = right.gameObject;
        // A ScrollView on the table shares the prev and next buttons. It is the table's drag
        // handler, which is why dragging the table turns pages.
        var scroll = table.gameObject.AddComponent<ScrollView>();
        scroll.leftButton = left;
        scroll.rightButton = right;

        v.pieStar = Img("StarPie", t);
        v.progressStar = Label("StarProgress", t);
        v.pieHidden = Img("HiddenPie", t);
        v.progressHidden = Label("HiddenProgress", t);
        var gain = UI("GainPointWidget", t);
        v.gainPtWidget = gain.gameObject;
        Btn("GainPointButton", gain, c.GainTrophyPoint);
        var ranking = UI("TrophyRankingWidget", t);
        v.tpRankingWidget = ranking.gameObject;
        v.topText = Label("TrophyRankText", ranking);
        v.tpText = Label("TrophyPointsText", ranking);
        Btn("CloseAchievementsButton", t, close);
        // Hidden with SetActive, since go is a GameObject rather than a component.
        go.SetActive(false);
        return go;
    }

    // ---- The leaderboard (title and game scenes); close is the scene's close handler.

    static LeaderboardController Leaderboard(Transform canvas, UnityAction close)
    {
        // The controller's object stays active; only the view under it is hidden at the end.
        var lc = UI("Leaderboard", canvas).gameObject.AddComponent<LeaderboardController>();
        var v = UI("LeaderboardView", lc.transform).gameObject.AddComponent<LeaderboardView>();
        lc.leaderboardView = v;
        var t = v.transform;
        v.leftButton = Btn("LeaderboardPrevButton", t, lc.PreviousPage).gameObject;
        v.rightButton = Btn("LeaderboardNextButton", t, lc.NextPage).gameObject;
        v.globalToggle = Tab("WorldTab", t, lc.SwitchToWorld, true);
        v.playerToggle = Tab("PlayerTab", t, lc.SwitchToPlayer);
        v.friendToggle = Tab("FriendTab", t, lc.SwitchToFriend);
        Group(v.globalToggle, v.playerToggle, v.friendToggle);
        v.loadingText = Label("LoadingText", t, "Loading...");

        var table = UI("HiscoreTable", t).gameObject.AddComponent<HiscoreTableView>();
        v.tableView = table;
        v.container = table.gameObject;
        table.itemSize = new Vector2(600, 50);
        table.container = UI("HiscoreRows", table.transform, 600, 500);
        // The row end is placed inside HiscoreRows, where the rows go.
        table.rowEnd = UI("HiscoreRowEnd", table.container).gameObject.AddComponent<LayoutElement>();
        // The row template has no parent and is 600 by 50, matching itemSize. It is handed to
        // Engine.Prefab once its texts and trophy are in place.
        var row = UI("HiscoreRow", null, 600, 50).gameObject;
        row.AddComponent<Image>();
        var rowView = row.AddComponent<HiscoreTableRowView>();
        rowView.rankText = Label("RankText", row.transform);
        rowView.nameText = Label("NameText", row.transform);
        rowView.scoreText = Label("ScoreText", row.transform);
        rowView.trophy = UI("Trophy", row.transform).gameObject;
        rowView.trophyText = Label("TrophyText", rowView.trophy.transform);
        table.hiscoreTableRowPrefab = Prefab(rowView);

        v.facebookButton = Btn("FacebookLoginButton", t, lc.OnLogin).gameObject;
        v.nameText = Label("PlayerNameText", t);
        v.rankTitleText = Label("RankTitleText", t);
        v.playerRankText = Label("PlayerRankText", t);
        v.topRankText = Label("TopRankText", t);
        v.rankNameText = Label("RankNameText", t);
        v.regularModeView = Label("NormalModeLabel", t, "Normal").gameObject;
        v.sdModeView = Label("SuddenDeathModeLabel", t, "Sudden death").gameObject;
        v.switchModeView = Btn("SwitchModeButton", t, lc.OnSwitchMode).gameObject;

        var medal = UI("Medal", t).gameObject.AddComponent<MedalView>();
        v.medalView = medal;
        medal.medal = Img("MedalImage", medal.transform);
        medal.ribbon = Img("RibbonImage", medal.transform);
        medal.stripe1 = UI("Stripe1", medal.transform).gameObject;
        medal.stripe2 = UI("Stripe2", medal.transform).gameObject;
        medal.stripe3 = UI("Stripe3", medal.transform).gameObject;
        medal.platinumParticles = UI("PlatinumParticles", medal.transform).gameObject;
        medal.goldParticles = UI("GoldParticles", medal.transform).gameObject;
        medal.silverParticles = UI("SilverParticles", medal.transform).gameObject;

        Btn("ChangeNameButton", t, () => lc.OnChangeName());
        var names = UI("NameChange", t).gameObject.AddComponent<NameChangeView>();
        v.nameChangeView = names;
        // The title label also carries a Localize component.
        names.titleLocalize = Label("NameChangeTitle", names.transform, "Change name").gameObject.AddComponent<Localize>();
        names.field = UI("NameField", names.transform).gameObject.AddComponent<InputField>();
        names.field.placeholder = Label("NamePlaceholder", names.field.transform);
        // Listeners run in the order added: the view's OnAccept, then the controller's UpdateName.
        names.acceptButton = Btn("AcceptNameButton", names.transform, names.OnAccept, lc.UpdateName);
        Btn("DismissNameButton", names.transform, names.OnDismiss);
        Hidden(names);

        // Closing calls the scene's own handler, so each scene decides what follows.
        Btn("CloseLeaderboardButton", t, close);
        Hidden(v);
        return lc;
    }

    // ---- Small helpers

    static GameObject Obj(string name, Transform parent)
    {
        var go = new GameObject(name);
        // SetParent with false keeps the local values, so a new child starts at its parent's
        // origin.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component => Obj(name, parent).AddComponent<T>();

    // Places a field object at world (x, y), turned by z degrees.
    static GameObject At(GameObject go, float x, float y, float z = 0)
    {
        // Sets world position and rotation, so the result does not depend on where the parent
        // sits. Z is always 0.
        go.transform.position = new Vector3(x, y, 0);
        go.transform.eulerAngles = new Vector3(0, 0, z);
        return go;
    }

    static RectTransform UI(string name, Transform parent, float width = 100, float height = 30)
    {
        // The RectTransform is requested at creation, so the object is a UI element from the
        // start.
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        var rect = (RectTransform)go.transform;
        // Width and height go into sizeDelta, 100 by 30 unless given.
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        var label = UI(name, parent).gameObject.AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Image Img(string name, Transform parent)
    {
        var image = UI(name, parent).gameObject.AddComponent<Image>();
        image.sprite = Art();
        return image;
    }

    static Button Btn(string name, Transform parent, params UnityAction[] onClick)
    {
        var button = UI(name, parent).gameObject.AddComponent<Button>();
        // Listeners are added in argument order, and none are added when no action is passed.
        foreach (var action in onClick) button.onClick.AddListener(action);
        return button;
    }

    // A tab toggle: turning it on calls onSelected.
    static Toggle Tab(string name, Transform parent, UnityAction onSelected, bool on = false)
    {
        var toggle = UI(name, parent).gameObject.AddComponent<Toggle>();
        // The state is set before any listener exists, so a starting tab's handler does not run
        // during building.
        toggle.isOn = on;
        // Only turning on calls onSelected, so a tab switched off by its group runs nothing.
        if (onSelected != null) toggle.onValueChanged.AddListener(on => { if (on) onSelected(); });
        return toggle;
    }

    // Puts tab toggles in one group (on their parent), so turning one on turns the others off.
    static void Group(params Toggle[] toggles)
    {
        // A new ToggleGroup is added to the first toggle's parent, and every toggle passed in
        // joins it.
        var group = toggles[0].transform.parent.gameObject.AddComponent<ToggleGroup>();
        foreach (var toggle in toggles) toggle.group = group;
    }

    static SliderView SliderRow(string name, Transform parent, UnityAction<float> onChange)
    {
        var view = UI(name, parent).gameObject.AddComponent<SliderView>();
        view.slider = view.gameObject.AddComponent<Slider>();
        view.valueText = Label(name + "Value", view.transform);
        // The row's own display listener is added first, then the caller's handler.
        view.slider.onValueChanged.AddListener(view.OnValueChanged);
        view.slider.onValueChanged.AddListener(onChange);
        return view;
    }

    // An on/off switch: a slider that shows the state, and a button that flips it then stores it.
    static SwitchView Switch(string name, Transform parent, UnityAction onSwitch)
    {
        var view = UI(name, parent).gameObject.AddComponent<SwitchView>();
        // The switch's slider is a child named after the switch.
        view.slider = UI(name + "Slider", view.transform).gameObject.AddComponent<Slider>();
        var button = view.gameObject.AddComponent<Button>();
        button.onClick.AddListener(view.OnClick);
        button.onClick.AddListener(onSwitch);
        return view;
    }

    static SpriteRenderer Spr(string name, Transform parent)
    {
        var renderer = Obj(name, parent).AddComponent<SpriteRenderer>();
        renderer.sprite = Art();
        return renderer;
    }

    static void Trigger(GameObject go, float radius)
    {
        var circle = go.AddComponent<CircleCollider2D>();
        // Each caller picks the radius: 0.1 for missiles and dots, 0.45 for gates and apertures.
        circle.radius = radius;
        circle.isTrigger = true;
    }

    static T Hidden<T>(T part) where T : Component
    {
        // Deactivating the object makes all its children inactive in the hierarchy, so show and
        // the commands' lookup of shown objects skip them.
        part.gameObject.SetActive(false);
        return part;
    }

    static T Prefab<T>(T part) where T : Component
    {
        // The component is returned unchanged, so calls can be chained.
        Engine.Prefab(part.gameObject);
        return part;
    }

    // Blank placeholder art and sound.
    static Sprite Art() => new Sprite();

    /// <summary>
    /// Only the name is set. Each call makes a new clip, even when names repeat, as with "absorb"
    /// on each wall.
    /// </summary>
    static AudioClip Sound(string name) => new AudioClip { name = name };
}
