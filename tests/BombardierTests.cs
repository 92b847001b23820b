/*
 * Checks the mod's hooks against the stubbed game objects. A static constructor captures all
 * console output and turns on MSC. It then runs Awake once, so every test shares the installed
 * hooks and one log. NewPlayer builds a one-room world whose session carries the chosen campaign.
 * The tests call the stub methods that dispatch to the hooks and check room entities, food,
 * grasps, gate results and the log text.
 */
using System;
using System.IO;
using System.Reflection;
using Bombardier;
using MoreSlugcats;
using Xunit;

public class BombardierTests
{
    /// <summary>
    /// Shared by every test, so the log assertions see everything Awake and the IL hooks printed.
    /// </summary>
    static readonly StringWriter Log = new();
    static readonly SlugcatStats.Name BombardierCat = new("Bombardier");

    static BombardierTests()
    {
        // This must come before Awake, or its greeting and the logged IL would go to the real
        // console and the log tests would fail.
        Console.SetOut(Log);
        ModManager.MSC = true;
        typeof(BombardierMain).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new BombardierMain(), null);
    }

    static Player NewPlayer(SlugcatStats.Name slugcat)
    {
        // The single room sits at index 0, so a default WorldCoordinate, whose room is 0, resolves
        // to it through GetAbstractRoom.
        var world = new World { game = new() { session = new() { saveState = { saveStateNumber = slugcat } } }, abstractRooms = { new() } };
        return new Player { SlugCatClass = slugcat, room = new() { world = world, game = world.game, abstractRoom = world.abstractRooms[0] }, abstractPhysicalObject = new AbstractCreature(world, null, null, default, default) };
    }

    [Fact]
    public void StartingLogsTheGreeting() => Assert.Contains("[Message:The Bombardier] Bombardier says hello from the Voidsea!", Log.ToString());

    [Fact]
    public void BombardierSpitsUpAFireEgg()
    {
        var player = NewPlayer(BombardierCat);
        player.FoodInStomach = 2;
        // The two calls bring food from 2 to 1 and leave a single egg, so the test requires that
        // only one of the calls produces an egg.
        player.Regurgitate();
        player.Regurgitate();
        Assert.IsType<FireEgg.AbstractBugEgg>(Assert.Single(player.room.abstractRoom.entities));
        Assert.Equal(1, player.FoodInStomach);
    }

    [Fact]
    public void BombardierCraftsAFireSpear()
    {
        var player = NewPlayer(BombardierCat);
        var spear = new AbstractSpear(player.room.world, null, default, default, true, 0);
        foreach (var item in new AbstractPhysicalObject[] { spear, new FireEgg.AbstractBugEgg(player.room.world, null, default, default, 0) })
        {
            player.room.abstractRoom.AddEntity(item);
            item.RealizeInRoom();
            player.SlugcatGrab(item.realizedObject, player.FreeHand());
        }
        // An explosive spear with an egg must not count as craftable, but the same spear once it
        // is plain must.
        Assert.False(player.GraspsCanBeCrafted());
        spear.explosive = false;
        Assert.True(player.GraspsCanBeCrafted());
        player.SpitUpCraftedObject();
        // After crafting, the spear must be the only entity in the room, and hand 0 must hold its
        // realized object.
        Assert.Same(Assert.IsType<AbstractSpear>(Assert.Single(player.room.abstractRoom.entities)).realizedObject, player.grasps[0].grabbed);
        // Nothing is asserted here; the test only fails if crafting as Artificer throws.
        player.SlugCatClass = MoreSlugcatsEnums.SlugcatStatsName.Artificer;
        player.SpitUpCraftedObject();
    }

    [Fact]
    public void TheOuterExpanseGateOpensWithTheMark()
    {
        var gate = new RegionGate { room = NewPlayer(BombardierCat).room };
        Assert.False(gate.customOEGateRequirements());
        gate.room.game.session.saveState.deathPersistentSaveData.theMark = true;
        Assert.True(gate.customOEGateRequirements());
    }

    [Fact]
    public void RedsFlowerRoomGetsAKarmaFlowerAndAHunter()
    {
        foreach (var campaign in new[] { SlugcatStats.Name.Red, BombardierCat })
        {
            var room = NewPlayer(campaign).room;
            // A default coordinate points at room 0, which is the player's room.
            room.game.rainWorld.progression.miscProgressionData.redsFlower = new WorldCoordinate();
            new RegionState { saveState = room.game.session.saveState, world = room.world }.AdaptWorldToRegionState();
            // For Bombardier, one karma flower plus one HunterDaddy gives 2. For Red, the stub's
            // original adds nothing, so the count is 0.
            Assert.Equal(campaign == BombardierCat ? 2 : 0, room.abstractRoom.entities.FindAll(placed => placed.type == AbstractPhysicalObject.AbstractObjectType.KarmaFlower || placed is AbstractCreature { creatureTemplate.type.value: "HunterDaddy" }).Count);
        }
    }

    [Fact]
    public void TheGrabUpdateHookApplies() => Assert.DoesNotContain("GrabUpdate IL hook failed", Log.ToString());

    /// <summary>
    /// The logged IL must show the ldarg.0, ldc.i4 and Invoke lines that EmitDelegate inserts,
    /// placed between an op_Inequality call and a brfalse.
    /// </summary>
    [Fact]
    public void TheSpearPickupHookApplies() => Assert.Matches(@"op_Inequality.*\n.*ldarg\.0.*\n.*ldc\.i4.*\n.*Invoke.*\n.*brfalse", Log.ToString());
}
