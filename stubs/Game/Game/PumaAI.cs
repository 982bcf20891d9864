// Stand-in for the game's PumaAI. States: 0 runs (roams, or heads for a tree and climbs it when nobody is
// near), 1 stalks the nearest player, 2 attacks: it chases and scratches (7 damage a second) and gives up
// after 6 s (timeSpentAttacking). Its animator plays "PumaRun", "StalkingWalk", "PumaAttack1" or "InTree".
// Trees are the moon's: PumaAI.AllTreeNodes (each a GameObject with a collider on the Terrain layer). A
// climb (StartTreeClimbOnLocalClient, TargetTree) goes up 5 m in 0.8 s, then it clings (clingingToTree,
// treeState); StartLeapToTree leaps to another tree within 24 m (nearest to EndTargetTree when set); a drop
// (StartTreeDropOnLocalClient) lands on the nav mesh below. A loud noise near a stalking puma startles it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;

public partial class PumaAI : EnemyAI
{
    public static List<GameObject> AllTreeNodes = new List<GameObject>();
    public static List<GameObject> excludeTrees = new List<GameObject>();
    public AudioSource attackSFX;
    public AudioSource attackSFXFaraway;
    public Vector3 clingIdlePosition;
    public bool clingingToTree;
    public GameObject EndTargetTree;
    public List<GameObject> excludeTreesTemporarily;
    public int excludeTreesTemporarilyTime;
    public bool hidingQuickly;
    public bool leapAnimationB;
    public int leapAttempts;
    public Vector3 leapFromPosition;
    public List<PlayerControllerB> nearPlayers;
    public float pingAttentionTimer;
    public Vector3 previousPosition;
    public AudioClip pumaRunSFX;
    public float scaredMeter;
    public bool scratching;
    public bool sentTreeClimbRPC;
    public bool stalkingCharge;
    public bool stalkingFrozen;
    public bool stalkingFrozenAnim;
    public bool startedScreamingInAttack;
    public bool startled;
    public float startledTimer;
    public GameObject TargetTree;
    public float timeAtLastDrop;
    public float timeSpentAttacking;
    public Vector3 treeBottomPosition;
    public Quaternion treeClingRotation;
    public TreeState treeState;
    public Vector3 treeTopPosition;
    public GameObject currentStalkNode;
    private float treeTimer;
    private float nextScratch;
    private string shownAnimation;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(3);
        attackSFX = EnemyStandIn.Speaker(this, "PumaScream", 3f);
        attackSFXFaraway = EnemyStandIn.Speaker(this, "PumaScreamFar", 3f);
        pumaRunSFX = AudioClip.Create("PumaRun", 44100, 1, 44100, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void SwitchToBehaviourState(int stateIndex)
    {
        if (stateIndex == 2 && currentBehaviourStateIndex != 2)
        {
            startedScreamingInAttack = false;
            timeSpentAttacking = 0f;
        }
        else if (stateIndex != 2) scratching = false;
        base.SwitchToBehaviourState(stateIndex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        base.Update();
        if (nearPlayers == null)
        {
            nearPlayers = new List<PlayerControllerB>();
            excludeTreesTemporarily = new List<GameObject>();
        }
        if (isEnemyDead) return;
        float dt = Time.deltaTime;
        if (startled && (startledTimer -= dt) <= 0f)
        {
            startled = false;
            EnemyStandIn.Anim(this, "Startled", false);
        }
        pingAttentionTimer -= dt;
        scaredMeter = Mathf.Max(0f, scaredMeter - 0.2f * dt);
        if (clingingToTree) TreeFrame(dt);
        else if (currentBehaviourStateIndex == 2) timeSpentAttacking += dt;
        string want = clingingToTree ? "InTree" : currentBehaviourStateIndex == 2 ? "PumaAttack1"
            : currentBehaviourStateIndex == 1 ? "StalkingWalk" : "PumaRun";
        if (want == shownAnimation || creatureAnimator == null) return;
        shownAnimation = want;
        creatureAnimator.Play(want);
        if (want != "PumaRun" || creatureSFX == null) return;
        creatureSFX.clip = pumaRunSFX;
        creatureSFX.Play();
    }

    private void TreeFrame(float dt)
    {
        if (treeState == TreeState.Clinging) return;
        treeTimer += dt;
        float t = Mathf.Min(1f, treeTimer / 0.8f);
        bool climb = treeState == TreeState.Climbing;
        transform.position = Vector3.Lerp(climb ? treeBottomPosition : leapFromPosition, climb ? treeTopPosition : clingIdlePosition, t);
        if (t < 1f) return;
        if (treeState != TreeState.Dropping)
        {
            treeState = TreeState.Clinging;
            return;
        }
        clingingToTree = false;
        TargetTree = null;
        timeAtLastDrop = Time.realtimeSinceStartup;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead || nearPlayers == null) return;
        nearPlayers.Clear();
        foreach (PlayerControllerB pl in StartOfRound.Instance.allPlayerScripts)
            if (pl != null && pl.isPlayerControlled && !pl.isPlayerDead && Vector3.Distance(pl.transform.position, transform.position) < 20f)
                nearPlayers.Add(pl);
        if (clingingToTree)
        {
            if (nearPlayers.Count > 0 && StartTreeDropOnLocalClient(true))
                StartTreeDropRpc(clingIdlePosition, leapFromPosition, treeClingRotation, true);
            return;
        }
        PlayerControllerB p = EnemyStandIn.Nearest(this, 20f);
        if (p != null) PingAttention(p.transform.position);
        switch (currentBehaviourStateIndex)
        {
            case 0:
                if (p != null) { SwitchToBehaviourState(1); break; }
                ChooseTargetTree();
                if (TargetTree == null) break;
                EnemyStandIn.GoTo(this, TargetTree.transform.position);
                if (Vector3.Distance(TargetTree.transform.position, transform.position) < 2f && StartTreeClimbOnLocalClient())
                    StartTreeClimbRpc(treeBottomPosition, treeTopPosition, treeClingRotation);
                break;
            case 1:
                if (p == null) { RemoveCurrentStalkNode(); SwitchToBehaviourState(0); break; }
                targetPlayer = p;
                EnemyStandIn.GoTo(this, currentStalkNode != null ? currentStalkNode.transform.position : p.transform.position);
                if (Vector3.Distance(p.transform.position, transform.position) < 5f) SwitchToBehaviourState(2);
                break;
            case 2:
                if (p == null || timeSpentAttacking > 6f) { SwitchToBehaviourState(0); break; }
                targetPlayer = p;
                EnemyStandIn.GoTo(this, p.transform.position);
                if (!startedScreamingInAttack && attackSFX != null) { startedScreamingInAttack = true; attackSFX.Play(); }
                if (Time.time < nextScratch || EnemyStandIn.Nearest(this, 2.5f, true) != p) break;
                nextScratch = Time.time + 1f;
                scratching = true;
                p.DamagePlayerFromOtherClientServerRpc(7, (p.transform.position - transform.position).normalized, -1);
                PumaDamagePlayerRpc((int)p.playerClientId);
                break;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool PlayerIsTargetable(PlayerControllerB playerScript, bool cannotBeInShip = false, bool overrideInsideFactoryCheck = false, bool overrideShipCheck = false)
    {
        // In this stub the override adds nothing to EnemyAI's own check, so every targeting rule
        // comes from the base class.
        return base.PlayerIsTargetable(playerScript, cannotBeInShip, overrideInsideFactoryCheck, overrideShipCheck);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChooseTargetTree()
    {
        float best = 30f;
        TargetTree = null;
        foreach (GameObject tree in AllTreeNodes)
        {
            if (tree == null || excludeTrees.Contains(tree) || excludeTreesTemporarily.Contains(tree)) continue;
            float d = Vector3.Distance(tree.transform.position, transform.position);
            if (d < best) { best = d; TargetTree = tree; }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PingAttention(Vector3 attentionPosition)
    {
        if (pingAttentionTimer > 0f) return;
        pingAttentionTimer = 4f;
        Vector3 to = EnemyStandIn.Flat(attentionPosition - transform.position);
        if (to.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(to);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0)
    {
        if (currentBehaviourStateIndex != 1 || noiseLoudness < 0.5f || Vector3.Distance(noisePosition, transform.position) > 10f) return;
        scaredMeter += noiseLoudness;
        startled = true;
        startledTimer = 1.5f;
        EnemyStandIn.Anim(this, "Startled", true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveCurrentStalkNode()
    {
        currentStalkNode = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CalculateAnimationDirection(float maxValue)
    {
        float dt = Time.deltaTime;
        Vector3 moved = transform.position - previousPosition;
        previousPosition = transform.position;
        if (creatureAnimator != null && dt > 0f)
            creatureAnimator.SetFloat("WalkForward", Mathf.Clamp(Vector3.Dot(moved, transform.forward) / dt, -maxValue, maxValue));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PumaDamagePlayerRpc(int playerId)
    {
        PlayerControllerB p = StartOfRound.Instance.allPlayerScripts[playerId];
        p.AddBloodToBody();
        if (p.scratchesOnFace != null) p.scratchesOnFace.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncHidingQuicklyRpc(bool hiding)
    {
        hidingQuickly = hiding;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncStalkingFrozenRpc(bool frozen)
    {
        stalkingFrozen = stalkingFrozenAnim = frozen;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartTreeClimbOnLocalClient()
    {
        if (clingingToTree || TargetTree == null) return false;
        Vector3 foot = TargetTree.transform.position;
        Vector3 dir = EnemyStandIn.Flat(foot - transform.position);
        dir = dir.sqrMagnitude > 0.01f ? dir.normalized : transform.forward;
        treeBottomPosition = new Vector3(foot.x, transform.position.y, foot.z) - dir * 0.5f;
        treeTopPosition = treeBottomPosition + Vector3.up * 5f;
        treeClingRotation = Quaternion.LookRotation(dir);
        transform.rotation = treeClingRotation;
        targetPlayer = null;
        clingingToTree = true;
        treeState = TreeState.Climbing;
        treeTimer = 0f;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartTreeClimbRpc(Vector3 treeBottomPosition, Vector3 treeTopPosition, Quaternion treeClingRotation)
    {
        // In this stub the Rpc only copies its arguments into this object's fields and sends
        // nothing to other clients; it starts no climb itself, so the puma moves only because
        // StartTreeClimbOnLocalClient has already set clingingToTree, treeState and treeTimer, as
        // DoAIInterval does before calling it.
        this.treeBottomPosition = treeBottomPosition;
        this.treeTopPosition = treeTopPosition;
        this.treeClingRotation = treeClingRotation;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartLeapToTree(bool fromServer)
    {
        // fromServer is not read anywhere in this stub's leap choice.
        if (!clingingToTree || treeState != TreeState.Clinging || TargetTree == null) return false;
        if (excludeTreesTemporarilyTime > 0) { excludeTreesTemporarilyTime--; return false; }
        GameObject best = null;
        float bestScore = float.MaxValue;
        foreach (GameObject tree in AllTreeNodes)
        {
            if (tree == null || tree == TargetTree || excludeTrees.Contains(tree) || excludeTreesTemporarily.Contains(tree)) continue;
            float d = Vector3.Distance(EnemyStandIn.Flat(tree.transform.position), EnemyStandIn.Flat(transform.position));
            if (d < 2f || d > 24f) continue;
            float score = EndTargetTree != null ? Vector3.Distance(tree.transform.position, EndTargetTree.transform.position) : d;
            if (score < bestScore) { bestScore = score; best = tree; }
        }
        if (best == null)
        {
            if (++leapAttempts > 3) excludeTreesTemporarilyTime = 5;
            return false;
        }
        Vector3 dir = EnemyStandIn.Flat(best.transform.position - transform.position).normalized;
        leapFromPosition = transform.position;
        clingIdlePosition = best.transform.position - dir * 0.5f + Vector3.up * (transform.position.y - TargetTree.transform.position.y);
        treeClingRotation = Quaternion.LookRotation(dir);
        transform.rotation = treeClingRotation;
        leapAnimationB = !leapAnimationB;
        leapAttempts = 0;
        TargetTree = best;
        treeState = TreeState.Leaping;
        treeTimer = 0f;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartLeapToTreeRpc(Vector3 leapFromPosition, Vector3 clingIdlePosition, Quaternion treeClingRotation, bool leapAnimationB)
    {
        // Like StartTreeClimbRpc, this stub only stores the leap values; treeState and treeTimer
        // are left as they are, so a leap plays only on the object where StartLeapToTree ran.
        this.leapFromPosition = leapFromPosition;
        this.clingIdlePosition = clingIdlePosition;
        this.treeClingRotation = treeClingRotation;
        this.leapAnimationB = leapAnimationB;
    }

    // Lands on the nav mesh 1.5 m behind the tree side it clings to.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartTreeDropOnLocalClient(bool fromServer)
    {
        if (!clingingToTree || treeState != TreeState.Clinging) return false;
        if (!NavMesh.SamplePosition(transform.position - transform.forward * 1.5f, out NavMeshHit hit, 8f, -1)) return false;
        leapFromPosition = transform.position;
        clingIdlePosition = hit.position;
        treeState = TreeState.Dropping;
        treeTimer = 0f;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartTreeDropRpc(Vector3 clingIdlePosition, Vector3 leapFromPosition, Quaternion treeClingRotation, bool fromServer)
    {
        // Only the two positions and the rotation are stored; fromServer is ignored and treeState
        // is not set to Dropping, so in this stub only StartTreeDropOnLocalClient starts the fall.
        this.clingIdlePosition = clingIdlePosition;
        this.leapFromPosition = leapFromPosition;
        this.treeClingRotation = treeClingRotation;
    }
}
