/*
 * Hear your body: while away from a living body, the players talking near it are heard as well as
 * the ones near the camera. The listener has moved to the rig's camera, so their voices are made
 * flat (not placed in space) for as long as they stand near the body; everything changed is put
 * back when they walk off, when it is switched off, and on the way back to the body.
 */
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

namespace ControlCompanyReloaded
{
    internal static class Hearing
    {
        private const string Part = "Hear body";
        /// How close to the body a player must stand to be heard through it, in metres.
        private const float Near = 20f;

        /// Each changed voice with the spatial blend it had.
        private static readonly Dictionary<AudioSource, float> changed = new Dictionary<AudioSource, float>();

        internal static bool On { get; private set; }

        internal static void Toggle()
        {
            On = !On;
            if (!On) Restore();
            Check.Info(Part, On ? "on: the players near the body are heard too" : "off");
        }

        /// Runs every LateUpdate away from the body, after the game has set its voices this frame.
        internal static void Apply(PlayerControllerB local)
        {
            if (!On || local == null || local.isPlayerDead || StartOfRound.Instance == null)
            {
                Restore();
                return;
            }
            foreach (PlayerControllerB p in StartOfRound.Instance.allPlayerScripts)
            {
                if (p == null || p == local) continue;
                AudioSource voice = p.currentVoiceChatAudioSource;
                if (voice == null) continue;
                bool near = p.isPlayerControlled && !p.isPlayerDead
                    && Vector3.Distance(p.transform.position, local.transform.position) <= Near;
                if (near)
                {
                    if (!changed.ContainsKey(voice)) changed[voice] = voice.spatialBlend;
                    voice.spatialBlend = 0f;
                }
                else if (changed.TryGetValue(voice, out float blend))
                {
                    voice.spatialBlend = blend;
                    changed.Remove(voice);
                }
            }
        }

        /// Puts every voice back as the game had it; On stays as the player set it.
        internal static void Restore()
        {
            foreach (var v in changed)
            {
                if (v.Key != null) v.Key.spatialBlend = v.Value;
            }
            changed.Clear();
        }
    }
}
