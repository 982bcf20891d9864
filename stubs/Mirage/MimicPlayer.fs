// Stand-in for the voice mod's mimicry on an enemy: which player's voice it uses. It starts mimicking
// a player picked at random among StartOfRound's players; MimicPlayer(clientId) mimics the player with
// that client id, ResetMimicPlayer mimics nobody. The enemy's AudioStream then takes packets only from
// the mimicked player (AllowedSenderId), or from anyone when it mimics nobody.
namespace Mirage.Unity

open GameNetcodeStuff
open UnityEngine
open Mirage.Unity.AudioStream

module MimicPlayer =
    [<AllowNullLiteral>]
    type MimicPlayer() =
        inherit MonoBehaviour()
        member val MimickingPlayer : PlayerControllerB = null with get, set

        member private this.Awake() =
            let players =
                if isNull StartOfRound.Instance || isNull StartOfRound.Instance.allPlayerScripts then [||]
                else StartOfRound.Instance.allPlayerScripts |> Array.filter (fun p -> not (isNull p) && p.isPlayerControlled)
            if players.Length > 0 then
                this.MimicPlayer(int players.[Random.Range(0, players.Length)].playerClientId)

        member this.MimicPlayer(clientId: int) =
            let players = if isNull StartOfRound.Instance then null else StartOfRound.Instance.allPlayerScripts
            if not (isNull players) then
                match players |> Array.tryFind (fun p -> not (isNull p) && p.playerClientId = uint64 clientId) with
                | Some p ->
                    this.MimickingPlayer <- p
                    this.SetSender(Some p.playerClientId)
                | None -> ()

        member this.ResetMimicPlayer() =
            this.MimickingPlayer <- null
            this.SetSender None

        member private this.SetSender(id: uint64 option) =
            let stream = this.GetComponent<AudioStream>()
            if not (isNull stream) then stream.AllowedSenderId <- id
