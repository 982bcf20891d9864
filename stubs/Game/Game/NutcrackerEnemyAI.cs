// Stand-in for the game's NutcrackerEnemyAI: state 0 patrol, 1 inspecting (a sentry sweep that turns it on the
// spot), 2 attacking. Its shotgun (a child ShotgunItem with its own NetworkObject, made by SetUpPrefab and spawned
// with it) is aimed for 1 s, then fires (a shell used, timeSinceFiringGun = 0); aimed with no shells it reloads for
// 1.6 s (back to 2 shells). Its own AI chases a player it sees within 15 m and shoots within 10 m.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public partial class NutcrackerEnemyAI : EnemyAI
{
    public bool aimingGun;
    public ShotgunItem gun;
    public int lastPlayerSeenMoving = -1;
    public bool lostPlayerInChase;
    public bool reloadingGun;
    public bool isInspecting;
    public float speedWhileAiming = 1f;
    public float timeSinceFiringGun = 10f;
    public float timeSinceInspecting;
    public float timeSinceSeeingTarget;
    public int shotsFired;
    public Vector3 aimTarget;
    float gunDone;
    bool gunSpawned;

    /// <summary>
    /// Without a ServerRpc attribute, a call to this runs right away on the caller; in Netcode a
    /// client's call would be sent to the server to run there.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public void AimGunServerRpc(Vector3 targetPos)
    {
        if (gun == null || aimingGun || reloadingGun) return;
        aimTarget = targetPos;
        if (gun.shellsLoaded <= 0) reloadingGun = true; else aimingGun = true;
        gunDone = Time.time + (reloadingGun ? 1.6f : 1f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetLostPlayerInChaseServerRpc(bool lostPlayer) { lostPlayerInChase = lostPlayer; }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StopInspection()
    {
        isInspecting = false;
        timeSinceInspecting = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void SetUpPrefab()
    {
        base.SetUpPrefab();
        var t = EnemyStandIn.Child(this, "Shotgun", new Vector3(0.4f, 1.4f, 0.5f));
        t.gameObject.AddComponent<NetworkObject>();
        gun = t.gameObject.AddComponent<ShotgunItem>();
    }

    public override void Update()
    {
        base.Update();
        if (!gunSpawned && gun != null && IsSpawned)
        {
            gunSpawned = true;
            gun.NetworkObject.Spawn();
        }
        timeSinceFiringGun += Time.deltaTime;
        timeSinceSeeingTarget += Time.deltaTime;
        timeSinceInspecting += Time.deltaTime;
        if (currentBehaviourStateIndex == 1)
        {
            if (!isInspecting) { isInspecting = true; timeSinceInspecting = 0f; }
            transform.Rotate(0f, Mathf.Sin(timeSinceInspecting * 1.5f) * 90f * Time.deltaTime, 0f, Space.Self);
        }
        else isInspecting = false;
        if ((aimingGun || reloadingGun) && Time.time >= gunDone)
        {
            if (gun == null) { aimingGun = reloadingGun = false; return; }
            if (reloadingGun) { reloadingGun = false; gun.shellsLoaded = 2; return; }
            aimingGun = false;
            gun.shellsLoaded--;
            shotsFired++;
            timeSinceFiringGun = 0f;
            if (creatureSFX != null) creatureSFX.Play();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        var p = EnemyStandIn.Nearest(transform.position, 15f);
        if (p != null)
        {
            lastPlayerSeenMoving = (int)p.playerClientId;
            timeSinceSeeingTarget = 0f;
            if (currentBehaviourStateIndex != 2) SwitchToBehaviourState(2);
        }
        if (currentBehaviourStateIndex == 1 && timeSinceInspecting > 4f) { StopInspection(); SwitchToBehaviourState(0); }
        if (currentBehaviourStateIndex != 2) return;
        var t = EnemyStandIn.Player(lastPlayerSeenMoving);
        lostPlayerInChase = t == null || t.isPlayerDead || timeSinceSeeingTarget > 0.5f;
        if (t == null || timeSinceSeeingTarget > 6f) { lastPlayerSeenMoving = -1; SwitchToBehaviourState(0); return; }
        EnemyStandIn.Go(this, t.transform.position);
        if (p == t && Vector3.Distance(p.transform.position, transform.position) < 10f && timeSinceFiringGun > 2f) AimGunServerRpc(p.transform.position);
    }
}
