// Stand-in for the voice mod's audio stream on an enemy: the line of voice it plays. A line starts with
// InitializeAudioReceiverClientRpc (its length in samples); each packet of SendPacketClientRpc is decoded
// with Concentus into Samples (stand-in only: 48 kHz mono, at the packet's position) and into the clip
// of the enemy's AudioSource (Audio, stand-in only), which starts playing once a second has come in. Packets from
// a sender other than AllowedSenderId (None: anyone) are dropped; here every RPC comes from the local client.
namespace Mirage.Unity

open Unity.Netcode
open UnityEngine
open Mirage.Core.Audio.Opus
open Mirage.Domain.Audio.Packet

module AudioStream =
    [<AllowNullLiteral>]
    type AudioStream() =
        inherit MonoBehaviour()
        let mutable decoder : Codec.Decoder = null
        let mutable length = 0
        member val AllowedSenderId : uint64 option = None with get, set
        member val Audio : AudioSource = null with get, set
        member val Samples = ResizeArray<float32>() with get, set

        member private this.Awake() = this.Audio <- this.gameObject.AddComponent<AudioSource>()

        member this.InitializeAudioReceiverClientRpc(lengthSamples: int) =
            decoder <- Codec.OpusDecoder()
            length <- lengthSamples
            this.Samples <- ResizeArray<float32>()
            this.Audio.Stop()
            this.Audio.clip <- AudioClip.Create("voice line", lengthSamples, 1, Codec.SampleRate, true)

        member this.SendPacketClientRpc(packet: OpusPacket) =
            let sender = if isNull NetworkManager.Singleton then 0UL else NetworkManager.Singleton.LocalClientId
            let allowed =
                match this.AllowedSenderId with
                | Some id -> id = sender
                | None -> true
            if allowed && not (isNull decoder) && packet.SamplePosition >= this.Samples.Count then
                let pcm = decoder.Decode(packet.Data, packet.Length)
                if packet.SamplePosition + pcm.Length <= length then
                    // A lost packet leaves silence in its place.
                    while this.Samples.Count < packet.SamplePosition do this.Samples.Add 0.0f
                    this.Samples.AddRange pcm
                    this.Audio.clip.SetData(pcm, packet.SamplePosition) |> ignore
                    if not this.Audio.isPlaying && this.Samples.Count >= Codec.SampleRate then this.Audio.Play()
