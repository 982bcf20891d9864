// Stand-in for the voice mod's Opus codec (the assembly Mirage.Core): 20 ms frames of 48 kHz mono
// audio, encoded and decoded with Concentus. OpusEncoder() is what the plug-in looks up by reflection;
// OpusDecoder() is what the stand-in's AudioStream (assembly Mirage) decodes with.
using System;
using Concentus;
using Concentus.Enums;
namespace Mirage.Core.Audio.Opus
{
    public static class Codec
    {
        public const int SampleRate = 48000;
        public const int FrameSize = 960;

        public static Encoder OpusEncoder() { return new Encoder(); }
        public static Decoder OpusDecoder() { return new Decoder(); }

        public sealed class Encoder
        {
            readonly IOpusEncoder opus = OpusCodecFactory.CreateEncoder(SampleRate, 1, OpusApplication.OPUS_APPLICATION_VOIP);

            // Encodes frameSize samples from pcm[offset]; returns the bytes written to output[outputOffset].
            public int Encode(float[] pcm, int offset, int frameSize, byte[] output, int outputOffset, int maxLength)
            {
                return opus.Encode(new ReadOnlySpan<float>(pcm, offset, frameSize), frameSize,
                    new Span<byte>(output, outputOffset, maxLength), maxLength);
            }
        }

        public sealed class Decoder
        {
            readonly IOpusDecoder opus = OpusCodecFactory.CreateDecoder(SampleRate, 1);

            // Decodes one packet; returns its samples (one frame).
            public float[] Decode(byte[] data, int length)
            {
                var pcm = new float[FrameSize];
                int n = opus.Decode(new ReadOnlySpan<byte>(data, 0, length), pcm, FrameSize);
                if (n < pcm.Length) Array.Resize(ref pcm, Math.Max(0, n));
                return pcm;
            }
        }
    }
}
