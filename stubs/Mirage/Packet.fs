// Stand-in for the voice mod's Opus packet: the byte count, the Opus bytes, and the position of its
// first sample in the line (at 48 kHz).
namespace Mirage.Domain.Audio

module Packet =
    type OpusPacket(length: int, data: byte[], samplePosition: int) =
        member _.Length = length
        member _.Data = data
        member _.SamplePosition = samplePosition
