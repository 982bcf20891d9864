// Stand-in for the game's FlowerSnakeEnemy, the Tulip Snake. A leap (StartLeapOnLocalClient) throws it along
// a direction; it falls back to the height it left from, and lands on a player within 1.5 m, clinging to them
// (the first snake on a player takes cling position 4 and leads the flapping). The lead flaps on its own every
// flapIntervalTimeOffset s (clingingPlayerFlapInterval counts up) for 3 s; two snakes flapping lift the player.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class FlowerSnakeEnemy : EnemyAI
{
    public float clingingPlayerFlapInterval;
    public PlayerControllerB clingingToPlayer;
    public int clingPosition;
    public bool fallingFromLeap;
    public float flapIntervalTimeOffset;
    public bool leaping;
    public bool flapping;
    private Vector3 leapVelocity;
    private float leapFromY;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(2);
        flapIntervalTimeOffset = 5f;
        creatureSFX.clip = AudioClip.Create("Chuckle", 44100, 1, 44100, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        base.Update();
        if (isEnemyDead) return;
        float dt = Time.deltaTime;
        if (leaping)
        {
            leapVelocity.y -= 12f * dt;
            fallingFromLeap = leapVelocity.y < 0f;
            Vector3 next = transform.position + leapVelocity * dt;
            if (fallingFromLeap && next.y <= leapFromY)
            {
                next.y = leapFromY;
                transform.position = next;
                PlayerControllerB p = EnemyStandIn.Nearest(this, 1.5f, true);
                if (p != null) ClingTo(p);
                else StopLeapOnLocalClient(true);
            }
            else transform.position = next;
        }
        if (clingingToPlayer == null) return;
        transform.position = clingingToPlayer.transform.position + Vector3.up * 1.8f;
        if (clingPosition != 4) return;
        clingingPlayerFlapInterval += dt;
        if (!flapping && clingingPlayerFlapInterval > flapIntervalTimeOffset) { SetFlappingLocalClient(true, true); clingingPlayerFlapInterval = 0f; }
        else if (flapping && clingingPlayerFlapInterval > 3f) { SetFlappingLocalClient(false, true); clingingPlayerFlapInterval = 0f; }
        if (flapping && clingingToPlayer.enemiesOnPerson >= 2) clingingToPlayer.transform.position += Vector3.up * 1.5f * dt;
    }

    private void ClingTo(PlayerControllerB p)
    {
        StopLeapOnLocalClient(false);
        clingingToPlayer = p;
        clingPosition = 4 - p.enemiesOnPerson;
        p.enemiesOnPerson++;
        clingingPlayerFlapInterval = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead || leaping || clingingToPlayer != null) return;
        PlayerControllerB p = EnemyStandIn.Chase(this, 15f);
        if (p == null || Vector3.Distance(p.transform.position, transform.position) > 5f) return;
        Vector3 dir = (EnemyStandIn.Flat(p.transform.position - transform.position).normalized + Vector3.up * 0.5f).normalized;
        StartLeapOnLocalClient(dir);
        StartLeapClientRpc(dir);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartLeapOnLocalClient(Vector3 leapDirection)
    {
        if (clingingToPlayer != null) return;
        leaping = true;
        fallingFromLeap = false;
        leapFromY = transform.position.y;
        leapVelocity = leapDirection.normalized * 9f;
        EnemyStandIn.Anim(this, "Leaping", true);
    }

    /// <summary>
    /// A plain local call in this stub, carrying no Netcode ClientRpc attribute, so it changes only
    /// this machine's snake, unlike the game's RPC, which is sent to every client.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartLeapClientRpc(Vector3 leapDirection)
    {
        if (!leaping) StartLeapOnLocalClient(leapDirection);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopLeapOnLocalClient(bool landOnGround, Vector3 overrideLandPosition = default(Vector3))
    {
        leaping = false;
        fallingFromLeap = false;
        EnemyStandIn.Anim(this, "Leaping", false);
        if (overrideLandPosition != Vector3.zero) transform.position = overrideLandPosition;
        else if (landOnGround) transform.position = new Vector3(transform.position.x, leapFromY, transform.position.z);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetFlappingLocalClient(bool setFlapping, bool isMainSnake)
    {
        flapping = setFlapping;
        EnemyStandIn.Anim(this, "Flapping", setFlapping);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetFlappingClientRpc(bool setFlapping)
    {
        if (flapping != setFlapping) SetFlappingLocalClient(setFlapping, clingPosition == 4);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopClingingOnLocalClient(bool isMainSnake)
    {
        PlayerControllerB p = clingingToPlayer;
        if (p == null) return;
        clingingToPlayer = null;
        p.enemiesOnPerson = Mathf.Max(0, p.enemiesOnPerson - 1);
        SetFlappingLocalClient(false, isMainSnake);
        transform.position = p.transform.position + EnemyStandIn.Flat(p.transform.forward) * 0.8f;
    }

    // playerId -1: whichever player it holds.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopClingingClientRpc(int playerId)
    {
        if (clingingToPlayer != null && (playerId < 0 || (int)clingingToPlayer.playerClientId == playerId))
            StopClingingOnLocalClient(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MakeChuckleClientRpc()
    {
        if (creatureSFX != null) creatureSFX.Play();
    }
}
