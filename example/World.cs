using System.Collections.Generic;
using UnityEngine;
using Unity.AI.Navigation;
using Unity.Cinemachine;
using Spine.Unity;

// The GameScene's world objects as the scene file would hold them: Player, Snail, MapManager,
// the main camera and the CinemachineCamera. Every root is made inactive; the scene builder
// activates them with the rest.
class World
{
    public GameObject player, snail, virtualCamera;
    public List<GameObject> roots = new List<GameObject>();

    // Top-down camera: screen right is +X, screen up is +Z; 1080 px span 2 * OrthoSize units.
    public const float OrthoSize = 8f, CameraHeight = 20f;

    GameObject Root(string name, string tag, Vector3 pos)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (tag != null) go.tag = tag;
        go.transform.position = pos;
        roots.Add(go);
        return go;
    }

    public static World Build()
    {
        GameAssets.Load();
        World w = new World();
        w.BuildPlayer();
        w.BuildSnail();
        w.BuildCameras();
        w.BuildMap();
        return w;
    }

    void BuildPlayer()
    {
        player = Root("Player", "Player", new Vector3(0f, 0.5f, 0f));
        List<string> skins = GameAssets.Items.FindAll(i => i.category == ItemData.ItemCategory.Skin).ConvertAll(i => i.itemName);
        SkeletonDataAsset skel = Art.Skeleton(skins.ToArray());

        Rigidbody rb = player.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
        Prefabs.Box(player, new Vector3(1f, 2f, 1f), false, new Vector3(0f, 0.5f, 0f));

        GameObject container = Prefabs.Child(player, "VehicleContainer", Vector3.zero);
        SkeletonAnimation body = Prefabs.Spine(player, skel);

        // The Spine rig is drawn by its own camera into a render texture shown on a quad.
        RenderTexture rt = new RenderTexture(512, 512, 16);
        Camera rtCam = Prefabs.Child(player, "PlayerCamera", new Vector3(0f, 10f, 0f)).AddComponent<Camera>();
        rtCam.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        rtCam.orthographic = true; rtCam.orthographicSize = 2f; rtCam.targetTexture = rt;
        GameObject display = Prefabs.Child(player, "Display", new Vector3(0f, 0.5f, 0f));
        display.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        MeshRenderer quad = display.AddComponent<MeshRenderer>();
        quad.material = new Material(Shader.Find("Unlit/Transparent")) { mainTexture = rt };
        Prefabs.BlobShadow(player);

        PlayerStats stats = player.AddComponent<PlayerStats>();
        stats.playerSkeletonData = skel;
        stats.playerPortrait = Art.Sprite("portrait_player", 256, 256);

        PlayerControllerWASD move = player.AddComponent<PlayerControllerWASD>();
        move.baseMoveSpeed = 5f; move.moveSpeed = 5f;
        move.footstepClip = Art.Clip("sfx_footstep", 0.2f); move.footstepInterval = 0.35f;
        // move.joystick: the on-screen joystick (UI side)

        PlayerSpineController spine = player.AddComponent<PlayerSpineController>();
        spine.skeletonAnimation = body;

        PlayerCombat combat = player.AddComponent<PlayerCombat>();
        combat.baseDamage = 5f; combat.baseAttackRate = 1f;
        combat.vfxPunch = GameAssets.VfxPunch;
        combat.defaultPunchSFX = Art.Clip("sfx_punch", 0.3f);
        combat.offsetPunch = new Vector3(0.6f, 0f, 0f);
        combat.combatZoomSize = 3.5f;

        VehicleController vc = player.AddComponent<VehicleController>();
        vc.vehicleContainer = container.transform;
        vc.engineMoveClip = Art.Clip("sfx_engine_move", 2f);
        vc.engineIdleClip = Art.Clip("sfx_engine_idle", 2f);

        player.AddComponent<PlayerRenderTextureFader>().displayRenderer = quad;
    }

    void BuildSnail()
    {
        snail = Root("Snail", "Snail", new Vector3(-100f, 0.5f, 0f));
        SkeletonAnimation body = Prefabs.Spine(snail, Art.Skeleton());
        body.transform.localScale = Vector3.one * 3f;
        var bar = Prefabs.HealthBar(snail, "Snail", 4f, 4f);
        Prefabs.BlobShadow(snail, 4f);

        SnailSpineController spine = snail.AddComponent<SnailSpineController>();
        spine.skeletonAnimation = body;

        SnailController s = snail.AddComponent<SnailController>();
        s.player = player.transform;
        s.baseSpeed = 2f; s.speedAcceleration = 0.05f;
        s.destroyEffectPrefab = GameAssets.VfxDestroy;
        s.entityID = 1;
        s.maxHealth = 3000f; s.bossCombatZoomSize = 10f;
        s.basicDamage = 15f; s.basicAttackRate = 1f;
        s.tentaclePrefab = GameAssets.TentaclePrefab; s.summonCooldown = 8f;
        s.ultimateDamage = 50f; s.ultimateCooldown = 15f; s.ultimateStunDuration = 2f;
        s.healthBarRoot = bar.root; s.healthFill = bar.fill; s.healthBufferFill = bar.buffer; s.bufferSpeed = 3f;
        s.sfxSnailMove = Art.Clip("sfx_snail_move", 1.5f);
        s.sfxSnailAttack = Art.Clip("sfx_snail_attack", 0.5f);
        s.sfxDestroyBuilding = Art.Clip("sfx_destroy_building", 1f);

        Prefabs.Box(snail, new Vector3(5f, 3f, 4f), true);
        snail.AddComponent<Rigidbody>().isKinematic = true;
    }

    void BuildCameras()
    {
        Vector3 camPos = player.transform.position + new Vector3(0f, CameraHeight, 0f);
        GameObject mainCamera = Root("Main Camera", "MainCamera", camPos);
        mainCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        Camera cam = mainCamera.AddComponent<Camera>();
        cam.orthographic = true; cam.orthographicSize = OrthoSize;
        cam.nearClipPlane = 0.3f; cam.farClipPlane = 1000f;

        virtualCamera = Root("CinemachineCamera", null, camPos);
        virtualCamera.transform.rotation = mainCamera.transform.rotation;
        CinemachineCamera vcam = virtualCamera.AddComponent<CinemachineCamera>();
        vcam.Follow = player.transform;
        vcam.Lens.OrthographicSize = OrthoSize;
        player.GetComponent<PlayerCombat>().vcam = vcam;
    }

    void BuildMap()
    {
        GameObject mapManager = Root("MapManager", null, Vector3.zero);
        mapManager.AddComponent<NavMeshSurface>();
        MapManager m = mapManager.AddComponent<MapManager>();
        m.normalNpcPrefab = GameAssets.NpcPrefab;
        m.enemyPrefabs = GameAssets.EnemyGroups;
        m.allNpcEvents = new List<NPCEventData>(GameAssets.NpcEvents);
        m.npcSpawnCooldown = 10f; m.npcChance = 0.15f; m.enemyChance = 0.25f;
        m.chunkPrefabs = GameAssets.ChunkPrefabs;
        m.chunkWeights = GameAssets.ChunkWeights;
        m.chunkSize = 20f; m.viewRadius = 1; m.maxSleepingChunks = 50;
        m.player = player.transform;
    }
}
