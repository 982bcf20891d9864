// Stand-in for Dissonance's DissonanceComms (the game's voice chat): IsMuted, the subscribers to the
// recorded microphone, and a microphone the host plays into. PlayIntoMic (stand-in only) loops a
// recording; while the game's mic is on (IngamePlayerSettings' settings.micEnabled; IsMuted only stops
// sending the voice, the recording still goes on, as with the real capture) Update hands each subscriber
// the next deltaTime's worth of it (1/60 s a frame) at the recording's own rate and channel count.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dissonance.Audio.Capture;
using NAudio.Wave;
using UnityEngine;
namespace Dissonance
{
public partial class DissonanceComms : MonoBehaviour
{
    public bool IsMuted { get; set; }
    readonly List<IMicrophoneSubscriber> subscribers = new List<IMicrophoneSubscriber>();
    float[] recording;
    WaveFormat format;
    double played;   // Seconds of mic time while on.
    long handed;     // Sample frames handed out so far.

    [MethodImpl(MethodImplOptions.NoInlining)] public void SubscribeToRecordedAudio(IMicrophoneSubscriber listener)
    {
        if (listener != null && !subscribers.Contains(listener)) subscribers.Add(listener);
    }
    [MethodImpl(MethodImplOptions.NoInlining)] public bool UnsubscribeFromRecordedAudio(IMicrophoneSubscriber listener) { return subscribers.Remove(listener); }

    // Stand-in only: interleaved samples, played over and over (as if someone kept talking), replacing
    // whatever was playing.
    public void PlayIntoMic(float[] samples, int sampleRate, int channels)
    {
        recording = samples;
        format = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels);
        played = 0;
        handed = 0;
    }

    void Update()
    {
        var settings = IngamePlayerSettings.Instance != null ? IngamePlayerSettings.Instance.settings : null;
        if (recording == null || settings == null || !settings.micEnabled) return;
        int channels = format.Channels, frames = recording.Length / channels;
        played += Time.deltaTime;
        long due = (long)(played * format.SampleRate);
        while (handed < due && frames > 0)
        {
            int at = (int)(handed % frames);
            int n = (int)Math.Min(due - handed, frames - at);
            var buffer = new ArraySegment<float>(recording, at * channels, n * channels);
            handed += n;
            foreach (var s in subscribers.ToArray()) s.ReceiveMicrophoneData(buffer, format);
        }
    }
}

}
