/*
 * Adds abilities for a slugcat whose class or save-state name is "Bombardier" by wrapping Rain
 * World methods through On hooks and by rewriting method bodies through IL hooks, all installed
 * once in Awake. Each handler checks that name and otherwise hands control to the original method.
 * The handlers share no fields. The crafting pair is the exception: CraftHookPart1 decides whether
 * a fire egg and a non-explosive spear count as craftable, and CraftHookPart2 then swaps those two
 * objects for a new spear. Other hooks let this slugcat regurgitate as Gourmand does, spit fire
 * eggs for food, open a mark-gated gate, and add a karma flower with a hunter at a recorded flower
 * position.
 */
using System;
using BepInEx;
using MoreSlugcats;
using RWCustom;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using System.Linq;
using Mono.Cecil;
using UnityEngine;
using On;
using SlugBase;
using SlugBase.Features;
using Random = UnityEngine.Random;

namespace Bombardier
{
    /// <summary>
    /// The hard dependency stops BepInEx from loading this plugin without SlugBase, while the soft
    /// dependency on far_shore only orders loading when that plugin is present.
    /// </summary>
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]

    [BepInDependency("slime-cubed.slugbase", BepInDependency.DependencyFlags.HardDependency)] // Dependency
    [BepInDependency("far_shore", BepInDependency.DependencyFlags.SoftDependency)]

    public class BombardierMain : BaseUnityPlugin
    {
        public const string PLUGIN_GUID = "meldanor.bombardier";
        public const string PLUGIN_NAME = "The Bombardier";
        public const string PLUGIN_VERSION = "1.0.0";

        private void Awake()
        {
            base.Logger.LogMessage("Bombardier says hello from the Voidsea!");

            // IL hooks rewrite the target method body once, when they are attached, while On hooks
            // wrap each call and must invoke orig themselves to keep the base behaviour.
            IL.Player.GrabUpdate += RegurgitateIfSlugbaseCat;

            On.RegionGate.customOEGateRequirements += VoidcatOEGate;

            IL.Player.CanIPickThisUp += VoidcatSpearPickup;

            On.Player.Regurgitate += PlayerSpitHook;

            On.Player.GraspsCanBeCrafted += CraftHookPart1;

            On.Player.SpitUpCraftedObject += CraftHookPart2;

            On.RegionState.AdaptWorldToRegionState += VoidcatHLLHook;


        }

        /// <summary>
        /// The additions run before orig, so the flower and hunter are already in their abstract
        /// room when the original region-state adaptation processes the world.
        /// </summary>
        private void VoidcatHLLHook(On.RegionState.orig_AdaptWorldToRegionState orig, RegionState rs)
        {
            if (rs.saveState.saveStateNumber != SlugcatStats.Name.Red) // If the campaign isn't Red's...
            {
                if (rs.world.game.rainWorld.progression.miscProgressionData.redsFlower != null) // ...And Red's flower was recorded...
                {
                    if (rs.world.IsRoomInRegion(rs.world.game.rainWorld.progression.miscProgressionData.redsFlower.Value.room)) // ...And the Flower is in this region...
                    {
                        if (ModManager.MSC && rs.saveState.saveStateNumber.value == "Bombardier") // ...And the campaign is The Bombardier's and MSC is active...
                        {
                            rs.world.GetAbstractRoom(rs.world.game.rainWorld.progression.miscProgressionData.redsFlower.Value).AddEntity(new AbstractConsumable(rs.world, AbstractPhysicalObject.AbstractObjectType.KarmaFlower, null, rs.world.game.rainWorld.progression.miscProgressionData.redsFlower.Value, rs.world.game.GetNewID(), -1, -1, null)); // ...Place a Karma Flower there.
                            rs.world.GetAbstractRoom(rs.world.game.rainWorld.progression.miscProgressionData.redsFlower.Value).AddEntity(new AbstractCreature(rs.world, StaticWorld.GetCreatureTemplate(MoreSlugcatsEnums.CreatureTemplateType.HunterDaddy), null, rs.world.game.rainWorld.progression.miscProgressionData.redsFlower.Value, rs.world.game.GetNewID())); // ...And a Hunter Long Legs beside it.
                        }
                    }
                }
            }
            orig.Invoke(rs);
        }

        /// <summary>
        /// The session is cast to StoryGameSession, so this handler expects a story session
        /// whenever a gate checks its custom requirement.
        /// </summary>
        private bool VoidcatOEGate(On.RegionGate.orig_customOEGateRequirements orig, RegionGate gate)
        {
            if ((gate.room.game.session as StoryGameSession).saveStateNumber.value == "Bombardier")
            {
                // The || short-circuits: with the mark set, orig is never called; without it, the
                // original requirement still decides.
                return (gate.room.game.session as StoryGameSession).saveState.deathPersistentSaveData.theMark || orig.Invoke(gate); // Bombardier can pass the gate if they carry the mark
            }
            return orig.Invoke(gate);
        }

        /// <summary>
        /// Patches CanIPickThisUp at the first comparison against Artificer so that the branch
        /// guarded by that comparison is not taken for Bombardier.
        /// </summary>
        private void VoidcatSpearPickup(ILContext il)
        {
            try
            {
                var c = new ILCursor(il);

                bool found = c.TryGotoNext(
                    move => move.MatchLdsfld(typeof(MoreSlugcatsEnums.SlugcatStatsName), nameof(MoreSlugcatsEnums.SlugcatStatsName.Artificer)),
                    move => move.MatchCall(out _),
                    move => move.MatchBrfalse(out _));

                if (!found)
                {
                    base.Logger.LogError("Failed to apply Spear Pickup Hook!");
                }

                // Skips the ldsfld and the comparison call, leaving the cursor in front of the
                // brfalse with the comparison result on the stack.
                c.Index += 2;

                c.MoveAfterLabels();
                c.Emit(OpCodes.Ldarg_0);
                // Takes that bool and the player from ldarg.0 and returns b only when the class is
                // not Bombardier; for example, an Artificer gets true, but a Bombardier always
                // gets false, so brfalse jumps past the branch.
                c.EmitDelegate<Func<bool, Player, bool>>((b, self) =>
                    b && self.SlugCatClass.value != "Bombardier"
                );

                base.Logger.LogDebug(il);
            }
            catch (Exception error)
            {
                base.Logger.LogError(error);
            }
        }

        /// <summary>
        /// Finds three isGourmand property reads in GrabUpdate and, after each one, ORs the result
        /// with a Bombardier check, so every one of those Gourmand-only paths also opens for this
        /// slugcat.
        /// </summary>
        private static void RegurgitateIfSlugbaseCat(ILContext il)
        {
            try
            {
                var c = new ILCursor(il);

                bool found = c.TryGotoNext(move => move.MatchCall(typeof(Player).GetProperty("isGourmand").GetGetMethod()),
                move => move.MatchBrfalse(out _),
                move => move.MatchLdsfld(out _),
                move => move.MatchBrfalse(out _));

                if (!found)
                {
                    Debug.Log("GrabUpdate IL hook failed to apply! #1 check");
                }

                // Stepping one instruction past the getter call places the new code between the
                // pushed bool and the branch that consumes it.
                c.Index++;
                c.Emit(OpCodes.Ldarg_0);
                c.EmitDelegate<Func<bool, Player, bool>>((isGourmand, player) =>
                {
                    return isGourmand || player.SlugCatClass.value == "Bombardier";
                });

                // The second site tests the same property with brtrue instead of brfalse, so it
                // needs its own pattern; the cursor continues from the first match.
                found = c.TryGotoNext(move => move.MatchCall(typeof(Player).GetProperty("isGourmand").GetGetMethod()),
                move => move.MatchBrtrue(out _),
                move => move.MatchLdsfld(out _),
                move => move.MatchBrfalse(out _)
                );

                if (!found)
                {
                    Debug.Log("GrabUpdate IL hook failed to apply! #2 check");
                }

                c.Index++;
                c.Emit(OpCodes.Ldarg_0);
                c.EmitDelegate<Func<bool, Player, bool>>((isGourmand, player) =>
                {
                    return isGourmand || player.SlugCatClass.value == "Bombardier";
                });


                // The third pattern is identified by an ldarg.0 after the branch, and its found
                // result is only logged after the edit has been emitted.
                found = c.TryGotoNext(move => move.MatchCall(typeof(Player).GetProperty("isGourmand").GetGetMethod()),
                move => move.MatchBrfalse(out _),
                move => move.MatchLdarg(0)
                );

                c.Index++;
                c.Emit(OpCodes.Ldarg_0);
                c.EmitDelegate<Func<bool, Player, bool>>((isGourmand, player) =>
                {
                    return isGourmand || player.SlugCatClass.value == "Bombardier";
                });

                if (!found)
                {
                    Debug.Log("GrabUpdate IL hook failed to apply! #3 check");
                }
            }
            catch (Exception exception) { Debug.LogException(exception); }
        }



        /// <summary>
        /// Returns true for a fire egg in one hand and a non-explosive spear in the other, in
        /// either order, without consulting orig; every other pair, or an empty hand, falls through
        /// to the original rule.
        /// </summary>
        private bool CraftHookPart1(On.Player.orig_GraspsCanBeCrafted orig, Player self)
        {
            if (self.grasps[0]?.grabbed != null && self.grasps[1]?.grabbed != null)
            {
                if (self.grasps[0].grabbed is FireEgg && self.grasps[1].grabbed is Spear 
                    && !(self.grasps[1].grabbed as Spear).abstractSpear.explosive &&
                    self.SlugCatClass.value == "Bombardier")
                    return true; // Instead now it can be crafted

                else if (self.grasps[1].grabbed is FireEgg && self.grasps[0].grabbed is Spear
                    && !(self.grasps[0].grabbed as Spear).abstractSpear.explosive &&
                    self.SlugCatClass.value == "Bombardier")
                    return true; // Instead now it can be crafted

                else
                return orig.Invoke(self);
            }

            return orig.Invoke(self);
        }

        /// <summary>
        /// For Bombardier, this expects both grasps to hold objects, as CraftHookPart1 requires for
        /// the pairs it accepts.
        /// </summary>
        private void CraftHookPart2(On.Player.orig_SpitUpCraftedObject orig, Player self)
        {
            base.Logger.LogMessage("Fire Spear Crafting was successful!");

            // The abstract objects are captured before the grasps are released, because releasing
            // clears the grasp slots they are read from.
            AbstractPhysicalObject spitUpObject1 = self.grasps[0]?.grabbed.abstractPhysicalObject;
            AbstractPhysicalObject spitUpObject2 = self.grasps[1]?.grabbed.abstractPhysicalObject;

            if (self.SlugCatClass.value == "Bombardier")
            {
                self.ReleaseGrasp(0);
                self.ReleaseGrasp(1);
                // Each object is removed from both the realized room and the abstract room, so
                // neither copy of the ingredients stays in the world.
                spitUpObject1.realizedObject.RemoveFromRoom();
                spitUpObject2.realizedObject.RemoveFromRoom();
                self.room.abstractRoom.RemoveEntity(spitUpObject1);
                self.room.abstractRoom.RemoveEntity(spitUpObject2);


                // The new spear is created with its explosive flag set to false and a random value
                // as its last argument.
                AbstractSpear spear = new AbstractSpear(self.room.world, null, self.abstractCreature.pos, self.room.game.GetNewID(), false, Random.value); // Add crafted custom spear to both the room and abstractRoom

                self.room.abstractRoom.AddEntity(spear);
                // Realizing after AddEntity gives the spear a physical object that SlugcatGrab can
                // hold.
                spear.RealizeInRoom();

                // FreeHand returns -1 when both hands are full, in which case the spear is left
                // lying in the room.
                if (self.FreeHand() != -1) {self.SlugcatGrab(spear.realizedObject, self.FreeHand());}
            }

            // Orig still runs after the swap, so the base crafting code sees the grasps already
            // emptied.
            orig.Invoke(self); // Continue
        }

        private void PlayerSpitHook(On.Player.orig_Regurgitate orig, Player self)
        {
            // Only an empty stomach triggers this, so a swallowed item is regurgitated normally.
            if (self.objectInStomach == null && self.SlugCatClass.value == "Bombardier")
            {
                if (self.FoodInStomach > 1) // this check is necessary otherwise it'll just spam eggs
                {
                    // The egg is placed in objectInStomach rather than the room, so the orig call
                    // below brings it up like any swallowed item; for example, 3 food becomes 2
                    // and yields one fire egg, but at 1 food the check fails and nothing is
                    // produced.
                    self.objectInStomach = new FireEgg.AbstractBugEgg(self.room.world, null, self.abstractPhysicalObject.pos, self.room.game.GetNewID(), Random.value);

                    self.SubtractFood(1);

                    base.Logger.LogMessage("Egg Spit Hook was successful!");
                }
            }

            orig.Invoke(self); // Continue
        }
    }
}
