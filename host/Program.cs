// The start. Unity loads this game and no registry serves Unity, so this program does the engine's
// part and no more: it builds the boot scene from the game's own classes (one persistent root with
// ApplicationManager and the managers, UIManager and its panels, LoginUI and the login component),
// fills inspector references left empty with blank placeholders of the declared type (as a scene
// would hold them), registers a builder per scene name, runs frames, and reads the player's taps
// as typed lines:
//   click <object path>   type <object path> <text or a slider's number>   toggle <object path>
//   key <KeyCode>         wait <seconds>        show        quit        (end of input also quits)
// An object path is the names from the root down ("UIManager/LoggedInUI/PlayButton"); its tail is
// enough when that is unique ("LoggedInUI/PlayButton"), and "#n" after a name picks the n-th of
// several ("ServerInstanceUIPrefab(Clone)#2/JoinServerButton"). The Debug log goes to the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TORBENIA.Airside.UnityCommonCode.Managers;
using TORBENIA.BelsaFen.Services;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const float FRAME_TIME = 1f / 30f;
    const string BOOT_SCENE = "Boot";
    const int MAX_PLACEHOLDER_DEPTH = 4;
    const string ROOT_BONE = "mixamorig:Hips";

    // Prefab fields get blank prefabs kept here, out of every scene, as assets are.
    static GameObject _prefabs;
    // What the scene holds beyond blank placeholders. Components on the placeholder of a field,
    // because the game reads them off it (or off its instances):
    static readonly Dictionary<string, Type[]> FIELD_COMPONENTS = new Dictionary<string, Type[]>()
    {
        { "temporaryAvatarPrefab", new[] { typeof(Animator), typeof(SkinnedMeshCombiner), typeof(CharacterBuilder), typeof(AnimationHandler) } },
        { "DestinationMarkerPrefab", new[] { typeof(MeshRenderer), typeof(DestinationMarker) } },
        { "TabPanelGridLayoutGroup", new[] { typeof(CanvasGroup) } },
        { "InventoryViewItemPrefab", new[] { typeof(LanyardInventoryViewItemUI) } },
        { "DraggedImage", new[] { typeof(CanvasGroup) } },
    };
    // Labels the game finds under a field's placeholder (GetComponentInChildren):
    static readonly Dictionary<string, Type> CHILD_COMPONENTS = new Dictionary<string, Type>()
    {
        { "firstButton", typeof(Localise) },
        { "secondButton", typeof(Localise) },
        { "ChatItemUIPrefab", typeof(Localise) },
        { "ChatCategoryPrefab", typeof(Localise) },
    };
    // Components the game finds beside another one (GetComponent on the same object):
    static readonly Dictionary<Type, Type[]> COMPONENTS_BESIDE = new Dictionary<Type, Type[]>()
    {
        { typeof(LanyardInventoryViewUI), new[] { typeof(GridLayoutGroup) } },
        { typeof(AirportManager), new[] { typeof(PhotonView) } },
        { typeof(Plane), new[] { typeof(PhotonView), typeof(Animator), typeof(ClampAndFollow), typeof(Pivot) } },
        { typeof(HerculesCar), new[] { typeof(Pivot) } },
        { typeof(TrunkCar), new[] { typeof(SWS.bezierMove) } },
        { typeof(MetaInteractionOHD), new[] { typeof(Canvas), typeof(Animator), typeof(CanvasGroup) } },
        { typeof(ShiftyCar), new[] { typeof(Pivot), typeof(ClampAndFollow), typeof(SWS.bezierMove), typeof(NavMeshAgent) } },
        { typeof(SwiftyCar), new[] { typeof(ClampAndFollow), typeof(SWS.bezierMove), typeof(NavMeshAgent) } },
        { typeof(Button), new[] { typeof(Image) } },
        { typeof(MetaInteractionObject), new[] { typeof(PhotonView), typeof(PlayMakerFSM), typeof(NavMeshAgent), typeof(Animator), typeof(SWS.bezierMove) } },
    };
    // The object each panel shows and hides; the panel's other parts sit inside it.
    static readonly Dictionary<Type, string> PANEL_CONTAINERS = new Dictionary<Type, string>()
    {
        { typeof(WarningScreensUI), "warningGroup" },
        { typeof(LoadingScreenUI), "FadeGroup" },
        { typeof(MapUI), "MapCanvasGroup" },
        { typeof(ChatUI), "FullScreenBackground" },
        { typeof(LanyardUI), "FullScreenBackground" },
        { typeof(ChangeNameUI), "FullScreenBackground" },
        { typeof(MathGateUI), "Background" },
        { typeof(SmartphoneUI), "SmartPhoneParentRectTransform" },
        { typeof(EmoteUI), "EmoteAndConsumablePanelUI" },
        { typeof(LoggedInUI), "BackgroundCanvasGroup" },
        { typeof(OptionsUI), "OptionsRectTransform" },
    };
    // Parts of the character creation screen and the step group each sits in.
    static readonly Dictionary<string, string> PARTS_INSIDE = new Dictionary<string, string>()
    {
        { "CloseWelcomeScreenButton", "welcomeCanvasGroup" },
        { "WelcomeScreenStartPlayButton", "welcomeCanvasGroup" },
        { "defaultSkinColorItem", "skinColorCanvasGroup" },
        { "defaultHairColorItem", "hairChoiceCanvasGroup" },
        { "hairStyleParentGo", "hairChoiceCanvasGroup" },
        { "userNameOkImage", "pickANameCanvasGroup" },
        { "usernameErrorMessageLabel", "pickANameCanvasGroup" },
        { "parentEmailOkImage", "ParentApprovalRectTransform" },
        { "parentEmailErrorMessageLabel", "ParentApprovalRectTransform" },
        { "termsOfUseToggle", "ParentApprovalRectTransform" },
        { "privacyPracticesToggle", "ParentApprovalRectTransform" },
        { "airsideRulesToggle", "ParentApprovalRectTransform" },
    };
    // The hair styles of character creation: a boy's and a girl's hair item each, the first the default.
    static readonly string[][] HAIR_STYLES = { new[] { "Avatar_Crown_1", "Avatar_Crown_2" }, new[] { "Avatar_Crown_3", "Avatar_Crown_4" } };
    // The colour each skin and hair colour item of the catalog gives the avatar.
    static readonly Dictionary<string, Color> BODY_COLORS = new Dictionary<string, Color>()
    {
        { "Avatar_SkinColor_1", new Color(1f, 0.87f, 0.77f) },
        { "Avatar_SkinColor_2", new Color(0.87f, 0.69f, 0.53f) },
        { "Avatar_SkinColor_3", new Color(0.63f, 0.44f, 0.3f) },
        { "Avatar_SkinColor_4", new Color(0.4f, 0.26f, 0.18f) },
        { "Avatar_HairColor_Black", new Color(0.1f, 0.1f, 0.1f) },
        { "Avatar_HairColor_Brown", new Color(0.4f, 0.25f, 0.13f) },
        { "Avatar_HairColor_Blonde", new Color(0.95f, 0.85f, 0.5f) },
        { "Avatar_HairColor_Red", new Color(0.7f, 0.25f, 0.1f) },
    };
    // The container made for each object, so a second panel on the object nests inside it.
    static readonly Dictionary<GameObject, GameObject> _containers = new Dictionary<GameObject, GameObject>();

    static int Main()
    {
        Boot();
        string line;
        while (!Application.isQuitting && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            if (!Do(line))
            {
                break;
            }
        }
        Shutdown();
        return 0;
    }

    /// <summary>Starts the game as Unity would: the boot scene, then its first frames.</summary>
    public static void Boot()
    {
        ParentViewService.Start(GameSettings.PARENTVIEW_MANAGER_ROOT_URL, GameSettings.PARENTVIEW_MANAGER_HASH_KEY);
        _containers.Clear();
        RegisterScenes();
        SceneManager.LoadScene(BOOT_SCENE);
        UnityRuntime.RunFrames(2, FRAME_TIME);
    }

    /// <summary>One typed line (a tap), then one frame; false on quit.</summary>
    public static bool Do(string line)
    {
        bool goOn = true;
        try
        {
            goOn = Run(line);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        UnityRuntime.Step(FRAME_TIME);
        return goOn;
    }

    public static void Shutdown()
    {
        Application.Quit();
        PlayerPrefs.Save();
        ParentViewService.Stop();
    }

    // ---------------------------------------------------------------- commands
    static bool Run(string line)
    {
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

        switch (command)
        {
            case "click": Click(rest); return true;
            case "type":
                {
                    // The path has no spaces; everything after it is the text (may be empty).
                    int split = rest.IndexOf(' ');
                    TypeText(split < 0 ? rest : rest.Substring(0, split), split < 0 ? string.Empty : rest.Substring(split + 1));
                    return true;
                }
            case "toggle": Toggle(rest); return true;
            case "key": PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); return true;
            case "wait": Wait(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); return true;
            case "show": Show(); return true;
            case "quit": return false;
            default:
                Console.WriteLine("? commands: click <path>, type <path> <text>, toggle <path>, key <KeyCode>, wait <seconds>, show, quit");
                return true;
        }
    }

    static void Click(string path)
    {
        GameObject target = Reachable(path);
        if (target == null)
        {
            return;
        }
        if (target.GetComponent<Button>() != null)
        {
            Control<Button>(path)?.onClick.Invoke();
            return;
        }
        if (target.GetComponent<UnityEngine.UI.Toggle>() != null)
        {
            Toggle(path);
            return;
        }
        // A tap on a view that takes pointer events (LoggedInAvatarViewUI, a store's item) is a
        // press, a release and a click.
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        target.GetComponents<IPointerDownHandler>().ToList().ForEach(handler => handler.OnPointerDown(pointer));
        target.GetComponents<IPointerUpHandler>().ToList().ForEach(handler => handler.OnPointerUp(pointer));
        target.GetComponents<IPointerClickHandler>().ToList().ForEach(handler => handler.OnPointerClick(pointer));
    }

    // Setting the text (or a slider's value) raises onValueChanged, as the player's keystrokes would.
    static void TypeText(string path, string text)
    {
        GameObject target = Reachable(path);
        if (target != null && target.GetComponent<Slider>() != null)
        {
            Slider slider = Control<Slider>(path);
            if (slider != null)
            {
                slider.value = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            return;
        }
        InputField field = Control<InputField>(path);
        if (field != null)
        {
            field.text = text;
        }
    }

    static void Toggle(string path)
    {
        UnityEngine.UI.Toggle toggle = Control<UnityEngine.UI.Toggle>(path);
        if (toggle != null)
        {
            toggle.isOn = !toggle.isOn;
        }
    }

    // A key held for one frame.
    static void PressKey(KeyCode key)
    {
        Input.SetKey(key, true);
        UnityRuntime.Step(FRAME_TIME);
        Input.SetKey(key, false);
    }

    // The control at the path, if the player can use it now (else null, and why).
    static T Control<T>(string path) where T : Selectable
    {
        GameObject target = Reachable(path);
        T control = target == null ? null : target.GetComponent<T>();
        if (target != null && control == null)
        {
            Console.WriteLine("! no " + typeof(T).Name + " at " + path);
        }
        if (control == null || Interactable(control))
        {
            return control;
        }
        Console.WriteLine("! " + path + " is not interactable");
        return null;
    }

    // As Selectable.IsInteractable: the control and every canvas group above it allow input.
    static bool Interactable(Selectable selectable)
    {
        bool blocked = false;
        for (Transform t = selectable.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            blocked |= group != null && !group.interactable;
        }
        return selectable.interactable && selectable.enabled && !blocked;
    }

    static void Wait(float seconds)
    {
        // Servers on loopback answer in real time, so each frame also lets a little real time pass.
        int frames = Mathf.CeilToInt(seconds / FRAME_TIME);
        for (int i = 0; i < frames && !Application.isQuitting; i++)
        {
            UnityRuntime.Step(FRAME_TIME);
            Thread.Sleep(2);
        }
    }

    static void Show()
    {
        Console.WriteLine("-- scene " + SceneManager.GetActiveScene().name);
        foreach (GameObject root in Roots())
        {
            foreach (string line in Visible(root.transform))
            {
                Console.WriteLine(line);
            }
        }
        if (PlayerAPI.Instance != null)
        {
            Console.WriteLine("[avatar] " + PathOf(PlayerAPI.Instance.transform) + " at " + PlayerAPI.Instance.transform.position);
        }
        foreach (string label in GUI.Drawn)
        {
            Console.WriteLine("[overlay] " + label);
        }
        Console.WriteLine("--");
    }

    // What the player sees under t: its buttons, toggles, fields and texts, each under the panel
    // holding it.
    static List<string> Visible(Transform t)
    {
        List<string> lines = new List<string>();
        GameObject go = t.gameObject;
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        if (!go.activeInHierarchy || (group != null && group.alpha <= 0.01f))
        {
            return lines;
        }

        string path = PathOf(t);
        Button button = go.GetComponent<Button>();
        if (button != null)
        {
            lines.Add("  [button] " + path + (Interactable(button) ? "" : " (not interactable)"));
        }
        UnityEngine.UI.Toggle toggle = go.GetComponent<UnityEngine.UI.Toggle>();
        if (toggle != null)
        {
            lines.Add("  [toggle " + (toggle.isOn ? "on" : "off") + "] " + path + (Interactable(toggle) ? "" : " (not interactable)"));
        }
        Slider slider = go.GetComponent<Slider>();
        if (slider != null)
        {
            lines.Add("  [slider " + slider.minValue + ".." + slider.maxValue + "] " + path + " = " + slider.value);
        }
        InputField field = go.GetComponent<InputField>();
        if (field != null)
        {
            lines.Add("  [input] " + path + " = \"" + field.text + "\"");
        }
        Text text = go.GetComponent<Text>();
        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text) && field == null)
        {
            lines.Add("  [text] " + path + " = \"" + text.text + "\"");
        }
        for (int i = 0; i < t.childCount; i++)
        {
            lines.AddRange(Visible(t.GetChild(i)));
        }

        bool isPanel = go.GetComponents<MonoBehaviour>().Any(c => c != null && c.GetType().Assembly == typeof(UIManager).Assembly
            && (c.GetType().Name.EndsWith("UI") || c is CharacterCreationFlow));
        if (isPanel && lines.Count > 0)
        {
            lines.Insert(0, "[panel] " + path);
        }
        return lines;
    }

    // ---------------------------------------------------------------- object paths
    // The roots of every loaded scene, the kept ones (managers, UIManager) first.
    static IEnumerable<GameObject> Roots()
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>()
            .Where(t => t.parent == null)
            .Select(t => t.gameObject)
            .OrderBy(go => go.scene.name == SceneManager.GetActiveScene().name ? 1 : 0);
    }

    static IEnumerable<Transform> Tree(Transform t)
    {
        yield return t;
        for (int i = 0; i < t.childCount; i++)
        {
            foreach (Transform child in Tree(t.GetChild(i)))
            {
                yield return child;
            }
        }
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    // The active object named as the path's last part, with the path's other parts among its
    // parents in that order ("LoggedInUI/PlayButton").
    static GameObject Reachable(string path)
    {
        string[] wanted = path.Split('/');
        List<Transform> active = Roots().SelectMany(r => Tree(r.transform)).Where(t => t.gameObject.activeInHierarchy).ToList();
        GameObject found = active
            .Where(t => Named(t, wanted[wanted.Length - 1], active) && HasParents(t.parent, wanted, wanted.Length - 2, active))
            .Select(t => t.gameObject).FirstOrDefault();
        if (found == null)
        {
            Console.WriteLine("! no active object " + path);
        }
        return found;
    }

    static bool HasParents(Transform t, string[] wanted, int index, List<Transform> active)
    {
        if (index < 0)
        {
            return true;
        }
        if (t == null)
        {
            return false;
        }
        return HasParents(t.parent, wanted, Named(t, wanted[index], active) ? index - 1 : index, active);
    }

    // A path part names the object; "#n" after the name picks the n-th active object of that name.
    static bool Named(Transform t, string part, List<Transform> active)
    {
        string[] name = part.Split('#');
        return t.name == name[0] && (name.Length == 1 || active.Where(a => a.name == name[0]).ElementAtOrDefault(int.Parse(name[1]) - 1) == t);
    }

    // ---------------------------------------------------------------- scenes
    static void RegisterScenes()
    {
        // Build index = order of registration. The boot scene and character creation are the
        // default scenes (at or below SceneConstants.DefaultScenesLastIndex); Empty and the rooms
        // come after.
        UnityRuntime.RegisterScene(BOOT_SCENE, BuildBootScene);
        UnityRuntime.RegisterScene(SceneConstants.GetSceneName(SceneConstants.Scene.CharacterCreation), BuildCharacterCreationScene);
        foreach (SceneConstants.Scene scene in Enum.GetValues(typeof(SceneConstants.Scene)))
        {
            if (scene == SceneConstants.Scene.None || scene == SceneConstants.Scene.CharacterCreation)
            {
                continue;
            }
            UnityRuntime.RegisterScene(SceneConstants.GetSceneName(scene), () => BuildRoomScene(scene));
        }
    }

    // The project's Resources the game loads by path: the avatar Photon spawns, and the shop's
    // IAP items (their rewards).
    static void LoadResources()
    {
        PlayerAPI avatar = Resources.Load<PlayerAPI>("Avatar");
        avatar.gameObject.AddComponent<Animator>();
        avatar.gameObject.AddComponent<NavMeshAgent>();
        Body(avatar.gameObject, GameConstants.DefaultBoyItems);
        Fill(avatar.gameObject);

        IEnumerable<KeyValuePair<InventoryHelpers.InventoryItemClass, string>> hair = HAIR_STYLES.SelectMany(style => style)
            .Select(id => new KeyValuePair<InventoryHelpers.InventoryItemClass, string>(InventoryHelpers.InventoryItemClass.Crown, id));
        foreach (KeyValuePair<InventoryHelpers.InventoryItemClass, string> item in GameConstants.DefaultBoyItems.Concat(GameConstants.DefaultGirlItems).Concat(hair).Distinct())
        {
            BodyItem resource = Resources.Load<BodyItem>(InventoryHelpers.GetCustomisationResourcePath(item.Value));
            SetItem(resource, item.Key, item.Value);
            BodyMesh(resource.gameObject);
        }

        foreach (KeyValuePair<string, Color> color in BODY_COLORS)
        {
            Resources.Load<BodyColorItem>(InventoryHelpers.GetCustomisationResourcePath(color.Key)).bodyColor = color.Value;
        }

        SetIapItem("iap_coins_1", 500, 0);
        SetIapItem("iap_airportpoints_1", 0, 50);
        // The membership shows what the server grants a member each month.
        SetIapItem("iap_membership", (uint)Title()["TitleInternalData"]["MemberMonthlyCoins"]["Amount"], 0);
        LoadItemAssets();
    }

    // The props, consumables and emotes under Resources, as their prefabs hold them: a prop hangs from
    // its joint by a mesh with a box collider and a rigid body; a consumable or an emote carries its
    // icon, the slot it takes on the avatar (CollisionType) and its timed FSM (WAITTIME, in seconds).
    static void LoadItemAssets()
    {
        SetProp("Avatar_Props_Phone", InventoryHelpers.InventoryItemClass.RightHandProp, BodyJoint.RightHand);
        SetProp("Avatar_Props_Wrench", InventoryHelpers.InventoryItemClass.RightHandProp, BodyJoint.RightHand);
        SetProp("Generic_Props_Map", InventoryHelpers.InventoryItemClass.LeftHandProp, BodyJoint.LeftHand);
        SetProp("Avatar_Props_Sunglasses", InventoryHelpers.InventoryItemClass.FaceProp, BodyJoint.Head);
        SetProp("Avatar_Props_Backpack", InventoryHelpers.InventoryItemClass.BackProp, BodyJoint.Spine2);

        SetTimedItem(Resources.Load<ConsumableItem>(ConsumableHelper.GetResourcePath("Consumable_Small")), "Consumable_Small", NetworkSpawner.CollisionType.ScaleCollision, 60f);
        SetTimedItem(Resources.Load<ConsumableItem>(ConsumableHelper.GetResourcePath("Consumable_Large")), "Consumable_Large", NetworkSpawner.CollisionType.ScaleCollision, 60f);
        SetTimedItem(Resources.Load<ConsumableItem>(ConsumableHelper.GetResourcePath("Consumable_Zombie")), "Consumable_Zombie", NetworkSpawner.CollisionType.AOCCollision, 60f);
        ConsumableItem sparePart = Resources.Load<ConsumableItem>(ConsumableHelper.GetResourcePath("Consumable_TillyPart"));
        SetTimedItem(sparePart, "Consumable_TillyPart", NetworkSpawner.CollisionType.IgnoreCollision, 0f);
        sparePart.ShowInUI = false;

        EmoteItem salute = Resources.Load<EmoteItem>(EmoteHelper.GetResourcePath("Emote_PilotSalute"));
        SetTimedItem(salute, "Emote_PilotSalute", NetworkSpawner.CollisionType.IgnoreCollision, 5f);
        salute.CostumeSetName = "Pilot";
        salute.StoreName = "Store_Costume";
    }

    static void SetProp(string itemId, InventoryHelpers.InventoryItemClass itemClass, BodyJoint joint)
    {
        PropItem prop = Resources.Load<PropItem>(InventoryHelpers.GetCustomisationResourcePath(itemId));
        SetItem(prop, itemClass, itemId);
        prop.JointType = joint;
        GameObject mesh = Child(prop.gameObject, "Mesh");
        mesh.AddComponent<MeshFilter>();
        mesh.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/MaskedUnlitRimShader"));
        mesh.AddComponent<BoxCollider>();
        mesh.AddComponent<Rigidbody>();
    }

    static void SetTimedItem(Component item, string itemId, NetworkSpawner.CollisionType collision, float seconds)
    {
        item.GetComponent<PlayMakerFSM>().Fsm.AddVariable(new HutongGames.PlayMaker.FsmFloat("WAITTIME") { Value = seconds });
        ConsumableItem consumable = item as ConsumableItem;
        if (consumable != null)
        {
            SetItem(consumable, InventoryHelpers.InventoryItemClass.Consumable, itemId);
            consumable.CollisionType = collision;
            consumable.Icon = new Sprite();
            return;
        }
        EmoteItem emote = (EmoteItem)item;
        emote.itemId = itemId;
        emote.CollisionType = collision;
        emote.Icon = new Sprite();
    }

    // A character: the skeleton props hang on, and one body item for each slot the catalog sells
    // (an empty one where the character wears none, as bare hands), each with its mesh
    // (SkinnedMeshCombiner merges them).
    static void Body(GameObject character, IDictionary<InventoryHelpers.InventoryItemClass, string> items)
    {
        GameObject hips = Child(character, ROOT_BONE);
        foreach (BodyJoint joint in Enum.GetValues(typeof(BodyJoint)).Cast<BodyJoint>().Where(j => j != BodyJoint.NONE))
        {
            Child(hips, "mixamorig:" + joint);
        }
        character.GetComponent<SkinnedMeshCombiner>().rootBone = hips.transform;
        foreach (InventoryHelpers.InventoryItemClass slot in InventoryHelpers.SlotItemValues)
        {
            string itemId;
            items.TryGetValue(slot, out itemId);
            BodyItem part = Part<BodyItem>(character, itemId ?? slot.ToString());
            SetItem(part, slot, itemId ?? string.Empty);
            BodyMesh(part.gameObject);
        }
    }

    // A body item's skinned mesh, drawn with the game's masked shader over its texture and mask,
    // bound to a bone named as the character's.
    static void BodyMesh(GameObject item)
    {
        SkinnedMeshRenderer renderer = Part<SkinnedMeshRenderer>(item, "Mesh");
        renderer.bones = new[] { Child(item, ROOT_BONE).transform };
        renderer.sharedMesh = new Mesh();
        renderer.sharedMaterial = new Material(Shader.Find("Custom/MaskedUnlitRimShader")) { mainTexture = new Texture2D(64, 64) };
        renderer.sharedMaterial.SetTexture("_MaskTex", new Texture2D(64, 64));
    }

    // The PlayFab title the server stand-in serves (Data/PlayFabTitle.json): its catalog holds the
    // game's items as they were exported to it.
    static Newtonsoft.Json.Linq.JObject Title()
    {
        return Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "PlayFabTitle.json")));
    }

    // The scene's list of every inventory item (CachedDataManager), each shown in the inventory.
    static InventoryItemProxy[] ItemProxies()
    {
        return Title()["Catalog"]
            .Select(item => new InventoryItemProxy((string)item["ItemId"], (InventoryHelpers.InventoryItemClass)int.Parse((string)item["ItemClass"]), true))
            .ToArray();
    }

    static void SetIapItem(string sku, uint coins, uint airportPoints)
    {
        IAPItem item = Resources.Load<IAPItem>(InventoryHelpers.GetIapResourcePath(sku));
        SetItem(item, InventoryHelpers.InventoryItemClass.IAP, sku);
        item.Coins = coins;
        item.AirportPoints = airportPoints;
    }

    static void BuildBootScene()
    {
        _prefabs = new GameObject("Prefabs");
        _prefabs.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(_prefabs);
        LoadResources();

        // The persistent root (ApplicationManager keeps it over scene loads), in the order the
        // managers need each other awake.
        GameObject application = NewRoot("ApplicationManager");
        foreach (Type manager in new[] {
            typeof(ApplicationManager), typeof(ShardManager), typeof(PlayerDataManager), typeof(CommManager),
            typeof(FriendsManager), typeof(VersionManager), typeof(GameManager), typeof(LocalisationManager),
            typeof(AudioManager), typeof(AnalyticsManager), typeof(CachedDataManager), typeof(ParentViewManager),
            typeof(TemporaryAvatarViewManager), typeof(IAPManager), typeof(InputManager), typeof(WorldStateManager),
            typeof(LocalNotificationManager), typeof(NavHelper), typeof(LitterManager), typeof(BuffManager), typeof(DebugUIManager) })
        {
            application.AddComponent(manager);
        }
        Part<EventSystem>(application, "EventSystem");
        Part<AirportManager>(application, "AirportManager");
        // The two paths the warehouse conveyors' bags ride into the machine (NavHelper knows paths by name).
        foreach (NavHelper.WayPointsPath path in new[] { NavHelper.WayPointsPath.BaggagesInWarehouse1, NavHelper.WayPointsPath.BaggagesInWarehouse2 })
        {
            GameObject line = Part<SWS.BezierPathManager>(application, path.ToString()).gameObject;
            Child(line, "Start");
            Child(line, "End").transform.localPosition = new Vector3(0f, 0f, 3f);
        }
        Fill(application);
        Body(application.GetComponent<TemporaryAvatarViewManager>().temporaryAvatarPrefab, GameConstants.DefaultBoyItems);
        application.GetComponent<CachedDataManager>().InventoryItemProxies = ItemProxies();
        // The costume sets the store sells whole; owning one unlocks its emotes.
        application.GetComponent<CachedDataManager>().Costumes = new[] { new Costume("Pilot", new List<string> { "Avatar_Crown_Pilot", "Avatar_Torso_Pilot", "Avatar_Legs_Pilot" }) };

        // UIManager keeps itself; it caches exactly one of each panel below it.
        GameObject ui = NewRoot("UIManager");
        ui.AddComponent<UIManager>();
        foreach (Type panel in new[] {
            typeof(MapUI), typeof(ChatUI), typeof(LoadingScreenUI), typeof(WarningScreensUI), typeof(LanyardUI),
            typeof(EmoteUI), typeof(MathGateUI), typeof(ChangeNameUI), typeof(LoggedInUI) })
        {
            Child(ui, panel.Name).AddComponent(panel);
        }
        BuildMap(ui.GetComponentInChildren<MapUI>(true));
        BuildHud(ui);
        BuildShop(ui);
        GameObject phone = Child(ui, "SmartphoneUI");
        phone.AddComponent<SmartphoneUI>();
        phone.AddComponent<OptionsUI>();
        phone.AddComponent<LinkAccount>();
        phone.AddComponent<QuickGoogleLogin>();
        Fill(ui);
        BuildEmoteMenu(ui.GetComponentInChildren<EmoteUI>(true));
        BuildPhoneTabs(phone.GetComponent<SmartphoneUI>());
        // The lanyard's tab strip, one tab per outfit in one toggle group saved with the first tab on,
        // and its close button (wired as the scene wires it).
        LanyardUI lanyard = ui.GetComponentInChildren<LanyardUI>(true);
        ToggleGroup lanyardTabs = lanyard.TabPanelGridLayoutGroup.gameObject.AddComponent<ToggleGroup>();
        foreach (LanyardConfigurationTabName tab in Enum.GetValues(typeof(LanyardConfigurationTabName)))
        {
            LanyardConfigTabUIElement element = Part<LanyardConfigTabUIElement>(lanyard.TabPanelGridLayoutGroup.gameObject, tab.ToString());
            element.TabName = tab;
            UnityEngine.UI.Toggle toggle = element.GetComponent<UnityEngine.UI.Toggle>();
            toggle.group = lanyardTabs;
            toggle.isOn = tab == LanyardConfigurationTabName.Tab1;
        }
        Part<Button>(lanyard.FullScreenBackground.gameObject, "CloseButton").onClick.AddListener(lanyard.ToggleLanyardUI);
        // The chat menu's background is saved hidden: ChatUI reads it as "showing".
        ui.GetComponentInChildren<ChatUI>(true).FullScreenBackground.gameObject.SetActive(false);
        // The server list lays its rows out in a grid on its panel, under the server the player is on.
        ShardMenuUI shardMenu = phone.GetComponent<SmartphoneUI>().ShardMenuUIInstance;
        shardMenu.ServerButtonsGridParent = Part<GridLayoutGroup>(shardMenu.ParenRectTransform.gameObject, "ServerButtonsGrid");
        shardMenu.CurrentShard.transform.SetParent(shardMenu.ParenRectTransform, false);
        // The logged-in screen: its avatar shows what the preview camera draws; its buttons and field
        // call its handlers, as the scene wires them; the date the player joined sits on it.
        LoggedInUI loggedIn = ui.GetComponentInChildren<LoggedInUI>(true);
        loggedIn.LoggedInAvatarView.GetComponent<RawImage>().texture = application.GetComponent<TemporaryAvatarViewManager>().renderTexture;
        loggedIn.GoodieBagButton.onClick.AddListener(loggedIn.GrantGoodieBag);
        loggedIn.ChangeEmailButton.onClick.AddListener(loggedIn.ChangeNameButtonPressed);
        loggedIn.DoneButton.onClick.AddListener(loggedIn.DoneButtonPressed);
        loggedIn.CancelButton.onClick.AddListener(loggedIn.CancelButtonPressed);
        loggedIn.NewEmailInputField.onValueChanged.AddListener(loggedIn.UpdatedParentEmailField);
        Buttons(loggedIn.BackgroundCanvasGroup.gameObject, loggedIn.ShowPrivacyPracticesMathGate, loggedIn.ShowParentViewMathGate);
        Part<PlayerSinceElementUI>(loggedIn.BackgroundCanvasGroup.gameObject, "PlayerSince");
        // The options' language buttons and credits, and the buttons the scene wires to the
        // options and to the name change.
        OptionsUI options = phone.GetComponent<OptionsUI>();
        foreach (string language in new[] { "English", "Spanish" })
        {
            ChangeLanguageButton languageButton = Part<ChangeLanguageButton>(options.OptionsRectTransform.gameObject, language + "Button");
            languageButton.language = language;
            Fill(languageButton.gameObject);
        }
        Part<CreditsText>(options.CreditsPanel, "CreditsText").CreditNames = new[] { "the Airside team" };
        Part<Button>(options.OptionsRectTransform.gameObject, "CreditsButton").onClick.AddListener(options.ShowCredits);
        options.LinkGooglePlayAccountButton.onClick.AddListener(options.LinkToGooglePlayAccount);
        // The volume sliders run over the mixer's decibels, their minimum silence; the sliders, the
        // notification toggle, the mute and the legal buttons call the options' handlers. The
        // page is saved hidden, as the phone's other tab panels are.
        foreach (Slider slider in new[] { options.MusicSlider, options.SoundEffectSlider, options.VoiceOverSlider })
        {
            slider.minValue = -40f;
            slider.maxValue = 0f;
        }
        options.MusicSlider.onValueChanged.AddListener(value => options.UpdateMusicValues());
        options.SoundEffectSlider.onValueChanged.AddListener(value => options.UpdateSFXValues());
        options.VoiceOverSlider.onValueChanged.AddListener(value => options.UpdateVoiceOverValues());
        options.NotificationToggle.onValueChanged.AddListener(options.ToggleNotifications);
        Buttons(options.OptionsRectTransform.gameObject, options.MuteMusic, options.MuteSoundEffects, options.MuteVoiceOver,
            options.ShowPrivacyPracticesMathGate, options.ShowParentViewMathGate, options.ShowCoppaMathGate, options.ShowTermsOfUseMathGate);
        options.OptionsRectTransform.gameObject.SetActive(false);
        ChangeNameUI changeName = ui.GetComponentInChildren<ChangeNameUI>(true);
        changeName.UsernameInputField.onValueChanged.AddListener(changeName.UpdatedUserNameField);
        changeName.DoneButton.onClick.AddListener(changeName.DoneButtonPressed);

        // The login screen, wired as the scene wires its buttons.
        GameObject login = NewRoot("Login");
        LoginUI loginUI = login.AddComponent<LoginUI>();
        GooglePlayLogin loginComponent = login.AddComponent<GooglePlayLogin>();
        loginComponent.LoginInstanceUi = loginUI;
        Part<VersionElementUI>(login, "Version");
        Fill(login);
        loginUI.GuestRegisterButton.onClick.AddListener(loginComponent.RegisterAsGuest);
        loginUI.GuestLoginButton.onClick.AddListener(loginComponent.ContinueAsGuest);
        loginUI.GooglePlusLoginButton.onClick.AddListener(loginComponent.ConnectToGooglePlay);
        // Continue is for a returning guest; LoginUI.Start shows it then.
        loginUI.GuestLoginButton.gameObject.SetActive(false);
    }

    // A button per handler, named after it ("MuteMusicButton"), as the scene wires them.
    static void Buttons(GameObject parent, params UnityEngine.Events.UnityAction[] handlers)
    {
        foreach (UnityEngine.Events.UnityAction handler in handlers)
        {
            Part<Button>(parent, handler.Method.Name + "Button").onClick.AddListener(handler);
        }
    }

    // The emote menu's rows: a view four buttons wide, and the button each row copies per item
    // (an emote's carries its lock icon, a consumable's the number of uses left).
    static void BuildEmoteMenu(EmoteUI emotes)
    {
        GameObject emoteButton = Child(_prefabs, "EmoteButtonTemplate");
        emoteButton.AddComponent<Image>();
        emoteButton.AddComponent<EmoteMenuItemUI>().LockIcon = Child(emoteButton, "LockIcon");
        GameObject consumableButton = Child(_prefabs, "ConsumableButtonTemplate");
        consumableButton.AddComponent<Image>();
        consumableButton.AddComponent<ConsumableMenuItemUI>().NumberSlot = Part<Text>(consumableButton, "Number");
        emotes.EmotePanelUI.ButtonTemplate = emoteButton;
        emotes.ConsumablePanelUI.ButtonTemplate = consumableButton;
        foreach (ButtonControlledScrollablePanel row in new ButtonControlledScrollablePanel[] { emotes.EmotePanelUI, emotes.ConsumablePanelUI })
        {
            row.ScrollRect.GetComponent<RectTransform>().sizeDelta = new Vector2(420f, 100f);
            row.HorizontalGridLayoutInstance.spacing = 5f;
        }
        emotes.NextButton.onClick.AddListener(emotes.IncrementStep);
        emotes.PreviousButton.onClick.AddListener(emotes.DecrementStep);
    }

    // The phone's tabs are one toggle group: turning one tab on turns the others off.
    static void BuildPhoneTabs(SmartphoneUI phone)
    {
        foreach (UnityEngine.UI.Toggle tab in new[] { phone.LobbyToggle, phone.FriendsToggle, phone.OptionsToggle, phone.SocialGamesToggle })
        {
            tab.group = phone.SmartphoneOptionsToggleGroup;
        }
        // Each tab's panel is saved hidden; its toggle shows it.
        foreach (Component panel in new Component[] { phone.LobbyRectTransform, phone.FriendsRectTransform, phone.SocialGamesRectTransform, phone.FeatureUnavailableInSmartphoneInstance })
        {
            panel.gameObject.SetActive(false);
        }
    }

    // The map holds a button for each public room.
    static void BuildMap(MapUI map)
    {
        map.MapCanvasGroup = Part<CanvasGroup>(map.gameObject, "MapCanvasGroup");
        foreach (SceneConstants.Scene room in SceneConstants.RoomScenes)
        {
            GameObject button = Child(map.MapCanvasGroup.gameObject, room.ToString());
            button.AddComponent<Button>();
            button.AddComponent<MapRoomTransition>().destinationLobby = room;
        }
    }

    // The HUD bars and their buttons are active at load (PlayerHUDUI.Awake finds them).
    static void BuildHud(GameObject ui)
    {
        GameObject hud = Child(ui, "PlayerHUDUI");
        hud.AddComponent<PlayerHUDUI>();

        GameObject bottom = Child(hud, "BottomBar");
        bottom.AddComponent<PlayerHUDBottomBarPanelUI>();
        foreach (Type button in new[] { typeof(SmartphoneButtonUI), typeof(ChatButtonUI), typeof(EmoteButtonUI), typeof(MapButtonUI), typeof(LanyardButtonUI) })
        {
            Child(bottom, button.Name).AddComponent(button);
        }

        GameObject top = Child(hud, "TopBar");
        PlayerHUDTopBarPanelUI topBar = top.AddComponent<PlayerHUDTopBarPanelUI>();
        topBar.CoinsField = Currency(top, "CoinsField", CurrencyConstants.Currency.Coins).GetComponent<CanvasGroup>();
        topBar.AirportPointsField = Currency(top, "AirportPointsField", CurrencyConstants.Currency.AirportPoints).GetComponent<CanvasGroup>();
        Part<BuyButtonUI>(top, "BuyButton");
        Part<SparePartUI>(top, "SparePart");
    }

    // The shop: tabs with one purchase button each, under the panel the shop shows and hides.
    static void BuildShop(GameObject ui)
    {
        GameObject shop = Child(ui, "IAPUI");
        IAPUI iap = shop.AddComponent<IAPUI>();
        GameObject background = Child(shop, "MainPanelBg");
        iap.MainPanelBg = background.GetComponent<RectTransform>();
        iap.CoinsFieldElementUI = Currency(background, "CoinsField", CurrencyConstants.Currency.Coins);
        iap.AirportPointsElementUI = Currency(background, "AirportPointsField", CurrencyConstants.Currency.AirportPoints);
        GameObject purchase = Child(background, "PurchasePanel");
        iap.PurchasePanelRectTransform = purchase.GetComponent<RectTransform>();
        iap.CoinsTabToggle = Part<UnityEngine.UI.Toggle>(purchase, "CoinsTab");
        iap.APsTabToggle = Part<UnityEngine.UI.Toggle>(purchase, "AirportPointsTab");
        iap.MembershipTabToggle = Part<UnityEngine.UI.Toggle>(purchase, "MembershipTab");

        iap.CoinsPanel = Part<CoinsUI>(purchase, "CoinsPanel");
        Part<CoinsIAPUIButton>(iap.CoinsPanel.gameObject, "CoinsPack").SinglePurchaseSkuString = "iap_coins_1";
        iap.AirportPointsPanel = Part<AirportPointsUI>(purchase, "AirportPointsPanel");
        Part<AirportPointsIAPUIButton>(iap.AirportPointsPanel.gameObject, "AirportPointsPack").SinglePurchaseSkuString = "iap_airportpoints_1";
        iap.MembershipPanel = Part<MembershipUI>(purchase, "MembershipPanel");
        MembershipIAPButton membership = Part<MembershipIAPButton>(iap.MembershipPanel.gameObject, "Membership");
        membership.SinglePurchaseSkuString = "iap_membership_onemonth";
        membership.RecurringPurchaseSkuString = "iap_membership_monthly";
        iap.MembershipPanel.IsOneTimeMembershipToggle = Part<UnityEngine.UI.Toggle>(iap.MembershipPanel.gameObject, "RecurringToggle");
        membership.IsRecurringMembershipToggle = iap.MembershipPanel.IsOneTimeMembershipToggle;
        // The tabs are one toggle group, saved with the coins tab on and its panel shown.
        ToggleGroup tabs = purchase.AddComponent<ToggleGroup>();
        foreach (UnityEngine.UI.Toggle tab in new[] { iap.CoinsTabToggle, iap.APsTabToggle, iap.MembershipTabToggle })
        {
            tab.group = tabs;
        }
        iap.CoinsTabToggle.isOn = true;
        iap.AirportPointsPanel.gameObject.SetActive(false);
        iap.MembershipPanel.gameObject.SetActive(false);

        iap.PurchaseFlowPanel = Child(background, "PurchaseFlowPanel").GetComponent<RectTransform>();
        iap.RecurringMembershipPanelUI = Part<RecurringMembershipPanelUI>(background, "RecurringMembershipPanelUI");
    }

    static CurrencyElementUI Currency(GameObject parent, string name, CurrencyConstants.Currency currency)
    {
        GameObject field = Child(parent, name);
        field.AddComponent<CanvasGroup>();
        CurrencyElementUI element = field.AddComponent<CurrencyElementUI>();
        element.currency = currency;
        element.CurrencyText = Part<Text>(field, "Value");
        return element;
    }

    static void BuildCharacterCreationScene()
    {
        GameObject root = NewRoot("CharacterCreation");
        CharacterCreationFlow flow = root.AddComponent<CharacterCreationFlow>();
        flow.DefaultMaleHairItem = Resources.Load<BodyItem>(InventoryHelpers.GetCustomisationResourcePath(HAIR_STYLES[0][0]));
        flow.DefaultFemaleHairItem = Resources.Load<BodyItem>(InventoryHelpers.GetCustomisationResourcePath(HAIR_STYLES[0][1]));
        Fill(root);
        Body(flow.boySkinnedMeshCombiner.gameObject, GameConstants.DefaultBoyItems);
        Body(flow.girlSkinnedMeshCombiner.gameObject, GameConstants.DefaultGirlItems);
        flow.hairTypeSelections = HAIR_STYLES.Select(style => HairStyle(flow.hairStyleParentGo.gameObject, style)).ToArray();
        SetItem(flow.defaultSkinColorItem, InventoryHelpers.InventoryItemClass.SkinColor, "Avatar_SkinColor_1");
        SetItem(flow.defaultHairColorItem, InventoryHelpers.InventoryItemClass.HairColor, "Avatar_HairColor_Black");
        ColorToggles(flow.defaultSkinColorItem, flow.ClickedSkinColor);
        ColorToggles(flow.defaultHairColorItem, flow.ClickedHairColor);

        // The scene's buttons and fields call the flow's public handlers.
        Part<Button>(flow.BoyRectTransform.gameObject, "BoyButton").onClick.AddListener(flow.ClickBoy);
        Part<Button>(flow.GirlRectTransform.gameObject, "GirlButton").onClick.AddListener(flow.ClickGirl);
        flow.nextScreenButton.onClick.AddListener(flow.ClickedNextScreenButton);
        flow.previousScreenButton.onClick.AddListener(flow.ClickedPreviousScreenButton);
        flow.WelcomeScreenStartPlayButton.onClick.AddListener(flow.ClickedNextScreenButton);
        flow.CloseWelcomeScreenButton.onClick.AddListener(flow.ClickedPreviousScreenButton);
        Part<InputField>(flow.pickANameCanvasGroup.gameObject, "NameInputField").onValueChanged.AddListener(flow.UpdatedUserNameField);
        Part<InputField>(flow.ParentApprovalRectTransform.gameObject, "ParentEmailInputField").onValueChanged.AddListener(flow.UpdatedParentEmailField);
        foreach (UnityEngine.UI.Toggle toggle in new[] { flow.termsOfUseToggle, flow.privacyPracticesToggle, flow.airsideRulesToggle })
        {
            toggle.onValueChanged.AddListener(state => flow.CheckToggle());
        }
    }

    static CharacterCreationHairTypeSelection HairStyle(GameObject parent, string[] style)
    {
        CharacterCreationHairTypeSelection selection = Part<CharacterCreationHairTypeSelection>(parent, style[0]);
        selection.GetComponent<UnityEngine.UI.Toggle>().group = parent.GetComponent<ToggleGroup>() ?? parent.AddComponent<ToggleGroup>();
        selection.maleBodyItem = Resources.Load<BodyItem>(InventoryHelpers.GetCustomisationResourcePath(style[0]));
        selection.femaleBodyItem = Resources.Load<BodyItem>(InventoryHelpers.GetCustomisationResourcePath(style[1]));
        Fill(selection.gameObject);
        return selection;
    }

    static void SetItem(InventoryItem item, InventoryHelpers.InventoryItemClass itemClass, string itemId)
    {
        item.itemClass = itemClass;
        item.itemId = itemId;
    }

    // A toggle for each colour of the default item's class among the scene's inventory items (the
    // catalog's), in one group beside the default; turned on, it picks its colour.
    static void ColorToggles(BodyColorItem defaultItem, Action<BodyColorItem> onPicked)
    {
        GameObject parent = defaultItem.transform.parent.gameObject;
        ToggleGroup group = parent.AddComponent<ToggleGroup>();
        foreach (string itemId in CachedDataManager.Instance.InventoryItemProxies.Where(proxy => proxy.ItemClass == defaultItem.itemClass).Select(proxy => proxy.ItemId))
        {
            BodyColorItem item = itemId == defaultItem.itemId ? defaultItem : Part<BodyColorItem>(parent, itemId);
            SetItem(item, defaultItem.itemClass, itemId);
            item.bodyColor = BODY_COLORS[itemId];
            UnityEngine.UI.Toggle toggle = Part<UnityEngine.UI.Toggle>(item.gameObject, "Toggle");
            toggle.group = group;
            toggle.onValueChanged.AddListener(state =>
            {
                if (state)
                {
                    onPicked(item);
                }
            });
        }
    }

    // Empty, the rooms, the hangars and the minigame: where the avatar spawns and the camera that
    // follows it, plus what each room's own jobs look up.
    // Public so a test can build a room with objects of its own on top (UnityRuntime.RegisterScene).
    public static void BuildRoomScene(SceneConstants.Scene scene)
    {
        if (scene == SceneConstants.Scene.Empty)
        {
            return;
        }

        GameObject room = NewRoot(scene.ToString());
        room.AddComponent<SpawnManager>();
        // Where the avatar appears, whichever room it comes from (an area without a mesh is its origin).
        Part<SpawnArea>(room, "SpawnArea").EntryLobbyList = (SceneConstants.Scene[])Enum.GetValues(typeof(SceneConstants.Scene));
        switch (scene)
        {
            case SceneConstants.Scene.Airfield:
                Part<PassengersController>(room, "Passengers");
                break;
            case SceneConstants.Scene.Warehouse:
                BuildWarehouseScreens(room);
                break;
        }
        Fill(room);

        GameObject camera = NewRoot("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraManager>();
        Fill(camera);
    }

    // The warehouse's unloading and loading screens with the bags they show (hidden until used), and
    // the conveyor roller's material.
    static void BuildWarehouseScreens(GameObject room)
    {
        WarehouseHose hose = Part<WarehouseHose>(room, "Hose");
        hose.BaggagesToGoUpHose = Enumerable.Range(0, 4).Select(i => Bag<Transform>(hose.gameObject, "HoseBag" + i).gameObject).ToArray();
        WarehouseConveyors conveyors = Part<WarehouseConveyors>(room, "Conveyors");
        conveyors.BaggagesArray = Enumerable.Range(0, 4).Select(i => Bag<SWS.bezierMove>(conveyors.gameObject, "ConveyorBag" + i)).ToArray();
        conveyors.BaggagesInMachine = Enumerable.Range(0, 4).Select(i => Bag<SWS.bezierMove>(conveyors.gameObject, "MachineBag" + i)).ToArray();
        conveyors.ConveyorsRollMaterial = new Material(Shader.Find("Standard"));
    }

    static T Bag<T>(GameObject parent, string name) where T : Component
    {
        GameObject bag = Child(parent, name);
        bag.AddComponent<MeshRenderer>();
        bag.SetActive(false);
        return bag.GetComponent<T>() ?? bag.AddComponent<T>();
    }

    // ---------------------------------------------------------------- building blocks
    // A scene's objects get Awake once its builder returns (the engine holds it), so every field is set by then.
    static GameObject NewRoot(string name)
    {
        return new GameObject(name, typeof(RectTransform));
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static T Part<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    // Every component under the root gets blanks for its empty inspector fields, as a scene would
    // hold them: placeholder objects of the declared type, "" for strings, empty arrays and lists,
    // new serializable objects.
    static void Fill(GameObject root)
    {
        Queue<KeyValuePair<Component, int>> pending = new Queue<KeyValuePair<Component, int>>();
        foreach (Component component in root.GetComponentsInChildren<Component>(true))
        {
            AddBeside(component);
        }
        foreach (Component component in root.GetComponentsInChildren<Component>(true))
        {
            pending.Enqueue(new KeyValuePair<Component, int>(component, 0));
        }
        while (pending.Count > 0)
        {
            KeyValuePair<Component, int> next = pending.Dequeue();
            FillFields(next.Key, next.Key.gameObject, next.Value, pending);
        }
        // An avatar view shows a render texture its camera draws into.
        foreach (BaseAvatarViewUI view in root.GetComponentsInChildren<BaseAvatarViewUI>(true))
        {
            RawImage image = view.GetComponent<RawImage>();
            if (image.texture == null)
            {
                image.texture = new RenderTexture(256, 256, 16);
            }
        }
    }

    static void AddBeside(Component component)
    {
        if (component == null)
        {
            return;
        }
        foreach (KeyValuePair<Type, Type[]> beside in COMPONENTS_BESIDE.Where(b => b.Key.IsInstanceOfType(component)))
        {
            foreach (Type type in beside.Value.Where(t => !component.gameObject.GetComponents<Component>().Any(t.IsInstanceOfType)))
            {
                component.gameObject.AddComponent(type);
            }
        }
    }

    static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (; type != null && type.Assembly != typeof(MonoBehaviour).Assembly; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool serialized = field.IsPublic ? !field.IsNotSerialized : field.IsDefined(typeof(SerializeField), true);
                if (serialized && !field.IsInitOnly && !field.IsLiteral)
                {
                    yield return field;
                }
            }
        }
    }

    static void FillFields(object target, GameObject owner, int depth, Queue<KeyValuePair<Component, int>> pending)
    {
        List<FieldInfo> fields = SerializedFields(target.GetType()).ToList();
        string container;
        if (PANEL_CONTAINERS.TryGetValue(target.GetType(), out container))
        {
            // The container first; the other parts go inside it.
            FieldInfo containerField = fields.First(f => f.Name == container);
            GameObject outer;
            FillField(target, containerField, _containers.TryGetValue(owner, out outer) ? outer : owner, depth, pending);
            GameObject inner = (containerField.GetValue(target) as GameObject) ?? ((Component)containerField.GetValue(target)).gameObject;
            if (!_containers.ContainsKey(owner))
            {
                _containers[owner] = inner;
            }
            owner = inner;
        }
        foreach (FieldInfo field in fields)
        {
            string inside;
            GameObject fieldOwner = owner;
            if (target is CharacterCreationFlow && PARTS_INSIDE.TryGetValue(field.Name, out inside))
            {
                FieldInfo containerField = fields.First(f => f.Name == inside);
                FillField(target, containerField, owner, depth, pending);
                fieldOwner = ((Component)containerField.GetValue(target)).gameObject;
            }
            FillField(target, field, fieldOwner, depth, pending);
        }
    }

    static void FillField(object target, FieldInfo field, GameObject owner, int depth, Queue<KeyValuePair<Component, int>> pending)
    {
        if (!IsEmpty(field.GetValue(target)))
        {
            return;
        }
        object blank = Blank(field.FieldType, field.Name, owner, depth, pending);
        if (blank != null)
        {
            field.SetValue(target, blank);
        }
    }

    static bool IsEmpty(object value)
    {
        UnityEngine.Object unityObject = value as UnityEngine.Object;
        return value == null || (value is UnityEngine.Object && unityObject == null);
    }

    static object Blank(Type type, string name, GameObject owner, int depth, Queue<KeyValuePair<Component, int>> pending)
    {
        if (type == typeof(string))
        {
            return string.Empty;
        }
        if (type.IsArray)
        {
            // A scene's prefab lists hold one blank prefab (the airport's planes); other lists are empty.
            Type element = type.GetElementType();
            bool prefabList = name.EndsWith("Prefabs") && typeof(Component).IsAssignableFrom(element) && depth < MAX_PLACEHOLDER_DEPTH;
            Array array = Array.CreateInstance(element, prefabList ? 1 : 0);
            if (prefabList)
            {
                array.SetValue(Blank(element, name, owner, depth, pending), 0);
            }
            return array;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            return Activator.CreateInstance(type);
        }
        if (depth >= MAX_PLACEHOLDER_DEPTH)
        {
            return null;
        }

        bool isPrefab = name.IndexOf("Prefab", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Template", StringComparison.OrdinalIgnoreCase) >= 0;
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
        {
            if (type.IsAbstract || type.IsInterface)
            {
                return null;
            }
            GameObject placeholder = Child(isPrefab ? _prefabs : owner, name);
            Type[] extras;
            if (FIELD_COMPONENTS.TryGetValue(name, out extras))
            {
                foreach (Type extra in extras)
                {
                    placeholder.AddComponent(extra);
                }
            }
            Type label;
            if (CHILD_COMPONENTS.TryGetValue(name, out label))
            {
                Child(placeholder, "Label").AddComponent(label);
            }
            Component added = type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform)
                ? null : placeholder.AddComponent(type);
            AddBeside(added);
            foreach (Component component in placeholder.GetComponents<Component>())
            {
                pending.Enqueue(new KeyValuePair<Component, int>(component, depth + 1));
            }
            if (type == typeof(GameObject))
            {
                return placeholder;
            }
            return added != null ? (object)added : placeholder.transform;
        }
        if (type == typeof(Material))
        {
            return new Material(Shader.Find("Standard")) { name = name };
        }
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            return BlankAsset(type, name);
        }
        if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
        {
            object value = Activator.CreateInstance(type);
            FillFields(value, owner, depth + 1, pending);
            return value;
        }
        return null;
    }

    // Sprites, textures, mixers, language sources...: a blank one made the way its type allows.
    static object BlankAsset(Type type, string name)
    {
        if (type.IsAbstract)
        {
            return null;
        }
        ConstructorInfo constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .OrderBy(c => c.GetParameters().Length)
            .FirstOrDefault(c => c.GetParameters().All(p => p.ParameterType == typeof(int) || p.ParameterType == typeof(string)));
        if (constructor == null)
        {
            return null;
        }
        object[] arguments = constructor.GetParameters().Select(p => p.ParameterType == typeof(int) ? (object)1 : name).ToArray();
        UnityEngine.Object asset = (UnityEngine.Object)constructor.Invoke(arguments);
        asset.name = name;
        return asset;
    }
}
