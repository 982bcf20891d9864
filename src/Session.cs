/*
 * Runs the host's side of the mod frame by frame. A single hidden, persistent behaviour reads the
 * mod's keys, moves between body, ghost, enemy and desk modes, and rebuilds the on-screen panel.
 * Update first lets Possession settle, then Tick sends the frame to the method for the current
 * mode. LateUpdate runs once enemies have moved, and places the camera on the rig. Fields that
 * last across frames hold the spawn in progress, the removal under way, the enemy in the
 * crosshair, the side of the map the ghost is on, and the panel's lines. The methods that change
 * mode reset the fields the next mode relies on.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using GameNetcodeStuff;

namespace ControlCompanyReloaded
{
    // One play session: the host's, in a running round.  The player's body until the
    // ghost key is pressed, then the ghost, an enemy's body or the company desk until
    // the player goes back.
    //
    // It runs after the game's own behaviours, so the keys are read once the game has
    // updated, and LateUpdate places the camera after the enemy has moved.
    [DefaultExecutionOrder(10000)]
    internal sealed class Session : MonoBehaviour
    {
        /// <summary>
        /// The section name that every Check log line from this class carries; the key logs use
        /// "Keys" instead.
        /// </summary>
        internal const string Part = "Session";

        /// <summary>
        /// Made by Rig.Make the first time the ghost is entered, and kept for later entries; Tick
        /// sets it to null once it reports it is no longer alive, which forces a return to the
        /// body.
        /// </summary>
        private Rig rig;
        /// <summary>
        /// Read again from Game.Local at the start of every Tick. It may be null outside a game,
        /// and Tick returns before any mode method runs in that case.
        /// </summary>
        private PlayerControllerB local;

        /// <summary>
        /// Set once Keys.Make has succeeded on the first Update; if Keys.Make throws, the behaviour
        /// disables itself and this stays false.
        /// </summary>
        private bool keysMade;
        /// <summary>
        /// True only when EnterGhost hid the HUD itself, so ReturnToBody shows the HUD again only
        /// if this session hid it.
        /// </summary>
        private bool hidHud;
        /// <summary>
        /// Makes the "joined someone else's lobby" notice appear in the log once for the life of
        /// this object, not once per frame.
        /// </summary>
        private bool saidNotHost;

        /// <summary>
        /// Set when a Down is sent to the driver and cleared when the matching Up goes out, so
        /// every PrimaryDown or SecondaryDown gets exactly one Up through EnemyFrame or
        /// ReleaseButtons.
        /// </summary>
        private bool primaryHeld, secondaryHeld;
        /// <summary>
        /// True from the first in-round Tick until the round ends. When it goes from true to false,
        /// the cached doors, the entrances and the round state of Possession are cleared once.
        /// </summary>
        private bool roundSeen;

        // The spawn panel: which page of it is showing, and the next spectate target.
        private int page;
        /// <summary>
        /// An index into the living players. GoToNextPlayer advances it modulo the current count,
        /// so it stays in range when players die or leave.
        /// </summary>
        private int nextPlayer;

        /// <summary>
        /// Counts Updates in a row that threw. A clean Update resets it, and only a run of failures
        /// while away from the body forces SafeReturn.
        /// </summary>
        private int errors;
        /// <summary>
        /// Counts down to the next panel rebuild. Setting it to zero, as Say and StepTarget do,
        /// makes the panel rebuild on the next Tick.
        /// </summary>
        private float panelTimer;
        /// <summary>
        /// Counts down to the next crosshair and entrance check in ghost mode. Setting it to zero
        /// makes that check run on the next ghost frame.
        /// </summary>
        private float aimTimer;

        // The message line of the panel, and how long it stays.
        private string message;
        /// <summary>
        /// The panel shows message only while Time.time is below this. The text itself stays in the
        /// field after that, which is why ContinueRemoving can compare it with Waiting.
        /// </summary>
        private float messageUntil;

        /// <summary>
        /// Time.time when the current removal began. ContinueRemoving forces the removal once more
        /// than ten seconds have passed.
        /// </summary>
        private float removeStarted;

        // What's being looked at: an enemy and, if it can't be taken over, why.
        private EnemyAI looking;
        /// <summary>
        /// Null when the enemy being looked at may be taken over; otherwise the reason it can't be,
        /// as returned by Drivers.WhyNotTake.
        /// </summary>
        private string lookingNote;

        // An enemy spawning at a key: its network object, the frame and time it was
        // spawned, and whether it was spawned outside.
        private NetworkObject spawning;
        /// <summary>
        /// Time.frameCount at the spawn. FinishSpawn waits until at least two frames later.
        /// </summary>
        private int spawnFrame;
        /// <summary>
        /// Time.time at the spawn. FinishSpawn gives up on an enemy that hasn't started four
        /// seconds after it.
        /// </summary>
        private float spawnStarted;
        /// <summary>
        /// Worked out from the spawn position, so FinishSpawn can put an enemy on that side if it
        /// reports the other one.
        /// </summary>
        private bool spawnOutside;

        // Removing the driven enemy: whether that is going on, and whether any enemy may
        // be removed rather than only one spawned at a key.
        private bool removing;
        /// <summary>
        /// True for the back key on an enemy taken over with cheats on, and for despawning one in
        /// sight. False for the back key otherwise, in which case only an enemy made at a key may
        /// be removed.
        /// </summary>
        private bool removeAny;

        /// <summary>
        /// Shown while a removal waits. ContinueRemoving compares message with it, so that while it
        /// is already up only its time is extended and the panel isn't forced to rebuild.
        /// </summary>
        private const string Waiting = "Leaves when its animation ends";

        // Where the ghost goes back to after despawning an enemy it was looking at.
        private bool ghostBack;
        /// <summary>
        /// Saved by DespawnInSight before the take-over, and used once by BackToGhost; BackToGhost,
        /// ReturnToBody and SafeReturn clear ghostBack.
        /// </summary>
        private Vector3 ghostBackFeet;
        private float ghostBackYaw, ghostBackPitch;

        // What the body did this frame, read by the enemy behind it.
        private bool moving, sprinting, aiming;

        // Whether the ghost is outside, and when it was last checked.
        private bool outsideNow;
        /// <summary>
        /// While false, UpdateSide checks the side at once whatever sideTimer holds. EnterGhost
        /// clears it so the light and outsideNow are right from the first ghost frame.
        /// </summary>
        private bool sideKnown;
        /// <summary>
        /// Counts down to the next side check. Setting it to zero after a teleport makes the side
        /// be checked again on the next frame.
        /// </summary>
        private float sideTimer;

        /// <summary>
        /// Every DoorLock in the scene, found once on first use and kept for the round; it is set
        /// to null when the round ends so the next moon searches again.
        /// </summary>
        private DoorLock[] doors;
        /// <summary>
        /// The last frame on which keys count as off, one past the frame where typing or a menu was
        /// last seen. -1 means none yet.
        /// </summary>
        private int keysOffFrame = -1;
        /// <summary>
        /// Time.time when the driven enemy was first seen dead. -1 means it hasn't been, and
        /// BackToGhost and TakeOver reset it to that.
        /// </summary>
        private float deadSince = -1f;

        // The entrances of the moon, the one the ghost is near, and a nest made because
        // nothing on the moon has one for its enemy yet.
        private EntranceTeleport[] entrances;
        private EntranceTeleport nearEntrance;
        /// <summary>
        /// A nest that MakeNest spawned and put in the game's nest list. DropNest owns its removal
        /// and clears this field.
        /// </summary>
        private EnemyAINestSpawnObject madeNest;

        // Whether a nest was made for the enemy being spawned.
        private bool nestMade;

        // The player the ghost is entered at; null picks the default one.
        private PlayerControllerB target;

        // Whether the list keys found on this keyboard were logged yet.
        private bool saidSlots;

        // The current mode: body, ghost, enemy or desk.
        internal static Mode Mode { get; private set; }

        // Flipped by the cheat key.
        internal static bool Cheats { get; private set; }

        /// <summary>
        /// Creates the hidden GameObject that hosts the session. DontDestroyOnLoad keeps it alive
        /// through scene loads, so the keys work from the title screen through every round. Each
        /// call adds another Session, so it is meant to be called once.
        /// </summary>
        internal static void Begin()
        {
            var go = new GameObject("Control Company Reloaded");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            go.AddComponent<Session>();
        }

        private void Update()
        {
            // Runs every frame before anything else, even before the keys exist or when Tick would
            // return early.
            Hooks.Flush();

            if (!keysMade)
            {
                // The first frame, not the first round: the keys have to be readable from
                // the title screen, where nothing else of the mod runs.
                try
                {
                    Keys.Make();
                    keysMade = true;
                }
                catch (Exception e)
                {
                    Check.Problem(Part, "couldn't make the keys, the mod stays off: " + e);
                    enabled = false;
                    return;
                }

                Check.Ok(Part, "running; keys: ghost " + Keys.Ghost.Label
                    + ", back " + Keys.Back.Label + ", panel " + Keys.Panel.Label);
            }

            // These presses are logged before any mode or host check, so the log shows the key was
            // read even when Tick then refuses it.
            if (Keys.Ghost.Pressed)
            {
                Check.Ok("Keys", "saw the ghost key (" + Keys.Ghost.Label + ")");
            }
            if (Keys.Panel.Pressed)
            {
                Check.Ok("Keys", "saw the panel key (" + Keys.Panel.Label + ")");
            }

            // Possession.Settle comes before Tick, so the mode methods see the possession state
            // this frame has settled on.
            try
            {
                Possession.Settle();
                Tick();
                errors = 0;
            }
            catch (Exception e)
            {
                Check.Problem(Part, "Update: " + e);
                // The 31st failing frame in a row triggers SafeReturn. In body mode the count
                // keeps growing but nothing is forced, because there is nothing to return from.
                if (++errors > 30 && Mode != Mode.Body)
                {
                    errors = 0;
                    SafeReturn("too many errors");
                }
            }
        }

        // The second half of every frame, once the enemy's own updates have run: the
        // camera goes where the game just put it, then is handed back to the body.
        private void LateUpdate()
        {
            // In body mode, or without a living rig, the player's own camera is left to the game.
            if (Mode == Mode.Body || rig == null || !rig.Alive)
            {
                return;
            }
            try
            {
                View.KeepOnRig(rig, local);

                var took = Possession.Current;
                if (Mode == Mode.Enemy && took != null && took.Enemy != null)
                {
                    // moving, sprinting and aiming were set by EnemyFrame and MoveEnemy earlier in
                    // this frame; Tick clears them every frame, so they only hold this frame's
                    // input.
                    took.Follow(rig, moving, sprinting, aiming, Keys.FreeLook.Held);
                    // The camera follows the point the enemy's driver chooses, read after the
                    // enemy has moved this frame.
                    rig.PlaceCamera(took.Driver.CameraTarget(took.Enemy).position);
                }
                else if (Mode == Mode.Desk && CompanyDesk.Driven != null)
                {
                    rig.PlaceCamera(CompanyDesk.Pivot);
                }
                else
                {
                    // No target, as in ghost mode and while the enemy or desk is missing.
                    rig.PlaceCamera(null);
                }

                // Runs here as well as in Tick, so it also applies after the game's own behaviours
                // have run this frame.
                Voice.Away();
                Hearing.Apply(local);
            }
            catch (Exception e)
            {
                Check.Problem(Part, "LateUpdate: " + e);
            }
        }

        private void OnDestroy()
        {
            // Leaves the enemy, the desk and the ghost through SafeReturn, so a destroyed session
            // doesn't leave the player's view or body held by the mod.
            SafeReturn("the mod's object was destroyed");
        }

        private void Tick()
        {
            local = Game.Local;
            // Game.IsHost is only read when there is a local player.
            bool host = local != null && Game.IsHost;

            // Nothing runs outside a running round on the host's own lobby, but the keys
            // still have to answer there, or the panel says a key doesn't work that the
            // log says was pressed.
            if (!host || !Game.InRound)
            {
                // A ghost, an enemy or the desk is always let go of here, once a round ends, the
                // player leaves, or the player isn't the host.
                if (Mode != Mode.Body)
                {
                    ReturnToBody(local == null ? "left the game" : "the round is over");
                }
                // Runs only on the first frame after the round ends, because roundSeen is cleared
                // in the same step.
                if (roundSeen)
                {
                    roundSeen = false;
                    doors = null;
                    entrances = null;
                    nearEntrance = null;
                    Possession.ForgetRound();
                    EnemyVoice.Forget();
                    Check.Info(Part, "round over");
                }
                // Only a client that is really connected counts as being in someone else's lobby,
                // so the menus alone don't trigger the notice.
                if (local != null && !host && !saidNotHost
                    && NetworkManager.Singleton != null && NetworkManager.Singleton.IsConnectedClient)
                {
                    saidNotHost = true;
                    Check.Info(Part, "you joined someone else's lobby: enemy control only works for the host");
                }
                Roster.Clear();
                // KeysOff reads local, so the local != null test has to come first.
                if (local != null && !KeysOff() && Keys.Ghost.Pressed)
                {
                    // The reason on the panel: a host between rounds gets "Not on a moon yet",
                    // anyone else "Host only".
                    Say(host ? "Not on a moon yet" : "Host only");
                    Check.Info(Part, "ghost key refused: "
                        + (host ? "no round is running (" + Game.RoundState + ")" : "not the host"));
                }
                // With no round running, the panel holds only the title and the message, and it
                // disappears once the message runs out.
                if (local != null && message != null && Time.time < messageUntil)
                {
                    lines.Clear();
                    gapNext = 0f;
                    Line(Name, Panel.TitleSize);
                    Group(Panel.GroupGap);
                    Line(Panel.Warn(message), Panel.TextSize);
                    Panel.Show(lines);
                }
                else
                {
                    Panel.Hide();
                }
                return;
            }

            // First in-round frame: logged once per round with the moon's name.
            if (!roundSeen)
            {
                roundSeen = true;
                Check.Info(Part, "round on " + RoundManager.Instance.currentLevel.PlanetName
                    + ": ready (host), " + Keys.Ghost.Label + " is ghost mode");
            }

            // A rig that reports it isn't alive is dropped, so a new one is made the next time the
            // ghost is entered.
            if (rig != null && !rig.Alive)
            {
                rig = null;
            }

            // Away from the body without the camera rig there is nothing to look through.
            if (Mode != Mode.Body && rig == null)
            {
                ReturnToBody("the camera was lost");
                return;
            }

            // Read once per Tick and passed down, because KeysOff also moves keysOffFrame forward.
            bool keysOff = KeysOff();

            // Only EnemyFrame and MoveEnemy set these again; in other modes they stay false for
            // LateUpdate.
            moving = sprinting = aiming = false;

            // A dead body's end-the-round-early hold doesn't build up while the player
            // is away from it.
            if (Mode != Mode.Body && local.isPlayerDead && HUDManager.Instance != null)
            {
                // Resets every frame the timer the game builds up while a dead player holds the
                // end-round button.
                HUDManager.Instance.holdButtonToEndGameEarlyHoldTime = 0f;
            }

            // While chat is being typed the panel says so.
            if (Mode != Mode.Body && local.isTypingChat)
            {
                // Set again every frame while typing, so the "Chat" line disappears 0.3 s after
                // typing stops, instead of staying the usual four seconds.
                message = "Chat";
                messageUntil = Time.time + 0.3f;
            }

            if (!keysOff && Keys.Panel.Pressed)
            {
                Panel.Toggle();
            }

            // The cheat key: with cheats on, more enemies are listed and any enemy in
            // sight can be despawned.
            if (!keysOff && Keys.Cheat.Pressed)
            {
                Cheats = !Cheats;
                Say(Cheats ? "Cheats on" : "Cheats off");
                // The list changes with the cheat flag, so it is rebuilt now and paging starts at
                // its first page.
                Roster.Refresh(Cheats, outsideNow);
                page = 0;
                Check.Info(Part, "cheats " + (Cheats ? "on" : "off"));
            }

            // A mode method can change Mode, for example into the ghost or back to the body. The
            // checks below read Mode again after it returns.
            switch (Mode)
            {
                case Mode.Body:  BodyFrame(keysOff);  break;
                case Mode.Ghost: GhostFrame(keysOff); break;
                case Mode.Enemy: EnemyFrame(keysOff); break;
                case Mode.Desk:  DeskFrame(keysOff);  break;
            }
            if (Mode != Mode.Body)
            {
                AwayFrame(keysOff);
            }

            // Talking as the enemy; what it reports goes on the panel.
            string voice = EnemyVoice.Tick(local,
                Mode == Mode.Enemy ? Possession.Current : null, keysOff);
            if (voice != null)
            {
                Say(voice);
            }

            if (Mode != Mode.Body)
            {
                Voice.Away();
            }

            // Called every Tick, but it only rebuilds every 0.2 s or when panelTimer has been
            // reset.
            UpdatePanel();
        }

        /// <summary>
        /// Example: typing seen at frame 100 sets keysOffFrame to 101, so frame 101 still reports
        /// keys off even if typing has ended, and frame 102 is the first with keys back.
        /// </summary>
        private bool KeysOff()
        {
            // Typing in chat, in a terminal (when the setting says so) or in the quick menu:
            // the keys are the game's then, and for one frame after.
            bool held = local.isTypingChat
                || (Settings.KeysOffInTerminal.Value && local.inTerminalMenu)
                || (local.quickMenuManager != null && local.quickMenuManager.isMenuOpen);
            if (held)
            {
                keysOffFrame = Time.frameCount + 1;
            }
            return held || Time.frameCount <= keysOffFrame;
        }

        private void BodyFrame(bool keysOff)
        {
            if (keysOff)
            {
                return;
            }

            // Step through the living bodies to put the ghost at, while the ghost is off.
            if (Keys.NextTarget.Pressed) StepTarget(+1);
            if (Keys.PrevTarget.Pressed) StepTarget(-1);

            if (Keys.Ghost.Pressed)
            {
                EnterGhost();
                return;
            }
        }

        // What goes on while away from the body: hearing from the body, and walking it.
        private void AwayFrame(bool keysOff)
        {
            // Both toggles need BodyWalk.Can for this player; the panel's AwayRows uses the same
            // test.
            if (!keysOff && BodyWalk.Can(local))
            {
                if (Keys.HearBody.Pressed)
                {
                    Hearing.Toggle();
                }
                if (Keys.WalkBody.Pressed)
                {
                    BodyWalk.Toggle(local);
                }
            }
            // Called every frame away from the body, with keysOff passed through, so the body's
            // walking can follow the key state even while the other keys are off.
            BodyWalk.Turn(local, keysOff);
        }

        // The living, controlled players, in the game's own order.
        private List<PlayerControllerB> Targets()
        {
            // Order follows allPlayerScripts, so stepping through it visits players the same way
            // every time.
            var list = new List<PlayerControllerB>();
            foreach (var p in StartOfRound.Instance.allPlayerScripts)
            {
                if (p != null && p.isPlayerControlled && !p.isPlayerDead)
                {
                    list.Add(p);
                }
            }
            return list;
        }

        // The body the ghost is entered at: the picked one while it lives, this player's
        // own while they are alive, the spectated one while dead.
        private PlayerControllerB Target()
        {
            // A pick stays only while that player is still controlled and alive; otherwise it is
            // cleared and the defaults below apply.
            if (target != null && target.isPlayerControlled && !target.isPlayerDead)
            {
                return target;
            }
            target = null;

            if (!local.isPlayerDead)
            {
                return local;
            }

            // While dead, default to the body being spectated.
            var spec = local.spectatedPlayerScript;
            // While dead, the spectated player comes first, then the first living player. Null
            // only when nobody is alive.
            if (spec != null && spec.isPlayerControlled && !spec.isPlayerDead)
            {
                return spec;
            }
            var living = Targets();
            return living.Count > 0 ? living[0] : null;
        }

        // Step the picked body through the living ones, wrapping round; the panel follows.
        private void StepTarget(int step)
        {
            var living = Targets();
            if (living.Count == 0)
            {
                target = null;
                return;
            }
            // IndexOf returns -1 when Target is null or not in the list, and the first living
            // player is picked then.
            int i = living.IndexOf(Target());
            // Adding Count keeps the index from going negative. With 3 living players and i = 0, a
            // step of -1 gives (0 - 1 + 3) % 3 = 2; with i = 2 and a step of +1 it gives 6 % 3 =
            // 0.
            target = living[(i < 0 ? 0 : i + step + living.Count) % living.Count];
            panelTimer = 0f;
        }

        private void GhostFrame(bool keysOff)
        {
            // A spawn in flight is finished first; it may put the ghost in the enemy.
            if (!ReferenceEquals(spawning, null))
            {
                FinishSpawn();
            }
            // FinishSpawn may have taken over the new enemy, and then nothing else of the ghost
            // frame may run.
            if (Mode != Mode.Ghost)
            {
                return;
            }

            if (keysOff)
            {
                return;
            }

            if (Keys.Back.Pressed)
            {
                ReturnToBody(null);
                return;
            }

            rig.Look(local);
            // The ghost moves with the game's own move, sprint, jump and crouch actions, so it
            // uses whatever the player has bound to them.
            rig.MoveGhost(Move(), Keys.GameHeld("Sprint"),
                Keys.GamePressed("Jump"), Keys.GameHeld("Jump"), Keys.GameHeld("Crouch"));

            if (Keys.Light.Pressed)
            {
                rig.SetLight(!rig.LightOn);
            }

            // Another side, another list: back to its first page.
            if (UpdateSide())
            {
                page = 0;
            }

            // The pages, live: enemies come and go.
            Roster.Refresh(Cheats, outsideNow);
            // At least 1 per page, so the division below never divides by zero even when no list
            // keys were found.
            int perPage = Math.Max(1, Keys.Slots.Count);
            // Division that rounds up: 23 entries at 9 per page give (23 + 8) / 9 = 3 pages; an
            // empty list still counts as one page.
            int pages = Math.Max(1, (Roster.Entries.Count + perPage - 1) / perPage);

            // The mouse wheel pages them.
            float wheel = Mouse.current != null ? Mouse.current.scroll.ReadValue().y : 0f;
            if (wheel > 0.1f && pages > 1)
            {
                // Wheel up goes to the previous page, wrapping: on page 0 of 3 it gives (0 + 2) %
                // 3 = 2. The 0.1 dead zone ignores tiny scroll values.
                page = (page + pages - 1) % pages;
            }
            else if (wheel < -0.1f && pages > 1)
            {
                page = (page + 1) % pages;
            }
            // The list may have shrunk since the last frame, leaving the page past its end.
            if (page >= pages)
            {
                page = 0;
            }

            // The number row spawns while the roster is short enough for it; the list
            // keys spawn from the page that is showing.
            bool spawned = false;
            // The digits index the whole roster directly, not the page, and they only work while
            // the roster is no longer than Keys.SlotsBeforeDigits.
            if (Roster.Entries.Count <= Keys.SlotsBeforeDigits)
            {
                for (int i = 0; i < Keys.Digits.Count && !spawned; i++)
                {
                    if (!Keys.Digits[i].Pressed)
                    {
                        continue;
                    }
                    // A pressed digit with nothing on it still counts, so it also keeps a list key
                    // from spawning in the same frame.
                    spawned = true;
                    if (i < Roster.Entries.Count)
                    {
                        Spawn(Roster.Entries[i], Keys.Digits[i].Label);
                    }
                    else
                    {
                        Check.Info(Part, "key " + Keys.Digits[i].Label + ": nothing on it ("
                            + Roster.Entries.Count + " enemies listed)");
                    }
                }
            }

            for (int i = 0; i < Keys.Slots.Count && !spawned; i++)
            {
                if (!Keys.Slots[i].Pressed)
                {
                    continue;
                }
                spawned = true;
                // The page is offset into the roster: with 9 keys per page, the third key (i = 2)
                // on page 1 spawns entry 11.
                int n = page * perPage + i;
                if (n < Roster.Entries.Count)
                {
                    Spawn(Roster.Entries[n], Keys.Slots[i].Label);
                }
                else
                {
                    Check.Info(Part, "key " + Keys.Slots[i].Label + ": nothing on it ("
                        + Roster.Entries.Count + " enemies listed)");
                }
            }

            // What's in the crosshair, and the entrance within reach, ten times a second.
            aimTimer -= Time.deltaTime;
            if (aimTimer <= 0f)
            {
                // Ten checks a second, because the sphere cast and the entrance search run over
                // the whole scene.
                aimTimer = 0.1f;
                Aim();
                nearEntrance = EntranceNear(rig.Feet, 3f);
            }

            // Through an entrance when one is near, otherwise open the doors about.
            if (Keys.GamePressed("Interact"))
            {
                // An entrance in reach is used instead of opening doors, and the frame ends
                // because the ghost has moved.
                if (nearEntrance != null)
                {
                    GhostThroughDoor(nearEntrance);
                    return;
                }
                OpenDoors(null, 3f);
            }

            // No take-over while a spawn is in flight; that one is taken over by FinishSpawn.
            if (Keys.TakeOver.Pressed && ReferenceEquals(spawning, null))
            {
                if (looking != null && lookingNote == null)
                {
                    TakeOver(looking, false);
                    // TakeOver can fail and leave the ghost as it was. Only when the mode actually
                    // changed is the rest of the ghost frame skipped.
                    if (Mode != Mode.Ghost)
                    {
                        return;
                    }
                }
                else if (looking != null)
                {
                    Say(lookingNote);
                }
            }

            // With cheats on, the one in the crosshair can be despawned.
            if (Cheats && Keys.SetFree.Pressed && ReferenceEquals(spawning, null) && looking != null)
            {
                if (lookingNote != null)
                {
                    Say(lookingNote);
                }
                else
                {
                    // On success the mode is now Enemy, with a removal under way.
                    DespawnInSight(looking);
                    if (Mode != Mode.Ghost)
                    {
                        return;
                    }
                }
            }

            if (Keys.NextPlayer.Pressed)
            {
                GoToNextPlayer();
            }

            if (Cheats && Keys.Teleport.Pressed)
            {
                // To the main entrance on the other side.
                GhostThroughEntrance();
                // The frame ends here because the ghost was moved. Unlike going through a door,
                // this doesn't need an entrance in reach.
                return;
            }
        }

        private void EnemyFrame(bool keysOff)
        {
            var took = Possession.Current;
            if (took == null || took.Enemy == null)
            {
                // A possession whose enemy object is gone is removed at once before returning to
                // the ghost.
                ForgetDead();
                BackToGhost("the enemy is gone");
                return;
            }

            // A removal under way is carried on until it ends.
            if (removing)
            {
                // ContinueRemoving may finish the removal and go back to the ghost, in which case
                // this enemy frame stops.
                ContinueRemoving();
                if (Mode != Mode.Enemy)
                {
                    return;
                }
            }

            var enemy = took.Enemy;
            var driver = took.Driver;

            if (!took.Alive)
            {
                if (deadSince < 0f)
                {
                    deadSince = Time.time;
                }
                // After a short wait, or at once on the back key: back to the ghost.
                if (Time.time - deadSince > 3f || (!keysOff && Keys.Back.Pressed))
                {
                    ForgetDead();
                    BackToGhost(null);
                }
                return;
            }

            if (keysOff)
            {
                // The keys are the game's for now: the enemy lets go of its buttons and
                // stands still.
                if (!took.OnAI)
                {
                    ReleaseButtons(took);
                    // A zero move still goes through MoveEnemy, so the rig is stopped and not left
                    // coasting on the last input.
                    MoveEnemy(took, driver, enemy, Vector2.zero, false, false, false);
                }
                return;
            }

            if (Keys.Back.Pressed && !removing)
            {
                // The back key removes the enemy: removeAny is false, so ContinueRemoving lets
                // TryRemove remove it only if it was made at a key.
                StartRemoving(false);
                return;
            }

            if (Keys.SetFree.Pressed && !removing)
            {
                if (took.Spawned)
                {
                    // One made at a key is set free, not despawned.
                    ReleaseButtons(took);
                    // SetFree returns null on success or a reason to show. On a refusal the enemy
                    // stays driven and this frame goes on.
                    string refused = took.SetFree();
                    if (refused != null)
                    {
                        Say(refused);
                    }
                    else
                    {
                        BackToGhost(null);
                        Say("Set free");
                        return;
                    }
                }
                else if (Cheats)
                {
                    // With cheats on, any enemy taken over can be despawned.
                    StartRemoving(true);
                    return;
                }
            }

            // The AI key toggles. Taking back makes the rig the enemy's again; giving it to the AI
            // lets go of held buttons first, so no Down is left without its Up.
            if (Keys.Ai.Pressed)
            {
                if (took.OnAI)
                {
                    took.TakeBack();
                    rig.BecomeEnemy(driver, enemy);
                }
                else
                {
                    ReleaseButtons(took);
                    took.GiveToAI();
                }
            }

            if (Keys.Light.Pressed)
            {
                rig.SetLight(!rig.LightOn);
            }

            // The change flag isn't needed here; the call keeps outsideNow and the light in step
            // with where the enemy is.
            UpdateSide();

            rig.Look(local);
            // Driver.Look and Driver.LookFrom are set before the button calls below, so drivers
            // read this frame's aim.
            Driver.Look = rig.Forward;
            Driver.LookFrom = rig.Eye;

            // Under AI control, only the toggles above and the looking work; buttons and movement
            // are left to the AI.
            if (took.OnAI)
            {
                return;
            }

            if (Keys.Primary.Pressed)
            {
                primaryHeld = true;
                Safe(driver, "primary", () => driver.PrimaryDown(enemy));
            }
            // An Up is sent only when this code sent the matching Down, so a release after a
            // key-off or a mode change sends nothing.
            if (Keys.Primary.Released && primaryHeld)
            {
                primaryHeld = false;
                Safe(driver, "primary", () => driver.PrimaryUp(enemy));
            }

            if (Keys.Secondary.Pressed)
            {
                secondaryHeld = true;
                Safe(driver, "secondary", () => driver.SecondaryDown(enemy));
            }
            if (Keys.Secondary.Released && secondaryHeld)
            {
                secondaryHeld = false;
                Safe(driver, "secondary", () => driver.SecondaryUp(enemy));
            }

            // A door in reach is opened first; the driver's own interact runs only when no door
            // was opened.
            if (Keys.GamePressed("Interact") && !OpenDoors(enemy, 3f))
            {
                Safe(driver, "interact", () => driver.Interact(enemy));
            }

            if (Keys.GamePressed("Crouch"))
            {
                Safe(driver, "crouch", () => driver.Crouch(enemy));
            }

            sprinting = Keys.GameHeld("Sprint");
            // Passed to Follow in LateUpdate. Aiming means either button is held.
            aiming = primaryHeld || secondaryHeld;
            MoveEnemy(took, driver, enemy, Move(),
                Keys.GamePressed("Jump"), Keys.GameHeld("Jump"), Keys.GameHeld("Crouch"));
        }

        private void DeskFrame(bool keysOff)
        {
            // The desk is let go of with no message, and the ghost reports that it is gone.
            if (CompanyDesk.Driven == null)
            {
                CompanyDesk.Release(null);
                BackToGhost("the desk is gone");
                return;
            }

            // Called every desk frame, before the key-off test, so the desk is kept even while the
            // keys belong to the game.
            CompanyDesk.Hold();

            if (keysOff)
            {
                return;
            }

            if (Keys.Back.Pressed)
            {
                // The back key's label goes to Release, where ReturnToBody passes a reason
                // instead.
                CompanyDesk.Release(Keys.Back.Label);
                BackToGhost(null);
                return;
            }

            if (Keys.Ai.Pressed)
            {
                // Flips between the desk acting on its own and being driven. While it is on its
                // own, the action keys below are skipped.
                CompanyDesk.SetTemper(!CompanyDesk.OnTemper);
            }

            if (Keys.Light.Pressed)
            {
                rig.SetLight(!rig.LightOn);
            }

            rig.Look(local);
            if (CompanyDesk.OnTemper)
            {
                return;
            }

            // The desk's own actions.
            if (Keys.Primary.Pressed)
            {
                CompanyDesk.Attack();
            }
            if (Keys.Secondary.Pressed)
            {
                CompanyDesk.Growl();
            }
            if (Keys.GamePressed("Interact"))
            {
                CompanyDesk.Hatch();
            }
            if (Keys.GamePressed("Crouch"))
            {
                CompanyDesk.TakeScrap();
            }
        }

        // The spawn key of the desk: take over the one on the moon, with the camera
        // facing it from where the ghost stands.
        private void TakeDesk(Entry entry, string key)
        {
            var desk = CompanyDesk.Find();
            if (desk == null)
            {
                Refuse(key, entry.Name, "not on this moon");
                return;
            }
            try
            {
                CompanyDesk.Take(desk);
            }
            catch (Exception e)
            {
                Check.Problem("Company desk", "taking the desk: " + e);
                CompanyDesk.Release(null);
                Say("Couldn't take control (see the log)");
                return;
            }

            // The camera faces the desk's pivot from the ghost's place. Only the flat direction
            // counts, and within 0.5 m (0.25 squared) the ghost's own yaw is kept. Example: a
            // pivot 0.4 m away gives 0.16, which is below 0.25, so the yaw stays.
            var pivot = CompanyDesk.Pivot;
            var away = pivot - rig.Feet;
            away.y = 0f;
            float yaw = away.sqrMagnitude > 0.25f ? Quaternion.LookRotation(away).eulerAngles.y : rig.Yaw;
            // A fixed camera at that yaw; the look input still turns it in DeskFrame through
            // rig.Look.
            rig.BecomeFixed(yaw, CompanyDesk.CamHeight, CompanyDesk.CamDistance);
            Mode = Mode.Desk;

            // Buttons aren't carried over, and the ghost's crosshair and entrance are cleared for
            // when it comes back.
            primaryHeld = secondaryHeld = false;
            looking = null;
            lookingNote = null;
            nearEntrance = null;

            Check.Info(Part, "key " + key + ": took " + entry.Name);
        }

        // Moves the driven enemy: dashing, flying or walking, and opens a door it runs into.
        private void MoveEnemy(Possession p, Driver d, EnemyAI e, Vector2 move,
            bool jumpPressed, bool jumpHeld, bool crouchHeld)
        {
            Vector3 direction = Vector3.zero;
            float cost = 0f;
            bool dashing = false;
            // Dash and Flies are each guarded, so a driver that throws in one still moves by the
            // other rules. A failed Dash counts as no dash, a failed Flies as walking.
            try
            {
                dashing = d.Dash(e, out direction, out cost);
            }
            catch (Exception ex)
            {
                Check.Problem(d.Part, "Dash: " + ex.Message);
            }

            bool flying = false;
            try
            {
                flying = d.Flies(e);
            }
            catch (Exception ex)
            {
                Check.Problem(d.Part, "Flies: " + ex.Message);
            }

            // Dashing happens only while the possession allows movement; otherwise the enemy flies
            // or walks, and MayMove is passed on so the rig can hold it still.
            if (dashing && p.MayMove)
            {
                moving = rig.Dash(direction, cost);
            }
            else if (flying)
            {
                moving = rig.FlyEnemy(move, p.SpeedNow(sprinting), jumpHeld, crouchHeld,
                    p.MayMove, p.AccelNow());
            }
            else
            {
                moving = rig.WalkEnemy(move, p.SpeedNow(sprinting), jumpPressed, d.CanJump, d.JumpSpeed,
                    p.MayMove, p.AccelNow());
            }

            // TakeDoorHit hands over the door the rig ran into while moving. It is opened only
            // while the enemy may move.
            var hit = rig.TakeDoorHit();
            if (hit != null && p.MayMove)
            {
                Open(hit, e);
            }
        }

        // Whether the ghost is outside, checked twice a second; true when that changed.
        // The light is on inside and off outside.
        private bool UpdateSide()
        {
            sideTimer -= Time.deltaTime;
            // Checked at most every half second while the side is known.
            if (sideKnown && sideTimer > 0f)
            {
                return false;
            }
            sideTimer = 0.5f;

            bool outside = Game.IsOutside(rig.Feet);
            // The side only counts as changed when it differs from the last known one; the first
            // check after sideKnown is cleared always counts.
            if (sideKnown && outside == outsideNow)
            {
                return false;
            }

            sideKnown = true;
            outsideNow = outside;
            // Inside the light comes on, outside it goes off, on every change. The light key can
            // still override it until the next change.
            rig.SetLight(!outside);
            Check.Info(Part, "now " + (outside ? "outside" : "inside"));
            return true;
        }

        // Open one door the way an enemy opens it: the door animates and the server is
        // asked to open it.
        private bool Open(DoorLock door, EnemyAI e)
        {
            // Opened, locked or missing doors are left alone and count as not opened.
            if (door == null || door.isDoorOpened || door.isLocked)
            {
                return false;
            }

            var animated = door.GetComponent<AnimatedObjectTrigger>();
            if (animated != null)
            {
                // The ghost passes a null enemy, which turns off the secondary-audio choice;
                // otherwise the enemy's own setting is used.
                animated.TriggerAnimationNonPlayer(e != null && e.useSecondaryAudiosOnAnimatedObjects, true, false);
            }
            // The door is opened through the server's RPC, the way an enemy opens one, so every
            // player sees it open.
            door.OpenDoorAsEnemyServerRpc();
            Check.Ok(Part, e != null ? "opened a door as an enemy" : "opened a door as a ghost");
            return true;
        }

        // Open every closed, unlocked door within reach of the enemy, or of the ghost
        // when there is none; true when one was opened.
        private bool OpenDoors(EnemyAI e, float reach)
        {
            bool any = false;
            Vector3 at = e != null ? e.transform.position : rig.Feet;
            // Found once per round; set to null when the round ends.
            if (doors == null)
            {
                doors = UnityEngine.Object.FindObjectsOfType<DoorLock>();
            }
            foreach (var door in doors)
            {
                // Squared distances avoid a square root. A reach of 3 m compares against 9. Open
                // also skips opened and locked doors.
                if (door != null && (door.transform.position - at).sqrMagnitude < reach * reach
                    && Open(door, e))
                {
                    any = true;
                }
            }
            return any;
        }

        // Let go of the button keys that are held.
        private void ReleaseButtons(Possession p)
        {
            if (primaryHeld)
            {
                primaryHeld = false;
                // Sends the Up only for a button this code has a Down for, then clears the flag,
                // so a second call does nothing.
                Safe(p.Driver, "primary", () => p.Driver.PrimaryUp(p.Enemy));
            }
            if (secondaryHeld)
            {
                secondaryHeld = false;
                Safe(p.Driver, "secondary", () => p.Driver.SecondaryUp(p.Enemy));
            }
        }

        /// <summary>
        /// Runs one driver call and logs its exception under the driver's type name instead of
        /// letting it stop the frame.
        /// </summary>
        private static void Safe(Driver d, string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Check.Problem(d.GetType().Name, what + ": " + e);
            }
        }

        // The game's own move action, at most full length.
        private static Vector2 Move()
        {
            var a = Keys.Game("Move");
            // ClampMagnitude keeps diagonal stick or key input from being longer than 1; with no
            // Move action the input is zero.
            return a != null ? Vector2.ClampMagnitude(a.ReadValue<Vector2>(), 1f) : Vector2.zero;
        }

        // --- ghost mode --------------------------------------------------------

        private void EnterGhost()
        {
            // The ghost can't be entered during the vehicle animation; the key is refused on the
            // panel.
            if (local.inVehicleAnimation)
            {
                Say("Get out of the vehicle first");
                return;
            }

            if (rig == null)
            {
                // The rig is made once and reused for later ghost entries while it stays alive.
                rig = Rig.Make(local);
            }
            if (!saidSlots)
            {
                saidSlots = true;
                Check.Info("Keys", "list keys found on this keyboard: " + Keys.SlotsFound());
            }

            // The ghost takes the player's own eye height and body size while the player
            // stands alive.
            if (!local.isPlayerDead && !local.isCrouching
                && local.gameplayCamera != null && local.thisController != null)
            {
                float eye = local.gameplayCamera.transform.position.y - local.transform.position.y;
                rig.SizeGhost(eye, local.thisController.height, local.thisController.radius);
                Check.Ok(Part, "ghost sized like the player: eye " + eye.ToString("0.00")
                    + " m, body " + local.thisController.height.ToString("0.00") + " m");
            }

            var camera = StartOfRound.Instance.activeCamera != null
                ? StartOfRound.Instance.activeCamera : local.gameplayCamera;

            // Enter at whichever body the panel is already on, or under the camera.
            var entered = Target();
            // At a body, just behind it; with no living body at all, 2.3 m below the active
            // camera.
            Vector3 where = entered != null
                ? Behind(entered.transform)
                : camera.transform.position - Vector3.up * 2.3f;
            rig.BecomeGhost(where,
                entered != null ? entered.transform.eulerAngles.y : camera.transform.eulerAngles.y, 0f);
            // sideKnown is cleared, so UpdateSide checks at once and sets outsideNow and the light
            // before the roster is built.
            sideKnown = false;
            UpdateSide();
            // Zero makes the first ghost frame run the crosshair and entrance check.
            aimTimer = 0f;
            looking = null;
            lookingNote = null;
            nearEntrance = null;

            Mode = Mode.Ghost;

            // The body is left behind and the view moves to the rig.
            BodyLock.Leave(local);
            View.ToRig(rig, local);

            hidHud = false;
            // The HUD is hidden only when it was showing and the player is alive; hidHud records
            // that this code did it.
            if (!local.isPlayerDead && HUDManager.Instance != null && !HUDManager.Instance.hudHidden)
            {
                HUDManager.Instance.HideHUD(true);
                hidHud = true;
            }

            // The list is built at once for the side just found, starting at its first page.
            Roster.Refresh(Cheats, outsideNow);
            page = 0;
            Check.Info(Part, "ghost mode (body " + (local.isPlayerDead ? "dead" : "alive")
                + ", " + (outsideNow ? "outside" : "inside")
                + (entered != null && entered != local ? ", at " + entered.playerUsername : "") + ")");
        }

        private void ReturnToBody(string why)
        {
            // Back in the body: the desk is let go of.
            CompanyDesk.Release(why ?? "back in the body");

            if (Possession.Current != null)
            {
                Possession.Drop();
            }
            // A spawn still in flight is cancelled, which also takes back any nest made for it.
            CancelSpawn();
            removing = false;
            ghostBack = false;
            primaryHeld = secondaryHeld = false;

            View.ToPlayer(rig, local);

            // The hearing and the body walk end where the player's own controls come back.
            Hearing.Restore();
            // Hearing and the body walk are restored before BodyLock.Return gives the player their
            // own controls back.
            BodyWalk.Stop(local);

            BodyLock.Return(local);
            Voice.Back();
            if (rig != null)
            {
                rig.SetLight(false);
            }
            // The HUD comes back only when this session hid it and the player is alive.
            if (hidHud && local != null && !local.isPlayerDead && HUDManager.Instance != null)
            {
                HUDManager.Instance.HideHUD(false);
            }
            hidHud = false;

            Mode = Mode.Body;
            // Without a reason, the back key's label is logged as the cause.
            Check.Info(Part, "back in the body" + (why != null ? ": " + why : " (" + Keys.Back.Label + ")"));
        }

        private void SafeReturn(string why)
        {
            // If the normal return throws, the fallback below clears the state directly. Each
            // cleanup step there is tried on its own, so one failure doesn't skip the rest.
            try
            {
                if (Mode != Mode.Body)
                {
                    ReturnToBody(why);
                }
            }
            catch (Exception e)
            {
                Check.Problem(Part, "returning to the body: " + e.Message);
                try { CompanyDesk.Release(why); } catch (Exception) { }
                try { Hearing.Restore(); } catch (Exception) { }
                Possession.Drop();
                try { CancelSpawn(); } catch (Exception) { }
                // Cleared even if CancelSpawn threw, so GhostFrame doesn't go on finishing a spawn
                // after this.
                spawning = null;
                Mode = Mode.Body;
                // BodyLock.Away is set to false directly, since the normal BodyLock.Return path
                // threw.
                BodyLock.Away = false;
            }
        }

        // Back to the ghost: where it stood before despawning an enemy in sight, or
        // otherwise where the enemy's body was.
        private void BackToGhost(string why)
        {
            primaryHeld = secondaryHeld = false;
            removing = false;
            deadSince = -1f;
            if (ghostBack)
            {
                // 0.1 m above the saved feet, the same lift every BecomeGhost call in this class
                // adds.
                rig.BecomeGhost(ghostBackFeet + Vector3.up * 0.1f, ghostBackYaw, ghostBackPitch);
            }
            else
            {
                // Without a saved place, the ghost starts where the rig stood as the enemy, facing
                // the same way, with the pitch level.
                rig.BecomeGhost(rig.Feet + Vector3.up * 0.1f, rig.Yaw, 0f);
            }
            ghostBack = false;
            Mode = Mode.Ghost;
            aimTimer = 0f;
            looking = null;
            lookingNote = null;
            nearEntrance = null;

            if (why != null)
            {
                // The first letter is capitalized for the panel, so a reason given here must not
                // be empty.
                Say(why[0].ToString().ToUpperInvariant() + why.Substring(1));
            }
        }

        // The enemy that's gone or dead is removed at once.
        private void ForgetDead()
        {
            if (Possession.Current != null)
            {
                string refused;
                // Forced, because the enemy is already dead or gone. The second argument, as in
                // ContinueRemoving, allows removal only for an enemy made at a key.
                Possession.Current.TryRemove(true, Possession.Current.Spawned, out refused);
            }
        }

        // Despawn an enemy in the crosshair: the ghost's place is remembered, the enemy
        // is taken over and its removal started; the ghost comes back to that place.
        private void DespawnInSight(EnemyAI e)
        {
            // A refusal is checked before the ghost's place is saved or the enemy is taken over,
            // so a refused despawn changes nothing.
            var refused = Drivers.For(e).RefuseRemove(e);
            if (refused != null)
            {
                Say(refused);
                return;
            }

            Vector3 feet = rig.Feet;
            float yaw = rig.Yaw, pitch = rig.Pitch;
            // If TakeOver fails, ghostBack stays false and no removal starts.
            if (!TakeOver(e, false))
            {
                return;
            }
            ghostBack = true;
            ghostBackFeet = feet;
            ghostBackYaw = yaw;
            ghostBackPitch = pitch;

            // removeAny is true, so an enemy that wasn't spawned at a key may be removed too.
            StartRemoving(true);
        }

        // Take the enemy over; returns false (with an excuse shown) when it can't be done.
        private bool TakeOver(EnemyAI enemy, bool spawned)
        {
            // Only one enemy is driven at a time; a second take-over is refused before anything
            // changes.
            if (Possession.Current != null)
            {
                Say("Already controlling one");
                return false;
            }
            // Possession.Ready being false means enemy control couldn't start, and the panel
            // points to the log.
            if (!Possession.Ready)
            {
                Say("Enemy control failed to start (see the log)");
                return false;
            }

            try
            {
                var p = Possession.Take(enemy, Roster.NameOf(enemy), spawned);
                rig.BecomeEnemy(p.Driver, enemy);
            }
            catch (Exception e)
            {
                Check.Problem(Part, "taking control of " + enemy.GetType().Name + ": " + e);
                // After a failed take-over, whatever Possession.Take started is undone, and the
                // rig is put back as a ghost. That step is tried on its own so the refusal still
                // shows.
                Possession.Abandon();
                try { rig.BecomeGhost(rig.Feet + Vector3.up * 0.1f, rig.Yaw, 0f); }
                catch (Exception) { }
                Say("Couldn't take control (see the log)");
                return false;
            }
            // Applies the current light state again to the rig as it now is.
            rig.SetLight(rig.LightOn);

            Mode = Mode.Enemy;
            deadSince = -1f;
            removing = false;
            primaryHeld = secondaryHeld = false;
            // The result is thrown away: any door hit recorded from the ghost's movement is
            // cleared, so the enemy doesn't open it on its first frame.
            rig.TakeDoorHit();
            return true;
        }

        // The panel's line for a key that did nothing, naming what the key was for.
        private void Refuse(string key, string name, string why)
        {
            // The panel gets the enemy and the reason; the log also gets the key.
            Say(name + ": " + why);
            Check.Info(Part, "key " + key + " (" + name + ") refused: " + why);
        }

        // Spawn the listed enemy at the ghost's feet, on the nearest walkable ground; an
        // outside enemy that needs a nest either uses one the moon has or gets one made
        // for it.  It is taken over once it has started (FinishSpawn).
        private void Spawn(Entry entry, string key)
        {
            // One spawn at a time: a new one waits until FinishSpawn or CancelSpawn has cleared
            // spawning.
            if (spawning != null)
            {
                Refuse(key, entry.Name, "still spawning the last one");
                return;
            }

            // The desk is taken over, not spawned.
            if (entry.Desk)
            {
                TakeDesk(entry, key);
                return;
            }

            if (!Possession.Ready)
            {
                Refuse(key, entry.Name, "enemy control failed to start (see the log)");
                return;
            }

            // The check for whether it can spawn at all comes first; the check for now runs only
            // if that one passes.
            string refusal = Drivers.WhyNotSpawn(entry.Type) ?? Drivers.WhyNotSpawnNow(entry.Type);
            if (refusal != null)
            {
                Refuse(key, entry.Name, refusal);
                return;
            }

            RoundManager rm = RoundManager.Instance;
            // Walkable ground close by, or further out when there is none.
            Vector3 pos = rm.GetNavMeshPosition(rig.Feet, default(NavMeshHit), 5f, -1);
            if (!rm.GotNavMeshPositionResult)
            {
                pos = rm.GetNavMeshPosition(rig.Feet, default(NavMeshHit), 25f, -1);
                if (!rm.GotNavMeshPositionResult)
                {
                    Refuse(key, entry.Name, "no ground an enemy can walk on near here");
                    return;
                }
            }

            EnemyType type = entry.Type;
            nestMade = false;
            // An outside type that needs a nest is handled two ways. One with the
            // minimum-threshold rule needs a nest the moon already has. Any other gets one made at
            // the spawn point, facing the ghost's way.
            if (type.isOutsideEnemy && type.requireNestObjectsToSpawn && type.nestSpawnPrefab != null)
            {
                if (type.useMinEnemyThresholdForNest)
                {
                    if (!HasNest(type))
                    {
                        Refuse(key, entry.Name, "no nest on this moon");
                        return;
                    }
                }
                else
                {
                    if (!MakeNest(type, pos, rig.Yaw))
                    {
                        Refuse(key, entry.Name, "its nest couldn't be made (see the log)");
                        return;
                    }
                    nestMade = true;
                }
            }

            NetworkObjectReference spawned;
            try
            {
                spawned = rm.SpawnEnemyGameObject(pos, rig.Yaw, 0, type);
            }
            catch (Exception e)
            {
                // Any nest made for this spawn is taken back when the spawn fails.
                DropNest();
                Check.Problem(Part, "spawning " + entry.Name + ": " + e.Message);
                Refuse(key, entry.Name, "the game didn't spawn it");
                return;
            }

            NetworkObject no;
            if (!spawned.TryGet(out no) || no == null)
            {
                DropNest();
                Refuse(key, entry.Name, "the game didn't spawn it");
                return;
            }

            var made = no.GetComponentInChildren<EnemyAI>();
            if (made != null)
            {
                // Not counted against the moon's enemy power.
                made.removedPowerLevel = true;
            }
            Possession.Made(made);
            // Possession is told about the enemy both through Made and as the one arriving, before
            // FinishSpawn takes it over; FinishSpawn and CancelSpawn clear Arriving.
            Possession.Arriving = made;
            spawning = no;
            spawnFrame = Time.frameCount;
            spawnStarted = Time.time;
            // The side is judged from the spawn point, not the ghost's feet, since the point may
            // be up to 25 m away.
            spawnOutside = Game.IsOutside(pos);

            Check.Info(Part, "key " + key + ": spawned " + entry.Name + " (" + (spawnOutside ? "outside" : "inside") + ")");
        }

        private static bool HasNest(EnemyType type)
        {
            // Any nest of exactly this enemy type on the moon counts.
            foreach (var nest in RoundManager.Instance.enemyNestSpawnObjects)
            {
                if (nest != null && nest.enemyType == type)
                {
                    return true;
                }
            }
            return false;
        }

        // One nest of the type, where the enemy is spawned, spawned on the network and put
        // first in the game's list of nests, whose order is then synced to everyone.
        private bool MakeNest(EnemyType type, Vector3 pos, float yaw)
        {
            var rm = RoundManager.Instance;
            GameObject instance = null;
            try
            {
                instance = UnityEngine.Object.Instantiate(type.nestSpawnPrefab,
                    pos, Quaternion.Euler(0f, yaw, 0f));
                var nest = instance.GetComponent<EnemyAINestSpawnObject>();
                var networked = instance.GetComponent<NetworkObject>();
                // The made object has to carry a nest script for this type and a network object;
                // anything else is destroyed and refused.
                if (nest == null || networked == null || nest.enemyType != type)
                {
                    Check.Problem(Part, "the nest of " + type.enemyName
                        + " isn't what the game's nest rule needs (nest script "
                        + (nest != null) + ", network object " + (networked != null) + ")");
                    UnityEngine.Object.Destroy(instance);
                    return false;
                }

                // Spawned on the network before it goes into the list, so the order sent below can
                // refer to its network object.
                networked.Spawn(true);
                // Put first, so the game's nest order puts the ghost's spot ahead of the moon's
                // own nests.
                rm.enemyNestSpawnObjects.Insert(0, nest);
                madeNest = nest;

                var order = new List<NetworkObjectReference>();
                foreach (var n in rm.enemyNestSpawnObjects)
                {
                    var o = n != null ? n.GetComponent<NetworkObject>() : null;
                    if (o != null)
                    {
                        order.Add(o);
                    }
                }
                // The whole order, with the new nest first, is sent through the server RPC so
                // every player has the same list. Entries without a network object are left out.
                rm.SyncNestSpawnObjectsOrderServerRpc(order.ToArray());
                return true;
            }
            catch (Exception e)
            {
                Check.Problem(Part, "making a nest for " + type.enemyName + ": " + e.Message);
                // Destroyed here only if it wasn't registered yet; once madeNest is set, DropNest
                // takes it out of the list and despawns it.
                if (madeNest == null && instance != null)
                {
                    UnityEngine.Object.Destroy(instance);
                }
                DropNest();
                return false;
            }
        }

        // Take back a nest made for an enemy, so the list is not left with a nest nothing
        // will ever use.
        private void DropNest()
        {
            // The field is cleared before any work, so later calls return at once even if this one
            // throws.
            var made = madeNest;
            madeNest = null;
            if (made == null)
            {
                return;
            }
            try
            {
                if (RoundManager.Instance != null)
                {
                    RoundManager.Instance.enemyNestSpawnObjects.Remove(made);
                }
                var networked = made.GetComponent<NetworkObject>();
                // A nest spawned on the network is despawned and destroyed through Netcode;
                // otherwise the object is just destroyed.
                if (networked != null && networked.IsSpawned)
                {
                    networked.Despawn(true);
                }
                else
                {
                    UnityEngine.Object.Destroy(made.gameObject);
                }
            }
            catch (Exception e)
            {
                Check.Problem(Part, "removing an unused nest: " + e.Message);
            }
        }

        // Once the enemy the ghost spawned has started, it is taken over.
        private void FinishSpawn()
        {
            if (ReferenceEquals(spawning, null))
            {
                return;
            }
            // Unity's == is true for a destroyed object, so this is a spawn whose object went away
            // before it started.
            if (spawning == null)
            {
                Check.Info(Part, "the enemy that was spawning is gone again");
                CancelSpawn();
                Say("It didn't spawn properly");
                return;
            }

            var enemy = spawning.GetComponent<EnemyAI>();
            if (enemy == null)
            {
                enemy = spawning.GetComponentInChildren<EnemyAI>();
            }
            // No enemy script, or not started after four seconds: given up on.
            if (enemy == null || Time.time - spawnStarted > 4f)
            {
                Check.Problem(Part, "a spawned enemy never started (" + (enemy == null
                    ? "no enemy script"
                    : enemy.GetType().Name + ", agent " + (enemy.agent != null)) + ")");
                CancelSpawn();
                Say("It didn't spawn properly");
                return;
            }
            // Waits for its agent, and two frames after the spawn.
            if (enemy.agent == null || Time.frameCount < spawnFrame + 2)
            {
                return;
            }

            spawning = null;
            Possession.Made(enemy);
            if (madeNest != null)
            {
                Check.Problem(Part, enemy.GetType().Name + " started without using the nest made for it");
            }
            else if (nestMade && !enemy.isEnemyDead)
            {
                Check.Ok(Part, "an enemy that needs a nest started at the one made for it, where the ghost stood");
            }
            nestMade = false;
            // The nest made for this spawn goes once the enemy has started.
            DropNest();

            if (enemy.isEnemyDead)
            {
                Possession.Arriving = null;
                Say("It died as it spawned");
                Check.Info(Part, enemy.GetType().Name + " was dead as soon as it spawned; removed");
                // An enemy dead on arrival is despawned, and the ghost stays as it is.
                Possession.Despawn(enemy);
                return;
            }

            // On the side it was spawned on.
            if (enemy.isOutside != spawnOutside)
            {
                // Puts the enemy on the side of its spawn point when it reports the other one.
                enemy.SetEnemyOutside(spawnOutside);
            }

            bool ok = TakeOver(enemy, true);
            // Cleared after TakeOver, so Possession still sees the arriving enemy during the
            // take-over.
            Possession.Arriving = null;
            if (!ok)
            {
                // A failed take-over despawns the new enemy, unless it did end up as the driven
                // one.
                if (Possession.Current == null || Possession.Current.Enemy != enemy)
                {
                    Possession.Despawn(enemy);
                }
            }
        }

        // A half-made spawn is put away: its nest goes, and the enemy is despawned.
        private void CancelSpawn()
        {
            var made = spawning;
            spawning = null;
            // Arriving is cleared and the nest taken back even when there is no object left to
            // despawn.
            Possession.Arriving = null;
            DropNest();

            // Unity's == is also true for a destroyed object, so in that case there is nothing to
            // despawn.
            if (made == null)
            {
                return;
            }

            Check.Info(Part, "an enemy that was still spawning is removed again");
            try
            {
                var enemy = made.GetComponentInChildren<EnemyAI>();
                if (enemy != null)
                {
                    // The enemy is despawned through Possession when it has an enemy script;
                    // otherwise its network object is despawned directly if it is still spawned.
                    Possession.Despawn(enemy);
                }
                else if (made.IsSpawned)
                {
                    made.Despawn(true);
                }
            }
            catch (Exception e)
            {
                Check.Problem(Part, "removing a half-spawned enemy: " + e.Message);
            }
        }

        private void Aim()
        {
            looking = null;
            lookingNote = null;

            // A sweep 0.35 m wide and 40 m long against the enemy layers, with trigger colliders
            // counted.
            var hits = Physics.SphereCastAll(rig.Eye, 0.35f, rig.Forward, 40f,
                Game.Mask("Enemies", "EnemiesNotRendered"), QueryTriggerInteraction.Collide);

            float best = float.MaxValue;
            // The layers counted as walls between the eye and a hit.
            int wall = Game.Mask("Default", "Room", "Colliders", "Terrain", "MiscLevelGeometry");
            foreach (var h in hits)
            {
                if (h.collider == null)
                {
                    continue;
                }

                EnemyAI enemy = null;
                // The collision-detect component's mainScript is tried first, then an EnemyAI on a
                // parent.
                var body = h.collider.GetComponent<EnemyAICollisionDetect>();
                if (body != null)
                {
                    enemy = body.mainScript;
                }
                if (enemy == null)
                {
                    enemy = h.collider.GetComponentInParent<EnemyAI>();
                }
                // Dead enemies are skipped, and so are hits no nearer than the best so far, so the
                // nearest one wins.
                if (enemy == null || enemy.isEnemyDead || h.distance >= best)
                {
                    continue;
                }

                // Unity reports a distance of 0 for a collider the sweep starts inside, with no
                // useful hit point, so the centre of the collider's bounds is used instead.
                Vector3 target = h.distance > 0f ? h.point : h.collider.bounds.center;
                // An enemy behind a wall, a floor or terrain between the eye and the hit isn't
                // picked.
                if (Physics.Linecast(rig.Eye, target, wall, QueryTriggerInteraction.Ignore))
                {
                    continue;
                }

                best = h.distance;
                looking = enemy;
            }

            if (looking != null)
            {
                // Asked only for the winner: null means it may be taken over, otherwise the text
                // is shown instead of a take-over.
                lookingNote = Drivers.WhyNotTake(looking);
            }
        }

        private void StartRemoving(bool any)
        {
            removing = true;
            removeAny = any;
            removeStarted = Time.time;

            ReleaseButtons(Possession.Current); // the enemy is not left mid-charge
            // The first try runs at once, so a removal that succeeds right away doesn't wait for
            // the next frame.
            ContinueRemoving();
        }

        // Try to remove the driven enemy, forcing it after ten seconds.  Gone: back to the
        // ghost; refused: the reason is shown; otherwise the waiting line stays up.
        private void ContinueRemoving()
        {
            var p = Possession.Current;
            // The possession ended some other way, so there is nothing left to remove.
            if (p == null)
            {
                removing = false;
                BackToGhost(null);
                return;
            }

            string refused;
            // Force is passed only after ten seconds; until then TryRemove may report that it is
            // still waiting, with no reason.
            bool giveUp = Time.time - removeStarted > 10f;
            if (p.TryRemove(giveUp, removeAny || p.Spawned, out refused))
            {
                removing = false;
                BackToGhost(null);
            }
            else if (refused != null)
            {
                removing = false;
                // A refusal ends the removal and keeps the enemy driven.
                Say(refused);
            }
            else if (message != Waiting)
            {
                // Say puts the Waiting line up on the first waiting frame. After that, only its
                // time is extended on each frame, so the panel isn't forced to rebuild every
                // frame.
                Say(Waiting);
            }
            else
            {
                messageUntil = Time.time + 4f;
            }
        }

        // Put the ghost behind the next living player.
        private void GoToNextPlayer()
        {
            var players = StartOfRound.Instance.allPlayerScripts;
            var alive = new List<PlayerControllerB>();
            foreach (var p in players)
            {
                if (p != null && p.isPlayerControlled && !p.isPlayerDead)
                {
                    alive.Add(p);
                }
            }
            if (alive.Count == 0)
            {
                Say("Nobody is alive");
                return;
            }

            // The index moves first and is then bounded by the current count. With 3 alive and
            // nextPlayer at 2, (2 + 1) % 3 = 0. The first press after a start at 0 goes to the
            // second living player.
            nextPlayer = (nextPlayer + 1) % alive.Count;
            var target = alive[nextPlayer];
            rig.BecomeGhost(Behind(target.transform), target.transform.eulerAngles.y, 0f);
            // Zero makes the side be checked again on the next frame, since the player may be on
            // the other side.
            sideTimer = 0f;
            Say(target == local ? "Your body" : target.playerUsername);
        }

        // Spectate spot behind a player, level with their feet; falls back to standing
        // on them when that point would not fit a ghost.
        private Vector3 Behind(Transform who)
        {
            // 1.2 m behind and 0.1 m up, using the player's forward direction; if the rig says the
            // ghost doesn't fit there, it goes on the player's own position.
            Vector3 behind = who.position - who.forward * 1.2f + Vector3.up * 0.1f;
            return rig.GhostFits(behind) ? behind : who.position + Vector3.up * 0.1f;
        }

        // The closest entrance within reach of a point.
        private EntranceTeleport EntranceNear(Vector3 at, float reach)
        {
            if (entrances == null)
            {
                entrances = UnityEngine.Object.FindObjectsOfType<EntranceTeleport>();
            }
            EntranceTeleport best = null;
            // Starting the best distance at the reach squared keeps only entrances strictly inside
            // the reach; the nearest one wins.
            float bestDistance = reach * reach;
            foreach (var door in entrances)
            {
                if (door == null || door.entrancePoint == null)
                {
                    continue;
                }
                float d = (door.entrancePoint.position - at).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = door;
                }
            }
            return best;
        }

        // Through an entrance: the other side is found the way the entrance itself does,
        // and the ghost stands where that one lets out.
        private void GhostThroughDoor(EntranceTeleport door)
        {
            // FindExitPoint has to succeed, and there has to be an exit with a point to stand at;
            // otherwise the ghost stays put.
            if (!door.FindExitPoint() || door.exitScript == null || door.exitScript.entrancePoint == null)
            {
                Say("This door leads nowhere");
                return;
            }
            var at = door.exitScript.entrancePoint;
            rig.BecomeGhost(at.position + Vector3.up * 0.1f, at.eulerAngles.y, 0f);
            sideTimer = 0f;
            nearEntrance = null;
            Check.Ok(Part, "the ghost went through an entrance door");
        }

        private void GhostThroughEntrance()
        {
            bool outside = Game.IsOutside(rig.Feet);
            // The second argument is the other side of where the ghost is now; a zero vector is
            // taken as no main entrance.
            Vector3 door = RoundManager.FindMainEntrancePosition(true, !outside);
            if (door == Vector3.zero)
            {
                Say("No main entrance on this moon");
                return;
            }
            rig.BecomeGhost(door + Vector3.up * 0.2f, rig.Yaw, 0f);
            sideTimer = 0f;
        }

        private void Say(string text)
        {
            // Every message lasts four seconds, and the panel is rebuilt on the next Tick to show
            // it.
            message = text;
            messageUntil = Time.time + 4f;
            panelTimer = 0f;
        }

        // --- panel -------------------------------------------------------------

        private void UpdatePanel()
        {
            panelTimer -= Time.deltaTime;
            if (panelTimer > 0f)
            {
                return;
            }
            // Rebuilt at most every 0.2 s unless something has reset panelTimer.
            panelTimer = 0.2f;

            lines.Clear();
            gapNext = 0f;
            switch (Mode)
            {
                case Mode.Body:
                    Top();
                    Group();
                    var shown = Target();
                    Row(shown != null && shown != local ? "Ghost at " + shown.playerUsername : "Ghost",
                        Keys.Ghost.Label);
                    // The target keys are offered only when there is a body to choose. A living
                    // player is always in the list, so it needs more than one; a dead player needs
                    // at least one.
                    if (Targets().Count > (local.isPlayerDead ? 0 : 1))
                    {
                        Row("Player", Keys.PrevTarget.Label + " / " + Keys.NextTarget.Label);
                    }
                    Row("Hide", Keys.Panel.Label);
                    break;
                case Mode.Ghost:
                    GhostText();
                    break;
                case Mode.Enemy:
                    EnemyText();
                    break;
                case Mode.Desk:
                    DeskText();
                    break;
            }

            // The message goes last, while it lasts.
            if (message != null && Time.time < messageUntil)
            {
                // Drawn after the mode's own rows, set off by a group gap.
                Group();
                Line(Panel.Warn(message));
            }

            Panel.Show(lines);
        }

        // What the panel is made of: lines in order, each one's own type size and the
        // space left above it.
        private readonly List<PanelLine> lines = new List<PanelLine>(48);
        /// <summary>
        /// The gap above the next line only; Line uses it once and sets it back to zero.
        /// </summary>
        private float gapNext;

        private void Group(float gap = Panel.GroupGap)
        {
            gapNext = gap;
        }

        private void Line(string text, int size = Panel.TextSize)
        {
            // The very first line never gets a gap, whatever Group asked for.
            lines.Add(new PanelLine(text, size, lines.Count > 0 ? gapNext : 0f));
            gapNext = 0f;
        }

        private void Row(string label, string key, int size = Panel.TextSize)
        {
            // A null or empty label draws nothing, so rows whose text is null can be passed in and
            // are left out.
            if (string.IsNullOrEmpty(label))
            {
                return;
            }
            Line(label + "  " + Panel.Key(key), size);
        }

        // A Driver's panel text, or null when asking it failed.
        private static string Ask(Driver d, Func<string> f)
        {
            // A failing driver costs only its own row; Row leaves out the null this returns.
            try
            {
                return f();
            }
            catch (Exception e)
            {
                Check.Problem(d.GetType().Name, "panel text: " + e.Message);
                return null;
            }
        }

        private static string Name
        {
            get { return Panel.Title("CONTROL COMPANY RELOADED"); }
        }

        // The panel's top block: the name, and what is lit (cheats, an open mic, the
        // body's health when it is hurt).
        private void Top()
        {
            Line(Name, Panel.TitleSize);
            if (Cheats)
            {
                Line(Panel.Warn("Cheats"), Panel.SmallSize);
            }
            if (Mode != Mode.Body && Voice.OpenMic)
            {
                Line(Panel.Warn("Mic open"), Panel.SmallSize);
            }
            // Shown only away from the body, while it lives, when its health is below 100.
            if (Mode != Mode.Body && !local.isPlayerDead && local.health < 100)
            {
                Line(Panel.Warn("Body " + local.health + " HP"), Panel.SmallSize);
            }
        }

        private void GhostText()
        {
            Top();
            Group();
            Row("Back", Keys.Back.Label);
            Row("Next player", Keys.NextPlayer.Label);
            if (Cheats)
            {
                Row(outsideNow ? "Teleport inside" : "Teleport outside", Keys.Teleport.Label);
            }

            // Spawning: a page of the enemies and the keys that spawn them; the wheel
            // pages through the list.
            Group();
            int perPage = Math.Max(1, Keys.Slots.Count);
            // The same paging as GhostFrame, so the panel and the keys agree on which entry each
            // key spawns.
            int pages = Math.Max(1, (Roster.Entries.Count + perPage - 1) / perPage);
            int first = page * perPage;
            // The entries on this page: with 23 entries at 9 per page, page 2 starts at 18 and
            // shows min(9, 5) = 5; Math.Max keeps it from going negative.
            // With no list keys found none is shown, as there is no key to spawn it with.
            int onPage = Math.Min(Keys.Slots.Count, Math.Max(0, Roster.Entries.Count - first));
            // Type shrinks to 20 when more than 18 rows would show.
            int listSize = onPage > 18 ? Panel.SmallSize : Panel.TextSize;
            for (int i = 0; i < onPage; i++)
            {
                var entry = Roster.Entries[first + i];
                // Entries that can't be spawned right now are shown dimmed, and without the key
                // highlight.
                if (Roster.WhyNotNow(entry) == null)
                {
                    Line(entry.Name + "  " + Panel.Key(Keys.Slots[i].Label), listSize);
                }
                else
                {
                    Line(Panel.Dim(entry.Name + "  " + Keys.Slots[i].Label), listSize);
                }
            }
            if (Roster.Entries.Count == 0)
            {
                Line(Panel.Dim(outsideNow ? "No enemies out here" : "No enemies in here"));
            }
            if (pages > 1)
            {
                Line(Panel.Dim((page + 1) + "/" + pages + "  scroll"), Panel.SmallSize);
            }

            // What's in the crosshair, and the entrance within reach.
            Group();
            // The take-over row only for an enemy that may be taken over; the despawn row is added
            // only with cheats on.
            if (looking != null && lookingNote == null)
            {
                Row("Take over " + Roster.NameOf(looking), Keys.TakeOver.Label);
                if (Cheats)
                {
                    Row("Despawn", Keys.SetFree.Label);
                }
            }
            if (nearEntrance != null)
            {
                // The label is chosen by which way the entrance leads.
                Row(nearEntrance.isEntranceToBuilding ? "Go inside" : "Go outside", Keys.GameLabel("Interact"));
            }

            AwayRows(null);
        }

        private void EnemyText()
        {
            Top();
            var p = Possession.Current;
            if (p == null || p.Enemy == null)
            {
                return;
            }
            var enemy = p.Enemy;
            var driver = p.Driver;

            if (!p.Alive)
            {
                Line(Panel.Warn("Dead"));
                Group();
                Row("Leave", Keys.Back.Label);
                AwayRows(null);
                return;
            }

            // The driver's status is skipped under AI control, and a failing driver gives no
            // status line.
            string label = p.OnAI ? null : Ask(driver, () => driver.Status(enemy));
            if (!string.IsNullOrEmpty(label))
            {
                Line(Panel.Dim(label), Panel.SmallSize);
            }
            if (p.OnAI)
            {
                Line(Panel.Warn("AI"));
            }

            Group();
            // The back key despawns one made at a key and only leaves any other; the label says
            // which.
            Row(p.Spawned ? "Despawn" : "Leave", Keys.Back.Label);
            // Set free for a spawned one, despawn with cheats on, nothing otherwise.
            if (!removing)
            {
                // A null label here leaves the row out, so the set-free key isn't offered for an
                // enemy that wasn't spawned while cheats are off.
                Row(p.Spawned ? "Set free" : Cheats ? "Despawn" : null, Keys.SetFree.Label);
            }
            Row(p.OnAI ? "Take back" : "AI", Keys.Ai.Label);

            if (!p.OnAI)
            {
                Group();
                // Each driver names its own actions; a null or failing label hides that row.
                Row(Ask(driver, () => driver.PrimaryLabel(enemy)), Keys.Primary.Label);
                Row(Ask(driver, () => driver.SecondaryLabel(enemy)), Keys.Secondary.Label);
                Row(Ask(driver, () => driver.InteractLabel(enemy)), Keys.GameLabel("Interact"));
                Row(Ask(driver, () => driver.CrouchLabel(enemy)), Keys.GameLabel("Crouch"));
            }

            AwayRows(p);
        }

        // The company desk: its status, and its actions while it isn't on its own.
        private void DeskText()
        {
            Top();
            var desk = CompanyDesk.Driven;
            if (desk == null)
            {
                return;
            }

            // CompanyDesk.Status may return null, and then no status line is shown.
            string label = CompanyDesk.Status(desk);
            if (label != null)
            {
                Line(Panel.Dim(label), Panel.SmallSize);
            }
            if (CompanyDesk.OnTemper)
            {
                Line(Panel.Warn("AI"));
            }

            Group();
            Row("Leave", Keys.Back.Label);
            Row(CompanyDesk.OnTemper ? "Take back" : "AI", Keys.Ai.Label);

            if (!CompanyDesk.OnTemper)
            {
                Group();
                Row(CompanyDesk.AttackLabel(desk), Keys.Primary.Label);
                Row("Growl", Keys.Secondary.Label);
                Row(CompanyDesk.HatchLabel(desk), Keys.GameLabel("Interact"));
                Row(CompanyDesk.ScrapLabel(desk), Keys.GameLabel("Crouch"));
            }

            AwayRows(null);
        }

        // Speech (and talking as the enemy, where there is one), then hearing from and
        // walking the body left behind, when that can be done.
        private void AwayRows(Possession p)
        {
            // A smaller gap than the default 18 keeps these rows close to the ones above.
            Group(Panel.SmallGroupGap);
            string talking = Voice.TalkLabel;
            if (talking != null)
            {
                Row(talking, Keys.GameLabel("VoiceButton"), Panel.SmallSize);
            }
            if (p != null)
            {
                // Only when an enemy is driven; the row's label comes from EnemyVoice for that
                // possession.
                Row(EnemyVoice.Label(p), Keys.TalkAsEnemy.Label, Panel.SmallSize);
            }
            // The hearing and body-walk rows follow the same BodyWalk.Can test as the keys in
            // AwayFrame. Each turns into a warning while it is on.
            if (!BodyWalk.Can(local))
            {
                return;
            }
            Row(Hearing.On ? Panel.Warn("Hear body") : "Hear body", Keys.HearBody.Label, Panel.SmallSize);
            Row(BodyWalk.On ? Panel.Warn("Body on arrows") : "Body on arrows", Keys.WalkBody.Label, Panel.SmallSize);
        }
    }
}
