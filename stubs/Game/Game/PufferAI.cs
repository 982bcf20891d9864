// Stand-in for the game's PufferAI, the Spore Lizard. State 0 is calm, 1 is alert (near a player within 5 m): it faces
// the nearest player and puffs at one within 3 m. StompServerRpc and ShakeTailServerRpc play their animation
// (inStompingAnimation 1 s, inPuffingAnimation 1.5 s); a stomp bites a player within 1.5 m for 20 damage
// (timeSinceHittingPlayer restarts).
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class PufferAI : EnemyAI
{
    public bool inPuffingAnimation;
    public bool inStompingAnimation;
    public float timeSinceHittingPlayer;
    private float animTimer;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(2);
        timeSinceHittingPlayer = 10f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        base.Update();
        timeSinceHittingPlayer += Time.deltaTime;
        if ((inPuffingAnimation || inStompingAnimation) && (animTimer -= Time.deltaTime) <= 0f)
        {
            inPuffingAnimation = inStompingAnimation = false;
            EnemyStandIn.Anim(this, "Puffing", false);
            EnemyStandIn.Anim(this, "Stomping", false);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead) return;
        PlayerControllerB p = EnemyStandIn.Nearest(this, 8f);
        targetPlayer = p;
        if (currentBehaviourStateIndex == 0)
        {
            if (p != null && Vector3.Distance(p.transform.position, transform.position) < 5f) SwitchToBehaviourState(1);
            return;
        }
        if (p == null) { SwitchToBehaviourState(0); return; }
        Vector3 to = EnemyStandIn.Flat(p.transform.position - transform.position);
        if (to.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(to);
        if (to.magnitude < 3f && !inPuffingAnimation && !inStompingAnimation) ShakeTailServerRpc();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StompServerRpc()
    {
        inStompingAnimation = true;
        animTimer = 1f;
        EnemyStandIn.Anim(this, "Stomping", true);
        PlayerControllerB p = EnemyStandIn.Nearest(this, 1.5f, true);
        if (p == null) return;
        p.DamagePlayerFromOtherClientServerRpc(20, (p.transform.position - transform.position).normalized, -1);
        timeSinceHittingPlayer = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShakeTailServerRpc()
    {
        inPuffingAnimation = true;
        animTimer = 1.5f;
        EnemyStandIn.Anim(this, "Puffing", true);
        if (creatureSFX != null) creatureSFX.Play();
    }
}
