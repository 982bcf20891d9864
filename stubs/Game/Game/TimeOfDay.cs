// Stand-in for the game's TimeOfDay: the day's clock (running while the round does, 900 s from 0.1 to 1),
// the sun lights, and the inside lighting, which follows the local player's side of the facility wall:
// SetInsideLightingDimness turns the sun off inside.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class TimeOfDay : Unity.Netcode.NetworkBehaviour
{
    public bool insideLighting;
    public static TimeOfDay Instance;
    public float normalizedTimeOfDay = 0.1f;
    public float lengthOfDay = 900f;
    public Light sunDirect;
    public Light sunIndirect;
    public bool timeHasStarted;

    private void Awake() { Instance = this; }

    private void Update()
    {
        StartOfRound s = StartOfRound.Instance;
        timeHasStarted = s != null && s.shipHasLanded && !s.inShipPhase;
        if (timeHasStarted) normalizedTimeOfDay = Mathf.Min(1f, normalizedTimeOfDay + Time.deltaTime / lengthOfDay);
        PlayerControllerB local = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        if (local == null) return;
        insideLighting = local.isInsideFactory;
        SetInsideLightingDimness(false, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetInsideLightingDimness(bool doNotLerp = false, bool setDimnessAtStart = false)
    {
        if (sunDirect != null) sunDirect.enabled = !insideLighting;
        if (sunIndirect != null) sunIndirect.enabled = !insideLighting;
    }
}
