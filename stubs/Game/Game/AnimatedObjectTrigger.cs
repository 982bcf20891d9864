// Stand-in for the game's AnimatedObjectTrigger, what animates a door or switch: boolValue is its state
// (a door's open), set on its animator as animationString and handed to the DoorLock on the same object.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class AnimatedObjectTrigger : Unity.Netcode.NetworkBehaviour
{
    public bool boolValue;
    public string animationString = "open";
    public Animator triggerAnimator;

    public void TriggerAnimation(PlayerControllerB playerWhoTriggered) { Set(!boolValue); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TriggerAnimationNonPlayer(bool playSecondaryAudio = false, bool overrideBool = false, bool setBoolFalse = false)
    {
        Set(overrideBool ? !setBoolFalse : !boolValue);
    }

    private void Set(bool value)
    {
        boolValue = value;
        if (triggerAnimator != null) triggerAnimator.SetBool(animationString, value);
        DoorLock d = GetComponent<DoorLock>();
        if (d != null) d.SetOpen(value);
    }
}
