// Stand-in for Dissonance's microphone subscriber interface: DissonanceComms hands each subscriber the
// recorded audio with its format.
using System;
using NAudio.Wave;
namespace Dissonance.Audio.Capture
{
public interface IMicrophoneSubscriber
{
    void ReceiveMicrophoneData(ArraySegment<float> buffer, WaveFormat format);
    void Reset();
}

}
