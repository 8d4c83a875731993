/*
 * Builds template GameObjects that other code clones with Instantiate. Asset makes a root parented
 * under Host.PrefabRoot, Child adds a named child at a local position, and Sprite, Box and Spine
 * attach and configure single components. The builders combine these into effects, bullets, thrown
 * items, vehicles, NPCs, enemies, enemy groups, tentacles and map chunks, setting component fields
 * as an Inspector would. Store, Entertainment and Merchant create no root of their own; they take
 * the chunk they attach under, matching the callback that Chunk invokes with its root once the
 * ground and spawn points exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Spine.Unity;

// The prefabs as the prefab files would hold them, kept under Host.PrefabRoot (they never run;
// Instantiate makes live clones). Characters and effects lie in the XZ plane under a top-down camera.
static class Prefabs
{
    // ---------- building blocks ----------
    public static GameObject Asset(string name)
    {
        GameObject go = new GameObject(name);
        // Passing false keeps the new object's local position, rotation and scale at identity
        // instead of adjusting them to preserve a world pose.
        go.transform.SetParent(Host.PrefabRoot, false);
        return go;
    }

    public static GameObject Child(GameObject parent, string name, Vector3 localPos, params Type[] types)
    {
        // The types are added as components at creation; UI children pass typeof(RectTransform) so
        // they have one before Canvas or Image is added and before HealthBar casts their
        // transform.
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPos;
        return go;
    }

    public static SpriteRenderer Sprite(GameObject go, string art, int w, int h, int order = 0)
    {
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = Art.Sprite(art, w, h);
        // Sorting orders used by the builders: -100 ground, -10 shadows, 0 buildings, 1 vehicles,
        // 2 wheels, 3 bodies, 5 items, 10 effects and bullets, 20 icons; higher draws over lower.
        sr.sortingOrder = order;
        return sr;
    }

    public static BoxCollider Box(GameObject go, Vector3 size, bool trigger, Vector3 center = default)
    {
        BoxCollider c = go.AddComponent<BoxCollider>();
        c.size = size; c.center = center; c.isTrigger = trigger;
        return c;
    }

    public static SkeletonAnimation Spine(GameObject parent, SkeletonDataAsset data)
    {
        // The skeleton sits on its own child named Spine at the parent's origin, so the returned
        // component is not on the parent itself.
        SkeletonAnimation sa = Child(parent, "Spine", Vector3.zero).AddComponent<SkeletonAnimation>();
        sa.skeletonDataAsset = data;
        return sa;
    }

    // A flat drop shadow under a character; its name keeps BuildingFader off it.
    public static void BlobShadow(GameObject parent, float size = 1f)
    {
        GameObject s = Child(parent, "BlobShadow", new Vector3(0f, -0.49f, 0f));
        // A 90-degree turn about X lays the sprite flat in the XZ ground plane, facing the
        // top-down camera; it sits 0.49 below the parent's origin.
        s.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        s.transform.localScale = Vector3.one * size;
        // Black at 40 percent alpha, drawn at order -10 beneath the character's sprites.
        Sprite(s, "blob_shadow", 100, 50, -10).color = new Color(0f, 0f, 0f, 0.4f);
        s.AddComponent<BlobShadow>().groundY = 0.01f;
    }

    // A world-space bar over a head: root, lagging buffer fill, fill.
    public static (GameObject root, Image fill, Image buffer) HealthBar(GameObject parent, string who, float y, float width)
    {
        // The root is raised by y and moved 0.8 along Z; a world-space Canvas makes sizeDelta a
        // size in world units, so the enemy's width of 1.2 gives a 1.2 by 0.2 bar.
        GameObject root = Child(parent, who + "HealthBar", new Vector3(0f, y, 0.8f), typeof(RectTransform));
        root.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        ((RectTransform)root.transform).sizeDelta = new Vector2(width, 0.2f);
        Image buffer = Child(root, who + "HealthBuffer", Vector3.zero, typeof(RectTransform)).AddComponent<Image>();
        buffer.color = Color.white;
        // The fill is created after the buffer, so as the later sibling it draws on top, and the
        // white buffer shows only where the red fill no longer covers it.
        Image fill = Child(root, who + "HealthFill", Vector3.zero, typeof(RectTransform)).AddComponent<Image>();
        fill.color = Color.red;
        foreach (Image i in new[] { buffer, fill }) i.rectTransform.sizeDelta = new Vector2(width, 0.2f);
        // The bar starts hidden; the caller receives its parts in the tuple and passes them on, as
        // Enemy does to EnemyAI.
        root.SetActive(false);
        return (root, fill, buffer);
    }

    static SpriteRenderer Exclamation(GameObject parent, float y)
    {
        return Sprite(Child(parent, "Exclamation", new Vector3(0f, y, 0f)), "exclamation", 32, 32, 20);
    }

    // ---------- effects and projectiles ----------
    public static GameObject Effect(string name, float life, bool singleFrame)
    {
        GameObject go = Asset(name);
        // The effect's sprite art shares the effect's name.
        Sprite(go, name, 96, 96, 10);
        AutoDestroy a = go.AddComponent<AutoDestroy>();
        a.destroyTime = life; a.isSingleFrame = singleFrame; a.targetScale = 1.5f;
        return go;
    }

    public static GameObject Bullet()
    {
        GameObject go = Asset("Bullet");
        Sprite(go, "bullet", 24, 8, 10);
        go.AddComponent<BulletProjectile>().speed = 40f;
        return go;
    }

    // Thrown or dropped items (ItemEntity): a small trigger that reacts to snail, enemies, buildings.
    public static GameObject Throwable(string itemName)
    {
        GameObject go = Asset("Item_" + itemName);
        Sprite(go, "item_" + itemName, 48, 48, 5);
        Box(go, new Vector3(0.8f, 1f, 0.8f), true);
        // Unity reports trigger contacts only when a Rigidbody is involved; kinematic keeps
        // physics from moving or dropping the item.
        go.AddComponent<Rigidbody>().isKinematic = true;
        go.AddComponent<ItemEntity>();
        return go;
    }

    public static GameObject Vehicle(string name)
    {
        GameObject go = Asset("Vehicle_" + name);
        Sprite(go, "vehicle_" + name, 400, 180, 1);
        Child(go, "SeatingPoint", new Vector3(-0.2f, 0.6f, 0.3f));
        // The two wheels mirror each other, 1.3 to either side on X.
        Sprite(Child(go, "FrontWheel", new Vector3(1.3f, -0.1f, -0.7f)), "wheel", 60, 60, 2);
        Sprite(Child(go, "BackWheel", new Vector3(-1.3f, -0.1f, -0.7f)), "wheel", 60, 60, 2);
        return go;
    }

    // ---------- characters ----------
    public static GameObject Npc()
    {
        GameObject go = Asset("NPC");
        go.tag = "NPC";
        Sprite(Child(go, "Body", Vector3.zero), "npc_body", 64, 128, 3);
        Spine(go, Art.Skeleton());
        NormalNPC npc = go.AddComponent<NormalNPC>();
        npc.exclamationSprite = Exclamation(go, 2.5f);
        // Priority 100 here and for the merchant, against 0 for store and entertainment buildings.
        npc.interactPriority = 100;
        // A trigger 3 by 3 across the ground, larger than the body.
        Box(go, new Vector3(3f, 2f, 3f), true);
        BlobShadow(go);
        return go;
    }

    public static GameObject Enemy(EnemyData data)
    {
        GameObject go = Asset("Enemy_" + data.enemyName);
        go.tag = "Enemy";
        SkeletonAnimation sa = Spine(go, Art.Skeleton());
        GameObject alert = Child(go, "AlertIcon", new Vector3(0f, 2.5f, 0f));
        Sprite(alert, "alert_icon", 32, 32, 20);
        var bar = HealthBar(go, "Enemy", 2.2f, 1.2f);
        NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
        // Move speed comes from the enemy data; a stoppingDistance of 0.1 lets the agent close
        // almost all the way to its destination.
        agent.speed = data.moveSpeed; agent.stoppingDistance = 0.1f;
        EnemySpineController spine = go.AddComponent<EnemySpineController>();
        spine.skeletonAnimation = sa;
        EnemyAI ai = go.AddComponent<EnemyAI>();
        ai.myData = data; ai.alertIcon = alert;
        ai.healthBarRoot = bar.root; ai.healthFill = bar.fill; ai.healthBufferFill = bar.buffer; ai.bufferSpeed = 3f;
        // Unlike the NPC and item boxes, this collider is solid: 1 by 2 by 1 with its center
        // lifted 0.5.
        Box(go, new Vector3(1f, 2f, 1f), false, new Vector3(0f, 0.5f, 0f));
        BlobShadow(go);
        return go;
    }

    // MapManager spawns a holder; each member is a copy of a single-enemy prefab.
    public static GameObject EnemyGroup(string name, params GameObject[] members)
    {
        GameObject go = Asset(name);
        // Slot offsets by member index: the first member at the holder's origin, the second at
        // +1.5 X and +1 Z, the third at -1.5 X and +1 Z; a two-member group thus places them at
        // (0,0,0) and (1.5,0,1).
        Vector3[] offsets = { Vector3.zero, new Vector3(1.5f, 0f, 1f), new Vector3(-1.5f, 0f, 1f) };
        for (int i = 0; i < members.Length; i++)
        {
            GameObject m = UnityEngine.Object.Instantiate(members[i], go.transform);
            // Instantiate appends (Clone) to the name; restoring the source name keeps each member
            // named as its prefab.
            m.name = members[i].name;
            m.transform.localPosition = offsets[i];
        }
        return go;
    }

    public static GameObject Tentacle()
    {
        GameObject go = Asset("Tentacle");
        Spine(go, Art.Skeleton());
        TentacleMinion t = go.AddComponent<TentacleMinion>();
        // Fixed stats: entity ID 900, 30 health, 5 damage, attack rate 3.
        t.entityID = 900; t.maxHealth = 30f; t.damage = 5f; t.attackRate = 3f;
        t.sfxTentacleAttack = Art.Clip("sfx_tentacle", 0.3f);
        Box(go, new Vector3(1f, 3f, 1f), false);
        BlobShadow(go);
        return go;
    }

    // ---------- buildings and chunks ----------
    // Building body: sprite, fader, 2D shadow, trigger for entering/interaction, tag Building.
    // It sits in its own holder, which the snail hides when it crushes the building.
    static GameObject Building(GameObject chunk, string name, string art)
    {
        // Each building's holder sits 4 along Z in its chunk, and the body sits at the holder's
        // origin.
        GameObject holder = Child(chunk, name + "Root", new Vector3(0f, 0f, 4f));
        GameObject go = Child(holder, name, Vector3.zero);
        go.tag = "Building";
        SpriteRenderer sr = Sprite(go, art, 600, 500, 0);
        go.AddComponent<BuildingFader>().buildingSprite = sr;
        go.AddComponent<Simple2DShadow>();
        Box(go, new Vector3(6f, 4f, 4f), true);
        return go;
    }

    public static void Store(GameObject chunk, int id, List<ItemData> pool)
    {
        GameObject go = Building(chunk, "Store", "store");
        StoreBuilding s = go.AddComponent<StoreBuilding>();
        // The pool is copied into a new list, so later changes to the caller's list leave this
        // store unchanged; stock count is 9, against 6 for the merchant.
        s.buildingID = id; s.itemPool = new List<ItemData>(pool); s.stockCount = 9;
        s.interactPriority = 0; s.exclamationSprite = Exclamation(go, 3f);
    }

    public static void Entertainment(GameObject chunk, string name, int id, List<EntertainmentProject> projects)
    {
        GameObject go = Building(chunk, name, "fun_" + name);
        EntertainmentBuilding e = go.AddComponent<EntertainmentBuilding>();
        e.buildingID = id; e.allProjects = new List<EntertainmentProject>(projects);
        // Secret manuals come from the shared GameAssets list, copied like the project list.
        e.secretManualPool = new List<ItemData>(GameAssets.SecretManuals);
        e.portrait = Art.Sprite("portrait_" + name, 256, 256);
        e.gymHealthBoost = 10; e.gymSpeedBoost = 0.5f; e.gymAttackBoost = 2f;
        e.interactPriority = 0; e.exclamationSprite = Exclamation(go, 3f);
    }

    public static void Merchant(GameObject chunk, int id, List<ItemData> pool)
    {
        // The merchant is not a Building: it hangs straight off the chunk at (0, 0.5, 3) with no
        // holder, fader or Building tag, and takes the NPC tag and NPC trigger size instead.
        GameObject go = Child(chunk, "MerchantNPC", new Vector3(0f, 0.5f, 3f));
        go.tag = "NPC";
        Sprite(Child(go, "Body", Vector3.zero), "merchant", 64, 128, 3);
        MerchantNPC m = go.AddComponent<MerchantNPC>();
        m.buildingID = id; m.itemPool = new List<ItemData>(pool); m.stockCount = 6;
        m.interactPriority = 100; m.exclamationSprite = Exclamation(go, 2.5f);
        Box(go, new Vector3(3f, 2f, 3f), true);
        BlobShadow(go);
    }

    public static GameObject Chunk(string name, Action<GameObject> fill)
    {
        GameObject go = Asset(name);
        GameObject ground = Child(go, "Ground", Vector3.zero);
        ground.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        // The ground is laid flat like the shadows and drawn at order -100, under everything else.
        Sprite(ground, "ground", 2000, 2000, -100);
        GameObject points = Child(go, "SpawnPoints", Vector3.zero);
        // Four spawn points at the chunk's corners, 7 out on X and 6 on Z, named Point0 to Point3.
        Vector3[] at = { new Vector3(-7f, 0f, -6f), new Vector3(7f, 0f, -6f), new Vector3(-7f, 0f, 6f), new Vector3(7f, 0f, 6f) };
        for (int i = 0; i < at.Length; i++) Child(points, "Point" + i, at[i]);
        // The fill callback runs last, on the finished chunk, and may be null.
        fill?.Invoke(go);
        return go;
    }
}
