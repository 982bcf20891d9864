// Stand-in for the game's BreakerBox, the facility's power switches (on one moon only, Experimentation).
using Unity.Netcode;
public partial class BreakerBox : NetworkBehaviour
{
}
