// Stand-in for Rain World with More Slugcats.
using System;
using System.Collections.Generic;
using MoreSlugcats;

namespace RWCustom { public static class Custom { } }

namespace MoreSlugcats
{
    public static class MoreSlugcatsEnums
    {
        public static class SlugcatStatsName { public static readonly SlugcatStats.Name Artificer = new("Artificer"), Gourmand = new("Gourmand"); }
        public static class CreatureTemplateType { public static readonly CreatureTemplate.Type HunterDaddy = new("HunterDaddy"); }
    }

    public class FireEgg : PhysicalObject
    {
        public class AbstractBugEgg(World world, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID, float hue) : AbstractPhysicalObject(world, null, realizedObject, pos, ID) { }
    }
}

public class ExtEnum(string value)
{
    public readonly string value = value;
    public static bool operator ==(ExtEnum a, ExtEnum b) => a?.value == b?.value;
    public static bool operator !=(ExtEnum a, ExtEnum b) => !(a == b);
}

public static class ModManager { public static bool MSC; }

public class SlugcatStats
{
    public class Name(string value) : ExtEnum(value) { public static readonly Name Red = new("Red"); }
}

public class CreatureTemplate
{
    public class Type(string value) : ExtEnum(value) { }
    public Type type;
}

/// <summary>
/// Each call here gives a new template, unlike the game, which returns its shared template for the
/// type.
/// </summary>
public static class StaticWorld { public static CreatureTemplate GetCreatureTemplate(CreatureTemplate.Type type) => new() { type = type }; }

public struct WorldCoordinate { public int room; }
public struct EntityID { }

public class AbstractPhysicalObject(World world, AbstractPhysicalObject.AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID)
{
    public class AbstractObjectType(string value) : ExtEnum(value) { public static readonly AbstractObjectType KarmaFlower = new("KarmaFlower"); }

    public World world = world;
    public AbstractObjectType type = type;
    public PhysicalObject realizedObject = realizedObject;
    public WorldCoordinate pos = pos;

    /// <summary>
    /// The realized object gets no room here, and only spears and fire eggs get their own class,
    /// unlike the game, which places the object into the realized room.
    /// </summary>
    public void RealizeInRoom() => (realizedObject = this is AbstractSpear ? new Spear() : this is FireEgg.AbstractBugEgg ? new FireEgg() : new PhysicalObject()).abstractPhysicalObject = this;
}

public class AbstractSpear(World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, float hue) : AbstractPhysicalObject(world, null, realizedObject, pos, ID) { public bool explosive = explosive; }

public class AbstractConsumable(World world, AbstractPhysicalObject.AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID, int originRoom, int placedObjectIndex, object consumableData) : AbstractPhysicalObject(world, type, realizedObject, pos, ID) { }

public class AbstractCreature(World world, CreatureTemplate creatureTemplate, PhysicalObject realizedCreature, WorldCoordinate pos, EntityID ID) : AbstractPhysicalObject(world, null, realizedCreature, pos, ID) { public CreatureTemplate creatureTemplate = creatureTemplate; }

public class PhysicalObject
{
    public AbstractPhysicalObject abstractPhysicalObject;
    public Room room;
    public void RemoveFromRoom() => room = null;
}

public class Spear : PhysicalObject
{
    public bool stuckInWall;
    public AbstractSpear abstractSpear => (AbstractSpear)abstractPhysicalObject;
}

public class Player : PhysicalObject
{
    public class Grasp { public PhysicalObject grabbed; }
    public Grasp[] grasps = new Grasp[2];
    public AbstractCreature abstractCreature => (AbstractCreature)abstractPhysicalObject;
    public SlugcatStats.Name SlugCatClass;
    public AbstractPhysicalObject objectInStomach;
    public int FoodInStomach;
    public bool isGourmand => SlugCatClass == MoreSlugcatsEnums.SlugcatStatsName.Gourmand;
    public void SubtractFood(int sub) => FoodInStomach -= sub;
    public void ReleaseGrasp(int grasp) => grasps[grasp] = null;
    public int FreeHand() => Array.IndexOf(grasps, null);
    public void SlugcatGrab(PhysicalObject obj, int graspUsed) => grasps[graspUsed] = new Grasp { grabbed = obj };

    public bool CanIPickThisUp(PhysicalObject obj)
    {
        if (obj is Spear { stuckInWall: true } && (!ModManager.MSC || SlugCatClass != MoreSlugcatsEnums.SlugcatStatsName.Artificer))
            return false;
        return true;
    }

    public void GrabUpdate(bool eu)
    {
        if (isGourmand && ModManager.MSC && GraspsCanBeCrafted())
            SpitUpCraftedObject();
        else if (objectInStomach != null || isGourmand || ModManager.MSC && GraspsCanBeCrafted())
        {
            if (objectInStomach != null || isGourmand && !GraspsCanBeCrafted())
                Regurgitate();
            else
                SpitUpCraftedObject();
        }
    }

    /// <summary>
    /// The original here only adds the stomach object to the room's entities and empties the
    /// stomach, while the game also realizes the object and spits it out.
    /// </summary>
    public void Regurgitate() => (On.Player.Regurgitate ?? ((orig, self) => orig(self)))(self =>
    {
        if (self.objectInStomach != null)
            self.room.abstractRoom.AddEntity(self.objectInStomach);
        self.objectInStomach = null;
    }, this);

    /// <summary>
    /// Both originals here return false or do nothing, while the game checks the held items and
    /// does the crafting.
    /// </summary>
    public bool GraspsCanBeCrafted() => On.Player.GraspsCanBeCrafted?.Invoke(self => false, this) ?? false;
    public void SpitUpCraftedObject() => On.Player.SpitUpCraftedObject?.Invoke(self => { }, this);
}

public class Room { public World world; public RainWorldGame game; public AbstractRoom abstractRoom; }

public class AbstractRoom
{
    public List<AbstractPhysicalObject> entities = new();
    public void AddEntity(AbstractPhysicalObject ent) => entities.Add(ent);
    public void RemoveEntity(AbstractPhysicalObject ent) => entities.Remove(ent);
}

public class World
{
    public RainWorldGame game;
    public List<AbstractRoom> abstractRooms = new();
    /// <summary>
    /// Both methods use the room number directly as a list position, unlike the game, which offsets
    /// it by the region's first room index.
    /// </summary>
    public bool IsRoomInRegion(int room) => room >= 0 && room < abstractRooms.Count;
    public AbstractRoom GetAbstractRoom(WorldCoordinate pos) => abstractRooms[pos.room];
}

public class RainWorldGame
{
    public StoryGameSession session;
    public RainWorld rainWorld = new();
    /// <summary>
    /// Every ID here is the same default value, unlike the game, which hands out a new number on
    /// each call.
    /// </summary>
    public EntityID GetNewID() => new();
}

public class RainWorld { public PlayerProgression progression = new(); }

public class PlayerProgression
{
    public class MiscProgressionData { public WorldCoordinate? redsFlower; }
    public MiscProgressionData miscProgressionData = new();
}

public class StoryGameSession
{
    public SaveState saveState = new();
    public SlugcatStats.Name saveStateNumber => saveState.saveStateNumber;
}

public class SaveState
{
    public SlugcatStats.Name saveStateNumber;
    public DeathPersistentSaveData deathPersistentSaveData = new();
}

public class DeathPersistentSaveData { public bool theMark; }

public class RegionGate
{
    public Room room;
    public bool customOEGateRequirements() => (On.RegionGate.customOEGateRequirements ?? ((orig, self) => orig(self)))(self => self.room.game.session.saveStateNumber == MoreSlugcatsEnums.SlugcatStatsName.Gourmand, this);
}

public class RegionState
{
    public SaveState saveState;
    public World world;
    /// <summary>
    /// The original does nothing here, while the game's version adapts the world to the saved
    /// state.
    /// </summary>
    public void AdaptWorldToRegionState() => On.RegionState.AdaptWorldToRegionState?.Invoke(self => { }, this);
}
