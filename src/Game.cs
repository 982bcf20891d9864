/*
 * What the mod asks of the game itself: the local player, whether it hosts, whether a round is
 * running and on which side of the facility wall a point lies, and layer masks by name. Per-round
 * answers are worked out once and dropped again by ForgetRound.
 */
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace ControlCompanyReloaded
{
    internal static class Game
    {
        /// <summary>
        /// The interior is built far below the moon's surface, so everything under this height is
        /// inside the facility.
        /// </summary>
        private const float InteriorBelow = -80f;

        private static bool weedsKnown, weeds;

        /// The local player; null outside a game. Cheap, since patches read it every frame.
        internal static PlayerControllerB Local
            => GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;

        internal static bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;

        /// <summary>
        /// Landed and not in orbit, on any moon, the Company's too. RoundManager's level and
        /// StartOfRound always exist when it is true.
        /// </summary>
        internal static bool InRound
        {
            get
            {
                StartOfRound s = StartOfRound.Instance;
                RoundManager r = RoundManager.Instance;
                return s != null && r != null && r.currentLevel != null && s.shipHasLanded && !s.inShipPhase;
            }
        }

        /// Why no round runs, for the log.
        internal static string RoundState
        {
            get
            {
                StartOfRound s = StartOfRound.Instance;
                if (s == null || RoundManager.Instance == null) return "not in a game";
                if (s.inShipPhase) return "in orbit";
                return s.shipHasLanded ? "no moon loaded" : "landing or leaving";
            }
        }

        /// The game's weeds grow on this moon today; worked out once a round.
        internal static bool HasWeeds
        {
            get
            {
                if (!weedsKnown && RoundManager.Instance != null)
                {
                    weeds = RoundManager.Instance.weedsToday;
                    weedsKnown = true;
                }
                return weeds;
            }
        }

        internal static void ForgetRound() { weedsKnown = false; }

        internal static bool IsOutside(Vector3 point) => point.y > InteriorBelow;

        /// Names the game lacks are skipped.
        internal static int Mask(params string[] layerNames) => LayerMask.GetMask(layerNames);

        /// Negative when the game has no such layer.
        internal static int Layer(string name) => LayerMask.NameToLayer(name);
    }
}
