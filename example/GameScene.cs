/*
 * Builds the whole game scene from code at load time. Build first clears what the previous load
 * left. It then creates the cameras, floor, player, the GameManager object with its manager
 * scripts, the canvas UI, the ability and object pools, the enemy groups, the missions and the
 * ships, setting each script's fields as it goes. Every object passes through Obj, which records
 * it in Built; templates made through Prefab are kept in prefabs so the next Build can destroy
 * them, and pooled objects are spread apart by Park through the shared parked counter. The order
 * of the Build steps matters because later steps find earlier objects by tag, by child index or
 * through fields already set. FillInspector runs last and fills every still-empty serialized slot
 * of the built scripts with an empty value or a shared placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cinemachine;
using NorriRo;

/// <summary>
/// The game scene (build index 0), built in code: what the Unity scene file would hold. Objects
/// that the scripts find by tag, index by child position or read for numbers are built here, in
/// the child order the scripts expect. Other inspector references are filled at the end by
/// FillInspector with blank placeholders.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// The six names drive three parallel lists: one exhaust child per name under the player, one
    /// ShipContainer per name under ShipList, and index i into ImmortalGameManager.shipIDList.
    /// Adding a name therefore needs an entry at the same index in that list.
    /// </summary>
    static readonly string[] ShipNames = { "Falcon", "Viper", "Raven", "Comet", "Nova", "Wasp" };

    // Prefab templates (assets, not scene objects), and the inactive root of the placeholders.
    static readonly List<GameObject> prefabs = new List<GameObject>();
    /// <summary>
    /// Inactive root that every blank made by Blank is parented to, so the placeholder objects
    /// under it are never active in the hierarchy.
    /// </summary>
    static GameObject placeholders;
    /// <summary>
    /// Count of objects parked so far in this Build; Park turns it into a distinct far-off
    /// position, and Build resets it to zero.
    /// </summary>
    static int parked;
    /// <summary>
    /// The single explosion template made by Explosion. Every enemy and MatchUp block gets this
    /// same ParticleSystem as its explosionParticles, so it must exist before BuildEnemies runs.
    /// </summary>
    static ParticleSystem explosion;

    /// <summary>The objects the last Build made (clones made later by the scripts are not in it).</summary>
    internal static readonly HashSet<GameObject> Built = new HashSet<GameObject>();

    /// <summary>The build target's input mode: PC (keyboard, on-screen stick) or Android (split-screen touch with the HUD off).</summary>
    public static InputManager.DeviceType Device = InputManager.DeviceType.PC;

    public static void Build()
    {
        // Templates are not scene objects, so they are destroyed here by hand. Built is emptied so
        // that FillInspector and other readers see only this load's objects.
        // UnityEngine.Object.Destroy takes effect at the end of the frame, not at once.
        parked = 0;
        foreach (GameObject p in prefabs) UnityEngine.Object.Destroy(p);  // the previous load's templates
        prefabs.Clear();
        Built.Clear();
        // The placeholder root is made before anything else so that Blank can parent to it. It
        // goes through Obj and so is itself in Built, but it carries no scripts for FillInspector
        // to visit.
        placeholders = Off(Obj("Placeholders"));
        // The explosion template comes before the enemies because Group and the MatchUp blocks
        // copy the explosion field.
        explosion = Explosion();

        // Creation order is the Awake/Start order: the player starts before GameManager, which
        // reads its base exp and mobile circles; ScoreManager starts before GameManager too.
        BuildCameras();
        BuildFloor();
        // BuildPlayer must follow BuildCameras: it finds the gameplay camera by its CamShake tag
        // to set the follow target. BuildUI later uses Camera.main, which is the MainCamera-tagged
        // camera made there.
        PlayerBase player = BuildPlayer();
        GameObject managers = Obj("Managers");
        // One object carries all seven manager scripts, added in this order. BuildUI,
        // BuildMissions and BuildShips reach each of them through GetComponent on this object.
        GameObject gm = Obj("GameManager", managers, "GameManager", typeof(ScoreManager), typeof(GameManager),
            typeof(SoundManager), typeof(UIManager), typeof(AbilityUIManager), typeof(TutorialManager), typeof(MissionManager));
        Obj("World", managers);
        BuildUI(gm, player);
        // BuildAbilities runs after BuildUI because the load-out panel it fills with buttons is
        // the AbilityLoadOutUI object that BuildUI stores in UIManager.
        BuildAbilities(player, gm.GetComponent<UIManager>().abilityLoadOutUI);
        BuildPools();
        BuildEnemies();
        // BuildMissions sets GameManager.MissionPool, and BuildShips reads the shop and lottery
        // panels and the player's exhaust child, so both must come after BuildUI and BuildPlayer.
        BuildMissions(gm.GetComponent<GameManager>());
        BuildShips(gm.GetComponent<GameManager>(), player);
        // The music source is a separate root object with DontDestroyOnLoadScript. It is made
        // before FillInspector so that SoundManager's field is already set when the slots are
        // checked.
        gm.GetComponent<SoundManager>().musicSource = Obj("MusicPlayer", null, null, typeof(AudioSource), typeof(DontDestroyOnLoadScript)).GetComponent<AudioSource>();
        // FillInspector runs last because it only fills slots that are still null. Every reference
        // set above is kept, and every object built above gets visited.
        FillInspector();
    }

    // ---------------------------------------------------------------- helpers

    static GameObject Obj(string name, GameObject parent = null, string tag = null, params Type[] components)
    {
        // Every object made here is recorded in Built, including UI, pool items and template
        // sources; Built is the set FillInspector walks.
        GameObject go = new GameObject(name);
        Built.Add(go);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        // Adding a RectTransform replaces the plain Transform, so any child of a canvas or UI
        // object takes part in UI layout. Parenting comes first, with worldPositionStays false, so
        // the child keeps default local values.
        if (parent != null && parent.transform is RectTransform) go.AddComponent<RectTransform>();   // UI
        if (tag != null) go.tag = tag;
        // On an active object, each script's Awake runs inside this AddComponent call, in the
        // order given. It therefore sees none of the values the builders assign after Obj returns.
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// Creates a named child with one component and returns that component, so builders can set its
    /// fields in one step.
    /// </summary>
    static T Add<T>(GameObject parent, string name, string tag = null) where T : Component
    {
        return Obj(name, parent, tag, typeof(T)).GetComponent<T>();
    }

    /// <summary>
    /// Deactivates and returns the object, so a builder can create, hide and store it in one
    /// expression; Awake has already run by then, during Obj.
    /// </summary>
    static GameObject Off(GameObject go) { go.SetActive(false); return go; }

    /// <summary>
    /// Same as above for a component: it hides the whole object carrying it.
    /// </summary>
    static GameObject Off(Component c) { return Off(c.gameObject); }

    /// <summary>
    /// The source object is made through Obj, so it also lands in Built. The result of
    /// EngineHost.MakePrefab is kept in prefabs for the next Build to destroy.
    /// </summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        GameObject p = EngineHost.MakePrefab(Obj(name, null, null, components));
        prefabs.Add(p);
        return p;
    }

    /// <summary>A trigger child with a kinematic body of its own, so that its parent's body does not get its triggers.</summary>
    static SphereCollider Own(GameObject go, float radius)
    {
        Body(go, true);
        return Sphere(go, radius);
    }

    /// <summary>
    /// TextMeshPro text on a new child; the default empty text leaves the content to be set at run
    /// time.
    /// </summary>
    static TextMeshProUGUI Tmp(GameObject parent, string name, string text = "")
    {
        TextMeshProUGUI t = Add<TextMeshProUGUI>(parent, name);
        t.text = text;
        return t;
    }

    /// <summary>
    /// Legacy UI Text on a new child, used for the fields that are given a Text rather than a
    /// TextMeshPro component.
    /// </summary>
    static Text Txt(GameObject parent, string name, string text = "")
    {
        Text t = Add<Text>(parent, name);
        t.text = text;
        return t;
    }

    static Image Img(GameObject parent, string name) { return Add<Image>(parent, name); }

    /// <summary>
    /// Image and Button share one object. The optional TMP label becomes its child 0, which shifts
    /// every later child index. For example, the ad button's countdown is child 3 because it comes
    /// after the label, Icon and Frame.
    /// </summary>
    static GameObject Btn(GameObject parent, string name, string label = null)
    {
        GameObject b = Obj(name, parent, null, typeof(Image), typeof(Button));
        if (label != null) Tmp(b, name + "Label", label);
        return b;
    }

    /// <summary>A settings toggle: child 0 its label, child 1 the state image with the ON/OFF text.</summary>
    static GameObject Toggle(GameObject parent, string name, string label)
    {
        GameObject b = Btn(parent, name, label);
        // The state text sits inside the State image, so the toggle has its label at child 0 and
        // State at child 1. Every toggle starts showing ON.
        Tmp(Img(b, name + "State").gameObject, name + "StateText", "ON");
        return b;
    }

    /// <summary>
    /// Every sphere made here is a trigger, so these colliders report overlaps and never push
    /// bodies apart.
    /// </summary>
    static SphereCollider Sphere(GameObject go, float radius)
    {
        SphereCollider c = go.AddComponent<SphereCollider>();
        c.isTrigger = true;
        c.radius = radius;
        return c;
    }

    /// <summary>
    /// Gravity is off on every body made here. Bodies are dynamic unless kinematic is asked for, as
    /// Own and the lasers do.
    /// </summary>
    static Rigidbody Body(GameObject go, bool kinematic = false)
    {
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.isKinematic = kinematic;
        return rb;
    }

    /// <summary>
    /// Each model gets its own new empty Mesh and its own Standard material, named after the
    /// object, so changing one model's material leaves the others alone.
    /// </summary>
    static GameObject Model(GameObject parent, string name = "Model")
    {
        GameObject m = Obj(name, parent, null, typeof(MeshFilter), typeof(MeshRenderer));
        m.GetComponent<MeshFilter>().mesh = new Mesh();
        m.GetComponent<Renderer>().material = new Material(Shader.Find("Standard")) { name = name };
        return m;
    }

    /// <summary>Pooled objects wait far off the play area, apart from each other.</summary>
    static GameObject Park(GameObject go)
    {
        // Positions step 10 along x for 100 objects, then move to the next row 10 further back in
        // z. Because parked++ is evaluated before parked / 100, the first object sits at (0, 0,
        // -5000) and the hundredth at (990, 0, -5010). Objects 101 to 199 then fill the -5010 row
        // from x 0 to 980.
        go.transform.position = new Vector3(10 * (parked++ % 100), 0, -5000 - 10 * (parked / 100));
        return go;
    }

    /// <summary>
    /// The pool root is a top-level object tagged with its own name. Each item the make function
    /// returns is parked before the next one is made.
    /// </summary>
    static GameObject Pool(string tag, int count, Func<GameObject, GameObject> make)
    {
        GameObject pool = Obj(tag, null, tag);
        for (int i = 0; i < count; i++) Park(make(pool));
        return pool;
    }

    // ---------------------------------------------------------------- cameras and player

    static void BuildCameras()
    {
        // The main camera sits 60 up and 30 back, looking at the origin. It carries the MainCamera
        // tag that Camera.main, and so BuildUI, rely on.
        GameObject cam = Obj("MainCamera", null, "MainCamera", typeof(Camera), typeof(ScreenShake));
        cam.transform.position = new Vector3(0, 60, -30);
        cam.transform.LookAt(Vector3.zero);
        GameObject pool = Obj("CinemachinePool", null, "CinemachinePool");
        pool.transform.position = cam.transform.position;                 // the virtual cameras start at the main camera
        pool.transform.rotation = cam.transform.rotation;
        // The gameplay camera's CamShake tag is what BuildPlayer searches for. The Perlin noise
        // stage added next is the Cinemachine component that holds the noise amplitude and
        // frequency gains.
        CinemachineVirtualCamera game = Add<CinemachineVirtualCamera>(pool, "GameplayCam", "CamShake");
        game.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        // The menu camera gets no noise stage and no tag.
        Add<CinemachineVirtualCamera>(pool, "MenuCam");
    }

    /// <summary>The endless floor under the play area, with particles walking its grid lines.</summary>
    static void BuildFloor()
    {
        GridManager grid = Add<GridManager>(null, "Floor");
        grid.length = 5;
        grid.localScale = 3;                                               // 30-unit tiles
        grid.yPos = -12;                                                   // below the ship and its triggers
        grid.gridMaterial = new Material(Shader.Find("Standard")) { name = "Grid" };
        // The particle object is a child of the floor, and its world position is set to the floor
        // height of -12 so that the particles run on the grid plane.
        NetworkMovement net = Obj("NetworkParticles", grid.gameObject, null, typeof(ParticleSystem), typeof(NetworkMovement)).GetComponent<NetworkMovement>();
        net.transform.position = new Vector3(0, -12, 0);
        // The bounds are 90 units across in x and z around the centre, spanning -45 to 45, and 10
        // units high.
        net.bounds = new Bounds(Vector3.zero, new Vector3(90, 10, 90));
        ParticleSystem ps = net.GetComponent<ParticleSystem>();
        // At 8 particles a second, each living 5 seconds, about 40 are alive once the system has
        // settled.
        ps.emissionRate = 8;
        ps.startLifetime = 5;
        // Started here at build time rather than left to any script.
        ps.Play();
    }

    /// <summary>An enemy's explosion: its one-shot sound switches the pooled object off when it ends.</summary>
    static ParticleSystem Explosion()
    {
        GameObject e = Prefab("Explosion", typeof(ParticleSystem), typeof(AudioSource), typeof(AudioScript));
        // The clip is 44100 samples at 44100 Hz on one channel, which is where the one-second
        // length comes from.
        e.GetComponent<AudioSource>().clip = AudioClip.Create("Explosion", 44100, 1, 44100, false);   // 1 s
        // Only the ParticleSystem is returned; the sound and AudioScript are reached through that
        // component's object.
        return e.GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// The player's child order is used elsewhere: 0 is the ship model, 1 the exhausts (read by
    /// BuildShips), 2 the exp increaser, followed by the parry trigger and the rest.
    /// </summary>
    static PlayerBase BuildPlayer()
    {
        GameObject p = Obj("Player", null, "Player", typeof(PlayerBase), typeof(PlayerMovement), typeof(InputManager));
        // Device is copied into InputManager here, so it must be set before Build for a load to
        // use it.
        p.GetComponent<InputManager>().e_Controller = Device;
        // A dynamic body with drag 1, so the ship slows once no force pushes it.
        Body(p).drag = 1;
        // The player's own 1.5-unit trigger. The child triggers each carry a kinematic body, so
        // they do not report through this body.
        Sphere(p, 1.5f);
        Model(p, "ShipModel");                                             // child 0
        GameObject exhausts = Obj("Exhausts", p);                          // child 1
        // One exhaust per ship, in ShipNames order. Only the first stays active, matching the
        // single owned ship.
        foreach (string n in ShipNames) Obj(n, exhausts, null, typeof(ParticleSystem), typeof(AudioSource));
        for (int i = 1; i < ShipNames.Length; i++) Off(exhausts.transform.GetChild(i));
        Obj("ExpIncreaser", p);                                            // child 2
        GameObject enter = Obj("ParryEnter", p, null, typeof(PlayerParryEnter));
        Own(enter, 8);
        // Four glow children are made first, which is what puts GaugeUI at index 4 under
        // ParryEnter.
        for (int i = 0; i < 4; i++) Obj("Glow" + i, enter);
        GameObject gauge = Obj("GaugeUI", enter);                          // child 4: gauge, ring
        Img(gauge, "Gauge");
        Img(gauge, "Ring");
        // The barrier starts hidden and is handed to PlayerBase through parryBarrier.
        GameObject barrier = Off(Obj("ParryBarrier", p, "PlayerBarrier", typeof(PlayerParryBarrier)));
        Own(barrier, 1);
        // With a collider radius of 1 and a scale of 5, the barrier's trigger reaches 5 units.
        barrier.transform.localScale = Vector3.one * 5;                    // the full barrier radius
        Obj("Rig", p, null, typeof(Animator));
        GameObject wrap = Obj("WrapParticles", p, null, typeof(ParticleSystem), typeof(AudioSource));
        Own(Obj("EnemySpawnRadius", p, "EnemySpawnRadius"), 60);         // the area enemies are kept in
        Own(Obj("TutorialBubble", p, null, typeof(TutorialBubble)), 10);  // the first bullet in it starts the parry lesson

        PlayerBase pb = p.GetComponent<PlayerBase>();
        pb.parryBarrier = barrier;
        // Three health points, matching the three heart images BuildUI adds.
        pb.health = 3;
        // One owned ship, matching ShipNames[0] being the only owned ShipContainer in BuildShips.
        pb.ownedShipsInfo = new ShipCollection { ownedShipCount = 1 };
        PlayerMovement pm = p.GetComponent<PlayerMovement>();
        pm.acceleration = 100;
        pm.idleAcceleration = 2;
        pm.camAmp = 2;
        pm.camFreq = 2;
        pm.duration = 0.2f;
        // Movement drives only the first exhaust's particles, the one left active.
        pm.exhaustParticles = exhausts.transform.GetChild(0).GetComponent<ParticleSystem>();
        pm.wrapParticles = wrap.GetComponent<ParticleSystem>();
        pm.abilityParticles = Obj("AbilityParticles", p);
        // FindGameObjectWithTag only finds active objects, and BuildCameras left GameplayCam
        // active.
        GameObject.FindGameObjectWithTag("CamShake").GetComponent<CinemachineVirtualCamera>().Follow = p.transform;   // the gameplay camera
        return pb;
    }

    // ---------------------------------------------------------------- UI

    static void BuildUI(GameObject gm, PlayerBase player)
    {
        // All UI sits under one canvas, in creation order. Each manager gets its fields set as its
        // panel is made.
        UIManager ui = gm.GetComponent<UIManager>();
        ScoreManager sm = gm.GetComponent<ScoreManager>();
        MissionManager mm = gm.GetComponent<MissionManager>();
        AbilityUIManager aui = gm.GetComponent<AbilityUIManager>();
        TutorialManager tut = gm.GetComponent<TutorialManager>();
        // The canvas has no parent, so it is given a RectTransform explicitly; Obj then gives one
        // to every child below it.
        GameObject canvas = Obj("Canvas", null, null, typeof(RectTransform), typeof(Canvas));
        player.gradientEdge = Off(Img(canvas, "GradientEdge"));

        // The two stick circles are grouped under the ControlsUI tag, while the special circle is
        // a direct child of MobileControls.
        GameObject mobile = Obj("MobileControls", canvas);
        GameObject controls = Obj("ControlsUI", mobile, "ControlsUI");
        Img(controls, "OuterCircle");
        Img(controls, "InnerCircle");
        Img(mobile, "SpecialCircle");

        ui.HudUI = Obj("HudUI", canvas);
        GameObject stick = Obj("HUDAnologStick", ui.HudUI, "HUDAnologStick", typeof(Image), typeof(AnologStickScript));
        // ScreenToWorldPoint takes pixel (250, 350), measured from the bottom-left, at 10 units in
        // front of the main camera and returns a world position. It needs the MainCamera made by
        // BuildCameras.
        stick.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(250, 350, 10));   // on a camera-space canvas
        AnologStickScript ass = stick.GetComponent<AnologStickScript>();
        ass.AnologStick = Img(stick, "AnologStick").gameObject;
        ass.maxRadius = 80;
        // The parry button starts hidden. The special button next to it stays shown and is not
        // stored in any field.
        ui.parryButton = Off(Btn(ui.HudUI, "ParryButton", "PARRY"));
        Btn(ui.HudUI, "AbilityButton", "SPECIAL");

        ui.permenantUI = Obj("PermanentUI", canvas);
        // StatsUI children: 0 is the score text, 1 the label and 2 the health row.
        sm.statsUI = Obj("StatsUI", ui.permenantUI, null, typeof(Image));
        sm.scoreText = Tmp(sm.statsUI, "ScoreText", "0");
        Tmp(sm.statsUI, "ScoreLabel", "SCORE");
        GameObject hearts = Obj("Health", sm.statsUI);                     // statsUI child 2
        // Three hearts, named Heart1 to Heart3, one per point of player health.
        for (int i = 0; i < 3; i++) Img(hearts, "Heart" + (i + 1));
        ui.gameVersionText = Txt(ui.permenantUI, "GameVersionText");
        ui.SettingButton = Btn(canvas, "SettingButton");

        // Run-time panels start hidden. The mission texts inside this one are stored on
        // MissionManager.
        ui.gameUI = Off(Obj("GameUI", canvas));
        ui.ParryPowerGaugeText = Txt(ui.gameUI, "ParryPowerGaugeText", "0");
        ui.abilityNameText = Txt(ui.gameUI, "AbilityNameText");
        ui.TeirLevelUI = Tmp(ui.gameUI, "TeirLevelUI").gameObject;
        ui.rewardActiveText = Tmp(ui.gameUI, "RewardActiveText");
        mm.progressText = Tmp(ui.gameUI, "MissionProgressText");
        mm.completedUI = Off(Tmp(ui.gameUI, "MissionCompleted", "Mission complete!"));
        mm.failedUI = Off(Obj("MissionFailed", ui.gameUI));
        mm.failedText = Tmp(mm.failedUI, "FailedText");
        ui.onScreenGameUI = Off(Obj("OnScreenGameUI", canvas));
        Btn(ui.onScreenGameUI, "PauseButton", "II");

        ui.abilityUI = Off(Obj("AbilityUI", canvas));
        // Slots 0 to 2 hold the low, mid and high backgrounds, and slots 3 to 5 the icon buttons
        // made inside them, so icon i + 3 is a child of background i.
        Image[] tiers = new Image[6];
        for (int i = 0; i < 3; i++)
        {
            tiers[i] = Img(ui.abilityUI, new[] { "Low", "Mid", "High" }[i] + "TeirBackground");
            tiers[i + 3] = Btn(tiers[i].gameObject, "Icon").GetComponent<Image>();
        }
        aui.lowTeirImageBackground = tiers[0]; aui.midTeirImageBackground = tiers[1]; aui.highTeirImageBackground = tiers[2];
        aui.lowTeirImage = tiers[3]; aui.midTeirImage = tiers[4]; aui.highTeirImage = tiers[5];
        aui.flashSpeed = 2;
        aui.enabled = false;                                               // StartGame enables it

        ui.startUI = Obj("StartUI", canvas);
        sm.highScoreText = Tmp(ui.startUI, "HighScoreText", "0");
        Tmp(sm.highScoreText.gameObject, "HighScoreLabel", "BEST");
        Off(Tmp(sm.highScoreText.gameObject, "NewHighScore", "NEW!"));     // child 1
        // The Button component is stored, not its object.
        ui.startButton = Btn(ui.startUI, "StartButton", "START").GetComponent<Button>();
        Tmp(ui.startUI, "Hint", "Steer to start");
        // The load-out panel is left empty here; BuildAbilities adds one button per ability to it.
        ui.abilityLoadOutUI = Obj("AbilityLoadOutUI", canvas);

        ui.MenuUI = Obj("MenuUI", ui.startUI);                            // hidden with the start UI in a run
        Btn(ui.MenuUI, "ShopButton", "SHIPS");
        ui.shipLotteryButton = Btn(ui.MenuUI, "LotteryButton");
        // The badge is made before the label, so it is child 0 of the lottery button, with the
        // notification text inside it.
        ui.lottoNotification = Tmp(Obj("Badge", ui.shipLotteryButton), "LottoNotification");   // child 0
        Tmp(ui.shipLotteryButton, "LotteryButtonLabel", "LOTTERY");
        GameObject missions = Btn(ui.MenuUI, "MissionButton", "MISSIONS");
        ui.missionNotification = Off(Tmp(missions, "MissionNotification", "!"));
        ui.missionRefresh = Off(Tmp(missions, "MissionRefresh", "NEW"));
        ui.giftButton = Off(Btn(ui.MenuUI, "GiftButton"));
        ui.dailyRewardNotification = Off(Obj("DailyRewardNotification", ui.MenuUI));
        // This count text and the shop's are handed together to ScoreManager below as
        // shipCountText.
        TextMeshProUGUI shipCount = Tmp(ui.MenuUI, "ShipCountText");

        // Settings rows, each with a UITransition: 4 is the tutorial row, 5 the HUD row, each
        // with its "off" overlay at child 0.
        ui.SettingUI = Obj("SettingUI", canvas);
        GameObject[] rows = new GameObject[6];
        // Six rows, indexed 0 to 5 in creation order, each carrying a UITransition.
        for (int i = 0; i < 6; i++) rows[i] = Obj("Row" + i, ui.SettingUI, null, typeof(UITransition));
        ui.sfxButton = Toggle(rows[0], "SfxButton", "SFX");
        ui.musicButton = Toggle(rows[1], "MusicButton", "MUSIC");
        ui.vibrateButton = Toggle(rows[2], "VibrateButton", "VIBRATE");
        Btn(rows[3], "ResetButton", "RESET PROGRESS");
        // Each overlay is created before its toggle, which is what places it at child 0 of its
        // row.
        Off(Img(rows[4], "TutorialOffOverlay"));
        ui.tutorialButton = Toggle(rows[4], "TutorialButton", "TUTORIAL");
        Off(Img(rows[5], "HUDOffOverlay"));
        ui.HUDVisibilityButton = Toggle(rows[5], "HUDVisibilityButton", "HUD");

        ui.menuBackgroundUI = Obj("MenuBackground", canvas);
        // 35 hex images, Hex0 to Hex34, as children of the menu background.
        for (int i = 0; i < 35; i++) Img(ui.menuBackgroundUI, "Hex" + i);

        // EndGameManager lives on the end panel itself, so the child indices below are counted
        // from the panel.
        ui.endGameUI = Off(Obj("EndGameUI", canvas, null, typeof(EndGameManager)));
        EndGameManager egm = ui.endGameUI.GetComponent<EndGameManager>();
        Tmp(ui.endGameUI, "ScorePercent");                                 // EndGameManager child 0
        ui.endScoreText = Tmp(ui.endGameUI, "EndScoreText");
        GameObject pivot = Obj("XpRing", ui.endGameUI);                    // endXpBarText.parent.parent
        // The text sits two levels down, in XpRingContent inside XpRing, so its parent's parent is
        // the ring object.
        ui.endXpBarText = Tmp(Obj("XpRingContent", pivot), "EndXpBarText");
        ui.endXpBar = Img(ui.endGameUI, "EndXpBar");
        ui.endLvlText = Tmp(ui.endGameUI, "EndLvlText");
        ui.endLvlUpText = Off(Tmp(ui.endGameUI, "EndLvlUpText", "LEVEL UP!"));
        ui.adButton = Btn(ui.endGameUI, "AdButton", "WATCH AD: 2x XP").GetComponent<Button>();
        Img(ui.adButton.gameObject, "Icon");
        Img(ui.adButton.gameObject, "Frame");
        // The label made by Btn is child 0, Icon is 1 and Frame is 2, which makes the countdown
        // child 3.
        Tmp(ui.adButton.gameObject, "AdCountDown");                        // adButton child 3
        // The button is hidden only after its children are added; the children stay active
        // themselves and show whenever the button does.
        Off(ui.adButton);
        ui.adWatchText = Tmp(ui.endGameUI, "AdWatchText");
        ui.skipButton = Btn(ui.endGameUI, "SkipButton", "TAP TO SKIP");
        ui.playAgainButton = Btn(ui.endGameUI, "PlayAgainButton", "PLAY AGAIN");
        ui.mainMenuButton = Btn(ui.endGameUI, "MainMenuButton", "HOME").GetComponent<Button>();
        egm.player = player.gameObject;
        egm.currencyText = Tmp(ui.endGameUI, "EndCurrencyText");
        egm.levelText = Tmp(ui.endGameUI, "EndLevelText");
        egm.levelPercentText = Tmp(ui.endGameUI, "EndLevelPercentText");
        egm.currentScore = Tmp(ui.endGameUI, "EndCurrentScore", "0");
        // This exchangeAmount and UIManager's, set in BuildShips, are separate fields that hold
        // the same value.
        egm.exchangeAmount = 2;

        ui.pauseUI = Off(Obj("PauseUI", canvas));
        Tmp(ui.pauseUI, "PausedText", "PAUSED");
        Btn(ui.pauseUI, "ResumeButton", "RESUME");
        Btn(ui.pauseUI, "HomeButton", "HOME");
        ui.unPauseUI = Off(Obj("UnPauseUI", canvas));
        ui.unPauseCountDownText = Tmp(ui.unPauseUI, "UnPauseCountDownText");
        // The warning is a TMP text placed directly on the canvas and hidden at start.
        ui.WarningUI = Off(Tmp(canvas, "WarningUI", "WARNING"));

        ui.missionUI = Off(Obj("MissionUI", canvas));
        // Three mission containers, named DailyMission1UI to DailyMission3UI.
        ui.dailyMission1UI = MissionContainer(ui.missionUI, 1);
        ui.dailyMission2UI = MissionContainer(ui.missionUI, 2);
        ui.dailyMission3UI = MissionContainer(ui.missionUI, 3);

        // ShopUIManager sits on this panel, so its children count from here: Title 0, count text
        // 1, and so on through Equip at 7.
        ui.shipShopUI = Off(Obj("ShipShopUI", canvas, null, typeof(ShopUIManager)));
        Tmp(ui.shipShopUI, "Title", "SHIPS");
        TextMeshProUGUI shopCount = Tmp(ui.shipShopUI, "ShopShipCountText");
        Btn(ui.shipShopUI, "PreviousButton", "<");                         // child 2
        Btn(ui.shipShopUI, "NextButton", ">");                             // child 3
        Tmp(ui.shipShopUI, "NotEnoughText", "Not enough currency");        // child 4
        Btn(ui.shipShopUI, "BackButton", "BACK");
        GameObject palette = Obj("Palette", ui.shipShopUI);                // child 6
        for (int i = 0; i < 3; i++) Btn(palette, "Pallete" + (i + 1));
        Btn(ui.shipShopUI, "EquipButton", "EQUIP");                        // child 7
        // The menu count comes first in the array, the shop count second.
        sm.shipCountText = new[] { shipCount, shopCount };

        // The panel is built active and switched off only once it is complete.
        ui.shipLotteryUI = Off(BuildLottery(canvas));

        GameObject hints = Obj("TutorialHints", canvas);
        // Each hint returns its panel and passes its Impact image back through the out parameter
        // into TutorialManager's field.
        tut.leftSideUI = Hint(hints, "LeftSideUI", out tut.leftImpact);
        tut.rightSide1UI = Hint(hints, "RightSide1UI", out tut.right1Impact);
        tut.rightSide2UI = Hint(hints, "RightSide2UI", out tut.right2Impact);
        tut.TutorialUI = Off(Obj("TutorialUI", canvas));
        // Each tutorial panel holds its slides under a Slides child, and only the first slide
        // starts shown.
        tut.movingTutUI = Slides(tut.TutorialUI, "MovingTutUI", "Hold an arrow key or drag on the left half to steer.", "Steer again to begin!");
        tut.parryTutUI = Slides(tut.TutorialUI, "ParryTutUI", "Bullets inside the bubble can be parried.", "Press Fire1 to raise the barrier and clap back!");
        tut.abilityTutUI = Slides(tut.TutorialUI, "AbilityTutUI", "Parry power fills your special.", "Press Fire2 or swipe right to use it!");
        tut.tutButton = Off(Btn(tut.TutorialUI, "TutButton", "NEXT"));
        tut.numOfSlidesText = Tmp(tut.TutorialUI, "NumOfSlidesText");
    }

    /// <summary>
    /// A mission row holds texts for name, difficulty, description and progress, then a hidden
    /// completion text, a rewards holder, and the track and claim groups.
    /// </summary>
    static MissionUIContainer MissionContainer(GameObject parent, int n)
    {
        MissionUIContainer c = Add<MissionUIContainer>(parent, "DailyMission" + n + "UI");
        GameObject go = c.gameObject;
        c.missionNameText = Tmp(go, "MissionNameText");
        c.missionDifficultyText = Tmp(go, "MissionDifficultyText");
        c.missionDescText = Tmp(go, "MissionDescText");
        c.progressTrackerText = Tmp(go, "ProgressTrackerText");
        c.completeTextObj = Off(Tmp(go, "CompleteText", "COMPLETE"));
        c.rewardObj = Obj("Rewards", go);
        c.setMissionActiveButtonUI = Obj("TrackButtonUI", go);
        Btn(c.setMissionActiveButtonUI, "TrackButton", "TRACK");
        Obj("Frame", c.setMissionActiveButtonUI);
        // Under TrackButtonUI the button is child 0, Frame is 1 and this hidden TRACKED text is 2.
        Off(Tmp(c.setMissionActiveButtonUI, "Tracked", "TRACKED"));       // child 2
        c.acceptRewardButtonUI = Obj("ClaimButtonUI", go);
        Btn(c.acceptRewardButtonUI, "ClaimButton", "CLAIM");
        return c;
    }

    /// <summary>
    /// Builds the lottery panel with ShopLotteryUIManager on it. The display's children are created
    /// in the order their index comments give.
    /// </summary>
    static GameObject BuildLottery(GameObject canvas)
    {
        GameObject lot = Obj("ShipLotteryUI", canvas, null, typeof(ShopLotteryUIManager));
        ShopLotteryUIManager m = lot.GetComponent<ShopLotteryUIManager>();
        GameObject display = Obj("Display", lot);                          // shopLotteryUI child 0
        Img(display, "Fill");
        Obj("Machine", display);
        Model(display, "Prize");                                           // child 2
        Obj("Sparkles", display, null, typeof(ParticleSystem));            // child 3
        Tmp(display, "PrizeText");                                         // child 4
        Off(Tmp(display, "NewShipBadge", "NEW SHIP!"));                    // child 5
        Model(display, "Glow");                                            // child 6
        GameObject fx = Obj("LottoEffect", display, null, typeof(Animator), typeof(LottoEffect));   // child 7
        Model(fx, "QuestionMark");
        GameObject cubes = Obj("PixelCubes", fx);
        // Eight cubes in two rows of four. x is i % 4 - 1.5, giving -1.5, -0.5, 0.5 and 1.5; y
        // uses integer division, i / 4 - 0.5, giving -0.5 for cubes 0 to 3 and 0.5 for cubes 4 to
        // 7. The grid is therefore centred on the mark.
        for (int i = 0; i < 8; i++) Model(cubes, "Cube" + i).transform.localPosition = new Vector3(i % 4 - 1.5f, i / 4 - 0.5f, 0);   // around the mark
        Obj("Particles", fx, null, typeof(ParticleSystem));
        // Under LottoEffect, QuestionMark is 0, PixelCubes 1 and Particles 2, so this empty object
        // is 3.
        Obj("Explosion", fx);                                              // child 3
        Btn(lot, "RollButton", "ROLL");
        m.costText = Tmp(lot, "CostText");
        m.lottoText = Tmp(lot, "LottoText", "0");
        m.currencyIcon = Img(lot, "CurrencyIcon");
        Btn(lot, "BackButton", "BACK");
        // The manager's shopLotteryUI is its own panel, the same object returned to BuildUI.
        m.shopLotteryUI = lot;
        m.cost = 1;
        return lot;
    }

    /// <summary>
    /// A hint panel with Screen at 0, Hand at 1 and Impact at 2, hidden at start.
    /// </summary>
    static GameObject Hint(GameObject parent, string name, out GameObject impact)
    {
        GameObject side = Off(Obj(name, parent));
        Img(side, "Screen");
        Img(side, "Hand");
        impact = Img(side, "Impact").gameObject;
        return side;
    }

    /// <summary>
    /// Builds one hidden tutorial panel. Each string becomes a TMP slide named Slide1, Slide2 and
    /// so on.
    /// </summary>
    static GameObject Slides(GameObject parent, string name, params string[] slides)
    {
        GameObject panel = Off(Obj(name, parent));
        GameObject holder = Obj("Slides", panel);
        for (int i = 0; i < slides.Length; i++)
        {
            TextMeshProUGUI s = Tmp(holder, "Slide" + (i + 1), slides[i]);
            // Only Slide1 stays active; with two strings, Slide2 starts hidden.
            if (i > 0) Off(s);
        }
        return panel;
    }

    // ---------------------------------------------------------------- abilities and pools

    static void BuildAbilities(PlayerBase player, GameObject loadOut)
    {
        // The pool's child order matters below: names[i] labels child i, so the six Add calls and
        // the names array must stay in the same order.
        GameObject pool = Obj("AbilityPool", null, "AbilityPool");
        AutoClapBack acb = Add<AutoClapBack>(pool, "AutoClapBack");
        // Activation times rise by tier, 3, 5 and 8, and each tier chooses its target in a
        // different way.
        acb.lowTeirInfo = new AutoClapBack.TeirInfo { abilityActivationTime = 3, attackState = AutoClapBack.AutoAttackState.AttackClosest };
        acb.midTeirInfo = new AutoClapBack.TeirInfo { abilityActivationTime = 5, attackState = AutoClapBack.AutoAttackState.AttackFarthest };
        acb.highTeirInfo = new AutoClapBack.TeirInfo { abilityActivationTime = 8, attackState = AutoClapBack.AutoAttackState.Random };
        SpiralAssault sa = Add<SpiralAssault>(pool, "SpiralAssault");
        // Across tiers, rotation and bullet speed stay fixed while streams are added and
        // attackSpeed shrinks: 4 streams at 0.2, 6 at 0.15, then 8 at 0.1.
        sa.lowTeirInfo = new SpiralAssault.TeirInfo { abilityActivationTime = 3, playerRotSpeed = 720, attackSpeed = 0.2f, numOfBulletStreams = 4, bulletSpeed = 40 };
        sa.midTeirInfo = new SpiralAssault.TeirInfo { abilityActivationTime = 4, playerRotSpeed = 720, attackSpeed = 0.15f, numOfBulletStreams = 6, bulletSpeed = 40 };
        sa.highTeirInfo = new SpiralAssault.TeirInfo { abilityActivationTime = 5, playerRotSpeed = 720, attackSpeed = 0.1f, numOfBulletStreams = 8, bulletSpeed = 40 };
        MeteoricSlugs ms = Add<MeteoricSlugs>(pool, "MeteoricSlugs");
        ms.lowTeirInfo = Slugs(3, 1, 8);
        ms.midTeirInfo = Slugs(4, 2, 12);
        ms.highTeirInfo = Slugs(5, 3, 16);
        HyperBeam hb = Add<HyperBeam>(pool, "HyperBeam");
        // These three abilities only get activation times here; their other tier values keep
        // whatever the component holds when it is created.
        hb.lowTeirInfo.abilityActivationTime = 2; hb.midTeirInfo.abilityActivationTime = 3; hb.highTeirInfo.abilityActivationTime = 4;
        MissleSwarm sw = Add<MissleSwarm>(pool, "MissleSwarm");
        sw.lowTeirInfo.abilityActivationTime = 2; sw.midTeirInfo.abilityActivationTime = 3; sw.highTeirInfo.abilityActivationTime = 4;
        NuclearDischarge nd = Add<NuclearDischarge>(pool, "NuclearDischarge");
        nd.lowTeirInfo.abilityActivationTime = 1; nd.midTeirInfo.abilityActivationTime = 2; nd.highTeirInfo.abilityActivationTime = 3;
        string[] names = { "Auto Clap Back", "Spiral Assault", "Meteoric Slugs", "Hyper Beam", "Missle Swarm", "Nuclear Discharge" };
        for (int i = 0; i < names.Length; i++)
        {
            pool.transform.GetChild(i).GetComponent<Ability>().abilityName = names[i];
            // Each load-out button is named after its pool child, for example AutoClapBackButton,
            // and labelled with the display name.
            Btn(loadOut, pool.transform.GetChild(i).name + "Button", names[i]);   // UIManager.AddAbility2Player
        }
        // The player starts with AutoClapBack as both low tier and current ability, Spiral Assault
        // as mid tier and Meteoric Slugs as high tier.
        player.lowTeir = player.currentAbility = acb;
        player.midTeir = sa;
        player.highTeir = ms;

        // A root trigger of radius 40, tagged AutoClapBackCollider so that scripts can find it.
        Sphere(Obj("AutoClapBackCollider", null, "AutoClapBackCollider", typeof(AutoClapBackColliderScript)), 40);
    }

    /// <summary>
    /// Slug values are shared, and only waves and bullets per wave change by tier. The low tier
    /// fires 1 wave of 8; the high tier fires 3 waves of 16, 0.2 apart, for 48 bullets in all.
    /// </summary>
    static MeteoricSlugs.TeirInfo Slugs(float time, int waves, int bullets)
    {
        return new MeteoricSlugs.TeirInfo { abilityActivationTime = time, slugLifeTime = 1.5f, slugSpeed = 20, attackSpeed = 0.5f,
            numOfWaves = waves, numOfBulletsPerWave = bullets, timeBetweenWaves = 0.2f, bulletSpeed = 30 };
    }

    /// <summary>
    /// The orb pools hold 30 each. The other pools hold 100 player bullets, 10 slugs, 10 missiles,
    /// 8 bullet rings, 8 lasers, 80 enemy bullets and 30 passive bullets, all parked away from
    /// play.
    /// </summary>
    static void BuildPools()
    {
        OrbPool("ParryOrbPool", typeof(ParryEnergyOrb), 1, 3);
        OrbPool("ExpOrbPool", typeof(ExpOrb), 5, 25);
        OrbPool("MoneyOrbPool", typeof(MoneyOrb), 1, 10);

        // One inactive chain collider, shared by every player bullet through autoChainCollider.
        GameObject chain = Off(Obj("AutoChainCollider", null, null, typeof(AutoClapBackColliderScript)));
        Sphere(chain, 40);
        Pool("PlayerBulletPool", 100, pool =>
        {
            GameObject b = Off(Obj("PlayerBullet", pool, null, typeof(PlayerBullet)));
            Sphere(b, 0.5f);
            b.GetComponent<PlayerBullet>().autoChainCollider = chain.GetComponent<AutoClapBackColliderScript>();
            return b;
        });
        Pool("MeteoricSlugPool", 10, pool =>
        {
            GameObject s = Off(Obj("MeteoricSlug", pool, null, typeof(MeteoricSlugScript)));
            Sphere(s, 1);
            Model(s, "Body");
            return s;
        });
        Pool("MisslePool", 10, pool =>
        {
            GameObject m = Off(Obj("SeekerMissile", pool, null, typeof(SeekerMissile)));
            Body(m);
            Sphere(m, 0.5f);
            m.GetComponent<SeekerMissile>().speed = 60;
            return m;
        });
        // The ring bullet is a template, not a pool item, and all eight rings point at that same
        // object.
        GameObject ringBullet = Bullet(null);
        Pool("RingBulletPool", 8, pool =>
        {
            BulletRingScript r = Add<BulletRingScript>(pool, "BulletRing");
            r.bullet = ringBullet;
            return r.gameObject;
        });
        Pool("LaserPool", 8, pool =>
        {
            GameObject l = Obj("Laser", pool, null, typeof(AudioSource), typeof(LaserScript));
            Body(l, true);
            BoxCollider box = l.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // A 4 by 4 box, 50 long and centred 25 ahead, so it covers local z from 0 to 50 in
            // front of the laser's origin.
            box.size = new Vector3(4, 4, 50);
            box.center = new Vector3(0, 0, 25);
            Model(l, "Beam");
            Obj("Muzzle", l);
            // Beam is child 0 and Muzzle is child 1, which puts the particles at 2.
            Obj("LaserParticle", l, null, typeof(ParticleSystem));         // child 2
            LaserScript ls = l.GetComponent<LaserScript>();
            ls.preparingColor = Color.yellow;
            ls.firingColor = Color.red;
            return l;
        });
        Pool("EnemyBulletPool", 80, pool => Off(Bullet(pool)));
        // Only the passive pool's root gets a PoolManager.
        Pool("PassiveBulletPool", 30, pool => Off(Bullet(pool))).AddComponent<PoolManager>();
    }

    /// <summary>
    /// Each orb pool holds 30 orbs. Its OrbManager gets the value range passed in and scales orbs
    /// between 0.5 and 1.5.
    /// </summary>
    static void OrbPool(string tag, Type orb, int min, int max)
    {
        OrbManager m = Pool(tag, 30, pool =>
        {
            // The object is named after the orb type, for example ExpOrb, and carries the shared
            // ItemBase as well as its own orb script.
            GameObject o = Off(Obj(orb.Name, pool, null, typeof(Rigidbody), typeof(ItemBase), orb));
            // The orb's trigger has a radius of 6.
            Sphere(o, 6);
            Model(o, "Body");
            ItemBase item = o.GetComponent<ItemBase>();
            item.pullInSpeed = 2;
            item.pullInRotSpeed = 360;
            item.despawnTime = 10;
            item.spawnRadius = 3;
            return o;
        }).AddComponent<OrbManager>();
        m.minValue = min;
        m.maxValue = max;
        m.minOrbScale = 0.5f;
        m.maxOrbScale = 1.5f;
    }

    /// <summary>
    /// A null parent makes a template through Prefab; a pool parent makes a live pool item. Both
    /// are tagged Bullet, which replaces any earlier tag, and get a 0.5 trigger and a model.
    /// </summary>
    static GameObject Bullet(GameObject parent)
    {
        GameObject b = parent == null ? Prefab("EnemyBullet", typeof(EnemyBullet)) : Obj("EnemyBullet", parent, null, typeof(EnemyBullet));
        b.tag = "Bullet";
        Sphere(b, 0.5f);
        Model(b);
        return b;
    }

    // ---------------------------------------------------------------- enemies

    static void BuildEnemies()
    {
        // The root holds the six enemy groups first, then MatchUp, the launcher and the tunnel, in
        // that child order.
        GameObject root = Obj("EnemyObject", null, "EnemyObject", typeof(EnemySpawnManager));
        // Children 0 and 1 are the groups that removeAllEnemies clears; the names are the ones
        // the engine gives clones of the enemy prefabs, which PlayerMovement scores a ram by.
        GameObject chasers = Group(root, "Chasers", "SeekerEnemy(Clone)", EnemyType.Seeker, EnemyRepositionStatus.Front, e => Chaser(e, 15));
        GameObject stallers = Group(root, "Stallers", "Stalled_Enemy(Clone)", EnemyType.Static, EnemyRepositionStatus.Around, e => e.AddComponent<StallerEnemy>());
        GameObject clappers = Group(root, "ClapBackers", "ClapBacker(Clone)", EnemyType.Charger, EnemyRepositionStatus.Front, e =>
        {
            Chaser(e, 10);
            Range(e, 25);
            ClapBackerScript c = e.AddComponent<ClapBackerScript>();
            c.wrapParticles = Obj("WrapParticles", e, null, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            c.trail = Obj("Trail", e);
            typeof(ClapBackerScript).GetField("clapbackForce", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, 60f);   // the dash impulse
        });
        GameObject lasers = Group(root, "LaserEyes", "LaserEye(Clone)", EnemyType.Laser, EnemyRepositionStatus.Front, e =>
        {
            Chaser(e, 8);
            Range(e, 30);
            e.AddComponent<LaserEyeScript>();
        });
        GameObject spirals = Group(root, "SpiralAttackers", "SpiralEnemy(Clone)", EnemyType.Spiral, EnemyRepositionStatus.Around, e =>
        {
            SpiralAttackerScript s = e.AddComponent<SpiralAttackerScript>();
            s.repositionCD = 6;
            s.rotSpeed = 100;
            s.atkSpeed = 0.5f;
            s.bulletSpeed = 15;
            s.bulletDespawnTimer = 3;
            s.numOfBulletStreams = 4;
        });
        GameObject shooters = Group(root, "Shooters", "ShooterEnemy(Clone)", EnemyType.Bomber, EnemyRepositionStatus.Around, e =>
        {
            Chaser(e, 6);
            e.AddComponent<EnemyShooting>();
        });

        MatchUpScript match = Add<MatchUpScript>(root, "MatchUp");
        // Its spawn range is 150 in both x and z, the same as the tunnel and the launchers.
        match.spawningXRange = match.spawningZRange = 150;
        GameObject body = Obj("Body", match.gameObject);
        for (int i = 0; i < 3; i++)
        {
            GameObject b = Model(body, "Block" + (i + 1));                  // its own renderer is the block's colour
            b.tag = "Enemy";
            // Blocks sit at x -6, 0 and 6 for i = 0, 1 and 2.
            b.transform.localPosition = new Vector3(6 * (i - 1), 0, 0);
            b.AddComponent<BoxCollider>().isTrigger = true;
            // Each block also gets an inner model child of its own.
            Model(b);
            EnemyBase eb = b.AddComponent<EnemyBase>();
            // Blocks are marked as not enemies. Each has 5 health and can drop up to 6 of each orb
            // kind.
            eb.isEnemy = false;
            eb.health = 5;
            eb.type = EnemyType.Static;
            eb.maxPowerOrbDrop = eb.maxExpOrbDrop = eb.maxMoneyOrbDrop = 6;
            eb.explosionParticles = explosion;
            // Every block gets the same three-colour roster.
            b.AddComponent<MatchUpBlockScript>().colorRoster = new List<Color> { Color.yellow, Color.green, Color.cyan };
        }
        // The standalone launcher can spawn; the tunnel nodes below cannot.
        Launcher(root, "Launcher", true);
        LaunchTunnelScript tunnel = Add<LaunchTunnelScript>(root, "LaunchTunnel");
        tunnel.spawningXRange = tunnel.spawningZRange = 150;
        tunnel.nodeRepositionRange = 40;
        GameObject nodes = Obj("Body", tunnel.gameObject);
        // Three nodes, Node1 to Node3, each a non-spawning launcher that also carries a
        // LaunchTunnelNode.
        for (int i = 0; i < 3; i++) Launcher(nodes, "Node" + (i + 1), false).AddComponent<LaunchTunnelNode>();

        EnemySpawnManager spawn = root.GetComponent<EnemySpawnManager>();
        spawn.maxNumEnemySpawn = 6;
        spawn.spawnTime = 2;
        // allEnemyPool lists the groups in the same order as the root's first six children.
        spawn.allEnemyPool = new List<GameObject> { chasers, stallers, clappers, lasers, spirals, shooters };
        // Four tier lists, the same count as the entries in teirCaps. Later tiers drop chasers and
        // stallers in favour of clappers, lasers and shooters.
        spawn.TeirSpawns = new List<EnemySpawnManager.ListOfSpawnableEnemies>
        {
            Teir(chasers, stallers),
            Teir(chasers, stallers, spirals),
            Teir(chasers, clappers, spirals, lasers),
            Teir(clappers, spirals, lasers, shooters),
        };
    }

    /// <summary>
    /// One pool of an enemy kind, with more instances than can be alive or queued at once (the 6
    /// of maxNumEnemySpawn, plus one replacement for each MatchUp block), so spawning never runs dry.
    /// </summary>
    static GameObject Group(GameObject root, string name, string enemyName, EnemyType type, EnemyRepositionStatus status, Action<GameObject> kind)
    {
        // Ten instances per group, each tagged Enemy and parked, with one health and one damage,
        // then given its kind's scripts by the kind action.
        GameObject group = Obj(name, root);
        for (int i = 0; i < 10; i++)
        {
            GameObject e = Park(Obj(enemyName, group, "Enemy", typeof(EnemyBase)));
            Body(e);
            Sphere(e, 2);
            Model(e);
            EnemyBase eb = e.GetComponent<EnemyBase>();
            eb.type = type;
            eb.health = 1;
            eb.damage = 1;
            eb.repositionStatus = status;
            // Drops are 1 to 2 power orbs, 1 to 2 exp orbs and at most 1 money orb.
            eb.minPowerOrbDrop = eb.minExpOrbDrop = 1;
            eb.maxPowerOrbDrop = eb.maxExpOrbDrop = 2;
            eb.maxMoneyOrbDrop = 1;
            eb.explosionParticles = explosion;
            // The kind action runs last, after the shared EnemyBase setup.
            kind(e);
        }
        return group;
    }

    static void Chaser(GameObject e, float speed)
    {
        // Every chaser turns at 90 and has a reposition cooldown of 5. Only speed differs: 15 for
        // seekers, 10 for clap backers, 8 for laser eyes and 6 for shooters.
        ChaserEnemyScript c = e.AddComponent<ChaserEnemyScript>();
        c.speed = speed;
        c.turnSpeed = 90;
        c.repositionCD = 5;
    }

    static void Range(GameObject e, float radius)
    {
        // The attack range is a child trigger whose radius equals attackRadius, for example 25 for
        // clap backers.
        GameObject r = Obj("Range", e, null, typeof(EnemyRange));
        Own(r, radius);
        r.GetComponent<EnemyRange>().attackRadius = radius;
    }

    static EnemySpawnManager.ListOfSpawnableEnemies Teir(params GameObject[] pools)
    {
        // Each tier copies the pools into a new list.
        return new EnemySpawnManager.ListOfSpawnableEnemies { enemies = pools.ToList() };
    }

    /// <summary>
    /// Launcher children: the model at 0, Center at 1 and LaunchPoint at 2 placed 20 ahead,
    /// followed by the siren.
    /// </summary>
    static GameObject Launcher(GameObject parent, string name, bool spawns)
    {
        GameObject l = Obj(name, parent, null, typeof(LauncherScript));
        Sphere(l, 3);
        Model(l);
        Obj("Center", l);                                                   // child 1
        Obj("LaunchPoint", l).transform.localPosition = new Vector3(0, 0, 20); // child 2
        GameObject siren = Model(l, "Siren");                               // a pulsing light over it
        siren.transform.localPosition = new Vector3(0, 4, 0);
        // The siren floats 4 units above the launcher with a scale of 3.
        siren.AddComponent<SirenEffect>().scale = 3;
        LauncherScript ls = l.GetComponent<LauncherScript>();
        ls.canSpawn = spawns;
        ls.spawningXRange = ls.spawningZRange = 150;
        ls.smoothRotSpeed = 90;
        ls.autoLaunchTimer = 3;
        return l;
    }

    // ---------------------------------------------------------------- missions and ships

    static void BuildMissions(GameManager gm)
    {
        // Mission objects go under MissionPool. The two reward templates are shared by every
        // mission's reward lists.
        gm.MissionPool = Obj("MissionPool");
        GameObject exp = Reward("ExpReward", RewardType.Exp);
        GameObject ticket = Reward("LottoReward", RewardType.LottoTicket);
        // Each call makes a new list that pairs the exp and ticket templates with the given
        // amounts.
        List<RewardInfo> Rewards(int xp, int tickets) => new List<RewardInfo>
        {
            new RewardInfo { reward = exp, ammount = xp },
            new RewardInfo { reward = ticket, ammount = tickets },
        };
        var kinds = new[] { KillSpecNumScript.KillCountType.All, KillSpecNumScript.KillCountType.Seeker, KillSpecNumScript.KillCountType.Static };
        for (int i = 0; i < 3; i++)
        {
            // IDs come from the enum names, upper-cased: KILL_ALL, KILL_SEEKER and KILL_STATIC.
            KillSpecNumScript k = Mission(gm, "KILL_" + kinds[i].ToString().ToUpper(), "Exterminator " + (i + 1), "Destroy enemies in one run.").AddComponent<KillSpecNumScript>();
            k.enemyToTrack = kinds[i];
            // Kill counts rise 10, 25, 50 and 100 by difficulty, with exp from 100 to 1000 and 1
            // to 3 tickets.
            k.easyInfo = new KillSpecNumScript.MissionDifficultyInfo { defaultKillCount = 10, rewards = Rewards(100, 1) };
            k.mediumInfo = new KillSpecNumScript.MissionDifficultyInfo { defaultKillCount = 25, rewards = Rewards(250, 1) };
            k.hardInfo = new KillSpecNumScript.MissionDifficultyInfo { defaultKillCount = 50, rewards = Rewards(500, 2) };
            k.fuckInfo = new KillSpecNumScript.MissionDifficultyInfo { defaultKillCount = 100, rewards = Rewards(1000, 3) };
        }
        for (int i = 0; i < 6; i++)
        {
            // Indices 0 to 2 make SURVIVE_1 to SURVIVE_3. Indices 3 to 5 make NO_ABILITY_1 to
            // NO_ABILITY_3, since i - 2 runs 1, 2, 3.
            bool noAbility = i >= 3;
            GameObject m = noAbility ? Mission(gm, "NO_ABILITY_" + (i - 2), "Bare Hands " + (i - 2), "Survive without using a special.")
                                     : Mission(gm, "SURVIVE_" + (i + 1), "Survivor " + (i + 1), "Stay alive.");
            // Every survive mission carries a timer and a time limit; the no-ability ones add
            // NoAbilityUseScript on top.
            m.AddComponent<TimerScript>();
            m.AddComponent<TimeLimitScript>();
            SurviveScript s = m.AddComponent<SurviveScript>();
            if (noAbility) m.AddComponent<NoAbilityUseScript>();
            // add is 0, 20 or 40 according to i % 3, so SURVIVE_2 and NO_ABILITY_2 both get 20 as
            // the third component of every timeLimit.
            float add = 20 * (i % 3);
            s.completionType = CompletionType.CompleteMission;
            // Only the middle component changes with difficulty: 1, 2, 3 and 5.
            s.easyInfo = new SurviveScript.MissionDifficultyInfo { timeLimit = new Vector3(0, 1, add), rewards = Rewards(100, 1) };
            s.mediumInfo = new SurviveScript.MissionDifficultyInfo { timeLimit = new Vector3(0, 2, add), rewards = Rewards(250, 1) };
            s.hardInfo = new SurviveScript.MissionDifficultyInfo { timeLimit = new Vector3(0, 3, add), rewards = Rewards(500, 2) };
            s.fuckInfo = new SurviveScript.MissionDifficultyInfo { timeLimit = new Vector3(0, 5, add), rewards = Rewards(1000, 3) };
        }
    }

    /// <summary>
    /// Each mission object is named by its ID and starts inactive.
    /// </summary>
    static GameObject Mission(GameManager gm, string id, string name, string desc)
    {
        MissionBase m = Add<MissionBase>(gm.MissionPool, id);
        m.missionID = id;
        m.missionName = name;
        m.missionDesc = desc;
        return Off(m);
    }

    /// <summary>
    /// A reward template with Icon at child 0 and the Quantity text at child 1.
    /// </summary>
    static GameObject Reward(string name, RewardType type)
    {
        GameObject r = Prefab(name, typeof(RewardScript));
        r.GetComponent<RewardScript>().reward = type;
        Img(r, "Icon");
        Tmp(r, "Quantity");                                                 // child 1
        return r;
    }

    /// <summary>
    /// Fills in the ship containers, GameManager and UIManager settings, the shop and lottery
    /// links, and the floating-text template.
    /// </summary>
    static void BuildShips(GameManager gm, PlayerBase player)
    {
        // Ship i matches exhaust i by name and ImmortalGameManager.shipIDList[i] by ID.
        gm.shipListRef = Obj("ShipList");
        // The ship list is moved 1000 below the play area.
        gm.shipListRef.transform.position = new Vector3(0, -1000, 0);
        for (int i = 0; i < ShipNames.Length; i++)
        {
            ShipContainer s = Model(gm.shipListRef, ShipNames[i]).AddComponent<ShipContainer>();
            // shipIDList needs at least six entries, one per ship name, or this indexing throws.
            s.shipID = ImmortalGameManager.shipIDList[i];
            s.owned = i == 0;
            // The owned first ship has one variant; the others have none.
            s.shipVariants = i == 0 ? 1 : 0;
        }
        // Player child 1 is Exhausts, as built in BuildPlayer.
        gm.exhaustList = player.transform.GetChild(1).gameObject;
        gm.moneySpawnRadius = 30;
        gm.moneySpawnDeadZone = 10;
        gm.minMoneySpawnCD = 3;
        gm.maxMoneySpawnCD = 6;
        gm.teirCaps = new List<int> { 150, 400, 800, 1500 };
        gm.defaultTeirCountUp = 500;
        gm.gameVersion = "1.0";
        gm.abilityNameShowTime = 2;
        gm.sceneLoadNum = 0;

        UIManager ui = gm.GetComponent<UIManager>();
        ui.unPauseCountDownTime = 3;
        ui.adSpawnPercentage = 25;
        ui.exchangeAmount = 2;
        ui.exchangeSpeed = 1;
        ShopUIManager shop = ui.shipShopUI.GetComponent<ShopUIManager>();
        shop.shipListRef = gm.shipListRef;
        shop.playerRef = player.gameObject;
        // The swipe object is a root object with a kinematic body.
        shop.swipeObj = Obj("SwipeObj");
        Body(shop.swipeObj, true);
        // The shop tile template is a Hex image with Frame at child 0 and the ShipName text at
        // child 1.
        shop.shopUI = Prefab("Hex", typeof(Image));
        Img(shop.shopUI, "Frame");
        Tmp(shop.shopUI, "ShipName");                                       // child 1
        shop.dragSensitivity = 0.05f;
        ShopLotteryUIManager lot = ui.shipLotteryUI.GetComponent<ShopLotteryUIManager>();
        lot.shipListRef = gm.shipListRef;
        lot.shopUIManager = shop;
        lot.playerRef = player.gameObject;

        // A floating-text template with a one-second duration, handed to ScoreManager.
        GameObject floating = Prefab("FloatingText", typeof(FloatingText));
        floating.GetComponent<FloatingText>().duration = 1;
        Tmp(floating, "Text");
        gm.GetComponent<ScoreManager>().floatingText = floating;
    }

    // ---------------------------------------------------------------- inspector pass

    // Inspector slots that the scene leaves empty: the scripts fill them at run time.
    static readonly HashSet<string> LeftEmpty = new HashSet<string> { "closestEnemy", "fartherstEnemy", "nextNode", "pivot" };

    /// <summary>
    /// What the engine's serializer and an artist would leave in the remaining slots: empty
    /// strings and lists, a blank asset for art, and for a GameObject or engine component slot a
    /// blank placeholder (one per script field) under the inactive Placeholders root. Slots typed
    /// by a game script, hidden from the inspector, or listed in LeftEmpty stay empty.
    /// </summary>
    static void FillInspector()
    {
        // Only fields declared by classes in the game's assembly are visited; the walk climbs base
        // classes until it reaches an engine type such as MonoBehaviour.
        Assembly game = typeof(GameManager).Assembly;
        var shared = new Dictionary<string, object>();
        // Built is copied to a list first because Blank adds placeholder objects to Built through
        // Obj during the loop, and changing a HashSet while enumerating it throws. The new
        // placeholders are never visited.
        foreach (GameObject go in Built.ToList())
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                for (Type t = mb.GetType(); t != null && t.Assembly == game; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Type ft = f.FieldType;
                        // The engine's serialization rule: public fields count unless marked
                        // NonSerialized, and non-public ones count only with SerializeField.
                        bool serialized = f.IsPublic ? !f.IsDefined(typeof(NonSerializedAttribute)) : f.IsDefined(typeof(SerializeField));
                        // Value-type fields box to a non-null value and so are always skipped. A
                        // slot a builder already set is kept.
                        if (!serialized || f.GetValue(mb) != null || LeftEmpty.Contains(f.Name)) continue;
                        // Branches, in order: an empty string, an empty one-dimensional array, a
                        // new empty List, and a shared blank for engine or library object types.
                        // Anything else, such as a reference to a game script, stays null.
                        if (ft == typeof(string)) f.SetValue(mb, "");
                        else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(mb, Array.CreateInstance(ft.GetElementType(), 0));
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(mb, Activator.CreateInstance(ft));
                        else if (!f.IsDefined(typeof(HideInInspector)) && ft.Assembly != game && typeof(UnityEngine.Object).IsAssignableFrom(ft))
                        {
                            // The key is the declaring class plus the field name. Every instance
                            // of that class, such as the ten copies in an enemy group, gets the
                            // same placeholder, made once.
                            string key = t.Name + "." + f.Name;
                            if (!shared.TryGetValue(key, out object v)) shared[key] = v = Blank(ft, key);
                            f.SetValue(mb, v);
                        }
                    }
    }

    static object Blank(Type t, string name)
    {
        // GameObject slots get an empty child of the inactive Placeholders root, named after the
        // key.
        if (t == typeof(GameObject)) return Obj(name, placeholders);
        // Component slots get a new placeholder object carrying that component type, and the
        // component is returned.
        if (typeof(Component).IsAssignableFrom(t)) return Obj(name, placeholders, null, t).GetComponent(t);
        if (t == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
        // Clips are one second long: 44100 samples at 44100 Hz on one channel.
        if (t == typeof(AudioClip)) return AudioClip.Create(name, 44100, 1, 44100, false);
        // Other asset types are made through their parameterless constructor and named after the
        // key.
        UnityEngine.Object o = (UnityEngine.Object)Activator.CreateInstance(t);
        o.name = name;
        return o;
    }
}
