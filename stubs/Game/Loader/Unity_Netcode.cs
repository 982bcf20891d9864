// Stand-in for Unity Netcode for GameObjects: one process that is the host (client id 0) unless the
// host makes it a client of someone else's lobby (IsHost/IsServer set false, another LocalClientId).
// NetworkObjects spawn and despawn locally; an RPC of the host runs at once on the host.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Unity.Netcode
{
public partial class NetworkBehaviour : MonoBehaviour
{
    public NetworkObject NetworkObject { get { return GetComponentInParent<NetworkObject>(); } }
    public bool IsSpawned { get { var n = NetworkObject; return n != null && n.IsSpawned; } }
    public ulong OwnerClientId { get { var n = NetworkObject; return n != null ? n.OwnerClientId : 0ul; } }
    public bool IsOwner { get { var m = NetworkManager.Singleton; return m != null && IsSpawned && OwnerClientId == m.LocalClientId; } }
    public bool IsServer { get { var m = NetworkManager.Singleton; return m != null && m.IsServer; } }
    public bool IsHost { get { var m = NetworkManager.Singleton; return m != null && m.IsHost; } }
}

public partial class NetworkManager : MonoBehaviour
{
    public static NetworkManager Singleton { get; private set; }
    public bool IsHost { get; set; } = true;
    public bool IsServer { get; set; } = true;
    public bool IsConnectedClient { get; set; } = true;
    public ulong LocalClientId { get; set; }

    private void Awake() { Singleton = this; }
}

public partial class NetworkObject : MonoBehaviour
{
    public bool IsSpawned { get; private set; }
    public ulong OwnerClientId { get; set; }

    /// <summary>
    /// Spawn here only marks the object spawned, with no server check and nothing sent to clients.
    /// Netcode throws when a non-server, or a manager that isn't listening, calls it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public void Spawn(bool destroyWithScene = false)
    {
        if (IsSpawned) return;
        IsSpawned = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void Despawn(bool destroy = true)
    {
        IsSpawned = false;
        if (destroy) Destroy(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void ChangeOwnership(ulong newOwnerClientId)
    {
        OwnerClientId = newOwnerClientId;
    }
}

public partial struct NetworkObjectReference
{
    private NetworkObject target;

    public static implicit operator NetworkObjectReference(NetworkObject networkObject)
    {
        return new NetworkObjectReference { target = networkObject };
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
    {
        networkObject = target != null && target.IsSpawned ? target : null;
        return networkObject != null;
    }
}

}
