/*
 * Drives the player through text commands and checks movement, interaction and vehicles by reading
 * the player's components after each step. The static properties look up the current PlayerStats
 * on every access, so they follow whatever player the scene holds. Each test starts with
 * StartAndSkipOpening, mixes commands sent through Do with direct writes to fields such as
 * isInCombat or tempSpeedBonus, and ends with NoExceptions, which fails if Host.Exceptions holds
 * anything.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Jobs 5 (movement), 9 (interaction), 19 (vehicles).
public class PlayerTests : Play
{
    static Vector3 Pos => Stats.transform.position;
    static PlayerControllerWASD Move => Stats.GetComponent<PlayerControllerWASD>();
    static SkeletonAnimation Body => Stats.GetComponent<PlayerSpineController>().skeletonAnimation;
    /// <summary>
    /// Only track 0's current animation is compared. The expected names are the clip names used by
    /// the Spine asset.
    /// </summary>
    static string Anim => Body.AnimationState.GetCurrent(0).Animation.Name;
    static InventoryManager Inv => InventoryManager.Instance;
    static Transform Container => Stats.GetComponent<VehicleController>().vehicleContainer;
    static BoxCollider Box => Stats.GetComponent<BoxCollider>();

    /// <summary>
    /// The exact-type test leaves out subclasses of StoreBuilding. Ordering by squared distance
    /// picks the nearest store, and First throws if there is none.
    /// </summary>
    static StoreBuilding Store() => Object.FindObjectsByType<StoreBuilding>(FindObjectsSortMode.None)
        .Where(s => s.GetType() == typeof(StoreBuilding)).OrderBy(s => (s.transform.position - Pos).sqrMagnitude).First();

    /// <summary>
    /// The height is pinned at 0.5 whatever p.y is. The short wait lets frames run at the new spot
    /// before the caller asserts.
    /// </summary>
    void StandAt(Vector3 p) { Stats.transform.position = new Vector3(p.x, 0.5f, p.z); Do("wait 0.05"); }

    void Equip(string item, string slot)
    {
        Inv.TryAddItem(GameAssets.Item(item));
        // The first bag cell holding an item of that name is used; if none matches, i is -1 and
        // the drag names BagSlot-1.
        int i = System.Array.FindIndex(Inv.inventoryArray, s => s != null && s.itemData.itemName == item);
        Do("key I", $"drag BagSlot{i} {slot}", "click BagReturnButton");
    }

    [Fact]
    public void KeysAndJoystickMoveThePlayerAndTurnTheSpine()
    {
        StartAndSkipOpening();
        Vector3 p = Pos;
        Do("key D 0.5");
        // At the walking speed of 5 (asserted after dismounting), 0.5 s gives 2.5; the range
        // allows for frame timing.
        Assert.InRange(Pos.x - p.x, 2.2f, 2.8f);
        Assert.Equal("移动", Anim);
        // ScaleX 1 faces right, and pressing A flips it to -1.
        Assert.Equal(1f, Body.Skeleton.ScaleX);
        Do("key A 0.1");
        Assert.Equal(-1f, Body.Skeleton.ScaleX);
        Do("wait 0.1");
        Assert.Equal("待机", Anim);
        p = Pos;
        Do("pointer 220 340 0.5", "wait 0.1"); // joystick pushed fully up: screen up is +Z
        Assert.InRange(Pos.z - p.z, 2.2f, 2.8f);
        Assert.Equal(p.x, Pos.x, 3);
        Assert.Equal(-1f, Body.Skeleton.ScaleX); // straight up keeps the facing
        NoExceptions();
    }

    [Fact]
    public void DiagonalIsNotFasterAndJoystickOverridesKeys()
    {
        StartAndSkipOpening();
        Vector3 p = Pos;
        InputHost.Press(Key.W);
        Do("key D 0.5");
        InputHost.Release(Key.W);
        // Holding W and D together still covers about 2.5, not 2.5 × √2 ≈ 3.54, so the diagonal is
        // normalised. The z gain above 1.5 shows both axes took part (about 1.77 each).
        Assert.InRange((Pos - p).magnitude, 2.2f, 2.8f);
        Assert.True(Pos.z - p.z > 1.5f);
        p = Pos;
        InputHost.Press(Key.A);
        Do("pointer 340 220 0.5"); // joystick right while A is held
        InputHost.Release(Key.A);
        // A alone would give negative x, so a positive gain of about 2.5 means the joystick input
        // replaces the keys instead of adding to them.
        Assert.InRange(Pos.x - p.x, 2.2f, 2.8f);
        NoExceptions();
    }

    [Fact]
    public void SpeedIsBaseTimesGearPlusTemporaryBonus()
    {
        StartAndSkipOpening();
        Do("key F1", "click DebugSpeedButton", "key F1"); // base 15
        Equip("海洋之心", "EquipSkinSlot");                 // +10 %
        // 15 × 1.1 = 16.5.
        Assert.Equal(16.5f, Move.moveSpeed, 3);
        Move.tempSpeedBonus = 3f;
        Vector3 p = Pos;
        Do("key D 0.5");
        // 16.5 + 3 = 19.5 units per second, so 0.5 s should give 9.75, with a range of 8.775 to
        // 10.725.
        Assert.InRange(Pos.x - p.x, 19.5f * 0.45f, 19.5f * 0.55f);
        NoExceptions();
    }

    [Fact]
    public void NoMovementWhileStunnedEntertainingInCombatOrInTheBackpack()
    {
        StartAndSkipOpening();
        Vector3 p = Pos;
        // The 0.5 s stun covers the first 0.3 s press. Each later blocking state gets its own 0.3
        // s press, and the position must stay exactly unchanged through all four.
        Stats.ApplyBossStun(0.5f);
        Do("key D 0.3");
        Stats.isEntertaining = true;
        Do("key D 0.3");
        Stats.isEntertaining = false;
        Stats.isInCombat = true;
        Do("key D 0.3");
        Stats.isInCombat = false;
        Do("key I", "key D 0.3", "key I");
        Assert.Equal(p, Pos);
        // About 1.2 s of presses have passed since the 0.5 s stun began.
        Do("key D 0.3"); // the stun has run out
        Assert.True(Pos.x > p.x + 1f);
        NoExceptions();
    }

    [Fact]
    public void EnteringAStoreShowsThePromptAndEOrTheMobileButtonOpensIt()
    {
        StartAndSkipOpening();
        StoreBuilding store = Store();
        Do("key E");
        Assert.Null(Active("MerchantPanel"));
        StandAt(store.transform.position);
        Assert.NotNull(Active("InteractPrompt"));
        Assert.True(store.exclamationSprite.gameObject.activeSelf);
        Do("key E");
        Assert.NotNull(Active("MerchantPanel"));
        // The pointer press at (1760, 200) is the mobile route named in the test and reopens the
        // panel.
        Do("click ShopCloseButton", "pointer 1760 200");
        Assert.NotNull(Active("MerchantPanel"));
        Do("click ShopCloseButton");
        // 10 units along z takes the player out of the store's range, and the 0.5 s wait gives the
        // prompt time to hide.
        StandAt(store.transform.position + new Vector3(0, 0, 10));
        Do("wait 0.5");
        Assert.Null(Active("InteractPrompt"));
        Assert.False(store.exclamationSprite.gameObject.activeSelf);
        Do("key E");
        Assert.Null(Active("MerchantPanel"));
        NoExceptions();
    }

    [Fact]
    public void EPicksTheNpcOverTheStoreAndDoesNothingInCombat()
    {
        StartAndSkipOpening();
        Vector3 s = Store().transform.position;
        // The player stands 8 left of the store so that the debug NPC, spawned 10 to the right,
        // lands at store + 2. The player then moves onto that spot, inside both triggers.
        StandAt(s - new Vector3(8, 0, 0));
        Do("key F1", "click DebugNPC0", "key F1"); // the NPC stands 10 to the right, inside the store's trigger
        StandAt(s + new Vector3(2, 0, 0));
        Stats.isInCombat = true;
        Do("key E");
        Assert.Null(Active("DialoguePanel"));
        Stats.isInCombat = false;
        Do("key E");
        Assert.NotNull(Active("DialoguePanel"));
        Assert.Null(Active("MerchantPanel"));
        NoExceptions();
    }

    [Fact]
    public void EquippingAVehicleSeatsThePlayerAndUnequippingWalksAgain()
    {
        StartAndSkipOpening();
        Vector3 walkBox = Box.size;
        Equip("兰博基尼", "EquipVehicleSlot");
        Assert.Equal(1, Container.childCount);
        Transform car = Container.GetChild(0), wheel = car.Find("FrontWheel");
        Assert.True(Stats.GetComponent<PlayerSpineController>().isDriving);
        // While driving, the collider is 4 by 2 in x and z and keeps the walking height.
        Assert.Equal(new Vector3(4f, walkBox.y, 2f), Box.size);
        Assert.Equal(10f, Move.moveSpeed, 3);
        Assert.Null(Move.footstepClip);
        // The last AudioSource on the player is taken to be the engine.
        AudioSource engine = Stats.GetComponents<AudioSource>().Last();
        Do("key D 0.5");
        Assert.Equal("开车", Anim);
        Assert.NotEqual(Quaternion.identity, wheel.localRotation);
        Assert.NotEqual(0f, car.localPosition.z); // shaking
        Assert.Equal("sfx_engine_move", engine.clip.name);
        Assert.True(engine.isPlaying);
        Assert.Equal(car.Find("SeatingPoint").position.x, Body.transform.position.x, 2); // seated (the body shakes in z)
        Do("wait 0.1"); // braking: the car coasts and tilts its nose
        Assert.True(Stats.GetComponent<Rigidbody>().linearVelocity.x > 1f);
        // localEulerAngles is reported in 0 to 360, so a z above 180 is a negative tilt.
        Assert.True(car.localEulerAngles.z > 180f);
        Do("wait 3");
        Assert.Equal("sfx_engine_idle", engine.clip.name);
        Assert.Equal("开车不动", Anim);

        // Clicking the occupied vehicle slot unequips the car.
        Do("key I", "click EquipVehicleSlot", "click BagReturnButton");
        Assert.Equal(0, Container.childCount);
        Assert.False(Stats.GetComponent<PlayerSpineController>().isDriving);
        Assert.Equal(walkBox, Box.size);
        Assert.Equal(5f, Move.moveSpeed, 3);
        Assert.NotNull(Move.footstepClip);
        Assert.False(engine.isPlaying);
        Assert.Equal("兰博基尼", Inv.inventoryArray[0].itemData.itemName);
        NoExceptions();
    }

    [Fact]
    public void CombatDismountsAndTheRideResumesAfterIt()
    {
        StartAndSkipOpening();
        Vector3 walkBox = Box.size;
        Equip("小米跑车", "EquipVehicleSlot");
        Equip("兰博基尼", "EquipVehicleSlot"); // replaces the first car
        Assert.Equal(1, Container.childCount);
        // The replaced car goes back to bag cell 0, and the container still holds only one car.
        Assert.Equal("小米跑车", Inv.inventoryArray[0].itemData.itemName);
        GameObject car = Container.GetChild(0).gameObject;
        Do("key F1", "click DebugAttackButton", "click DebugAttackButton", "click DebugAttackButton", "click DebugEnemy0", "key F1");
        // standing still: the robber comes to the player
        int frames = 0;
        while (!Stats.isInCombat && frames++ < 120) Do("wait 0.016");
        // The loop above waits at most about 121 steps of 0.016 s (about 1.9 s) for the robber to
        // start the duel.
        Assert.True(Stats.isInCombat);
        Do("wait 0.05");
        Assert.False(car.activeSelf);
        Assert.False(Stats.GetComponent<PlayerSpineController>().isDriving);
        Assert.Equal(walkBox, Box.size);
        Do("wait 2");
        Assert.False(Stats.isInCombat);
        Assert.True(car.activeSelf);
        Assert.True(Stats.GetComponent<PlayerSpineController>().isDriving);
        // A box width of 4 again shows the driving collider is back.
        Assert.Equal(4f, Box.size.x);
        AudioSource engine = Stats.GetComponents<AudioSource>().Last(); // the idle engine, stopped at the dismount, plays again
        Assert.Equal("sfx_engine_idle", engine.clip.name);
        Assert.True(engine.isPlaying);
        NoExceptions();
    }
}
