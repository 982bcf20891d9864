/*
 * Makes a CharacterController capsule and a copy of the player's gameplay camera, which the player
 * steers instead of their own body. BecomeGhost, BecomeEnemy or BecomeFixed reshape it. Each frame
 * the caller turns the view with Look, moves with MoveGhost, WalkEnemy, FlyEnemy, Dash or Track,
 * and then sets the view with PlaceCamera. The view goes at the ghost's eye, or behind a target
 * and pulled in where level geometry is in the way. Yaw, pitch, vertical speed, planar velocity
 * and the last ground point are shared by every move and reset by each Become call. Teleports only
 * mark the transform dirty, and Sync hands it to physics before the next move.
 */
using System;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.HighDefinition;
using HarmonyLib;

namespace ControlCompanyReloaded {
    /// <summary>
    /// The body the player steers, a character controller capsule, and its camera. It is shaped
    /// as the ghost or as the enemy being driven, or holds a fixed camera.
    /// </summary>
    internal sealed class Rig {
        /// <summary>
        /// Lists, for the log, the layers set in a 32-bit mask: by name, or by index where a layer
        /// has no name. A mask of 5 gives layers 0 and 2, joined by a comma.
        /// </summary>
        private static string Names(int mask) {
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < 32; i++) {
                // Bit i set means layer i is in the mask. 1 << 31 is the sign bit, so the loop
                // still covers all 32 layers of an int.
                if ((mask & (1 << i)) == 0)
                    continue;
                string n = LayerMask.LayerToName(i);
                text.Append(text.Length > 0 ? ", " : string.Empty).Append(string.IsNullOrEmpty(n) ? i.ToString() : n);
            }
            return text.ToString();
        }

        /// <summary>
        /// Makes the lamp as a child of the given transform and returns its Light, switched off. It
        /// copies the player's own nightVision object when that is a bare light. Any exception is
        /// logged and gives null, which LightOn and SetLight treat as no lamp.
        /// </summary>
        private static Light MakeLight(PlayerControllerB local, Transform parent) {
            try {
                Light night = local.nightVision;
                HDAdditionalLightData theirHd = night != null ? night.GetComponent<HDAdditionalLightData>() : null;
                // A light with children is never copied, since Instantiate would bring the
                // children along with it.
                bool copy = night != null && night.transform.childCount == 0;
                // Only a light is copied: a Transform, a Light and the HD data. Anything else next to
                // them means a new light is made instead.
                if (copy)
                    foreach (Component extra in night.GetComponents<Component>())
                        if (!(extra is Transform) && !(extra is Light) && !(extra is HDAdditionalLightData)) {
                            copy = false;
                            break;
                        }
                GameObject lamp = copy
                    ? UnityEngine.Object.Instantiate(night.gameObject, parent)
                    : new GameObject();
                // A new lamp is a point light with default HD data, coloured like the player's
                // light when there is one.
                if (!copy) {
                    // SetParent with false keeps the local transform, which is zeroed below so the
                    // lamp sits exactly at the camera.
                    lamp.transform.SetParent(parent, false);
                    Light lit = lamp.AddComponent<Light>();
                    lit.type = LightType.Point;
                    if (night != null)
                        lit.color = night.color;
                    lamp.AddComponent<HDAdditionalLightData>();
                }
                lamp.name = "Control Company Reloaded light";
                lamp.transform.localPosition = Vector3.zero;
                lamp.transform.localRotation = Quaternion.identity;
                lamp.SetActive(true);
                Light l = lamp.GetComponent<Light>();
                HDAdditionalLightData hd = lamp.GetComponent<HDAdditionalLightData>();
                // Four times the player's own night vision, reaching 30 metres.
                float p = theirHd != null ? theirHd.intensity : (night != null ? night.intensity : 0f);
                if (hd != null) {
                    if (p > 0f)
                        hd.intensity = p * 4f;
                    hd.range = 30f;
                } else if (l != null) {
                    // Without HD data the plain Light gets at least 4, because an intensity of 0
                    // or less is raised to 1 before the factor of four.
                    l.intensity = Mathf.Max(1f, p) * 4f;
                    l.range = 30f;
                }
                // Off until SetLight turns it on.
                if (l != null)
                    l.enabled = false;
                Check.Info(Part, "night vision light " + (copy ? "copied from the player's" : "made new")
                    + ", intensity " + (p * 4f));
                return l;
            } catch (Exception e) {
                Check.Problem(Part, "no night vision: " + e.Message);
                return null;
            }
        }

        // The level's solid layers: what the camera is kept out of and the ghost stands on.
        private static readonly string[] solidLayers = { "Default", "Room", "Colliders", "Terrain", "MiscLevelGeometry" };

        /// <summary>
        /// A layer for the capsule that collides with every one of the level's solid layers,
        /// by Physics's collision matrix; Ignore Raycast if none does.
        /// </summary>
        private static int PickLayer() {
            // Candidates are tried in order, and the first that collides with every solid layer
            // present wins. A negative index means the game has no such layer, and that name is
            // skipped, both as a candidate and as a solid layer to test.
            string pick = null;
            foreach (string name in new string[] { "Ignore Raycast", "PlayerRagdoll", "Enemies", "Default" }) {
                int mine = Game.Layer(name);
                if (mine < 0)
                    continue;
                bool all = true;
                foreach (string solid in solidLayers) {
                    int theirs = Game.Layer(solid);
                    if (theirs >= 0 && Physics.GetIgnoreLayerCollision(mine, theirs)) {
                        all = false;
                        break;
                    }
                }
                if (all) {
                    pick = name;
                    break;
                }
            }
            // With no candidate fitting, Ignore Raycast is used anyway. The constructor still
            // lists the walkable layers in includeLayers, so the capsule keeps touching them.
            if (pick == null)
                pick = "Ignore Raycast";
            Check.Info(Part, "capsule on the " + pick + " layer, with the level's layers included on it");
            // Can be negative if even Ignore Raycast is missing. The constructor checks for this
            // before it sets the layer.
            return Game.Layer(pick);
        }
        internal const string Part = "Camera";

        /// <summary>
        /// The body's GameObject. Its position is the feet.
        /// </summary>
        private readonly GameObject root;
        // The body's collider.
        private readonly CharacterController body;
        // Its own camera, a copy of the player's.
        internal readonly Camera Cam;
        /// <summary>
        /// Look angles in degrees: yaw stays in 0 to 360, and pitch is clamped by Look.
        /// </summary>
        private float yaw;
        private float pitch;
        /// <summary>
        /// Vertical speed in metres a second, kept between frames for gravity and jumps.
        /// </summary>
        private float vertical;
        private bool ghost;
        /// <summary>
        /// Set by Teleport and cleared by Sync, so physics is synced only after a teleport.
        /// </summary>
        private bool unsynced;
        /// <summary>
        /// Masks for CharacterController.excludeLayers. Each is the complement of what the body may
        /// touch, so every other layer is passed through. The enemy body also stays solid against
        /// interactable objects, ship furniture and the cruiser.
        /// </summary>
        private readonly int ghostExclude;
        private readonly int enemyExclude;
        /// <summary>
        /// Only the level's solid layers. Used for the camera's sphere cast and for GhostFits.
        /// </summary>
        private readonly int camMask;
        /// <summary>
        /// Defaults until SizeGhost is called.
        /// </summary>
        private float ghostEye = 2.35f;
        private float ghostHeight = 2.6f;
        private float ghostRadius = 0.4f;
        /// <summary>Sized to the ghost on the screen: its top, its width and how high its eye sits.</summary>
        internal void SizeGhost(float eye, float height, float radius) {
            // Clamped so the eye stays between 1.2 and 3.2 m, and the top lies at least 0.12 m
            // above the eye and at most 3.5 m. Eye 3.4 with height 3 gives eye 3.2 and height
            // 3.32. The capsule takes a new size only at the next BecomeGhost, but GhostFits and
            // the eye use it at once.
            ghostEye = Mathf.Clamp(eye, 1.2f, 3.2f);
            ghostHeight = Mathf.Clamp(height, ghostEye + 0.12f, 3.5f);
            ghostRadius = Mathf.Clamp(radius, 0.2f, 0.6f);
        }

        // A double tap of jump starts or stops flying.
        private float lastJumpTap = -10f;
        /// <summary>
        /// Seconds allowed between the two jump presses.
        /// </summary>
        private const float DoubleTap = 0.35f;
        /// <summary>
        /// Speed factors for sprinting on foot and sprinting in flight.
        /// </summary>
        private const float GhostRunFactor = 1.3f;
        private const float GhostFlySprint = 2.2f;
        /// <summary>
        /// Gravity in metres a second squared, and the jump's peak height in metres.
        /// </summary>
        internal const float Gravity = 20f;
        internal const float JumpHeight = 2.25f;
        /// <summary>
        /// Used only while shaped as the ghost.
        /// </summary>
        private bool flying;
        // Where the body was while it last stood on the ground, for falling off the edge of the map.
        private Vector3 lastGround;
        // The horizontal velocity, kept between frames for the acceleration.
        private Vector3 planar;

        /// <summary>
        /// The capsule touches the solid layers and the round's walkable surfaces, minus the Player
        /// layer, plus railings.
        /// </summary>
        private Rig(PlayerControllerB local) {
            int level = Game.Mask(solidLayers);
            int on = level;
            if (StartOfRound.Instance != null)
                on |= StartOfRound.Instance.walkableSurfacesMask & ~Game.Mask("Player");
            on |= Game.Mask("Railing");
            // Everything outside on is passed through by the ghost.
            ghostExclude = ~on;
            enemyExclude = ~(on | Game.Mask("InteractableObject", "PlaceableShipObjects", "CompanyCruiser"));
            camMask = level;
            Check.Info(Part, "the ghost stands on: " + Names(on));
            root = new GameObject("Control Company Reloaded body");
            int l = PickLayer();
            // l is negative only when no candidate layer exists. The body then stays on its
            // default layer.
            if (l >= 0)
                root.layer = l;
            body = root.AddComponent<CharacterController>();
            body.slopeLimit = 60f;
            body.stepOffset = 0.4f;
            body.skinWidth = 0.05f;
            // With 0, tiny per-frame moves are not dropped, so slow speeds and small gravity steps
            // still move the body.
            body.minMoveDistance = 0f;
            // includeLayers adds collisions with these layers even where the layer matrix ignores
            // them.
            body.includeLayers = on;
            // Notes the door the capsule runs into.
            touch = root.AddComponent<Touch>();

            // The camera is a copy of the player's, with the HD camera data copied over too.
            var camObj = new GameObject("Control Company Reloaded camera");
            Cam = camObj.AddComponent<Camera>();
            Camera theirs = local.gameplayCamera;
            Cam.CopyFrom(theirs);
            var sourceHd = theirs.GetComponent<HDAdditionalCameraData>();
            // Under HDRP the camera data may already have come with the Camera, so it is looked up
            // before one is added.
            var hd = camObj.GetComponent<HDAdditionalCameraData>() ?? camObj.AddComponent<HDAdditionalCameraData>();
            if (sourceHd != null)
                sourceHd.CopyTo(hd);
            // The camera never sees the helmet visor.
            Cam.cullingMask &= ~Game.Mask("HelmetVisor");
            // Nothing renders through Cam until something enables it.
            Cam.enabled = false;
            // Parented to the camera, so the lamp follows the view. This has to run after Cam
            // exists.
            lamp = MakeLight(local, camObj.transform);
        }


        // The night vision this body carries.
        private readonly Light lamp;
        /// <summary>
        /// False when no lamp could be made.
        /// </summary>
        internal bool LightOn {
            get { return lamp != null && lamp.enabled; }
        }

        internal float Yaw {
            get { return yaw; }
        }

        internal float Pitch {
            get { return pitch; }
        }

        internal Vector3 Feet {
            get { return root.transform.position; }
        }

        internal Vector3 Eye {
            get { return Cam.transform.position; }
        }

        internal Vector3 Forward {
            get { return Cam.transform.forward; }
        }

        /// <summary>
        /// Unity's == reports destroyed objects as null, so this turns false once Destroy's
        /// deferred destruction has happened.
        /// </summary>
        internal bool Alive {
            get { return root != null && Cam != null; }
        }

        /// <summary>
        /// Hands over the door the capsule last ran into and clears it, so each hit is reported
        /// once.
        /// </summary>
        internal DoorLock TakeDoorHit() {
            if (touch == null)
                return null;
            DoorLock d = touch.Door;
            touch.Door = null;
            return d;
        }

        internal static Rig Make(PlayerControllerB local) {
            var rig = new Rig(local);
            Check.Ok(Part, "made the camera (copy of the player's, HDRP settings " + (
                ((local.gameplayCamera.GetComponent<HDAdditionalCameraData>()) != null) ? "copied" : "not found") + ")");
            return rig;
        }

        /// <summary>
        /// The camera is its own root object, so it is destroyed on its own. The lamp goes with it.
        /// </summary>
        internal void Destroy() {
            if (Cam != null)
                UnityEngine.Object.Destroy(Cam.gameObject);
            if (root != null)
                UnityEngine.Object.Destroy(root);
        }

        internal void SetLight(bool on) {
            if (lamp != null)
                lamp.enabled = on;
        }

        /// <summary>Shapes the body as the ghost, standing at feet with the given look.</summary>
        internal void BecomeGhost(Vector3 feet, float lookYaw, float lookPitch) {
            // Flight, planar velocity and the double-tap memory are reset, so nothing carries over
            // from an earlier shape.
            ghost = true;
            flying = false;
            planar = Vector3.zero;
            lastJumpTap = -10f;
            body.excludeLayers = ghostExclude;
            body.radius = ghostRadius;
            body.height = ghostHeight;
            // The centre is raised by half the height plus the skin width, so the capsule's bottom
            // sits just above the feet. Height 2.6 with skin 0.05 gives a centre at 1.35.
            body.center = new Vector3(0f, (body.height / 2f) + body.skinWidth, 0f);
            // Teleport also sets lastGround; the assignment below repeats it.
            Teleport(feet);
            lastGround = feet;
            yaw = lookYaw;
            // The ghost's pitch is held to ±85 here. Look later holds it to -85 to 80.
            pitch = Mathf.Clamp(lookPitch, -85f, 85f);
            vertical = 0f;
        }

        /// <summary>Whether there is room for the ghost to stand at this spot.</summary>
        internal bool GhostFits(Vector3 feet) {
            // The test capsule runs from radius plus 0.1 to height minus radius above the feet, so
            // it clears the floor by 0.1 m. Radius 0.4 with height 2.6 spans 0.5 to 2.2. Only the
            // solid level layers count.
            return !Physics.CheckCapsule(feet + Vector3.up * (ghostRadius + 0.1f),
                feet + Vector3.up * (ghostHeight - ghostRadius), ghostRadius, camMask, QueryTriggerInteraction.Ignore);
        }

        internal void BecomeEnemy(Driver driver, EnemyAI enemy) {
            ghost = false;
            planar = Vector3.zero;
            body.excludeLayers = enemyExclude;
            body.radius = driver.Radius;
            // A CharacterController can't be shorter than its diameter, so the height is raised to
            // twice the radius. Radius 1 with height 1.5 gives 2.
            body.height = Mathf.Max(driver.Height, driver.Radius * 2f);
            body.center = new Vector3(0f, (body.height / 2f) + body.skinWidth, 0f);
            camHeight = driver.CamHeight;
            camDistance = driver.CamDistance;
            Teleport(enemy.transform.position);
            // The enemy's own enabled colliders are ignored, so the capsule placed at its feet
            // isn't pushed out by the body it drives.
            foreach (var c in enemy.GetComponentsInChildren<Collider>()) {
                if (c != null && c != body && c.enabled)
                    Physics.IgnoreCollision(body, c, true);
            }
            // Starts facing the way the enemy faces, looking 15 degrees down.
            yaw = enemy.transform.eulerAngles.y;
            pitch = 15f;
            vertical = 0f;
        }

        /// <summary>
        /// The body is not moved. Only the view's height, distance and look change, and ghost is
        /// cleared so PlaceCamera orbits the target it is given.
        /// </summary>
        internal void BecomeFixed(float lookYaw, float height, float distance) {
            ghost = false;
            flying = false;
            planar = Vector3.zero;
            vertical = 0f;
            camHeight = height;
            camDistance = distance;
            yaw = lookYaw;
            pitch = 15f;
        }
        /// <summary>
        /// Puts a body that fell more than 80 metres below its last ground back on the navmesh near
        /// that ground, or at the nearest AI node if there is none within 10 metres.
        /// </summary>
        private void CatchFall() {
            // Only a drop of more than 80 m below the last ground counts as falling out of the
            // map.
            if (root.transform.position.y >= lastGround.y - 80f)
                return;
            Vector3 to = lastGround;
            RoundManager round = RoundManager.Instance;
            if (round != null) {
                // GotNavMeshPositionResult tells whether a navmesh point was found within 10 m of
                // the last ground.
                Vector3 found = round.GetNavMeshPosition(lastGround, default(UnityEngine.AI.NavMeshHit), 10f);
                if (round.GotNavMeshPositionResult) {
                    to = found;
                } else {
                    // No navmesh within 10m: the nearest outside or inside AI node.
                    float nearest = float.MaxValue;
                    // If both node lists are null or empty, the target stays the last ground
                    // itself.
                    foreach (GameObject[] nodes in new GameObject[][] { round.outsideAINodes, round.insideAINodes }) {
                        if (nodes == null)
                            continue;
                        foreach (GameObject node in nodes) {
                            if (node == null)
                                continue;
                            // Squared distances compare the same as distances and skip the square
                            // root.
                            float d = (node.transform.position - lastGround).sqrMagnitude;
                            if (d < nearest) {
                                nearest = d;
                                to = node.transform.position;
                            }
                        }
                    }
                }
            }
            Check.Info(Part, "the enemy fell out of the map: put back on the ground");
            // Put back 0.3 m up, so the capsule starts above the ground rather than inside it.
            Teleport(to + Vector3.up * 0.3f);
            vertical = 0f;
            planar = Vector3.zero;
        }

        /// <summary>
        /// Physics.SyncTransforms hands the changed transform to physics, so the controller's next
        /// Move starts from the teleported spot.
        /// </summary>
        private void Sync() {
            if (!unsynced)
                return;
            unsynced = false;
            Physics.SyncTransforms();
        }
        internal void Teleport(Vector3 pos) {
            root.transform.position = pos;
            // A teleport also resets the last ground, so a teleport downwards is not taken for a
            // fall.
            lastGround = pos;
            unsynced = true;
        }

        /// <summary>
        /// Follows the enemy's own movement, so the camera stays on it.
        /// </summary>
        internal void Track(Vector3 feet) {
            // The threshold is squared, so the body moves only when it is more than 1 cm off. This
            // avoids rewriting the transform and resyncing physics for tiny jitter.
            if ((root.transform.position - feet).sqrMagnitude > 0.0001f)
                Teleport(feet);
        }

        /// <summary>
        /// Turns the view by this frame's look input. If the input read throws, delta stays zero
        /// and the view holds still.
        /// </summary>
        internal void Look(PlayerControllerB local) {
            Vector2 delta = Vector2.zero;
            try {
                delta = local.playerActions.Movement.Look.ReadValue<Vector2>();
            } catch (Exception) {
                // no reading
            }
            float sens = 1f;
            bool invert = false;
            if (IngamePlayerSettings.Instance != null) {
                sens = IngamePlayerSettings.Instance.settings.lookSensitivity;
                invert = IngamePlayerSettings.Instance.settings.invertYAxis;
            }
            // The reading times the game's sensitivity and the configured look speed.
            delta *= 0.008f * sens * Settings.LookSpeed.Value;
            if (invert)
                delta.y = -delta.y;
            yaw = Mathf.Repeat(yaw + delta.x, 360f);
            // Positive pitch looks down, so the upward reading is subtracted. The enemy's view is
            // held to -60 to 80 degrees.
            pitch = Mathf.Clamp(pitch - delta.y, ghost ? -85f : -60f, 80f);
        }

        internal bool Flying {
            get { return ghost && flying; }
        }

        /// <summary>
        /// sqrt(2 × 20 × 2.25) = sqrt(90), about 9.49 m/s: the launch speed that peaks at
        /// JumpHeight under Gravity.
        /// </summary>
        internal static readonly float JumpSpeed = Mathf.Sqrt(2f * Gravity * JumpHeight);

        internal void MoveGhost(Vector2 move, bool sprint, bool jumpPressed, bool up, bool down) {
            Sync();
            float speed = Settings.GhostSpeed.Value;
            if (jumpPressed) {
                // A second press within 0.35 s toggles flight and clears the tap time, so a third
                // quick press starts a new pair instead of toggling again.
                bool doubled = (Time.unscaledTime - lastJumpTap) < DoubleTap;
                lastJumpTap = doubled ? -10f : Time.unscaledTime;
                if (doubled) {
                    flying = !flying;
                    vertical = 0f;
                }
            }
            if (flying) {
                // Flight follows pitch as well as yaw, so looking down while moving forward
                // descends.
                Vector3 fly = Quaternion.Euler(pitch, yaw, 0f) * new Vector3(move.x, 0f, move.y);
                if (up)
                    fly += Vector3.up;
                if (down)
                    fly += Vector3.down;
                // Normalised only above length 1, so diagonal or climbing moves are not faster,
                // while a part-pressed stick keeps its lower speed.
                if (fly.sqrMagnitude > 1f)
                    fly.Normalize();
                // Touching the ground while not climbing ends the flight.
                CollisionFlags flyHit = body.Move(fly * (speed * (sprint ? GhostFlySprint : 1f)) * Time.deltaTime);
                if ((flyHit & CollisionFlags.Below) != 0 && !up) {
                    flying = false;
                    // Lands with the same small downward speed used on the ground.
                    vertical = -2f;
                }
                return;
            }
            // Walking ignores pitch and uses only yaw.
            Vector3 step = Quaternion.Euler(0f, yaw, 0f) * new Vector3(move.x, 0f, move.y);
            if (step.sqrMagnitude > 1f)
                step.Normalize();
            if (body.isGrounded) {
                lastGround = root.transform.position;
                // A speed of -2 on the ground keeps the capsule pressed down, so isGrounded stays
                // true next frame and the body follows slopes downward.
                vertical = jumpPressed ? JumpSpeed : -2f;
            } else {
                vertical -= Gravity * Time.deltaTime;
            }
            CollisionFlags flags = body.Move((step * (speed * (sprint ? GhostRunFactor : 1f)) + Vector3.up * vertical) * Time.deltaTime);
            // A head hit while rising stops the rise, so the ghost doesn't cling to ceilings.
            if ((flags & CollisionFlags.Above) != 0 && vertical > 0f)
                vertical = 0f;
            // Off the end of the map: back to the last spot it stood on.
            if (root.transform.position.y < lastGround.y - 80f) {
                Teleport(lastGround + Vector3.up * 0.3f);
                vertical = 0f;
            }
        }

        /// <summary>
        /// One frame of an enemy's move on the ground. With accel 0 the velocity is the speed in the
        /// move direction at once; above 0 it changes by at most accel a second. Returns whether the
        /// body moved.
        /// </summary>
        internal bool WalkEnemy(Vector2 move, float speed, bool jump, bool canJump, float jumpSpeed, bool mayMove, float accel) {
            Vector3 look = Quaternion.Euler(0f, yaw, 0f) * new Vector3(move.x, 0f, move.y);
            if (look.sqrMagnitude > 1f)
                look.Normalize();
            if (!mayMove)
                look = Vector3.zero;
            // With accel 10 and speed 5 from rest, planar grows by 10 × dt a frame and reaches 5
            // after 0.5 s. When movement isn't allowed, the velocity is set at once, and here that
            // is zero.
            if (accel > 0f && mayMove)
                planar = Vector3.MoveTowards(planar, look * speed, accel * Time.deltaTime);
            else
                planar = look * speed;
            Sync();
            if (body.isGrounded) {
                lastGround = root.transform.position;
                vertical = -2f;
                // A jump needs the ground, the caller's permission and leave to move.
                if (jump && canJump && mayMove)
                    vertical = jumpSpeed;
            } else {
                vertical -= Gravity * Time.deltaTime;
            }
            Vector3 was = root.transform.position;
            body.Move((planar + Vector3.up * vertical) * Time.deltaTime);
            // Measured before CatchFall, so a teleport back is not counted as movement.
            Vector3 step = root.transform.position - was;
            step.y = 0f;
            CatchFall();
            // With acceleration, a move held back by what it ran into carries on at the speed it made.
            if (accel > 0f && Time.deltaTime > 0f) {
                Vector3 got = step / Time.deltaTime;
                // Running into a wall at 5 m/s while sliding along it at 1 m/s drops planar to 1.
                // Acceleration then builds from there, not from the blocked speed.
                if (got.sqrMagnitude < planar.sqrMagnitude)
                    planar = got;
            }
            // Counts as moving when the body shifted more than 1 mm and is either being steered
            // (input above 0.1) or still going faster than 0.5 m/s.
            return step.sqrMagnitude > 1e-6f && (look.sqrMagnitude > 0.01f || planar.sqrMagnitude > 0.25f);
        }

        /// <summary>
        /// One frame of a flying enemy's move, on the same acceleration as its ground move.
        /// </summary>
        internal bool FlyEnemy(Vector2 move, float speed, bool up, bool down, bool mayMove, float accel) {
            Vector3 look = Quaternion.Euler(0f, yaw, 0f) * new Vector3(move.x, 0f, move.y);
            if (look.sqrMagnitude > 1f)
                look.Normalize();
            if (!mayMove)
                look = Vector3.zero;
            if (accel > 0f && mayMove)
                planar = Vector3.MoveTowards(planar, look * speed, accel * Time.deltaTime);
            else
                planar = look * speed;
            // The climb heads for its speed at 25 a second.
            float wanted = mayMove ? ((up ? 1f : 0f) - (down ? 1f : 0f)) * Mathf.Max(4f, speed * 0.6f) : 0f;
            vertical = Mathf.MoveTowards(vertical, wanted, 25f * Time.deltaTime);
            Sync();
            Vector3 was = root.transform.position;
            body.Move((planar + Vector3.up * vertical) * Time.deltaTime);
            Vector3 step = root.transform.position - was;
            // A flyer's last ground is wherever it is.
            lastGround = root.transform.position;
            if (Time.deltaTime > 0f) {
                Vector3 got = step / Time.deltaTime;
                // The climb is cut to the speed actually reached, so pushing into a ceiling or
                // floor does not store speed.
                if (Mathf.Abs(got.y) < Mathf.Abs(vertical))
                    vertical = got.y;
                got.y = 0f;
                // As in WalkEnemy, the planar velocity is trimmed only when acceleration is used.
                if (accel > 0f && got.sqrMagnitude < planar.sqrMagnitude)
                    planar = got;
            }
            step.y = 0f;
            return step.sqrMagnitude > 1e-6f && (look.sqrMagnitude > 0.01f || planar.sqrMagnitude > 0.25f);
        }

        /// <summary>A one-frame horizontal move in a given direction, under gravity.</summary>
        internal bool Dash(Vector3 dir, float speed) {
            dir.y = 0f;
            if (dir.sqrMagnitude < 1e-4f)
                return false;
            dir.Normalize();
            Sync();
            if (body.isGrounded) {
                lastGround = root.transform.position;
                vertical = -2f;
            } else {
                vertical -= Gravity * Time.deltaTime;
            }
            body.Move((dir * speed + Vector3.up * vertical) * Time.deltaTime);
            CatchFall();
            return true;
        }

        internal void PlaceCamera(Vector3? target) {
            if (ghost || !target.HasValue) {
                // The ghost looks from its eye height; with no target the camera sits at the body.
                Cam.transform.position = root.transform.position + Vector3.up * (ghost ? ghostEye : 0f);
                Cam.transform.rotation = Quaternion.Euler(pitch, yaw, 0f);
                return;
            }
            // The orbit point lies camHeight above the target, and the camera sits camDistance
            // behind it along the look.
            camTarget = target.Value + Vector3.up * camHeight;
            Quaternion look = Quaternion.Euler(pitch, yaw, 0f);
            Vector3 back = look * Vector3.back;
            float dist = camDistance;
            RaycastHit hit;
            // A sphere of radius 0.2 is cast back from the orbit point. On a hit the camera stops
            // 0.1 m short, but never closer than 0.3 m. A wall at 2 m with distance 4 gives 1.9.
            if (Physics.SphereCast(camTarget, 0.2f, back, out hit, camDistance, camMask, QueryTriggerInteraction.Ignore))
                dist = Mathf.Max(0.3f, hit.distance - 0.1f);
            Cam.transform.position = camTarget + back * dist;
            Cam.transform.rotation = look;
        }

        /// <summary>
        /// The last orbit point, kept between frames.
        /// </summary>
        private Vector3 camTarget;

        // Keeps the door the body last ran into, until TakeDoorHit collects it.
        internal sealed class Touch : MonoBehaviour {
            /// <summary>
            /// Overwritten by each new door hit and cleared by TakeDoorHit.
            /// </summary>
            internal DoorLock Door;

            /// <summary>
            /// Hits whose normal points mostly up, such as the floor under the capsule, are
            /// ignored. The DoorLock may sit on the hit collider or on any of its ancestors.
            /// </summary>
            private void OnControllerColliderHit(ControllerColliderHit hit) {
                if (hit.collider == null || hit.normal.y > 0.5f)
                    return;
                DoorLock d = hit.collider.GetComponentInParent<DoorLock>();
                if (d != null)
                    Door = d;
            }
        }

        private readonly Touch touch;
        /// <summary>
        /// Defaults until BecomeEnemy or BecomeFixed set them.
        /// </summary>
        private float camHeight = 2f;
        private float camDistance = 4f;
    }
}
