/*
 * Adds per-player abilities to a slugcat: toggled low gravity, a time stop, a time reverse, three
 * saved warp points and crafting by spitting up an item. The owning code is expected to call
 * Update once per tick and CheckInput whenever player input is read; Update runs the time stop,
 * then gravity, then warp. CheckInput clears the movement axes while a warp slot is being picked,
 * gravity is being tuned, or a reverse is running, so the arrow keys pick or tune instead of
 * moving. Timers are counted in ticks, and every option value that is a duration is multiplied by
 * 40. Warp points persist in the save's death-persistent data, and cross-region warps rebuild the
 * world, the HUD and the shortcuts in place.
 */
using Nutils.hook;
using RWCustom;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using TheCosmospectre.Effects;
using TheCosmospectre.Effects.OutroEffect;
using TheCosmospectre.Huds;
using TheCosmospectre.Objects;
using TheCosmospectre.Tutorials;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TheCosmospectre.Hooks;
public class PlayerModule
{
    /// <summary>
    /// Room gravity captured when the module is built; ResetGravity writes it back when custom
    /// gravity ends.
    /// </summary>
    public float origGravity;
    /// <summary>
    /// True while the custom gravity ability is active; while true, UpdateGravity writes
    /// customGravity into the room on every tick.
    /// </summary>
    public bool customGravityEnable;

    /// <summary>
    /// Holds the gravity key state from the previous tick, so that only the tick on which the key
    /// goes down counts as a new press.
    /// </summary>
    bool isPressGravity;
    /// <summary>
    /// Ticks since the last gravity key press. It is set to 0 on a press and cleared once it passes
    /// 20, so two presses count as a double press only within that window.
    /// </summary>
    int pressGravityCounter;
    int pressGravityCount;
    /// <summary>
    /// Ticks the gravity key has been held without release. CheckInputGravity uses it to speed up
    /// the gravity change the longer the key is held.
    /// </summary>
    int holdGravityCounter;
    CircleHud gravityCircle;
    float lastFlood;
    /// <summary>
    /// Ticks left during which DisableDrip reports true. It is set to 600 when custom gravity ends
    /// and counted down in UpdateGravity.
    /// </summary>
    int disableDripCounter;
    public bool DisableDrip() => disableDripCounter > 0;
    /// <summary>
    /// Weak reference, so the module does not keep a removed player alive. Every public entry point
    /// returns early once the player is gone.
    /// </summary>
    readonly WeakReference<Player> playerRef;

    /// <summary>
    /// Gravity value applied while the ability is active, clamped to 0 to 0.9 by CheckInputGravity.
    /// </summary>
    public float customGravity = 0.9f;
    /// <summary>
    /// Ticks custom gravity has been active. The ability ends when this reaches 40 times the
    /// TimeLimit option.
    /// </summary>
    int gravityCounter = 0;

    /// <summary>
    /// Number of reverses started. CanReverse compares it against a limit based on karma.
    /// </summary>
    int reverseCount;

    bool isPressedSetWarp;
    bool isPressedWarp;
    /// <summary>
    /// Slot picked for warping, from 1 to 3. A value of 0 means no slot, which is the state after
    /// each warp key release.
    /// </summary>
    int warpTarget;
    /// <summary>
    /// Slot that a new warp point will be saved into, from 1 to 3, reset to 1 after each save.
    /// </summary>
    int setWarpTarget;
    /// <summary>
    /// Copy of the save's warp slots, taken when the warp key goes down and read when it is
    /// released.
    /// </summary>
    SaveData warpData;
    /// <summary>
    /// Ticks of warp cool-down left. Warp sets it, and new warps are refused until it reaches 0.
    /// </summary>
    int warpCdCounter;
    int warpCount;
    CircleHud warpCircle;
    /// <summary>
    /// True between the start of a warp effect and its callback. While true, CheckInputWarp keeps
    /// movement input cleared.
    /// </summary>
    public bool waitWarp;

    /// <summary>
    /// Negative number of cool-down ticks for the time stop. For example, a Cd option of 10 gives
    /// -400.
    /// </summary>
    int ResetTime => -Plugin.options.timeStopCol[AbilityKey.Cd] * 40;
    /// <summary>
    /// True while the counter is between its active duration and 0, which is the phase after a time
    /// stop starts and before it ends.
    /// </summary>
    public bool IsTimeStop => timeStopCounter >= 0;
    /// <summary>
    /// Unity random state captured when a time stop starts.
    /// </summary>
    public Random.State RandomSeed { get; private set; }
    /// <summary>
    /// Counts down from TimeLimit*40 through 0, where the time stop ends, to ResetTime, where
    /// cool-down ends. A new time stop is only allowed once it is at or below ResetTime, and the
    /// constructor starts it there so the ability is ready at once.
    /// </summary>
    int timeStopCounter;
    bool isPressedTimeStop;
    TimeStopEffect effect;
    /// <summary>
    /// Available at karma cap 9, when everything is unlocked, or in arena sessions.
    /// </summary>
    public bool CanTimeStop(Player player) => player.KarmaCap == 9 || Plugin.IsUnlockedAll() || player.abstractCreature.world.game.IsArenaSession;
    /// <summary>
    /// While true, the time stop counter does not advance.
    /// </summary>
    public bool tmpLocked;
    CircleHud timeStopHud;

    /// <summary>
    /// Reads the room and session from the player right away, so the player must already be in a
    /// room.
    /// </summary>
    public PlayerModule(Player player)
    {
        playerRef = new WeakReference<Player>(player);
        // Stores the room's gravity at construction; this is the value used for every later reset,
        // even after the player changes rooms.
        origGravity = player.room.gravity;
        // Starting at ResetTime marks the time stop as ready, not cooling down.
        timeStopCounter = ResetTime;
        var session = player.room.game.session;
        if (session is StoryGameSession story)
        {
            if (story.saveState.deathPersistentSaveData.TryGetCustomValue(Plugin.CollectName, out CollectData collect))
            {
                // Each tutorial flag is set before the tutorial object is added, so a tutorial is
                // shown once per saved flag and not on every module creation.
                if (player.KarmaCap == 9 && !collect.stopTutorial)
                {
                    collect.stopTutorial = true;
                    player.room.AddObject(new TimeStopTutorial(player.room));
                }
                if (story.saveState.miscWorldSaveData.SSaiConversationsHad > 0 && !collect.gravityTutorial)
                {
                    collect.gravityTutorial = true;
                    player.room.AddObject(new GravityTutorial(player.room, player.playerState.playerNumber));
                }
                var progress = story.saveState.deathPersistentSaveData.ForceGet<ProgressData>(Plugin.ProgressName);
                // The message appears only at karma cap 9 with exactly 15 collected entries, and
                // only while the progress flag is unset.
                if (player.KarmaCap == 9 && collect.data.Count == 15 && !progress.allCollectWithMaxKarmaMessage)
                {
                    player.abstractCreature.world.game.cameras[0].hud.textPrompt.LoadCustomMessage("Tutorial",
                        delegate
                        {
                            // The progress flag is set and written back to the save only from the
                            // prompt callback.
                            progress.allCollectWithMaxKarmaMessage = true;
                            story.saveState.deathPersistentSaveData.TrySetCustomValue(Plugin.ProgressName, progress);
                        }, true, true, '^', 4);
                }
            }
        }
    }

    #region Gravity
    internal bool CanGravity(Player player)
    {
        // Gravity is allowed in story once at least one conversation has been counted in
        // SSaiConversationsHad, in any arena session, or when everything is unlocked.
        return (player.room.game.session is StoryGameSession { saveState.miscWorldSaveData.SSaiConversationsHad: > 0 } or ArenaGameSession) || Plugin.IsUnlockedAll();
    }
    /// <summary>
    /// Restores gravity and removes the HUD circle. It also starts a 600-tick window in which
    /// DisableDrip is true.
    /// </summary>
    void ResetGravity(Player player)
    {
        player.room.gravity = origGravity;
        // The circle is set to null after removal, so later code can use null to mean that no
        // gravity circle is showing.
        HudHooks.gravityHud.RemoveCircle(gravityCircle);
        gravityCircle = null;
        disableDripCounter = 600;
    }
    void UpdateGravity(Player player)
    {
        // Does nothing while the player is unconscious or outside a room, so the timers also stop
        // during that time.
        if (!player.Consious || player.room == null) return;
        if (disableDripCounter > 0) disableDripCounter -= 1;
        // At zero room gravity the rain cycle is held back and the player's sprites are moved into
        // the Water container.
        if(player.room.gravity == 0f)
        {
            // Applies only when fewer than 1600 ticks remain in the cycle.
            if (player.room.game.world.rainCycle.cycleLength - player.room.game.world.rainCycle.timer < 1600)
            {
                if (player.room.game.globalRain.deathRain != null)
                {
                    // Clears the death rain and its hit flag once, and records the flood level
                    // before dropping it.
                    player.room.game.world.rainCycle.deathRainHasHit = false;
                    lastFlood = player.room.game.globalRain.flood;
                    player.room.game.globalRain.deathRain = null;
                }
                // Pulls the timer 5% of the way toward 2000 ticks before the cycle end on each
                // tick. For example, with a length of 24000 and a timer of 23000, the timer
                // becomes 23000 + 0.05*(22000-23000) = 22950.
                player.room.game.world.rainCycle.timer = (int)Mathf.Lerp(player.room.game.world.rainCycle.timer, player.room.game.world.rainCycle.cycleLength - 2000, 0.05f);
                player.room.game.globalRain.RumbleSound = 0f;
                // Eases the flood level 5% per tick toward 1 plus the drained world flood, and
                // stores the result.
                lastFlood = player.room.game.globalRain.flood = Mathf.Lerp(player.room.game.globalRain.flood, 1f + player.room.game.globalRain.drainWorldFlood, 0.05f);
            }
            // Moves the sprites only when the graphics module reports no last container, so they
            // are moved once and not on every tick. Only the first camera is handled.
            if (PlayerGraphicsHooks.modules.TryGetValue(player.graphicsModule as PlayerGraphics, out var m) 
                && m.LastContainer == null)
            {
                var list = player.room.game.cameras[0].spriteLeasers.Where(i => i.drawableObject == player.graphicsModule);
                if (list.Any()) list.First().AddSpritesToContainer(player.room.game.cameras[0].ReturnFContainer("Water"), player.room.game.cameras[0]);
            }
        }
        else
        {
            // When gravity is back above zero and the sprites are still in Water, they are
            // returned to their default container, passed as null.
            if (PlayerGraphicsHooks.modules.TryGetValue(player.graphicsModule as PlayerGraphics, out var m)
                && m.LastContainer == player.room.game.cameras[0].ReturnFContainer("Water"))
            {
                var list = player.room.game.cameras[0].spriteLeasers.Where(i => i.drawableObject == player.graphicsModule);
                if (list.Any()) list.First().AddSpritesToContainer(null, player.room.game.cameras[0]);
            }
        }
        if (Input.GetKey(Plugin.options.gravityKey[player.playerState.playerNumber]) 
            && player.room != null && CanGravity(player))
        {
            pressGravityCounter += 1;
            holdGravityCounter += 1;
            // Counts a press only when the key goes down. Turning the ability on needs at least
            // one food pip, but turning it off does not.
            if (!isPressGravity && (player.FoodInStomach >= 1 || customGravityEnable))
            {
                pressGravityCounter = 0;
                isPressGravity = true;
                pressGravityCount += 1;
                // The second press inside the 20-tick window toggles the ability. A third press in
                // the same window brings the count to 3 and does nothing.
                if (pressGravityCount == 2)
                {
                    customGravityEnable = !customGravityEnable;
                    gravityCounter = 0;
                    if (!customGravityEnable)
                    {
                        ResetGravity(player);
                    }
                    else
                    {
                        // Turning the ability on costs the configured food and starts the
                        // countdown circle.
                        player.SubtractFood(Plugin.options.gravityCol[AbilityKey.Cost]);
                        gravityCircle = HudHooks.gravityHud.GetNewCircle(CircleHud.CdType.Gravity);
                    }
                }
            }
        }
        else 
        { 
            // The press timer keeps running while the key is up, which is what closes the
            // double-press window.
            pressGravityCounter += 1;
            holdGravityCounter = 0;
            isPressGravity = false;
        }
        // A one-tick toggle request from an outro controller flips the ability without the food
        // cost or the HUD circle.
        if(player.controller is OutroController outro && outro.GetGravity().toggle)
        {
            if (customGravityEnable)
            {
                ResetGravity(player);
            }
            else
            {
                Plugin.Log("Outro Gravity Control");
            }
            customGravityEnable = !customGravityEnable;
        }
        if (pressGravityCounter > 20)
        {
            pressGravityCount = 0;
            pressGravityCounter = 0;
        }
        if (customGravityEnable && player.room != null)
        {
            player.room.gravity = customGravity;
            // The countdown and the circle update are skipped under an outro controller. The
            // gravity circle exists only when a key press enabled the ability.
            if (player.controller is not OutroController)
            {
                gravityCounter += 1;
                // Shows the remaining fraction. For example, with TimeLimit 10 the limit is 400
                // ticks, and after 100 ticks the circle shows 1 - 100/400 = 0.75.
                gravityCircle.CurrentVar = 1 - gravityCounter / (40f * Plugin.options.gravityCol[AbilityKey.TimeLimit]);
            }
        }
        // Ends the ability when the limit is reached. The counter only grows while the ability is
        // on and not under an outro controller.
        if (gravityCounter >= 40 * Plugin.options.gravityCol[AbilityKey.TimeLimit]
            && player.room != null)
        {
            customGravityEnable = false;
            gravityCounter = 0;
            ResetGravity(player);
        }
    }
    #endregion

    public void UpdateReverse(Player player)
    {
        // Ignored while the game is paused.
        if (player.abstractCreature.world.game.paused) return;
        if (Input.GetKey(Plugin.options.reverseKey[player.playerState.playerNumber]) && CanReverse(player))
        {
            // Needs the player's time-back module to report enough stored history.
            if (TimeBackHooks.creatureModules.TryGetValue(player.abstractCreature, out var tb) && tb.EnoughForReverse)
            {
                // A reverse counts as a new use only when the shared counter was 0. Holding the
                // key sets the counter back to 10 on every tick, and that is one use.
                if (TimeBackHooks.reverseCounter == 0) reverseCount += 1;
                TimeBackHooks.reverseCounter = 10;
            }
        }
    }

    #region MoveAbility
    /// <summary>
    /// Returns true while a warp menu is open or a warp is pending, which makes CheckInput clear
    /// movement. Up picks slot 2, right picks slot 3, left picks slot 1.
    /// </summary>
    bool CheckInputWarp(Player player)
    {
        if (waitWarp) return true;
        if (isPressedSetWarp)
        {
            if (player.input[0].y > 0) setWarpTarget = 2;
            else setWarpTarget = player.input[0].x > 0 ? 3 : player.input[0].x < 0 ? 1 : setWarpTarget;
            if (PlayerGraphicsHooks.modules.TryGetValue(player.graphicsModule as PlayerGraphics, out var m))
                m.Select(setWarpTarget - 1);
            return true;
        }
        else if (isPressedWarp)
        {
            int tmpTarget = 1;
            if (player.input[0].y > 0) tmpTarget = 2;
            else tmpTarget = player.input[0].x > 0 ? 3 : player.input[0].x < 0 ? 1 : warpTarget;
            // A direction is accepted only if that slot already holds a saved point. The check for
            // 0 keeps the index from becoming -1.
            if (tmpTarget != 0 && warpData.warpData[tmpTarget - 1] != null) warpTarget = tmpTarget;
            if (PlayerGraphicsHooks.modules.TryGetValue(player.graphicsModule as PlayerGraphics, out var m))
                m.Select(warpTarget - 1);
            return true;
        }
        else return false;
    }
    /// <summary>
    /// While the gravity key is held, horizontal input raises or lowers the custom gravity, and the
    /// method returns true so that input does not move the player.
    /// </summary>
    bool CheckInputGravity(Player player)
    {
        if (Input.GetKey(Plugin.options.gravityKey[player.playerState.playerNumber])
            && CanGravity(player))
        {
            // The step speeds up the longer the key is held. For example, with x = 1, a hold of 50
            // ticks (mapped to 3.5) and an option factor of 1, each tick adds 1/500*3.5 = 0.007.
            customGravity += (player.input[0].x / 500f) * Custom
                                .LerpMap(holdGravityCounter, 
                                0, 100, 1, 6) * Plugin.options.gravityCol.Get<float>(2);
            customGravity = Mathf.Clamp(customGravity, 0f, 0.9f);
            return true;
        }
        else
        if (player.controller is OutroController outro && outro.GetGravity().direction != 0)
        {
            // An outro controller changes gravity at a fixed factor of 10 instead of the
            // hold-based speed-up.
            customGravity += (outro.GetGravity().direction / 500f) * 10 * Plugin.options.gravityCol.Get<float>(2);
            customGravity = Mathf.Clamp(customGravity, 0f, 0.9f);
            return true;
        }
        else return false;
    }

    /// <summary>
    /// Acts on the code returned by CanBeCrafted: 1 turns a held spear into a star spear for one
    /// food, and 2 turns held rocks into a singularity bomb for two food. Any nonzero code also
    /// flashes a warp light.
    /// </summary>
    public void SpitUpCraftedObject()
    {
        if (!playerRef.TryGetTarget(out var player)) return;
        int i = player.CanBeCrafted();
        if (i != 0) player.room.AddObject(new WarpLight(player.DangerPos, 100f, 0.75f, 10, Color.Lerp(Color.white, Color.blue, 0.5f)));
        if (i == 1)
        {
            for (int j = 0; j < 2; j++)
            {
                // Only the first plain spear found is consumed, and star spears are skipped. The
                // break stops a second spear from being destroyed.
                if (player.grasps[j]?.grabbed is Spear and not StarSpear)
                {
                    player.grasps[j].grabbed.Destroy();
                    player.ReleaseGrasp(j);
                    break;
                }
            }
            var spear = new AbstractSpear(player.abstractCreature.world, null, player
                .abstractCreature.pos, player.room.game.GetNewID(), false);
            // The new spear is given its star before it is added and realized.
            SpearHooks.SetStarForSpear(spear);
            player.room.abstractRoom.AddEntity(spear);
            spear.RealizeInRoom();
            // The crafted item is only put in a hand when one is free; otherwise it stays in the
            // room.
            if (player.FreeHand() != -1)
            {
                player.SlugcatGrab(spear.realizedObject, player.FreeHand());
            }
            player.SubtractFood(1);
        }
        else if (i == 2)
        {
            // Unlike the spear case, there is no break, so every held rock is destroyed.
            for (int j = 0; j < 2; j++)
            {
                if (player.grasps[j]?.grabbed is Rock)
                {
                    player.grasps[j].grabbed.Destroy();
                    player.ReleaseGrasp(j);
                }
            }
            var apo = new AbstractPhysicalObject(player.abstractCreature.world, MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType
                .SingularityBomb, null, player.abstractCreature.pos, player.room.game.GetNewID());
            player.room.abstractRoom.AddEntity(apo);
            apo.RealizeInRoom();
            if (player.FreeHand() != -1)
            {
                player.SlugcatGrab(apo.realizedObject, player.FreeHand());
            }
            player.SubtractFood(2);
        }
    }
    /// <summary>
    /// Handles the warp cool-down display, saving warp points with the set-home key, and picking
    /// and starting warps with the warp key. Saving and warping are only possible in story
    /// sessions.
    /// </summary>
    void UpdateWarp(Player player)
    {
        // Warping stops once the count passes the Times option, and a Times value of -1 removes
        // the limit. The method also returns when ResetTime is positive, which happens only if the
        // time-stop Cd option is negative.
        if (!player.Consious || player.room == null || ResetTime > 0
            || (warpCount > Plugin.options.warpCol[AbilityKey.Times] && Plugin.options.warpCol[AbilityKey.Times] != -1)) return;
        if (player.room.game.paused) return;
        if (warpCdCounter > 0)
        {
            warpCdCounter -= 1;
            // The circle fills as the cool-down runs out. For example, with Cd 5 (200 ticks) and
            // 50 ticks left, it shows 1 - 50/200 = 0.75.
            warpCircle.CurrentVar = 1 - warpCdCounter / (Plugin.options.warpCol[AbilityKey.Cd] * 40f);
        }
        if (warpCdCounter <= 0 && warpCircle != null)
        {
            HudHooks.gravityHud.RemoveCircle(warpCircle);
            warpCircle = null;
        }
        // While the set-home key is held, the warp key branch below is not reached.
        if (Input.GetKey(Plugin.options.setHomeKey[player.playerState.playerNumber])
            && player.abstractCreature.world.game.session is StoryGameSession story0 && CanWarp(player))
        {
            // On the first tick of the press, the slot display opens with slot 1 selected, but
            // only if the save already has warp data.
            if (!isPressedSetWarp)
            {
                isPressedSetWarp = true;
                if (story0.saveState.deathPersistentSaveData.TryGetCustomValue<SaveData>(Plugin.SaveName, out var result))
                {
                    setWarpTarget = 1;
                    if (PlayerGraphicsHooks.modules.TryGetValue(player.graphicsModule as PlayerGraphics, out var m))
                        m.Show(true, result);
                }
            }
        }
        else
        {
            // Releasing the set-home key saves the current room and tile into the chosen slot.
            if (isPressedSetWarp)
            {
                isPressedSetWarp = false;
                if (player.abstractCreature.world.game.session is StoryGameSession story9 
                    && story9.saveState.deathPersistentSaveData.TryGetCustomValue<SaveData>(Plugin.SaveName, out var regionData))
                {
                    // If the slot already points into this room, the halo drawn for it is found
                    // and an end effect is played on it before the slot is overwritten.
                    if (regionData.warpData[setWarpTarget - 1] != null
                        && regionData.warpData[setWarpTarget - 1].name == player.abstractCreature.Room.name)
                    {
                        // Tile coordinates are turned into pixel centres as tile*20+10, and a halo
                        // counts as a match if it is within 20 pixels on both axes.
                        var list = player.room.drawableObjects.Where(i => i is WarpHalo j &&
                        Math.Abs(j.pos.x - regionData.warpData[setWarpTarget - 1].x * 20 - 10) < 20 &&
                        Math.Abs(j.pos.y - regionData.warpData[setWarpTarget - 1].y * 20 - 10) < 20)
                                    .OfType<WarpHalo>();
                        Plugin.Log("Try remove exist effect");
                        if (list.Any())
                            player.room.AddObject(new EndWarpEffect(
                                player, player.room, list.First()));
                    }
                    regionData.warpData[setWarpTarget - 1] = new SaveData.WarpData(player.abstractCreature.Room.name, 
                        player.abstractCreature.pos.x, player.abstractCreature.pos.y);
                    // The changed slot list is written back to the save right away.
                    story9.saveState.deathPersistentSaveData.TrySetCustomValue<SaveData>(Plugin.SaveName, regionData);
                    Plugin.Log($"Set Warp Pos At {setWarpTarget}");
                    player.room.AddObject(new WarpCreateEffect(player, player.room, false));
                    setWarpTarget = 1;
                }
                if (PlayerGraphicsHooks.modules.TryGetValue(player.graphicsModule as PlayerGraphics, out var m))
                    m.Show(false, null, true);
            }
            // The warp key is only read once the cool-down has finished.
            if (Input.GetKey(Plugin.options.warpKey[player.playerState.playerNumber])
            && player.abstractCreature.world.game.session is StoryGameSession story && warpCdCounter <= 0)
            {
                if (!isPressedWarp)
                {
                    isPressedWarp = true;
                    // The save's slots are copied when the key goes down. If reading fails, the
                    // copy from the previous use is kept.
                    if (story.saveState.deathPersistentSaveData.TryGetCustomValue<SaveData>(Plugin.SaveName, out var result))
                    {
                        warpData = result;
                    }
                    if (PlayerGraphicsHooks.modules.TryGetValue(player.graphicsModule as PlayerGraphics, out var m))
                        m.Show(true, warpData, true);
                }
            }
            else if (isPressedWarp)
            {
                isPressedWarp = false;
                // Releasing with no slot picked (0) just closes the display.
                if (warpTarget != 0)
                {
                    Plugin.Log($"Warp Target {warpTarget}, Room:{warpData.warpData[warpTarget - 1].name}");
                    if (player.abstractCreature.world.game.session is StoryGameSession story8 
                        && story8.saveState.deathPersistentSaveData.TryGetCustomValue<SaveData>(Plugin.SaveName, out var regionData))
                    {
                        warpCount += 1;
                        // Only the player the first camera follows becomes the HUD's warp player
                        // while the effect plays.
                        bool isThis = player.room.game.cameras[0].followAbstractCreature == player.abstractCreature;
                        if (isThis) HudHooks.gravityHud.WarpPlayer = player;
                        // The slot is copied into a local because warpTarget is reset to 0 below,
                        // before the effect's callback runs.
                        int capWarpTarget = warpTarget;
                        waitWarp = true;
                        // The actual warp is delayed until the WarpEffect calls this delegate.
                        // Until then, waitWarp keeps input blocked, and protection is added
                        // afterwards.
                        player.room.AddObject(new WarpEffect(delegate
                        {
                            Warp(player, warpData.warpData[capWarpTarget - 1]);
                            waitWarp = false;
                            if (isThis) HudHooks.gravityHud.WarpPlayer = null;
                            player.room.AddObject(new EndWarpProtect(player.room, player));
                        }, player, player.room));
                    }
                }
                if (PlayerGraphicsHooks.modules.TryGetValue(player.graphicsModule as PlayerGraphics, out var m))
                    m.Show(false, warpData, true);
                warpTarget = 0;
            }
        }
    }
    /// <summary>
    /// Moves the player to a saved tile. The part of the room name before the first underscore is
    /// compared with the current region name to choose a full world load or an in-region room move.
    /// Passing false for hasCd skips the cool-down and the time-back event.
    /// </summary>
    public void Warp(Player player, SaveData.WarpData data, bool hasCd = true)
    {
        if (hasCd)
        {
            warpCdCounter = Plugin.options.warpCol[AbilityKey.Cd] * 40;
            warpCircle = HudHooks.gravityHud.GetNewCircle(CircleHud.CdType.Warp);
        }

        RainWorldGame game = player.abstractCreature.world.game;
        // The starting room and tile are recorded before moving, so a warp event can later point
        // back to them.
        string objRoom = player.abstractCreature.Room.name;
        WorldCoordinate objPos = player.abstractCreature.pos;

        if (data.name.Split('_')[0] != player.abstractCreature.world.region.name)
        {
            // For each non-null alive player, the target region is loaded and WorldLoaded moves
            // the players into it, using that player's room as the old room. Exceptions are logged
            // and the loop goes on. Each player's time-back history is then cleared.
            for (int i = 0; i < game.AlivePlayers.Count; i++)
            {
                var p = game.AlivePlayers[i];
                if (p != null)
                {
                    var oldRoom = p.Room;
                    try
                    {
                        World oldWorld2 = game.overWorld.activeWorld;
                        game.overWorld.LoadWorld(data.name.Split('_')[0], game.overWorld.PlayerCharacterNumber, false);

                        WorldLoaded(game, oldRoom, oldWorld2, data.name, new IntVector2(data.x, data.y));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                if (TimeBackHooks.creatureModules.TryGetValue(p, out var m)) m.Clear();
            }
        }
        else
        {
            var newRoomAbs = player.abstractCreature.world.GetAbstractRoom(data.name);
            // The target room is realized if needed before anyone is placed in it.
            if (newRoomAbs.realizedRoom == null) newRoomAbs.RealizeRoom(game.world, game);
            if (player.room.abstractRoom != newRoomAbs)
            {
                if (player.grasps != null)
                {
                    for (int i = 0; i < player.grasps.Length; i++)
                    {
                        // Grabbed creatures are released before the move, except slugpups;
                        // non-creature items stay in hand.
                        if (player.grasps[i] != null && player.grasps[i].grabbed != null && !player.grasps[i].discontinued && player.grasps[i].grabbed is Creature && (!(player.grasps[i].grabbed is Player) || !(player.grasps[i].grabbed as Player).isSlugpup))
                        {
                            player.ReleaseGrasp(i);
                        }
                    }
                }
                // The abstract position is moved first, then the realized player is placed, then
                // the room change is recorded, all at the saved tile.
                player.abstractCreature.Move(new WorldCoordinate(newRoomAbs.index, data.x, data.y, -1));
                player.PlaceInRoom(newRoomAbs.realizedRoom);
                player.abstractCreature.ChangeRooms(new WorldCoordinate(newRoomAbs.index, data.x, data.y, -1));
                // A spear carried on the back is placed in the new room along with the player.
                if (player.spearOnBack?.spear != null)
                {
                    player.spearOnBack.spear.PlaceInRoom(newRoomAbs.realizedRoom);
                    player.spearOnBack.spear.room = player.room;
                }
                if (player.slugOnBack?.slugcat != null)
                {
                    AbstractCreature c = player.slugOnBack.slugcat.abstractCreature;
                    if (c.abstractAI != null)
                    {
                        // A slugpup on the back that belongs to another world is dropped, re-homed
                        // into this world, and put back on the back.
                        if (player.abstractCreature.world != c.world)
                        {
                            player.slugOnBack.DropSlug();
                            c.realizedCreature = null;
                            c.world = player.abstractCreature.world;
                            c.abstractAI.NewWorld(player.room.world);
                            c.ChangeRooms(new WorldCoordinate(newRoomAbs.index, data.x, data.y, -1));
                            player.slugOnBack.SlugToBack(c.realizedCreature as Player);
                        }
                        player.slugOnBack.slugcat.AI.NewRoom(newRoomAbs.realizedRoom);
                    }
                    player.slugOnBack.slugcat.PlaceInRoom(newRoomAbs.realizedRoom);
                    player.slugOnBack.slugcat.room = player.room;
                }
                // Only if the first camera follows this player is audio silenced and the camera
                // moved.
                if (game.cameras[0].followAbstractCreature == player.abstractCreature)
                {
                    game.cameras[0].virtualMicrophone.AllQuiet();
                    game.cameras[0].MoveCamera(player.room, 0);
                    game.cameras[0].GetCameraBestIndex();
                }
                // The non-short-circuit & means the module lookup always runs. The warp event for
                // time-back is only added when hasCd is true.
                if (TimeBackHooks.creatureModules.TryGetValue(player.abstractCreature, out var m) & hasCd)
                    m.AddSpecialEvent(new PlayerWarpEvent(player, new SaveData.WarpData(objRoom, objPos.x, objPos.y)));
            }
            else player.SuperHardSetPosition(new Vector2(data.x * 20, data.y * 20) + new Vector2(10, 10));
        }
    }
    /// <summary>
    /// Moves every alive player into the newly loaded world, with no room transition. Room loading
    /// is forced to finish at once, the HUD is torn down and rebuilt, and the rain timer is carried
    /// over from the old world.
    /// </summary>
    void WorldLoaded(RainWorldGame game, AbstractRoom oldRoom, World oldWorld, string newRoomName, IntVector2 newPos)
    {
        World world = game.overWorld.activeWorld;
        AbstractRoom abstractRoom = world.GetAbstractRoom(newRoomName);
        abstractRoom.RealizeRoom(world, game);
        // Steps each loading room until all are done, in one call. The inner loop over i runs
        // exactly once per pass.
        while (world.loadingRooms.Count > 0)
        {
            for (int i = 0; i < 1; i++)
            {
                for (int j = world.loadingRooms.Count - 1; j >= 0; j--)
                {
                    if (world.loadingRooms[j].done)
                    {
                        world.loadingRooms.RemoveAt(j);
                    }
                    else
                    {
                        world.loadingRooms[j].Update();
                    }
                }
            }
        }
        if (game.roomRealizer != null)
        {
            // The room realizer is rebuilt for the new world and keeps following the same
            // creature.
            game.roomRealizer = new RoomRealizer(game.roomRealizer.followCreature, world);
        }
        game.overWorld.activeWorld = world;
        // Uses the first exit node that has a valid connection, and falls back to node 0 if none
        // is found.
        int exitNode = 0;
        for (int k = 0; k < abstractRoom.nodes.Length; k++)
        {
            if (abstractRoom.nodes[k].type == AbstractRoomNode.Type.Exit && k < abstractRoom.connections.Length && abstractRoom.connections[k] > -1)
            {
                exitNode = k;
                break;
            }
        }
        game.cameras[0].virtualMicrophone.AllQuiet();
        // Destroying the HUD also affects the warp player reference, so it is saved here and
        // restored after the new HUD is made.
        Player warpPlayer = HudHooks.gravityHud.WarpPlayer;
        for (int n = 0; n < game.cameras[0].hud.fContainers.Length; n++)
        {
            game.cameras[0].hud.fContainers[n].RemoveAllChildren();
        }
        game.cameras[0].hud = null;
        for (int j = 0; j < game.AlivePlayers.Count; j++)
        {
            AbstractCreature abstractCreature = game.AlivePlayers[j];
            if (abstractCreature.realizedCreature.grasps != null)
            {
                for (int o = 0; o < abstractCreature.realizedCreature.grasps.Length; o++)
                {
                    if (abstractCreature.realizedCreature.grasps[o] != null && abstractCreature.realizedCreature.grasps[o].grabbed != null && !abstractCreature.realizedCreature.grasps[o].discontinued && abstractCreature.realizedCreature.grasps[o].grabbed is Creature && (!(abstractCreature.realizedCreature.grasps[o].grabbed is Player) || !(abstractCreature.realizedCreature.grasps[o].grabbed as Player).isSlugpup))
                    {
                        abstractCreature.realizedCreature.ReleaseGrasp(o);
                    }
                }
            }
            abstractCreature.world = world;
            abstractCreature.pos.room = abstractRoom.index;
            abstractCreature.pos.abstractNode = exitNode;
            abstractCreature.pos.x = newPos.x;
            abstractCreature.pos.y = newPos.y;
            // The AI map is only set up for the new world once, on the first player.
            if (j == 0)
            {
                abstractRoom.realizedRoom.aimap.NewWorld(abstractRoom.index);
            }
            if (abstractCreature.realizedCreature is Player)
            {
                (abstractCreature.realizedCreature as Player).enteringShortCut = null;
            }
            // Every object connected to the player, such as held or stuck items, is moved to node
            // 0 of the new room and marked as respawned.
            List<AbstractPhysicalObject> allConnectedObjects = abstractCreature.GetAllConnectedObjects();
            for (int k = 0; k < allConnectedObjects.Count; k++)
            {
                allConnectedObjects[k].world = world;
                allConnectedObjects[k].pos = abstractRoom.realizedRoom.LocalCoordinateOfNode(0);
                allConnectedObjects[k].Room.RemoveEntity(allConnectedObjects[k]);
                abstractRoom.AddEntity(allConnectedObjects[k]);
                allConnectedObjects[k].realizedObject.sticksRespawned = true;
            }
            AbstractSpear abstractSpear = null;
            AbstractPhysicalObject abstractPhysicalObject = null;
            // The stomach item and the back spear are saved before the player is realized again,
            // so they can be put back afterwards.
            if (abstractCreature.realizedCreature != null && (abstractCreature.realizedCreature as Player).objectInStomach != null)
            {
                (abstractCreature.realizedCreature as Player).objectInStomach.world = world;
                abstractPhysicalObject = (abstractCreature.realizedCreature as Player).objectInStomach;
            }
            if (abstractCreature.realizedCreature != null && (abstractCreature.realizedCreature as Player).spearOnBack != null && (abstractCreature.realizedCreature as Player).spearOnBack.spear != null)
            {
                abstractSpear = (abstractCreature.realizedCreature as Player).spearOnBack.spear.abstractSpear;
            }
            abstractCreature.timeSpentHere = 0;
            abstractCreature.distanceToMyNode = 0;
            oldRoom.realizedRoom.RemoveObject(abstractCreature.realizedCreature);
            abstractCreature.Move(abstractRoom.realizedRoom.LocalCoordinateOfNode(0));
            // A creature with a live path finder gets its destination and path rebuilt for the new
            // world, and then its real AI is dropped.
            if (abstractCreature.creatureTemplate.AI && abstractCreature.abstractAI.RealAI != null && abstractCreature.abstractAI.RealAI.pathFinder != null)
            {
                abstractCreature.abstractAI.SetDestination(QuickConnectivity.DefineNodeOfLocalCoordinate(abstractCreature.abstractAI.destination, abstractCreature.world, abstractCreature.creatureTemplate));
                abstractCreature.abstractAI.timeBuffer = 0;
                if (abstractCreature.abstractAI.destination.room == abstractCreature.pos.room && abstractCreature.abstractAI.destination.abstractNode == abstractCreature.pos.abstractNode)
                {
                    abstractCreature.abstractAI.path.Clear();
                }
                else
                {
                    List<WorldCoordinate> list = abstractCreature.abstractAI.RealAI.pathFinder.CreatePathForAbstractreature(abstractCreature.abstractAI.destination);
                    if (list != null)
                    {
                        abstractCreature.abstractAI.path = list;
                    }
                    else
                    {
                        abstractCreature.abstractAI.FindPath(abstractCreature.abstractAI.destination);
                    }
                }
                abstractCreature.abstractAI.RealAI = null;
            }
            abstractCreature.RealizeInRoom();
            (abstractCreature.realizedCreature as Player).SuperHardSetPosition(newPos.ToVector2() * 20f + new Vector2(10f, 10f));
            // After the first player is realized, any connected object that appears in the room's
            // update list more than once keeps only its first entry.
            if (j == 0)
            {
                for (int l = 0; l < allConnectedObjects.Count; l++)
                {
                    int copies = 0;
                    for (int m = 0; m < abstractRoom.realizedRoom.updateList.Count; m++)
                    {
                        if (allConnectedObjects[l].realizedObject == abstractRoom.realizedRoom.updateList[m])
                        {
                            copies++;
                        }
                        if (copies > 1 && allConnectedObjects[l].realizedObject == abstractRoom.realizedRoom.updateList[m])
                        {
                            abstractRoom.realizedRoom.updateList.RemoveAt(m--);
                        }
                    }
                }
            }
            // If realization did not bring back the same back spear, the saved spear is put on the
            // back again and its stick is registered.
            if (abstractSpear != null && (abstractCreature.realizedCreature as Player).spearOnBack != null && (abstractCreature.realizedCreature as Player).spearOnBack.spear.abstractSpear != abstractSpear)
            {
                (abstractCreature.realizedCreature as Player).spearOnBack.SpearToBack(abstractSpear.realizedObject as Spear);
                (abstractCreature.realizedCreature as Player).abstractPhysicalObject.stuckObjects.Add((abstractCreature.realizedCreature as Player).spearOnBack.abstractStick);
            }
            if (abstractPhysicalObject != null && (abstractCreature.realizedCreature as Player).objectInStomach == null)
            {
                (abstractCreature.realizedCreature as Player).objectInStomach = abstractPhysicalObject;
            }
            // AI creatures get their AI started again in the new world and room.
            if (abstractCreature != null && abstractCreature.creatureTemplate.AI)
            {
                abstractCreature.abstractAI.NewWorld(world);
                abstractCreature.InitiateAI();
                abstractCreature.abstractAI.RealAI.NewRoom(abstractRoom.realizedRoom);
                if (abstractCreature.creatureTemplate.type == CreatureTemplate.Type.Overseer && (abstractCreature.abstractAI as OverseerAbstractAI).playerGuide)
                {
                    // KillPlayerGuideInNewWorld is private on OverWorld, so it is reached through
                    // reflection. If the method name does not match, killGuide is null and Invoke
                    // throws.
                    MethodInfo killGuide = typeof(OverWorld).GetMethod("KillPlayerGuideInNewWorld", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    killGuide.Invoke(game.overWorld, new object[] { world, abstractCreature });
                }
            }
            if (j == 0)
            {
                // The first alive player becomes the room realizer's follow creature.
                abstractRoom.world.game.roomRealizer.followCreature = abstractCreature;
            }
        }
        // Shortcut vessels and lobby entries whose room is not in the new region are dropped,
        // iterating from the end so removals keep the indices valid.
        for (int p = game.shortcuts.transportVessels.Count - 1; p >= 0; p--)
        {
            if (!game.overWorld.activeWorld.region.IsRoomInRegion((game.shortcuts.transportVessels[p] as ShortcutHandler.Vessel).room.index))
            {
                game.shortcuts.transportVessels.RemoveAt(p);
            }
        }
        for (int q = game.shortcuts.betweenRoomsWaitingLobby.Count - 1; q >= 0; q--)
        {
            if (!game.overWorld.activeWorld.region.IsRoomInRegion(game.shortcuts.betweenRoomsWaitingLobby[q].room.index))
            {
                game.shortcuts.betweenRoomsWaitingLobby.RemoveAt(q);
            }
        }
        for (int r = game.shortcuts.borderTravelVessels.Count - 1; r >= 0; r--)
        {
            if (!game.overWorld.activeWorld.region.IsRoomInRegion((game.shortcuts.borderTravelVessels[r] as ShortcutHandler.Vessel).room.index))
            {
                game.shortcuts.borderTravelVessels.RemoveAt(r);
            }
        }
        game.cameras[0].MoveCamera(abstractRoom.realizedRoom, 0);
        // The HUD is rebuilt for the first alive player only.
        game.cameras[0].FireUpSinglePlayerHUD(game.AlivePlayers[0].realizedCreature as Player);
        HudHooks.gravityHud.WarpPlayer = warpPlayer;
        HudHooks.gravityHud.LightTimer = 1f;
        // The running warp cool-down circle belonged to the old HUD, so it is shown again on the new one.
        if (warpCircle != null) warpCircle = HudHooks.gravityHud.GetNewCircle(CircleHud.CdType.Warp);
        for (int s = 0; s < game.cameras.Length; s++)
        {
            // Each pass resets the map on the first camera. Every camera with a subregion tracker
            // has its last shown region set to 0.
            game.cameras[0].hud.ResetMap(new HUD.Map.MapData(world, game.rainWorld));
            if ((game.cameras[s].hud.textPrompt.subregionTracker == null))
            {
                continue;
            }
            game.cameras[s].hud.textPrompt.subregionTracker.lastShownRegion = 0;
        }
        game.cameras[0].virtualMicrophone.NewRoom(game.cameras[0].room);
        // The old region state is adapted to the new room index and then detached from the old
        // world.
        oldWorld.regionState.AdaptRegionStateToWorld(-1, abstractRoom.index);
        oldWorld.regionState.world = null;
        // The cycle length and timer are copied from the old world, so the rain cycle continues
        // and does not restart.
        world.rainCycle.cycleLength = oldWorld.rainCycle.cycleLength;
        world.rainCycle.timer = oldWorld.rainCycle.timer;
    }
    #endregion
    /// <summary>
    /// Runs the time stop counter and HUD and starts a stop on jump plus pickup. This method never
    /// sets the game's paused flag; it only clears it when the counter reaches 0.
    /// </summary>
    void UpdateTimeStop(Player player)
    {
        // The whole time stop is frozen while a reverse is running.
        if (TimeBackHooks.Reverse) return;
        if (timeStopCounter > ResetTime && !tmpLocked)
        {
            timeStopCounter -= 1;
            // While active, the circle shows the remaining fraction. During cool-down it shows
            // counter/ResetTime, which climbs from 0 to 1. For example, with Cd 10, a counter of
            // -100 shows -100/-400 = 0.25.
            timeStopHud.CurrentVar = timeStopCounter > 0 ? 
                timeStopCounter / (Plugin.options.timeStopCol[AbilityKey.TimeLimit] * 40f) : timeStopCounter / (float)ResetTime;
        }
        else if (timeStopCounter <= ResetTime && timeStopHud != null)
        {
            HudHooks.gravityHud.RemoveCircle(timeStopHud);
            timeStopHud = null;
        }
        // The paused flag is cleared and the effect stopped once the counter reaches 0 while the
        // game is paused.
        if (timeStopCounter <= 0 && player.room != null && player.room.game.paused)
        {
            player.room.game.paused = false;
            effect.Stop();
            effect = null;
            TimeStopHooks.pausedUpdateList.Clear();
            player.room.PlaySound(MoreSlugcats.MoreSlugcatsEnums.MSCSoundID.Core_Removed, player.mainBodyChunk.pos, 0.6f, 1f);
        }
        if (player.wantToJump > 0 && player.room != null
            && player.input[0].pckp && !isPressedTimeStop && CanTimeStop(player))
        {
            isPressedTimeStop = true;
            // A new stop needs the game to be unpaused and the cool-down to be over.
            if (!player.room.game.paused && !(timeStopCounter > ResetTime))
            {
                Plugin.Log("Time Stop");
                player.room.AddObject(effect = new TimeStopEffect(player));
                timeStopCounter = Plugin.options.timeStopCol[AbilityKey.TimeLimit] * 40;
                TimeStopHooks.pausedUpdateList.Clear();
                player.room.PlaySound(MoreSlugcats.MoreSlugcatsEnums.MSCSoundID.Core_On, player.mainBodyChunk.pos, 1f, 1f);
                timeStopHud = HudHooks.gravityHud.GetNewCircle(CircleHud.CdType.Stop);
                // The random state is captured at the moment the stop starts.
                RandomSeed = Random.state;
            }
        }
        else isPressedTimeStop = false;
    }
    #region Move
    /// <summary>
    /// Clears the movement axes when a warp menu is open, gravity is being changed, or a reverse is
    /// running.
    /// </summary>
    public void CheckInput()
    {
        if (!playerRef.TryGetTarget(out var player)) return; 
        var b = CheckInputWarp(player);
        // CheckInputGravity is on the left of the ||, so it always runs and gravity changes even
        // while a warp menu is open.
        b = CheckInputGravity(player) || b;
        b |= TimeBackHooks.Reverse;

        if (b)
        {
            player.input[0].x = 0;
            player.input[0].y = 0;
        }
    }
    public void Update()
    {
        if (!playerRef.TryGetTarget(out var player)) return;
        UpdateTimeStop(player);
        UpdateGravity(player);
        UpdateWarp(player);
        // Air is refilled on every tick, so this player never runs out of breath.
        player.airInLungs = 1f;
    }
    #endregion

    #region CheckAbility
    /// <summary>
    /// In story with collect data, reversing needs all entries collected, everything unlocked, or
    /// all tokens unlocked. Without that data it needs an arena session or everything unlocked.
    /// </summary>
    internal bool CanReverse(Player player)
    {
        var a = player.abstractCreature.world.game.session is StoryGameSession story &&
            story.saveState.deathPersistentSaveData.TryGetCustomValue<CollectData>(Plugin.CollectName, out var result)
            ? result.data.Count == Plugin.MaxCollectCount || Plugin.IsUnlockedAll() || Plugin.options.UnlockedAllToken
            : player.abstractCreature.world.game.IsArenaSession || Plugin.IsUnlockedAll();
        // Allowed reverses are karma/3 plus the Times option, plus one more while a reverse is
        // running, so a use already counted still passes. For example, karma 6 and Times 1 allow 3
        // uses. Outside a running reverse, the player must also be in a room.
        return a && reverseCount < (player.Karma / 3) + (TimeBackHooks.reverseCounter == 0 ? 0 : 1) + Plugin.options.reverseCol[AbilityKey.Times]
            && (TimeBackHooks.reverseCounter != 0 || player.room != null);
    }
    internal bool CanWarp(Player player)
    {
        if(player.abstractCreature.world.game.session is StoryGameSession story &&
            story.saveState.deathPersistentSaveData.TryGetCustomValue<CollectData>(Plugin.CollectName, 
            out var result))
        {
            // Warping needs the current region to be collected, everything unlocked, or all tokens
            // unlocked, and only works in story sessions.
            return (result.ContainsKey(player.abstractCreature.world.region.name)
                || Plugin.IsUnlockedAll()) || Plugin.options.UnlockedAllToken;
        }
        else return false;
    }
    #endregion
}
