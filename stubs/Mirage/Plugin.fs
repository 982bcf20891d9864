// Stand-in for the voice mod's plug-in (id qwbarch.Mirage): every frame it gives each enemy without
// them its AudioStream and MimicPlayer.
namespace Mirage

open BepInEx
open UnityEngine
open Mirage.Unity.AudioStream
open Mirage.Unity.MimicPlayer

[<BepInPlugin("qwbarch.Mirage", "Mirage", "1.0.0")>]
type Plugin() =
    inherit BaseUnityPlugin()

    member private this.Update() =
        for e in Object.FindObjectsOfType<EnemyAI>() do
            if isNull (e.GetComponent<AudioStream>()) then
                e.gameObject.AddComponent<AudioStream>() |> ignore
                e.gameObject.AddComponent<MimicPlayer>() |> ignore
