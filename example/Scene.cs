// The game scene, built in code as the engine would load it: every object the scripts use, with
// blank placeholder art (empty meshes, materials and clips), the scene's values, and every
// reference between the game's scripts wired explicitly. The start (Program.cs) and the tests
// build the same scene through Scene.Build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Every object and main script the start and the tests need is a public field here, so after Build
/// they can be read, clicked or driven directly.
/// </summary>
public class Scene
{
    public GameObject cityRoot, playerObject, cameraRig, sun, startMenu, settingsMenuObject, destination, questGiver;
    public GameObject music, startingFader, fadeIn, modal, bandLink, instructions, wheelBike, angleTestObject, mapToggle;
    public CityMaker city;
    public ColourSet colours;
    public RoadPopulator roads;
    public OutsideWorldCells countryside;
    public PlayerController player;
    public CameraRig camRig;
    public MinimapCam minimap;
    public TimeOfDay timeOfDay;
    public MainMenu mainMenu;
    public SaveData saveData;
    public AdManager ads;
    public VersionModal versionModal;
    public SoundtrackAudio soundtrack;
    public BikeController bike;
    /// <summary>
    /// Filled in CreateMenus with one button for each SettingsMenu.buttonType value, so a caller
    /// can fetch the button of any kind by its type.
    /// </summary>
    public readonly Dictionary<SettingsMenu.buttonType, SettingsMenu> buttons = new Dictionary<SettingsMenu.buttonType, SettingsMenu>();
    /// <summary>
    /// Filled in CreateServices with one button for each ModalButton.modalButtonValues value.
    /// </summary>
    public readonly Dictionary<ModalButton.modalButtonValues, ModalButton> modalButtons = new Dictionary<ModalButton.modalButtonValues, ModalButton>();

    /// <summary>Where the stand-ins of the two game servers keep their replies (copied beside the program).</summary>
    public static string ServerFolder { get { return Path.Combine(AppContext.BaseDirectory, "servers"); } }
    public static string FileUrl(string path) { return new Uri(Path.GetFullPath(path)).AbsoluteUri; }

    /// <summary>Builds the scene on a fresh engine; configure runs before the scripts wake.</summary>
    public static Scene Build(Action<Scene> configure = null)
    {
        // Reset and BeginLoad come before any object exists, so everything created below belongs
        // to the fresh engine and no script wakes while its references are still being wired.
        Engine.Reset();
        Engine.BeginLoad();
        var scene = new Scene();
        scene.Create();
        // configure sees the fully wired scene but runs before EndLoad, so any value it changes is
        // already in place when the scripts read it on waking.
        configure?.Invoke(scene);
        Engine.EndLoad();
        return scene;
    }

    // ---- helpers -----------------------------------------------------------------------------

    static GameObject Obj(string name, GameObject parent = null, Vector3? localPosition = null, bool active = true)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the child keeps the local position set next, rather than
        // being shifted to hold its world position.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition ?? Vector3.zero;
        // Deactivated after parenting; inactive roots serve as the prefabs that pools and the city
        // copy, so their own scripts stay asleep.
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Every MonoBehaviour added through Add lands here, so Defaults can later run over all of
    /// them, prefab scripts included.
    /// </summary>
    readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();

    T Add<T>(GameObject go) where T : Component
    {
        T c = go.AddComponent<T>();
        // Only scripts are recorded; engine components such as Rigidbody, Animator or TextMesh
        // added through Add are skipped.
        if (c is MonoBehaviour mb) scripts.Add(mb);
        return c;
    }

    static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>A small trigger box, as a clickable object needs one for OnMouseDown.</summary>
    static void Button(GameObject go) { Box(go, Vector3.zero, new Vector3(0.1f, 0.05f, 0.01f), true); }

    static MeshRenderer Renderer(GameObject go, int materialCount = 1)
    {
        var r = go.AddComponent<MeshRenderer>();
        var mats = new Material[materialCount];
        for (int i = 0; i < materialCount; i++) mats[i] = new Material { name = go.name + " material " + i };
        r.sharedMaterials = mats;
        return r;
    }

    static MeshFilter Filter(GameObject go)
    {
        var f = go.AddComponent<MeshFilter>();
        f.sharedMesh = new Mesh { name = go.name };
        return f;
    }

    static Mesh[] Meshes(string name, int count)
    {
        var meshes = new Mesh[count];
        for (int i = 0; i < count; i++) meshes[i] = new Mesh { name = name + " " + i };
        return meshes;
    }

    /// <summary>
    /// One channel at 44100 samples a second, not streamed, so a 2-second clip holds 88200 samples.
    /// </summary>
    static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false); }

    static Gradient Ramp(params (float time, Color colour)[] keys)
    {
        var g = new Gradient();
        var colourKeys = new GradientColorKey[keys.Length];
        for (int i = 0; i < keys.Length; i++) colourKeys[i] = new GradientColorKey(keys[i].colour, keys[i].time);
        // Both alpha keys are 1, so every ramp is fully opaque and only its colour changes over
        // time.
        g.SetKeys(colourKeys, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
        return g;
    }

    /// <summary>Gives each unassigned engine-typed field of a script (GameObject, Mesh, Material,
    /// AudioClip, TextMesh, and arrays of them) a blank placeholder under the script's object.</summary>
    static void Blank(Component script, params string[] leaveEmpty)
    {
        // A null or empty array of a blank-able type gets this many blanks, named after the field
        // with an index, such as "vehicleMeshes 0" to "vehicleMeshes 2".
        const int arrayLength = 3;
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // Named fields are skipped entirely, whatever their value, so they stay as the scene
            // set them.
            if (Array.IndexOf(leaveEmpty, f.Name) >= 0) continue;
            object value = f.GetValue(script);
            Type t = f.FieldType;
            // A non-empty array is left untouched even if some entries are null, and arrays of
            // other element types are never filled here.
            if (t.IsArray && (value == null || ((Array)value).Length == 0) && placeholderTypes.Contains(t.GetElementType()))
            {
                var array = Array.CreateInstance(t.GetElementType(), arrayLength);
                for (int i = 0; i < arrayLength; i++) array.SetValue(Placeholder(t.GetElementType(), f.Name + " " + i, script), i);
                f.SetValue(script, array);
            }
            else if (value == null || (value is Object o && !o))
            {
                object blank = Placeholder(t, f.Name, script);
                // Placeholder returns null for types it does not cover, so such fields stay null
                // here and are left to Defaults.
                if (blank != null) f.SetValue(script, blank);
            }
        }
    }

    /// <summary>Unity's serialized data has no nulls: strings, lists and arrays start empty.</summary>
    static void Defaults(MonoBehaviour script)
    {
        // Runs after Blank in Create, so it only sees what Blank left null: strings become "",
        // arrays empty, List<T> fields new lists and gradients new ramps.
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // Any field that already has a value is kept, so wiring done by the Create steps and
            // Blank's arrays of three survive.
            if (f.GetValue(script) != null) continue;
            Type t = f.FieldType;
            if (t == typeof(string)) f.SetValue(script, "");
            else if (t.IsArray) f.SetValue(script, Array.CreateInstance(t.GetElementType(), 0));
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(script, Activator.CreateInstance(t));
            else if (t == typeof(Gradient)) f.SetValue(script, new Gradient());
        }
    }

    /// <summary>
    /// Element types for which Blank fills an empty array; Placeholder covers the same five for
    /// single fields.
    /// </summary>
    static readonly HashSet<Type> placeholderTypes = new HashSet<Type> { typeof(GameObject), typeof(Mesh), typeof(Material), typeof(AudioClip), typeof(TextMesh) };

    /// <summary>A blank of the type, or null for a type that gets none.</summary>
    static object Placeholder(Type t, string name, Component owner)
    {
        // GameObject and TextMesh blanks are new children of the script's own object, so they move
        // and activate with it.
        if (t == typeof(GameObject)) return Obj(name, owner.gameObject);
        if (t == typeof(Mesh)) return new Mesh { name = name };
        if (t == typeof(Material)) return new Material { name = name };
        if (t == typeof(AudioClip)) return Clip(name, 2f);
        if (t == typeof(TextMesh)) return Obj(name, owner.gameObject).AddComponent<TextMesh>();
        return null;
    }

    // ---- the scene ---------------------------------------------------------------------------

    void Create()
    {
        // The main scripts are created before any Create step, because the steps wire them to each
        // other, for example the city's roadMaker to roads.
        playerObject = Obj("Player");
        player = Add<PlayerController>(playerObject);
        cityRoot = Obj("City");
        city = Add<CityMaker>(cityRoot);
        colours = Add<ColourSet>(cityRoot);
        roads = Add<RoadPopulator>(Obj("Roads"));
        countryside = Add<OutsideWorldCells>(Obj("Countryside"));
        cameraRig = Obj("CameraRig");
        camRig = Add<CameraRig>(cameraRig);
        sun = Obj("Sun");
        timeOfDay = Add<TimeOfDay>(sun);
        saveData = Add<SaveData>(Obj("SaveData"));
        ads = Add<AdManager>(Obj("Ads"));

        // The order matters: CreateCity makes the destination and quest giver that CreateCamera
        // and CreateEffects use, CreatePlayer sets the sound effects the parked cars copy, and
        // CreateCamera makes the camera and minimap that later steps hang objects on.
        CreateCity();
        CreatePlayer();
        CreateCamera();
        CreateMenus();
        CreateTimeOfDay();
        CreateRoads();
        CreateCountryside();
        CreateServices();
        CreateEffects();
        CreateWheelBike();

        // The rider has no avatar until the pool hands one out.
        Blank(player, "currentAvatar");
        // Only these scripts get blanks; countryside already had a pass in CreateCountryside, and
        // scripts outside this list keep whatever their fields hold.
        foreach (MonoBehaviour mb in new MonoBehaviour[] { city, roads, countryside, camRig, minimap, timeOfDay, saveData, ads })
            Blank(mb);
        // Last pass over every script added through Add, filling the null strings, arrays, lists
        // and gradients that Blank leaves.
        foreach (MonoBehaviour mb in scripts) Defaults(mb);
    }

    void CreateCity()
    {
        // Big enough for the whole story on every seed: over 400 seeds this gave 9 to 34 parking lots,
        // about 19 on average (the story needs 6: start, destination and four more destinations).
        city.cityWidth = 90;
        city.cityHeight = 90;
        city.parkingLotFrequency = 3;
        city.zScale = 10f;
        city.player = playerObject;
        city.roadMaker = roads;
        city._outsideCells = countryside;
        // Fourteen colours stepping from blue to red: index 0 is (0, 0.5, 1), index 7 is (0.5,
        // 0.5, 0.5).
        city.cellColors = new Color[14];
        for (int i = 0; i < city.cellColors.Length; i++) city.cellColors[i] = new Color(i / 14f, 0.5f, 1 - i / 14f);

        colours.skinColours = new[] { new Color(1f, 0.86f, 0.7f), new Color(0.8f, 0.6f, 0.45f), new Color(0.55f, 0.38f, 0.26f), new Color(0.35f, 0.22f, 0.15f) };
        colours.hairColours = new[] { Color.black, new Color(0.4f, 0.25f, 0.1f), new Color(0.9f, 0.8f, 0.4f), new Color(0.7f, 0.2f, 0.1f), Color.gray };
        colours.shirtColours = new[] { Color.red, Color.blue, Color.green, Color.white, Color.yellow };
        colours.pantsColours = new[] { Color.black, Color.blue, Color.gray, new Color(0.5f, 0.4f, 0.3f) };
        colours.shoesColours = new[] { Color.black, Color.white, Color.red, Color.gray };
        colours.bikeColours = new[] { Color.red, Color.blue, Color.green, Color.yellow, Color.white, Color.black };

        // Inactive, so it acts as the tile template in city.cubePrefab rather than as a tile in
        // the city.
        GameObject tile = Obj("Tile", null, null, false);
        var worldTile = Add<WorldTile>(tile);
        worldTile._cityMaker = city;
        worldTile.meshes = Meshes("Tile mesh", 60);
        worldTile._meshFilter = Filter(tile);
        worldTile._meshRenderer = Renderer(tile);
        worldTile._meshCollider = Add<MeshCollider>(tile);
        city.cubePrefab = tile;

        destination = Obj("Destination", cityRoot);
        destination.tag = "Destination";
        // A solid box 2 wide, 3 high and 2 deep, centred 1.5 up, so it stands from the ground at y
        // 0 to y 3; the quest giver's box below matches it.
        Box(destination, new Vector3(0, 1.5f, 0), new Vector3(2, 3, 2));
        city.destinationOutfit = Character(destination, "Destination character", false);
        var face = Add<FacePlayer>(destination);
        face.looker = Obj("Looker", destination);
        face.player = playerObject;

        questGiver = Obj("QuestGiver", cityRoot);
        questGiver.tag = "QuestLocation";
        Box(questGiver, new Vector3(0, 1.5f, 0), new Vector3(2, 3, 2));
        city.destinationCollider = destination;
        city.questCollider = questGiver;
        // Two planes with one renderer each, assigned to the city by their name.
        foreach (string name in new[] { "mapPlane", "minimapPlane" })
        {
            GameObject plane = Obj(name, cityRoot);
            Renderer(plane);
            if (name == "mapPlane") city.mapPlane = plane; else city.minimapPlane = plane;
        }
    }

    /// <summary>A person: body, bike and fork renderers, hair, glasses, facial hair and hats, with an OutfitCustomizer.</summary>
    OutfitCustomizer Character(GameObject root, string name, bool withBike)
    {
        GameObject body = Obj(name, root);
        // The outfit sits on the root while the body parts go under a child named after the
        // person, so one root carries both.
        var outfit = Add<OutfitCustomizer>(root);
        outfit._colourSet = colours;
        outfit.canWearHelmets = true;
        outfit._playerBody = Add<SkinnedMeshRenderer>(Obj("Body", body));
        // The body gets four materials for the outfit to colour.
        outfit._playerBody.sharedMaterials = new[] { new Material(), new Material(), new Material(), new Material() };
        // Only a person with a bike gets bike and fork renderers, with five and four material
        // slots; the destination character's bike fields stay unset.
        if (withBike)
        {
            outfit.bikemeshObject = Renderer(Obj("BikeMesh", body), 5);
            outfit.forkMeshObject = Renderer(Obj("ForkMesh", body), 4);
        }
        // One part per enum value, so a style's index finds its own object; hair and facial hair
        // get renderers, glasses and hats do not.
        outfit.hairStyleObjects = Parts(body, "Hair", Enum.GetValues(typeof(OutfitCustomizer.HairStyles)).Length, true);
        outfit.glassesObjects = Parts(body, "Glasses", Enum.GetValues(typeof(OutfitCustomizer.GlassesStyles)).Length, false);
        outfit.facialHairObjects = Parts(body, "FacialHair", Enum.GetValues(typeof(OutfitCustomizer.FacialHairStyles)).Length, true);
        outfit.hatObjects = Parts(body, "Hat", Enum.GetValues(typeof(OutfitCustomizer.HatStyles)).Length, false);
        return outfit;
    }

    static GameObject[] Parts(GameObject parent, string name, int count, bool withRenderer)
    {
        var parts = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            parts[i] = Obj(name + " " + i, parent);
            if (withRenderer) Renderer(parts[i]);
        }
        return parts;
    }

    void CreatePlayer()
    {
        playerObject.tag = "Player";
        var rb = Add<Rigidbody>(playerObject);
        rb.mass = 100f;
        player._rb = rb;
        var audio = Add<AudioSource>(playerObject);
        var sfx = Add<SFXsounds>(playerObject);
        sfx._audioSource = audio;
        sfx.soundClips = new AudioClip[6];
        for (int i = 0; i < sfx.soundClips.Length; i++) sfx.soundClips[i] = Clip("sfx " + i, 1f);
        player._sfx = sfx;

        // Front and back colliders sit 0.35 ahead and behind; with boxes 0.6 deep each spans from
        // 0.05 to 0.65 off the centre, leaving a gap of 0.1 between them.
        player.simpleColliderFront = Obj("SimpleColliderFront", playerObject, new Vector3(0, 0, 0.35f));
        player.simpleColliderBack = Obj("SimpleColliderBack", playerObject, new Vector3(0, 0, -0.35f));
        foreach (GameObject c in new[] { player.simpleColliderFront, player.simpleColliderBack })
        {
            c.tag = "Player";
            Box(c, new Vector3(0, 0.4f, 0), new Vector3(0.3f, 0.8f, 0.6f));
        }
        // Cast points sit inside the bike's colliders, their forward axes pointing down at the road.
        player.frontWheelCastPoint = Obj("FrontWheelCast", playerObject, new Vector3(0, 0.1f, 0.5f));
        player.backWheelCastPoint = Obj("BackWheelCast", playerObject, new Vector3(0, 0.1f, -0.5f));
        // A 90 degree turn about x takes the forward axis from +z to -y, which points the casts
        // straight down.
        player.frontWheelCastPoint.transform.localEulerAngles = new Vector3(90, 0, 0);
        player.backWheelCastPoint.transform.localEulerAngles = new Vector3(90, 0, 0);
        player.closeCallRaycastLeft = Obj("CloseCallLeft", playerObject, new Vector3(-0.2f, 0.5f, 0));
        player.closeCallRaycastRight = Obj("CloseCallRight", playerObject, new Vector3(0.2f, 0.5f, 0));
        // Turning -90 and 90 about y points the two forward axes along -x and +x, out to the
        // rider's left and right.
        player.closeCallRaycastLeft.transform.localEulerAngles = new Vector3(0, -90, 0);
        player.closeCallRaycastRight.transform.localEulerAngles = new Vector3(0, 90, 0);
        player.forcePoint = Obj("ForcePoint", playerObject, new Vector3(0, 1, 0.3f));
        player.looker = Obj("Looker", playerObject);

        GameObject tilt = Obj("TiltNull", playerObject);
        player.vehicleTiltNull = tilt;
        player.avatarPos = Obj("AvatarPos", tilt);
        player.emptyBike = Obj("EmptyBike", tilt, null, false);
        // Each name must match a public PlayerController field exactly; GetField returns null for
        // any other name and SetValue on null would throw.
        foreach (string name in new[] { "_front", "_frontBlack", "_back", "_backBlack", "_menufront", "_menufrontBlack", "_menuback", "_menubackBlack" })
        {
            GameObject wheel = Obj(name, tilt);
            Filter(wheel);
            typeof(PlayerController).GetField(name).SetValue(player, wheel);
        }
        player._frame = Filter(Obj("Frame", tilt));
        player._menuframe = Filter(Obj("MenuFrame", tilt));
        player._menuForks = Filter(Obj("MenuForks", tilt));
        player.handlebarRotation = Obj("Handlebar", tilt);
        Filter(player.handlebarRotation);
        player.frameMeshes = Meshes("Frame", 4);
        player.handlbarMeshes = Meshes("Handlebar", 3);
        player.frontWheels = Meshes("FrontWheel", 3);
        player.backWheels = Meshes("BackWheel", 3);
        player.bikePaintMat = new Material { name = "BikePaint" };
        player.maxSteeringAngle = 30f;
        player.tiltBasedOnSpeed = true;
        player.forceZrotationToZero = true;
        player.useGenCity = true;
        player.generativeCity = cityRoot;
        player.supportTexts = new[] { "Keep your eyes on the road.", "Watch out for opening doors.", "Pedestrians cross anywhere.", "The night is dark.", "Almost there." };
        // Ten texts, numbered from one: "Section text 1" to "Section text 10".
        player.levelTextBlocks = new string[10];
        for (int i = 0; i < player.levelTextBlocks.Length; i++) player.levelTextBlocks[i] = "Section text " + (i + 1);
        player.rearSkidMark = Obj("RearSkidMark", tilt);
        var skid = Add<TireSkid>(player.rearSkidMark);
        skid.trail = Add<TrailRenderer>(player.rearSkidMark);
        player.suggestInstructions = Obj("SuggestInstructions", playerObject);

        // The avatar pool: its prefab is the rider's body with a ragdoll and an outfit.
        GameObject avatar = Obj("Avatar", null, null, false);
        var ragdoll = Add<RagdollController>(avatar);
        ragdoll.isPlayerController = true;
        ragdoll.deactivteOnWake = true;
        ragdoll.addFoceOnRagdoll = true;
        // The ragdoll's normal rigidbody is the rider's own, not one on the avatar.
        ragdoll.normalRigidbody = rb;
        ragdoll.normalCollider = Obj("NormalCollider", avatar);
        ragdoll._anim = Add<Animator>(avatar);
        GameObject frame = Obj("BikeFrame", avatar);
        // The frame's rigidbody is kinematic, so physics does not move it until something else
        // changes that.
        ragdoll.forceObject = Add<Rigidbody>(frame);
        ragdoll.forceObject.isKinematic = true;
        // The head point sits 1.6 up, the same height as the camera's first-person point.
        ragdoll.headPos = Obj("HeadPos", avatar, new Vector3(0, 1.6f, 0));
        ragdoll.frontBikeLight = Obj("FrontBikeLight", frame, null, false);
        ragdoll.rearBikeLight = Obj("RearBikeLight", frame, null, false);
        Ragdoll(ragdoll, avatar);
        Character(avatar, "Rider", true);
        // Ties the avatar to the rider's front bike collider.
        Add<AvatarData>(avatar).bicycleCollider = player.simpleColliderFront;
        var avatarPool = Add<ObjectPool>(Obj("AvatarPool"));
        avatarPool.prefab = avatar;
        // The pool is sized for two avatars at a time.
        avatarPool.poolSize = 2;
        avatarPool.poolObjects = new List<GameObject>();
        player.avatarPool = avatarPool;
        player._cityMaker = city;
        player._saveData = saveData;
        player._adMan = ads;
        player.camRig = camRig;
    }

    /// <summary>Two body parts with rigidbodies and colliders, kinematic and off until the ragdoll starts.</summary>
    void Ragdoll(RagdollController ragdoll, GameObject root)
    {
        // Both arrays match the two names, so index 0 is the torso and 1 the head.
        ragdoll._rigidbodies = new Rigidbody[2];
        ragdoll._colliders = new Collider[2];
        string[] names = { "Torso", "Head" };
        for (int i = 0; i < names.Length; i++)
        {
            // Parts stack from 0.9 up: torso at 0.9, head at 0.9 + 0.6 = 1.5.
            GameObject part = Obj(names[i], root, new Vector3(0, 0.9f + 0.6f * i, 0));
            ragdoll._rigidbodies[i] = Add<Rigidbody>(part);
            ragdoll._rigidbodies[i].isKinematic = true;
            ragdoll._rigidbodies[i].mass = 10f;
            // Colliders start disabled and bodies kinematic, so the parts do not collide or fall
            // while the normal collider is in use.
            ragdoll._colliders[i] = Box(part, Vector3.zero, new Vector3(0.4f, 0.5f, 0.3f));
            ragdoll._colliders[i].enabled = false;
        }
    }

    void CreateCamera()
    {
        camRig.followTarget = playerObject;
        camRig._player = player;
        // A chained assignment: all four flags become true.
        camRig.matchPosition = camRig.matchYRotation = camRig.rotLerp = camRig.posLerp = true;
        camRig.camTiltNull = Obj("TiltNull", cameraRig);
        camRig.cam = Obj("Camera", camRig.camTiltNull);
        Add<Camera>(camRig.cam).fieldOfView = 90f;
        camRig.currentFov = 90;
        // Placed under the rider, not the rig, so it moves with the bike at head height 1.6.
        camRig.fpvNull = Obj("FpvNull", playerObject, new Vector3(0, 1.6f, 0));
        GameObject gui = Obj("Gui", camRig.cam);
        camRig.pointerArrow = Obj("PointerArrow", gui);
        // The rig and the rider share one pointer arrow object.
        player.pointerArrow = camRig.pointerArrow;
        camRig.textPos = Obj("FpsText", gui);
        camRig.bigMap = Obj("BigMap", gui);
        mapToggle = Obj("MapToggle", gui);
        // The trigger box makes the map toggle clickable; ToggleMenuVis is pointed at the big map
        // under the camera.
        Button(mapToggle);
        Add<ToggleMenuVis>(mapToggle).menuNull = camRig.bigMap;

        GameObject minimapObject = Obj("MinimapCamera");
        minimap = Add<MinimapCam>(minimapObject);
        minimap.player = playerObject;
        minimap.destinaionCollider = destination;
        minimap.mapDestMarker = Obj("MapDestMarker", minimapObject);
        // The city's minimap renderer is the minimap camera object itself.
        city.minimapRenderer = minimapObject;
    }

    void CreateMenus()
    {
        // The start menu is the text screen: closing it with a low press starts the ride.
        startMenu = Obj("TextScreen", cameraRig);
        // One object is both the start menu and the text screen, and Program reads its activeSelf
        // to tell whether the menu is up.
        mainMenu = Add<MainMenu>(startMenu);
        mainMenu._player = player;
        mainMenu.textMenuButton = true;
        mainMenu.button = Obj("Button", startMenu);
        mainMenu.fpsText = camRig.textPos;
        mainMenu.textMenu = Obj("TextMenu", startMenu, null, false);
        // The instructions start hidden, with ClickToHide on a child.
        instructions = Obj("Instructions", cameraRig, null, false);
        Add<ClickToHide>(Obj("HideOnClick", instructions));
        mainMenu.instructions = instructions;
        // Rider and camera rig share the start menu object, so either can show or hide it.
        player.textScreen = startMenu;
        camRig.menuScreen = startMenu;
        GameObject menuTextObject = Obj("MenuText", startMenu);
        player.menuText = Add<TextMesh>(menuTextObject);
        var dialogue = Add<DialogueText>(menuTextObject);
        dialogue.txt = player.menuText;
        dialogue.currentDialogueText = "Tap the lower part of the screen to start riding.";
        // The object to show when the dialogue completes starts inactive.
        dialogue.showOnComplete = Obj("ShowOnComplete", startMenu, null, false);
        player.levelText = Add<TextMesh>(Obj("LevelText", startMenu));
        player.continueButton = Obj("ContinueButton", startMenu);
        camRig.continueButton = player.continueButton;

        // Starts inactive under the camera and is shared by the rider and the main menu, so either
        // can start the fade.
        startingFader = Obj("StartingFader", camRig.cam, null, false);
        var fadeOut = Add<FadeToBlack>(startingFader);
        fadeOut.fadeType = FadeToBlack.fadeTypes.fadeOut;
        fadeOut._meshRenderer = Renderer(startingFader);
        // Fades out after a 0.5 delay and then switches itself off.
        fadeOut.deActivateAfterFade = true;
        fadeOut.delay = 0.5f;
        player.startingFader = startingFader;
        mainMenu.fader = startingFader;
        // A second fader of the opposite kind, held only by the rider.
        fadeIn = Obj("FadeIn", camRig.cam, null, false);
        var fade = Add<FadeToBlack>(fadeIn);
        fade.fadeType = FadeToBlack.fadeTypes.fadeIn;
        fade._meshRenderer = Renderer(fadeIn);
        player.fadeIn = fadeIn;

        // The settings menu: one button of each kind.
        settingsMenuObject = Obj("SettingsMenu", cameraRig, null, false);
        player.settingsMenu = settingsMenuObject;
        saveData.settingsMenu = settingsMenuObject;
        saveData._camRig = camRig;
        GameObject instructionsGroup = Obj("InstructionsButtonGroup", settingsMenuObject);
        // One button per enum value; the show-instructions button goes in its own group and opens
        // the instructions, and every other button's menu is the settings menu.
        foreach (SettingsMenu.buttonType type in Enum.GetValues(typeof(SettingsMenu.buttonType)))
        {
            GameObject b = Obj(type + "Button", type == SettingsMenu.buttonType.showInstructions ? instructionsGroup : settingsMenuObject);
            var button = Add<SettingsMenu>(b);
            button.thisButton = type;
            button._player = player;
            button._cityMaker = city;
            button._saveData = saveData;
            button.buttonValueText = Add<TextMesh>(Obj("Value", b));
            button.fillGraphic = Obj("Fill", b, null, false);
            button.menu = type == SettingsMenu.buttonType.showInstructions ? instructions : settingsMenuObject;
            Button(b);
            buttons[type] = button;
        }
        // The load refreshes the buttons that show a saved value; the action buttons stay out of it.
        saveData.menuButtons = Array.ConvertAll(new[] { SettingsMenu.buttonType.fps, SettingsMenu.buttonType.quality, SettingsMenu.buttonType.shadows,
            SettingsMenu.buttonType.music, SettingsMenu.buttonType.sfx, SettingsMenu.buttonType.fov }, type => buttons[type]);
        player.shadowSetting = buttons[SettingsMenu.buttonType.shadows];

        // Names must match public PlayerController fields exactly, as with the wheels above; each
        // text is a child of the camera.
        foreach (string name in new[] { "statusText", "speedText", "kmText" })
            typeof(PlayerController).GetField(name).SetValue(player, Add<TextMesh>(Obj(name, camRig.cam)));
        // Both close-call graphics start hidden and scale up when woken.
        player.closeCallGrpahic = Obj("CloseCall", camRig.cam, null, false);
        player.closeCallGrpahicGold = Obj("CloseCallGold", camRig.cam, null, false);
        Add<ScaleUpOnWake>(player.closeCallGrpahic);
        Add<ScaleUpOnWake>(player.closeCallGrpahicGold);

        player.suggestWebStore = Obj("SuggestWebStore", camRig.cam);
        Add<ShoppingLink>(player.suggestWebStore);
        Button(player.suggestWebStore);
        bandLink = Obj("BandLink", camRig.cam);
        Button(bandLink);
        var band = Add<ShoppingLink>(bandLink);
        // Only this link is flagged as the band link and given a web address.
        band.isBandLink = true;
        band.webURL = "https://studio.example/band";
    }

    void CreateTimeOfDay()
    {
        timeOfDay._player = player;
        timeOfDay.cam = camRig.cam.GetComponent<Camera>();
        timeOfDay.sunLight = Add<Light>(sun);
        timeOfDay.dayTime = 0.064f;
        Color night = new Color(0.05f, 0.05f, 0.15f), dawn = new Color(1f, 0.6f, 0.4f), day = new Color(1f, 1f, 0.95f);
        // Ramps run over the day from 0 to 1: light is night-coloured at 0 and 1, dawn at 0.25 and
        // 0.75 and full day at 0.5.
        timeOfDay.lightColour = Ramp((0, night), (0.25f, dawn), (0.5f, day), (0.75f, dawn), (1, night));
        timeOfDay.skyColour = Ramp((0, Color.black), (0.5f, new Color(0.5f, 0.7f, 1f)), (1, Color.black));
        timeOfDay.environmentColour = Ramp((0, night), (0.5f, Color.gray), (1, night));
        timeOfDay.fogColor = Ramp((0, night), (0.5f, Color.white), (1, night));
        timeOfDay.lightBrightness = Ramp((0, Color.black), (0.5f, Color.white), (1, Color.black));
        // Street lights glow yellow at the ends of the day and are black from 0.3 to 0.7.
        timeOfDay.streetlightColour = Ramp((0, Color.yellow), (0.3f, Color.black), (0.7f, Color.black), (1, Color.yellow));
        // The bike lights, and so the street lights, are on before 0.2 and after 0.8 of the day.
        timeOfDay.bikeLightActive = Ramp((0, Color.white), (0.2f, Color.white), (0.201f, Color.black), (0.8f, Color.black), (0.801f, Color.white), (1, Color.white));
        timeOfDay.cloudCol = Ramp((0, Color.gray), (0.5f, Color.white), (1, Color.gray));
        // White at either end of the day, black from 0.25 to 0.75.
        timeOfDay.nightTransition = Ramp((0, Color.white), (0.25f, Color.black), (0.75f, Color.black), (1, Color.white));
        timeOfDay.nightColorA = Color.black;
        timeOfDay.nightColorB = Color.yellow;
        timeOfDay.nightColorC = Color.white;
        timeOfDay.nightColorD = Color.blue;
        timeOfDay.acidFogCol = Color.green;
    }

    void CreateRoads()
    {
        roads._cityMaker = city;
        roads.player = player;
        roads._timeOfDay = timeOfDay;
        roads._outerWorld = countryside;
        // The city is centred on the origin with an even width, so a position maps onto its cell with no extra offset.
        roads.xOfst = roads.yOfst = 0;
        roads.carDespawnDistance = 60f;
        roads.maxVehicles = 25;
        roads.maxBicycles = 15;
        roads.maxHumans = 10;
        // Nine slots, filled from index 1 by the loop below, so slot 0 stays null and road types 1
        // to 8 each get a pool of four pieces.
        roads.roadPiecePools = new ObjectPool[9];
        roads.prefabs = new GameObject[9];
        for (int type = 1; type < roads.roadPiecePools.Length; type++)
        {
            var pool = Add<ObjectPool>(Obj("RoadPool " + type, roads.gameObject));
            pool.prefab = RoadPiece(type, pool);
            pool.poolSize = 4;
            pool.poolObjects = new List<GameObject>();
            roads.roadPiecePools[type] = pool;
            roads.prefabs[type] = pool.prefab;
        }
        // One prefab per traffic kind, each with its own pool of five.
        roads.autoVehiclePrefab = Vehicle("Car", AutoVehicle.aiType.car);
        roads.bicyclePrefab = Vehicle("Bike", AutoVehicle.aiType.bicycle);
        roads.humanPrefab = Vehicle("Human", AutoVehicle.aiType.human);
        roads.carPool = VehiclePool(roads.autoVehiclePrefab);
        roads.bikePool = VehiclePool(roads.bicyclePrefab);
        roads.humanPool = VehiclePool(roads.humanPrefab);
    }

    ObjectPool VehiclePool(GameObject prefab)
    {
        // The pool is named after its prefab, for example "CarPool", and lives under the roads
        // object.
        var pool = Add<ObjectPool>(Obj(prefab.name + "Pool", roads.gameObject));
        pool.prefab = prefab;
        pool.poolSize = 5;
        pool.poolObjects = new List<GameObject>();
        return pool;
    }

    /// <summary>A road piece of one type: its surface, waypoints for each kind of traffic (each
    /// leading to the next), parked cars and street lights. Placed scaled by the city's zScale.</summary>
    GameObject RoadPiece(int type, ObjectPool pool)
    {
        GameObject piece = Obj("RoadPiece " + type, null, null, false);
        GameObject surface = Obj("Surface", piece);
        // The surface is tagged NoCrash, marking the road as something the rider rides on.
        surface.tag = "NoCrash";
        // A 1 by 1 slab 0.01 thick centred at -0.005, so its top is exactly at y 0.
        Box(surface, new Vector3(0, -0.005f, 0), new Vector3(1, 0.01f, 1));
        var node = Add<TrafficNode>(piece);
        node.myPool = pool;
        node._tod = timeOfDay;
        node.playerSpawnPoint = Obj("PlayerSpawn", piece);
        node.streetLights = Obj("StreetLights", piece);
        // Each kind keeps further from the centre: cars at 0.2, bikes at 0.33, people at 0.45.
        node.vehicleSpawns = Waypoints(piece, "CarWaypoint", 0.2f, AutoVehicle.aiType.car);
        node.bicycleSpawns = Waypoints(piece, "BikeWaypoint", 0.33f, AutoVehicle.aiType.bicycle);
        node.humanSpawns = Waypoints(piece, "HumanWaypoint", 0.45f, AutoVehicle.aiType.human);
        node.parkingGroup = Obj("ParkingGroup", piece, null, false);
        node.parkingVehicles = new GameObject[2];
        // Two parked cars, at x 0.4 and -0.4, both 0.4 ahead, inside a group that starts hidden.
        for (int i = 0; i < node.parkingVehicles.Length; i++) node.parkingVehicles[i] = ParkedCar(node.parkingGroup, new Vector3(i == 0 ? 0.4f : -0.4f, 0, 0.4f));
        return piece;
    }

    GameObject[] Waypoints(GameObject piece, string name, float side, AutoVehicle.aiType user)
    {
        var points = new GameObject[2];
        for (int i = 0; i < points.Length; i++)
        {
            // Point 0 sits on the +side near the back, point 1 on the -side near the front; for
            // cars these are (0.2, 0.01, -0.3) and (-0.2, 0.01, 0.3).
            points[i] = Obj(name + " " + i, piece, new Vector3(i == 0 ? side : -side, 0.01f, i == 0 ? -0.3f : 0.3f));
            // Point 0 faces +z and point 1 is turned 180 to face -z, so each side's traffic runs
            // the opposite way.
            points[i].transform.localEulerAngles = new Vector3(0, i == 0 ? 0 : 180, 0);
            Box(points[i], Vector3.zero, new Vector3(0.1f, 0.1f, 0.1f), true);
            Add<GoalData>(points[i]).nodeUser = user;
        }
        // Each point leads to the other, so traffic on a piece alternates between its two
        // waypoints.
        points[0].GetComponent<GoalData>().nextGoal = points[1];
        points[1].GetComponent<GoalData>().nextGoal = points[0];
        return points;
    }

    GameObject ParkedCar(GameObject parent, Vector3 position)
    {
        GameObject car = Obj("ParkedCar", parent, position);
        // Scaled to a tenth of its parent's size, so its 1.8 by 1.4 by 4 box takes 0.18 by 0.14 by
        // 0.4 of the road piece.
        car.transform.localScale = Vector3.one * 0.1f;
        Box(car, new Vector3(0, 0.7f, 0), new Vector3(1.8f, 1.4f, 4f));
        var parked = Add<ParkedCar>(car);
        parked._sfx = player._sfx;
        // The hinge sits at x 0.9, the box's half width, so it is on the car's side; the door
        // hangs 0.5 behind it.
        parked.doorHinge = Obj("DoorHinge", car, new Vector3(0.9f, 0.7f, 1f));
        GameObject doorParent = Obj("DoorParent", parked.doorHinge);
        GameObject door = Obj("Door", doorParent, new Vector3(0, 0, -0.5f));
        Box(door, Vector3.zero, new Vector3(0.1f, 1f, 1f));
        // The ray point is just past the side at x 1 and turned 90 about y, so it looks out along
        // +x from the door side.
        parked.raycastPoint = Obj("RayPoint", car, new Vector3(1f, 0.7f, 0));
        parked.raycastPoint.transform.localEulerAngles = new Vector3(0, 90, 0);
        var looks = Add<RandomizeVehicleMesh>(car);
        looks.vehicleMeshes = Meshes("Parked car", 10);
        looks.vehicleDoors = Meshes("Parked car door", 10);
        looks.vehicleMesh = Filter(car);
        looks.hasSeperateDoor = true;
        looks.doorMesh = Filter(door);
        return car;
    }

    GameObject Vehicle(string name, AutoVehicle.aiType type)
    {
        GameObject root = Obj(name, null, null, false);
        var rb = Add<Rigidbody>(root);
        rb.mass = 20f;
        var v = Add<AutoVehicle>(root);
        v.myAiType = type;
        v._rb = rb;
        v.player = player;
        v._cityMaker = city;
        v.lockWhichAxis = AutoVehicle.lockAxis.lockXandZ;
        v.xoffset = v.yoffset = 0;
        // Degrees a second at full turn momentum; the code's default of 1 could never take a corner.
        v.turnSpeed = 50f;
        v._looker = Obj("Looker", root);
        v.tilter = Obj("Tilter", root);
        GameObject model = Obj("Model", v.tilter);
        v.vehicleMesh = Renderer(model);
        Filter(model);
        v.vehicleMeshes = Meshes(name + " mesh", 6);
        v.nightLights = Obj("NightLights", root, null, false);
        // Body size by kind: a car 1.8 by 1.4 by 4, a bicycle 0.4 by 1.6 by 1.8, a person 0.5 by
        // 1.7 by 0.5.
        Vector3 size = type == AutoVehicle.aiType.car ? new Vector3(1.8f, 1.4f, 4f) : type == AutoVehicle.aiType.bicycle ? new Vector3(0.4f, 1.6f, 1.8f) : new Vector3(0.5f, 1.7f, 0.5f);
        GameObject body = root;
        if (type == AutoVehicle.aiType.human)
        {
            // A pedestrian's body is a MustCrash collider under the walker.
            body = Obj("Body", root);
            body.tag = "MustCrash";
            v.extraMoveSpeedRandom = 10000;
        }
        // Centred at half height so the box rests on y 0; a car's centre is at 0.7.
        Box(body, new Vector3(0, size.y / 2, 0), size);
        v.rayLen = type == AutoVehicle.aiType.car ? 6f : 3f;
        // One ray point at mid-height just past the front face; for a car that is (0, 0.7, 2.1),
        // with a 6 long ray, for the others 3.
        v.raycastPoints = new[] { Obj("RayPoint", root, new Vector3(0, size.y / 2, size.z / 2 + 0.1f)) };
        // Cars stop here with an AiCollider and no ragdoll; bicycles and people go on to get one.
        if (type == AutoVehicle.aiType.car)
        {
            Add<AiCollider>(root)._brain = v;
            return root;
        }
        var ragdoll = Add<RagdollController>(root);
        ragdoll.normalRigidbody = rb;
        ragdoll.normalCollider = Obj("NormalCollider", root);
        ragdoll._anim = Add<Animator>(root);
        // Here the force object is the vehicle's own rigidbody, not a separate frame as on the
        // rider's avatar.
        ragdoll.forceObject = rb;
        ragdoll.headPos = Obj("HeadPos", root, new Vector3(0, 1.6f, 0));
        ragdoll.deactivteOnWake = true;
        ragdoll.addFoceOnRagdoll = true;
        ragdoll.frontBikeLight = Obj("FrontLight", root, null, false);
        ragdoll.rearBikeLight = Obj("RearLight", root, null, false);
        Ragdoll(ragdoll, root);
        v._ragdollController = ragdoll;
        v._anim = ragdoll._anim;
        // Only people get head look and an npcController sharing the vehicle's looker, tilter,
        // animator and ragdoll.
        if (type == AutoVehicle.aiType.human)
        {
            ragdoll.useHeadLook = true;
            var npc = Add<npcController>(root);
            npc.anim = ragdoll._anim;
            npc._ragdoll = ragdoll;
            npc.canRagDoll = true;
            npc.canWatchPlayer = true;
            npc.player = playerObject;
            npc.looker = v._looker;
            npc.tilter = v.tilter;
        }
        return root;
    }

    void CreateCountryside()
    {
        countryside._cityMaker = city;
        countryside._roadMaker = roads;
        countryside._player = player;
        GameObject cell = Obj("OuterCell", null, null, false);
        // The cell prefab is inactive; its mesh filter, collider and renderer are the ones the
        // countryside copies from.
        Add<OuterCell>(cell);
        countryside.prefabMesh = Filter(cell);
        countryside.prefabCollider = Add<MeshCollider>(cell);
        Renderer(cell);
        countryside.prefab = cell;
        // The grass disc is the ground under the city and the countryside.
        GameObject ground = Obj("GrassDisc", countryside.gameObject);
        countryside.grassDisc = Filter(ground);
        // 5000 by 5000 and 0.1 thick, centred at -0.05, so its top is at y 0, level with the road
        // surfaces.
        Box(ground, new Vector3(0, -0.05f, 0), new Vector3(5000, 0.1f, 5000));
        ground.tag = "NoCrash";
        countryside.VRcountryBuildings = Meshes("VR building", 5);
        // The glow trail is a hidden child of the rider, so it follows the bike once shown.
        countryside.glowTrail = Obj("GlowTrail", playerObject, null, false);
        var trail = Add<TrailLength>(countryside.glowTrail);
        trail.trail = Add<TrailRenderer>(countryside.glowTrail);
        Blank(countryside);
    }

    void CreateServices()
    {
        ads._player = player;
        ads.serverAddress = FileUrl(Path.Combine(ServerFolder, "ad-settings.txt"));

        // The version check sits before an overlay camera of its own that stays put, so the modal's
        // world-space slide ends in view.
        GameObject overlay = Obj("OverlayCamera", null, new Vector3(0, 1000, 0));
        Add<Camera>(overlay);
        GameObject check = Obj("VersionCheck", overlay, new Vector3(0, 0, 1));
        versionModal = Add<VersionModal>(check);
        versionModal.serverAddress = FileUrl(Path.Combine(ServerFolder, "version-check.txt"));
        modal = Obj("Modal", check);
        versionModal.modal = modal;
        versionModal.iosModalContent = Obj("IosContent", modal);
        versionModal.androidModalContent = Obj("AndroidContent", modal);
        // One modal button per enum value, each clickable and tied back to the version modal.
        foreach (ModalButton.modalButtonValues value in Enum.GetValues(typeof(ModalButton.modalButtonValues)))
        {
            var b = Add<ModalButton>(Obj(value + "Button", modal));
            Button(b.gameObject);
            b.thisButton = value;
            b._versionModal = versionModal;
            modalButtons[value] = b;
        }

        music = Obj("Music");
        var source = Add<AudioSource>(music);
        soundtrack = Add<SoundtrackAudio>(music);
        soundtrack._audio = source;
        // Three tracks of 40, 35 and 45 seconds.
        soundtrack.trackList = new[] { Clip("Track 1", 40f), Clip("Track 2", 35f), Clip("Track 3", 45f) };
        player.music = music;
    }

    void CreateEffects()
    {
        player.acidMode = Obj("AcidMode", cameraRig, null, false);
        var clouds = Add<CloudAnimation>(player.acidMode);
        // A chained assignment: the clouds and the time of day share one material.
        clouds.cloduMat = timeOfDay.cloudMat = new Material { name = "Clouds" };
        clouds.dir = new Vector2(0.01f, 0.02f);

        player.menuLineA = Obj("MenuLineA");
        player.menuLineB = Obj("MenuLineB");
        // Both lines follow the rider; line A connects to the destination, line B to the quest
        // giver.
        foreach (var (line, target) in new[] { (player.menuLineA, destination), (player.menuLineB, questGiver) })
        {
            Add<FollowPosition>(line).target = playerObject;
            Add<connectionLine>(line).connectTarget = target;
        }
        player.wrongWayGraphic = Obj("WrongWay", camRig.cam);
        var blink = Add<flashing>(player.wrongWayGraphic);
        blink._meshRend = Renderer(player.wrongWayGraphic);
        blink.flashSpeed = 2f;
        GameObject marker = Obj("DestinationMarker", minimap.gameObject);
        minimap.destinationMarker = marker;
        Add<RotateObject>(marker).rotSpeed = 90f;
        angleTestObject = Obj("AngleTest", null, new Vector3(1, 0, 0));
        var angle = Add<angleTest>(angleTestObject);
        angle.otherCube = Obj("OtherCube", null, new Vector3(0, 0, 1));
        // The angle test is built but its script is disabled, so it does not run.
        angle.enabled = false;
    }

    /// <summary>The wheel-collider bike, on a test track of its own away from the city.</summary>
    void CreateWheelBike()
    {
        GameObject track = Obj("TestTrack", null, new Vector3(0, 0, -2000));
        // The track is a 50 by 50 slab with its top at y 0, 2000 behind the city's origin.
        Box(track, new Vector3(0, -0.5f, 0), new Vector3(50, 1, 50));
        // The bike starts 0.01 above the track, so it settles onto it rather than starting inside
        // it.
        wheelBike = Obj("WheelBike", null, new Vector3(0, 0.01f, -2000));
        var rb = Add<Rigidbody>(wheelBike);
        rb.mass = 50f;
        Box(wheelBike, new Vector3(0, 0.5f, 0), new Vector3(0.3f, 1f, 1.6f));
        Add<BikeCollider>(wheelBike);
        bike = Add<BikeController>(wheelBike);
        bike._rb = rb;
        bike.maxMotorTorque = 50f;
        bike.maxSteeringAngle = 30f;
        bike.tiltBasedOnSpeed = true;
        bike.vehicleTiltNull = Obj("TiltNull", wheelBike);
        bike.axleInfos = new List<AxleInfoDual>();
        // The front axle steers and the rear drives.
        foreach (bool front in new[] { true, false })
        {
            var wheel = Add<WheelCollider>(Obj(front ? "FrontWheelCollider" : "RearWheelCollider", wheelBike, new Vector3(0, 0.35f, front ? 0.6f : -0.6f)));
            // A bike has one wheel per axle, so the same collider is both the left and right wheel
            // of its axle.
            bike.axleInfos.Add(new AxleInfoDual { leftWheel = wheel, rightWheel = wheel, steering = front, motor = !front });
        }
        // Names must match public BikeController fields exactly; every part goes under the tilt
        // object.
        foreach (string name in new[] { "frontWheel", "rearWheel", "visualFrontWheel", "visualBackWheel", "kickStand", "kickstandLeg", "handlebarRotation", "pedalPlatformA", "pedalPlatformB", "breakIndicator", "cranks" })
            typeof(BikeController).GetField(name).SetValue(bike, Obj(name, bike.vehicleTiltNull));
    }
}
