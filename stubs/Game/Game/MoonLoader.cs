// Stand-in only: the game's scene load. Load(moon) unloads the last scene and builds a moon with the game's
// managers, three players (the local "Host", "Alice", "Bob"), the ship, and the level with its enemy types,
// each with a prefab holding its AI class; then lands the ship, so the round runs. "Experimentation" and
// "Rend" are ordinary moons (ground at y = 0, the facility's floor at y = -200, a main entrance and a fire
// exit, doors, AI nodes, NavMesh areas); "Gordion" is the Company's moon with its desk and no enemies.
// EndRound makes the ship leave; BeClient makes the local game a client of someone else's lobby.
using System;
using System.Collections.Generic;
using Dissonance;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.HighDefinition;

public static class MoonLoader
{
    const int Room = 8, Interactable = 9, Colliders = 11, Triggers = 13, Enemies = 19, ScanNode = 22;

    // Class, name, power, outside, daytime. Experimentation, then Rend (insides, outsides, daytimes).
    static readonly object[][] moons =
    {
        new object[] { "Experimentation",
            new object[] { typeof(FlowermanAI), "Bracken", typeof(CrawlerAI), "Thumper", typeof(SpringManAI), "Coil-Head",
                typeof(NutcrackerEnemyAI), "Nutcracker", typeof(CentipedeAI), "Snare Flea", typeof(HoarderBugAI), "Hoarding bug",
                typeof(BlobAI), "Hygrodere", typeof(JesterAI), "Jester", typeof(SandSpiderAI), "Bunker Spider",
                typeof(PufferAI), "Spore Lizard", typeof(MaskedPlayerEnemy), "Masked", typeof(DressGirlAI), "Ghost Girl",
                typeof(ButlerEnemyAI), "Butler", typeof(ClaySurgeonAI), "Barber", typeof(CadaverBloomAI), "Cadaver Bloom" },
            new object[] { typeof(MouthDogAI), "Eyeless dog", typeof(ForestGiantAI), "Forest Keeper", typeof(SandWormAI), "Earth Leviathan",
                typeof(RadMechAI), "Old Bird", typeof(BaboonBirdAI), "Baboon hawk" },
            new object[] { typeof(DoublewingAI), "Manticoil", typeof(RedLocustBees), "Circuit Bees", typeof(DocileLocustBeesAI), "Roaming locusts" } },
        new object[] { "Rend",
            new object[] { typeof(CaveDwellerAI), "Maneater", typeof(LassoManAI), "Lasso", typeof(ButlerBeesEnemyAI), "Mask hornets",
                typeof(CadaverGrowthAI), "Cadaver Growth", typeof(TestEnemy), "Test Enemy" },
            new object[] { typeof(PumaAI), "Puma", typeof(GiantKiwiAI), "Giant Sapsucker", typeof(StingrayAI), "Cloak Stingray" },
            new object[] { typeof(FlowerSnakeEnemy), "Tulip Snake" } },
        new object[] { "Gordion", new object[0], new object[0], new object[0] },
    };

    static InputActionAsset actions;

    public static void Load(string moon = "Experimentation")
    {
        Frames.UnloadScene();
        NavMesh.Clear();
        int index = Array.FindIndex(moons, m => (string)m[0] == moon);
        if (index < 0) throw new ArgumentException("no moon " + moon);

        var managers = new GameObject("Systems");
        var net = managers.AddComponent<NetworkManager>();
        // Netcode's NetworkManager exposes IsHost and IsServer as read-only, set only by starting
        // a host or server; here they are assigned directly, and Load never starts a host.
        net.IsHost = net.IsServer = true;
        net.LocalClientId = 0;
        GameNetworkManager gnm = managers.AddComponent<GameNetworkManager>();
        IngamePlayerSettings settings = managers.AddComponent<IngamePlayerSettings>();
        settings.comms = managers.AddComponent<DissonanceComms>();
        settings.playerInput = managers.AddComponent<PlayerInput>();
        // The game's input settings outlive a moon, so its player actions are made once.
        settings.playerInput.actions = actions ??= IngamePlayerSettings.MakeActions();
        QuickMenuManager menu = managers.AddComponent<QuickMenuManager>();
        managers.AddComponent<HUDManager>();
        RoundManager round = managers.AddComponent<RoundManager>();
        StartOfRound start = managers.AddComponent<StartOfRound>();
        TimeOfDay time = managers.AddComponent<TimeOfDay>();
        start.collidersAndRoomMask = (1 << Colliders) | (1 << Room);
        start.collidersAndRoomMaskAndDefault = start.collidersAndRoomMask | 1;
        start.walkableSurfacesMask = start.collidersAndRoomMaskAndDefault | (1 << 25);
        start.occlusionCuller = new GameObject("OcclusionCuller").transform;
        time.sunDirect = Child(managers, "SunDirect", Vector3.up * 100f).gameObject.AddComponent<Light>();
        time.sunIndirect = Child(managers, "SunIndirect", Vector3.up * 100f).gameObject.AddComponent<Light>();
        var fog = new GameObject("IndoorFog");
        fog.transform.position = new Vector3(0f, -200f, 0f);
        round.indoorFog = fog.AddComponent<LocalVolumetricFog>();
        round.indoorFog.enabled = false;

        // Every moon's level with its enemy types, so the lists hold each moon's enemies.
        start.levels = new SelectableLevel[moons.Length];
        for (int i = 0; i < moons.Length; i++) start.levels[i] = Level(moons[i]);
        round.currentLevel = start.currentLevel = start.levels[index];
        // The Butler brings its Mask hornets (Rend's type) along when it dies.
        types[typeof(ButlerEnemyAI)].enemyPrefab.GetComponent<ButlerEnemyAI>().butlerBeesEnemyType = types[typeof(ButlerBeesEnemyAI)];
        if (index == 0)
        {
            round.weedsToday = true;
            round.WeedEnemies.Add(Spawnable(Type(typeof(BushWolfEnemy), "Kidnapper Fox", true, false)));
        }

        // The ship, with its map screen and its room.
        var ship = new GameObject("HangarShip");
        var bounds = Box(ship, "ShipInnerRoom", new Vector3(0f, 2f, 0f), new Vector3(10f, 4f, 8f), Triggers);
        bounds.isTrigger = true;
        start.shipInnerRoomBounds = bounds;
        start.mapScreen = ship.AddComponent<ManualCameraRenderer>();
        start.mapScreen.mapCamera = Child(ship, "MapCamera", Vector3.up * 100f).gameObject.AddComponent<Camera>();
        start.mapScreen.mapCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        start.mapScreen.mapCamera.enabled = false;
        start.spectateCamera = new GameObject("SpectateCamera").AddComponent<Camera>();
        start.spectateCamera.enabled = false;

        Box(null, "Ground", new Vector3(0f, -0.5f, 0f), new Vector3(400f, 1f, 400f), Room);
        NavMesh.AddArea(Vector3.zero, new Vector3(400f, 0f, 400f));
        round.outsideAINodes = Nodes("OutsideNode", Vector3.zero, 160f);
        if (index < 2)
        {
            Facility(round, index == 0);
            // A piece of scrap lying outside, 4 m south of the ship's middle, that enemies may pick up.
            var scrap = Child(null, "Scrap", new Vector3(0f, 0.2f, -4f)).gameObject;
            scrap.layer = 6;
            scrap.AddComponent<BoxCollider>().size = Vector3.one * 0.4f;
            scrap.AddComponent<NetworkObject>().Spawn();
            scrap.AddComponent<GrabbableObject>().grabbableToEnemies = true;
        }
        else Desk(new Vector3(0f, 0f, 30f));
        // Rend's trees (for the Puma): trunks on the Terrain layer, 12-14 m apart, west of the ship.
        PumaAI.AllTreeNodes.Clear();
        PumaAI.excludeTrees.Clear();
        if (index == 1)
            foreach (var at in new[] { new Vector3(-4f, 0f, -2f), new Vector3(-4f, 0f, 10f), new Vector3(-16f, 0f, 4f), new Vector3(-16f, 0f, 16f) })
            {
                var tree = Child(null, "Tree", at).gameObject;
                tree.layer = 25;
                var trunk = tree.AddComponent<CapsuleCollider>();
                trunk.radius = 0.3f;
                trunk.height = 10f;
                trunk.center = Vector3.up * 5f;
                PumaAI.AllTreeNodes.Add(tree);
            }

        // The players: the host in the ship, Alice beside it, Bob inside the facility (outside on Gordion).
        start.allPlayerScripts = new[]
        {
            Player(start, menu, "Host", 0, new Vector3(0f, 0f, 1f)),
            Player(start, menu, "Alice", 1, new Vector3(3f, 0f, 6f)),
            Player(start, menu, "Bob", 2, index < 2 ? new Vector3(0f, -200f, -30f) : new Vector3(-4f, 0f, 10f)),
        };
        gnm.localPlayerController = start.allPlayerScripts[0];
        Camera cam = start.allPlayerScripts[0].gameplayCamera;
        cam.enabled = true;
        start.activeCamera = cam;
        start.audioListener = Child(cam.gameObject, "PlayerAudioListener", Vector3.zero).gameObject.AddComponent<AudioListener>();
        start.livingPlayers = 3;
        start.connectedPlayersAmount = 2;

        if (index == 0)
        {
            Spawn(round, typeof(HoarderBugAI), new Vector3(25f, -200f, 25f));
            Spawn(round, typeof(BaboonBirdAI), new Vector3(-60f, 0f, 70f));
            var bloom = (CadaverBloomAI)Spawn(round, typeof(CadaverBloomAI), start.allPlayerScripts[1].transform.position);
            bloom.Infect(start.allPlayerScripts[1], 600f);
        }
        // Rend's round has a Cadaver Growth of the game's own, inside, ahead of the main entrance.
        if (index == 1) Spawn(round, typeof(CadaverGrowthAI), new Vector3(0f, -200f, -33f));
        start.shipHasLanded = true;
        start.inShipPhase = false;
    }

    public static void EndRound()
    {
        StartOfRound s = StartOfRound.Instance;
        if (s == null) return;
        s.shipHasLanded = false;
        s.inShipPhase = true;
    }

    public static void BeClient(bool client)
    {
        NetworkManager m = NetworkManager.Singleton;
        if (m == null) return;
        // In Netcode a NetworkManager's role is fixed when it starts, and becoming a client of
        // another lobby means shutting down and connecting again; here the flags and client id are
        // just overwritten in place.
        m.IsHost = m.IsServer = !client;
        m.LocalClientId = client ? 1ul : 0ul;
    }

    static SelectableLevel Level(object[] moon)
    {
        var level = ScriptableObject.CreateInstance<SelectableLevel>();
        level.name = level.PlanetName = (string)moon[0];
        level.Enemies = List((object[])moon[1], false, false);
        level.OutsideEnemies = List((object[])moon[2], true, false);
        level.DaytimeEnemies = List((object[])moon[3], true, true);
        return level;
    }

    static List<SpawnableEnemyWithRarity> List(object[] pairs, bool outside, bool daytime)
    {
        var list = new List<SpawnableEnemyWithRarity>();
        for (int i = 0; i < pairs.Length; i += 2) list.Add(Spawnable(Type((System.Type)pairs[i], (string)pairs[i + 1], outside, daytime)));
        return list;
    }

    static SpawnableEnemyWithRarity Spawnable(EnemyType type) => new SpawnableEnemyWithRarity { enemyType = type };

    static readonly Dictionary<System.Type, EnemyType> types = new Dictionary<System.Type, EnemyType>();

    // An enemy type and its prefab: the AI class with agent, trigger collider on the Enemies layer, collision
    // detect, network object, animator, sounds, eye and scan node; then the class's own SetUpPrefab.
    static EnemyType Type(System.Type ai, string name, bool outside, bool daytime)
    {
        var type = ScriptableObject.CreateInstance<EnemyType>();
        type.name = type.enemyName = name;
        type.PowerLevel = daytime ? 1f : outside ? 2f : 1f;
        type.isOutsideEnemy = outside;
        type.isDaytimeEnemy = daytime;
        type.normalizedTimeInDayToLeave = daytime ? 0.8f : 1f;
        GameObject go = GameObject.Prefab(name);
        go.layer = Enemies;
        go.AddComponent<NetworkObject>();
        var agent = go.AddComponent<NavMeshAgent>();
        var body = go.AddComponent<CapsuleCollider>();
        body.isTrigger = true;
        body.center = Vector3.up;
        var enemy = (EnemyAI)go.AddComponent(ai);
        go.AddComponent<EnemyAICollisionDetect>().mainScript = enemy;
        enemy.enemyType = type;
        enemy.agent = agent;
        enemy.creatureAnimator = go.AddComponent<Animator>();
        enemy.creatureSFX = go.AddComponent<AudioSource>();
        enemy.eye = Child(go, "Eye", Vector3.up * 1.6f);
        enemy.enemyBehaviourStates = new[] { new EnemyBehaviourState(), new EnemyBehaviourState(), new EnemyBehaviourState() };
        enemy.AIIntervalTime = 0.2f;
        Transform scan = Child(go, "ScanNode", Vector3.up);
        scan.gameObject.layer = ScanNode;
        scan.gameObject.AddComponent<ScanNodeProperties>().headerText = name;
        type.enemyPrefab = go;
        if (ai == typeof(RadMechAI) || ai == typeof(GiantKiwiAI))
        {
            type.requireNestObjectsToSpawn = true;
            type.useMinEnemyThresholdForNest = ai == typeof(GiantKiwiAI);
            type.nestSpawnPrefab = GameObject.Prefab(name + " nest");
            type.nestSpawnPrefab.AddComponent<NetworkObject>();
            type.nestSpawnPrefab.AddComponent<EnemyAINestSpawnObject>().enemyType = type;
        }
        enemy.SetUpPrefab();
        types[ai] = type;
        return type;
    }

    // What the game's own spawning does with an enemy.
    static EnemyAI Spawn(RoundManager round, System.Type ai, Vector3 at)
    {
        round.SpawnEnemyGameObject(at, 0f, 0, types[ai]).TryGet(out NetworkObject no);
        return no.GetComponent<EnemyAI>();
    }

    // The facility: floor at y = -200 with walls and a 5 m ceiling, the main entrance and a fire exit
    // (outside doors north of the ship), three doors (the middle one locked), and the breaker box if asked.
    static void Facility(RoundManager round, bool breaker)
    {
        var f = new GameObject("Facility");
        Box(f, "Floor", new Vector3(0f, -200.5f, 0f), new Vector3(80f, 1f, 80f), Room);
        Box(f, "Ceiling", new Vector3(0f, -194.5f, 0f), new Vector3(80f, 1f, 80f), Room);
        for (int i = 0; i < 4; i++)
        {
            Vector3 side = Quaternion.Euler(0f, 90f * i, 0f) * Vector3.forward;
            Box(f, "Wall" + i, new Vector3(0f, -197.5f, 0f) + side * 40.5f, i % 2 == 0 ? new Vector3(82f, 6f, 1f) : new Vector3(1f, 6f, 82f), Room);
        }
        NavMesh.AddArea(new Vector3(0f, -200f, 0f), new Vector3(80f, 0f, 80f));
        round.insideAINodes = Nodes("InsideNode", new Vector3(0f, -200f, 0f), 35f);
        Entrance(0, true, new Vector3(0f, 0f, 60f), 180f);
        Entrance(0, false, new Vector3(0f, -200f, -38f), 0f);
        Entrance(1, true, new Vector3(50f, 0f, 60f), 180f);
        Entrance(1, false, new Vector3(38f, -200f, 30f), 270f);
        Door(new Vector3(0f, -200f, -20f), false);
        Door(new Vector3(20f, -200f, 0f), true);
        Door(new Vector3(-20f, -200f, 10f), false);
        if (breaker) Child(f, "BreakerBox", new Vector3(-38f, -199f, -30f)).gameObject.AddComponent<BreakerBox>();
        if (!breaker)
        {
            var nest = UnityEngine.Object.Instantiate(types[typeof(GiantKiwiAI)].nestSpawnPrefab, new Vector3(-70f, 0f, 50f), Quaternion.identity);
            nest.GetComponent<NetworkObject>().Spawn(true);
            round.enemyNestSpawnObjects.Add(nest.GetComponent<EnemyAINestSpawnObject>());
        }
    }

    static void Entrance(int id, bool outside, Vector3 at, float yaw)
    {
        var go = new GameObject(id == 0 ? "EntranceTeleportA" : "EntranceTeleportB");
        go.layer = Interactable;
        go.transform.position = at;
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        var e = go.AddComponent<EntranceTeleport>();
        e.entranceId = id;
        e.isEntranceToBuilding = outside;
        e.entrancePoint = Child(go, "EntrancePoint", Vector3.forward * 2f);
    }

    static void Door(Vector3 at, bool locked)
    {
        var go = new GameObject(locked ? "LockedDoor" : "Door");
        go.layer = Interactable;
        go.transform.position = at;
        var c = go.AddComponent<BoxCollider>();
        c.center = new Vector3(0f, 1.5f, 0f);
        c.size = new Vector3(2f, 3f, 0.3f);
        go.AddComponent<DoorLock>().isLocked = locked;
        var t = go.AddComponent<AnimatedObjectTrigger>();
        t.triggerAnimator = go.AddComponent<Animator>();
    }

    // The Company's desk on its counter, its mood, and two pieces of scrap lying on the counter.
    static void Desk(Vector3 at)
    {
        var go = new GameObject("DepositCounter");
        go.transform.position = at;
        var desk = go.AddComponent<DepositItemsDesk>();
        desk.triggerCollider = go.AddComponent<BoxCollider>();
        desk.triggerCollider.isTrigger = true;
        desk.triggerCollider.center = new Vector3(0f, 1f, 0f);
        desk.triggerCollider.size = new Vector3(3f, 1f, 1.5f);
        desk.deskAudio = go.AddComponent<AudioSource>();
        desk.currentMood = ScriptableObject.CreateInstance<CompanyMood>();
        desk.currentMood.name = "Irritable";
        desk.currentMood.manifestation = CompanyMonster.Hand;
        desk.currentMood.enableMonsterAnimationIndex = new[] { 0, 1, 2 };
        for (int i = 0; i < 2; i++)
        {
            var scrap = new GameObject("Scrap" + i);
            scrap.transform.position = at + new Vector3(i - 0.5f, 1f, 0f);
            desk.PlaceItemOnCounter(scrap.AddComponent<GrabbableObject>());
        }
    }

    static PlayerControllerB Player(StartOfRound start, QuickMenuManager menu, string name, int id, Vector3 at)
    {
        var go = new GameObject(name);
        go.layer = 3;
        go.transform.position = at;
        var no = go.AddComponent<NetworkObject>();
        // This Spawn comes with no host started; in Netcode a NetworkObject spawns only while the
        // NetworkManager is listening as a server or host.
        no.Spawn();
        // In Netcode, OwnerClientId cannot be set from outside the library, and ownership moves
        // only through ChangeOwnership on the server; here it is assigned after spawning.
        no.OwnerClientId = (ulong)id;
        var c = go.AddComponent<CharacterController>();
        c.height = 2.5f;
        c.radius = 0.4f;
        c.center = new Vector3(0f, 1.25f, 0f);
        PlayerControllerB p = go.AddComponent<PlayerControllerB>();
        p.thisController = c;
        p.thisPlayerBody = go.transform;
        p.playerUsername = name;
        p.playerClientId = (ulong)id;
        p.playersManager = start;
        p.quickMenuManager = menu;
        p.isPlayerControlled = true;
        p.isInsideFactory = at.y < -80f;
        p.gameplayCamera = Child(go, "MainCamera", Vector3.up * 2.2f).gameObject.AddComponent<Camera>();
        p.gameplayCamera.enabled = false;
        p.gameplayCamera.fieldOfView = 66f;
        p.nightVision = Child(go, "NightVision", Vector3.up * 2.2f).gameObject.AddComponent<Light>();
        p.nightVision.enabled = false;
        p.thisPlayerModel = Child(go, "ScavengerModel", Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
        p.thisPlayerModelArms = Child(go, "ScavengerModelArms", Vector3.up * 1.8f).gameObject.AddComponent<SkinnedMeshRenderer>();
        if (id == 0) p.thisPlayerModel.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        else p.thisPlayerModelArms.enabled = false;
        p.scratchesOnFace = Child(go, "ScratchesOnFace", Vector3.up * 2f).gameObject;
        p.scratchesOnFace.SetActive(false);
        p.currentVoiceChatAudioSource = Child(go, "Voice", Vector3.up * 2f).gameObject.AddComponent<AudioSource>();
        p.currentVoiceChatAudioSource.spatialBlend = 1f;
        return p;
    }

    static GameObject[] Nodes(string name, Vector3 center, float extent)
    {
        var nodes = new List<GameObject>();
        for (float x = -extent; x <= extent; x += extent / 2f)
            for (float z = -extent; z <= extent; z += extent / 2f)
                nodes.Add(Child(null, name, center + new Vector3(x, 0f, z)).gameObject);
        return nodes.ToArray();
    }

    static BoxCollider Box(GameObject parent, string name, Vector3 center, Vector3 size, int layer)
    {
        Transform t = Child(parent, name, center);
        t.gameObject.layer = layer;
        var b = t.gameObject.AddComponent<BoxCollider>();
        b.size = size;
        return b;
    }

    static Transform Child(GameObject parent, string name, Vector3 local)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = local;
        return go.transform;
    }
}
