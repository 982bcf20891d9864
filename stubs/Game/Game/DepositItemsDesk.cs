// Stand-in for the game's DepositItemsDesk, the Company's counter and the creature behind its hatch.
// Scrap placed on the counter (PlaceItemOnCounter) is grabbed once the hatch is open and grabObjectsTimer has
// run down from grabObjectsWaitTime: the grab (1.5 s) takes the items, then the selling (1.5 s) ends with the
// hatch shutting. On its own temper its patience drops a point every 10 s (SetPatienceServerRpc); at none it
// attacks (AttackPlayersServerRpc, 3 s), killing players at the counter through CollisionDetect.
// MakeWarningNoiseClientRpc growls for a second; OpenShutDoorClientRpc opens or shuts the hatch.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class DepositItemsDesk : Unity.Netcode.NetworkBehaviour
{
    public bool attacking;
    public CompanyMood currentMood;
    public bool doorOpen;
    public float grabObjectsTimer;
    public float grabObjectsWaitTime = 3f;
    public bool inGrabbingObjectsAnimation;
    public bool inSellingItemsAnimation;
    public List<GrabbableObject> itemsOnCounter = new List<GrabbableObject>();
    public float patienceLevel = 3f;
    public float timeSinceAttacking;
    public BoxCollider triggerCollider;
    public AudioSource deskAudio;
    public int itemsSold;
    private bool grabbing;
    private float attackTimer, grabTimer, sellTimer, patienceTimer;

    public void PlaceItemOnCounter(GrabbableObject item)
    {
        itemsOnCounter.Add(item);
        grabObjectsTimer = grabObjectsWaitTime;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        float dt = Time.deltaTime;
        timeSinceAttacking += dt;
        if (attacking)
        {
            Vector3 counter = triggerCollider != null ? triggerCollider.transform.TransformPoint(triggerCollider.center) : transform.position;
            foreach (PlayerControllerB p in StartOfRound.Instance.allPlayerScripts)
                if (p != null && !p.isPlayerDead && Vector3.Distance(p.transform.position, counter) < 4f) CollisionDetect((int)p.playerClientId);
            if ((attackTimer -= dt) <= 0f)
            {
                attacking = false;
                timeSinceAttacking = 0f;
            }
        }
        if (!grabbing && !inGrabbingObjectsAnimation && itemsOnCounter.Count > 0 && doorOpen && !attacking && (grabObjectsTimer -= dt) <= 0f)
        {
            grabbing = inGrabbingObjectsAnimation = true;
            grabTimer = 1.5f;
        }
        else if (grabbing && (grabTimer -= dt) <= 0f)
        {
            foreach (GrabbableObject item in itemsOnCounter) if (item != null) Destroy(item.gameObject);
            itemsSold += itemsOnCounter.Count;
            itemsOnCounter.Clear();
            grabbing = inGrabbingObjectsAnimation = false;
            inSellingItemsAnimation = true;
            sellTimer = 1.5f;
        }
        if (inSellingItemsAnimation && (sellTimer -= dt) <= 0f)
        {
            inSellingItemsAnimation = false;
            OpenShutDoorClientRpc(false);
        }
        if ((patienceTimer += dt) >= 10f && !attacking)
        {
            patienceTimer = 0f;
            SetPatienceServerRpc(patienceLevel - 1f);
            if (patienceLevel <= 0f && timeSinceAttacking > 15f)
            {
                AttackPlayersServerRpc();
                SetPatienceServerRpc(3f);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPatienceServerRpc(float setPatience) { patienceLevel = setPatience; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AttackPlayersServerRpc()
    {
        if (attacking || currentMood == null) return;
        attacking = true;
        attackTimer = 3f;
    }

    // A player the attacking creature touched dies.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CollisionDetect(int playerId)
    {
        PlayerControllerB[] all = StartOfRound.Instance.allPlayerScripts;
        if (attacking && playerId >= 0 && playerId < all.Length) all[playerId].KillPlayer(Vector3.up * 5f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MakeWarningNoiseClientRpc()
    {
        if (deskAudio != null) deskAudio.PlayOneShot(AudioClip.Create("Growl", 44100, 1, 44100, false));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenShutDoorClientRpc(bool open) { doorOpen = open; }
}
