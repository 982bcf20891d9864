/*
 * Sends the host's microphone through a possessed enemy's mimic voice, using the voice mod's types
 * found by reflection. Find looks them up once. Tick starts a line with Begin on a fresh press of
 * the key and keeps it going with Pump while the key is held. It ends the line with End and, two
 * seconds later, restores the enemy's mimic state with PutBack. The static instance mic is the
 * Dissonance microphone subscriber. Its callback mixes and resamples into a ring buffer under a
 * lock, and Pump drains it in 960-sample frames that are encoded and sent as packets.
 */
using System;
using System.Reflection;
using Dissonance;
using Dissonance.Audio.Capture;
using GameNetcodeStuff;
using NAudio.Wave;
using UnityEngine;
namespace ControlCompanyReloaded
{
    /// <summary>
    /// The host's voice, through the possessed enemy.
    /// <para>
    /// Mirage gives enemies an audio stream that plays voice lines as a mimicked player. While
    /// the key is held, the microphone is taken from the game's voice chat, mixed to mono,
    /// resampled to 48 kHz, encoded to Opus and sent as Mirage's own packets on the enemy's
    /// stream. The enemy is made to mimic the host for that, and put back a little after.
    /// </para>
    /// </summary>
    internal sealed class EnemyVoice : IMicrophoneSubscriber
    {
        internal const string Part = "Enemy voice";
        const string MirageGuid = "qwbarch.Mirage";
        const int Rate = 48000;
        const int Frame = 960;            // One 20 ms Opus frame.
        /// <summary>
        /// 50 frames of 20 ms make one second.
        /// </summary>
        const int StartPackets = 50;      // One second: shorter lines are padded to this.
        const int MaxSeconds = 30;        // Past this, we stop, rather than fill the channel for ever.
        /// <summary>
        /// 1500 packets.
        /// </summary>
        const int MaxPackets = MaxSeconds * 50;
        /// <summary>
        /// Seconds after a line ends before Tick runs PutBack.
        /// </summary>
        const float PutBackAfter = 2f;
        static bool looked, found;
        static Type streamType, mimicType;
        static PropertyInfo allowedSender, mimicking;
        static MethodInfo startLine, sendPacket, mimicPlayer, resetMimic, makeEncoder, encode;
        static ConstructorInfo newPacket;
        /// <summary>
        /// The comms object mic is subscribed to. When Begin finds a different one, it subscribes
        /// again.
        /// </summary>
        static DissonanceComms subscribed;
        /// <summary>
        /// What the enemy was doing before the first line. Null when nothing waits to be put back.
        /// </summary>
        static Before saved;
        static EnemyAI talkingAs;
        static Component stream;
        static object encoder;
        /// <summary>
        /// Packets sent in this line. Multiplied by Frame, it is also the next packet's sample
        /// position.
        /// </summary>
        static int sent;
        static bool saidLine, saidPadded, saidMasked;
        /// <summary>
        /// Find runs on first read.
        /// </summary>
        internal static bool Available { get { if (!looked) Find(); return found; } }
        static void Find()
        {
            looked = true;
            BepInEx.PluginInfo info;
            // Without the plugin loaded, found stays false and the key stays off.
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(MirageGuid, out info)) return;
            string version = info.Metadata != null ? info.Metadata.Version.ToString() : "?";
            try
            {
                var mirage = Loaded("Mirage");
                var core = Loaded("Mirage.Core");
                Type packet = null;
                Type codec = null;
                if (mirage != null)
                {
                    streamType = mirage.GetType("Mirage.Unity.AudioStream+AudioStream");
                    mimicType = mirage.GetType("Mirage.Unity.MimicPlayer+MimicPlayer");
                    packet = mirage.GetType("Mirage.Domain.Audio.Packet+OpusPacket");
                }
                if (core != null) codec = core.GetType("Mirage.Core.Audio.Opus.Codec");
                if (streamType != null && packet != null)
                {
                    allowedSender = streamType.GetProperty("AllowedSenderId", BindingFlags.Public | BindingFlags.Instance);
                    startLine = streamType.GetMethod("InitializeAudioReceiverClientRpc", new[] { typeof(int) });
                    sendPacket = streamType.GetMethod("SendPacketClientRpc", new[] { packet });
                    newPacket = packet.GetConstructor(new[] { typeof(int), typeof(byte[]), typeof(int) });
                }
                if (mimicType != null)
                {
                    mimicking = mimicType.GetProperty("MimickingPlayer", BindingFlags.Public | BindingFlags.Instance);
                    mimicPlayer = mimicType.GetMethod("MimicPlayer", new[] { typeof(int) });
                    resetMimic = mimicType.GetMethod("ResetMimicPlayer", Type.EmptyTypes);
                }
                if (codec != null) makeEncoder = codec.GetMethod("OpusEncoder",
                    BindingFlags.Static | BindingFlags.Public, null, Type.EmptyTypes, null);
                if (makeEncoder != null) encode = makeEncoder.ReturnType.GetMethod("Encode",
                    new[] { typeof(float[]), typeof(int), typeof(int), typeof(byte[]), typeof(int), typeof(int) });
                // Every absent piece is added, so one problem line names them all.
                string missing = string.Empty;
                if (streamType == null) missing += " AudioStream";
                if (mimicType == null) missing += " MimicPlayer";
                if (packet == null) missing += " OpusPacket";
                if (allowedSender == null) missing += " AllowedSenderId";
                if (startLine == null) missing += " InitializeAudioReceiverClientRpc";
                if (sendPacket == null) missing += " SendPacketClientRpc";
                if (newPacket == null) missing += " OpusPacket(int,byte[],int)";
                if (mimicking == null) missing += " MimickingPlayer";
                if (mimicPlayer == null) missing += " MimicPlayer(int)";
                if (resetMimic == null) missing += " ResetMimicPlayer";
                if (makeEncoder == null) missing += " Codec.OpusEncoder";
                if (encode == null) missing += " Encode(float[]...)";
                // Begin writes null to this property, which an F# option reads as None.
                if (allowedSender != null && !allowedSender.PropertyType.IsClass) missing += " (AllowedSenderId isn't an F# option)";
                found = missing.Length == 0;
                if (found) Check.Info(Part, "Mirage " + version + " found: " + Keys.TalkAsEnemy.Label + " talks as the enemy");
                else Check.Problem(Part, "Mirage " + version + " lacks what talking as the enemy needs, the key stays off; missing:" + missing);
            }
            catch (Exception ex)
            {
                found = false;
                Check.Problem(Part, "looking into Mirage " + version + ", the key stays off: " + ex);
            }
        }
        static Assembly Loaded(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                try { if (a.GetName().Name == name) return a; }
                catch (Exception) { }
            }
            return null;
        }
        internal static bool Talking { get; private set; }
        internal static string Label(Possession p)
        {
            if (p == null || !p.Alive || !Voice.MicOn() || !Available) return null;
            return Talking ? Panel.Warn("Talking as enemy") : "Talk as enemy";
        }
        // Returns null, or what to say on the key.
        internal static string Tick(PlayerControllerB local, Possession p, bool keysOff)
        {
            // Any exception aborts the line and puts the enemy back at once.
            try
            {
                // Due is float.MaxValue while talking, so this only fires after End has set it.
                if (saved != null && !Talking && Time.time >= saved.Due) PutBack();
                var e = p != null && p.Alive ? p.Enemy : null;
                if (Talking)
                {
                    // The line ends when the key is let go, the enemy changes or is lost, keysOff
                    // is set, the mic goes off, or the stream is gone.
                    bool stillOn = e != null && e == talkingAs && !keysOff && Keys.TalkAsEnemy.Held
                        && Voice.MicOn() && stream != null;
                    if (!stillOn) { End(); return null; }
                    Pump();
                    // After 1500 packets the line ends and the key shows the limit.
                    if (sent >= MaxPackets) { End(); return MaxSeconds + " s at most"; }
                    return null;
                }
                // A line starts only on a fresh press, while going on needs the key held.
                if (e == null || keysOff || local == null || !Keys.TalkAsEnemy.Pressed || !Voice.MicOn() || !Available) return null;
                return Begin(local, e);
            }
            catch (Exception ex) { Check.Problem(Part, "talking as the enemy: " + ex); Abort(); return "Talking as the enemy failed (see the log)"; }
        }
        static string Begin(PlayerControllerB local, EnemyAI e)
        {
            // The components may sit on the enemy, a parent or a child.
            var st = On(e, streamType);
            var mp = On(e, mimicType);
            if (st == null || mp == null) return "No Mirage voice on this enemy";
            var comms = IngamePlayerSettings.Instance != null ? IngamePlayerSettings.Instance.comms : null;
            if (comms == null) return "No voice chat";
            var mimicked = mimicking.GetValue(mp, null) as PlayerControllerB;
            bool masked = e is MaskedPlayerEnemy;
            // A Masked that mimics nobody has no voice to use.
            if (masked && mimicked == null) return "It mimics nobody";
            // What was there before is what gets put back: another enemy's is put back first, and
            // the same enemy's is kept from the first time.
            if (saved != null && saved.Stream != st) PutBack();
            if (saved == null) saved = new Before { Stream = st, Mimic = mp, Mimicked = mimicked,
                Allowed = allowedSender.GetValue(st, null), Masked = masked };
            // A non-Masked enemy is made to mimic the host, by client id cast to int, unless it
            // already does.
            saved.Due = float.MaxValue;   // Not put back while talking.
            // A Masked goes on mimicking whoever it mimics; any other enemy is made to mimic the host.
            if (!masked && mimicked != local) mimicPlayer.Invoke(mp, new object[] { (int)local.playerClientId });
            // Cleared to null; PutBack writes the saved value back.
            allowedSender.SetValue(st, null, null);
            if (masked && mimicked != local && !saidMasked)
            {
                saidMasked = true;
                Check.Info(Part, "a Masked keeps mimicking " + mimicked.playerUsername + (mimicked.isPlayerDead ? string.Empty : ", who doesn't hear the line"));
            }
            if (subscribed != comms)
            {
                comms.SubscribeToRecordedAudio(mic);
                subscribed = comms;
            }
            // Drops audio left from the last line and resets the resampler before capture starts.
            mic.Clear();
            // A new encoder for every line.
            encoder = makeEncoder.Invoke(null, null);
            startLine.Invoke(st, new object[] { Rate * MaxSeconds });
            stream = st;
            talkingAs = e;
            sent = 0;
            // Capture is switched on last, once the stream, counter and encoder are ready. Audio
            // arriving before that is dropped.
            mic.capturing = true;
            Talking = true;
            Check.Info(Part, "talking as " + e.GetType().Name + (mimicked == local || masked ? string.Empty : " (it mimicked " + (mimicked != null ? mimicked.playerUsername : "nobody") + ")"));
            return null;
        }
        /// <summary>
        /// Takes whole 960-sample frames until the ring holds less than one or 1500 packets are
        /// sent. A partial frame stays in the ring.
        /// </summary>
        static void Pump()
        {
            if (!mic.saidFormat && mic.firstFormat != null) { mic.saidFormat = true; Check.Info(Part, "microphone: " + mic.firstFormat); }
            while (sent < MaxPackets && mic.Take(frame)) Send(frame);
            // Reported once, at the 50th packet.
            if (!saidLine && sent >= StartPackets)
            {
                saidLine = true;
                Check.Ok(Part, "sent a second of the host's voice through the enemy (the others start playing it now)");
            }
        }
        static void Send(float[] pcm)
        {
            // The argument array and output buffer are reused: samples 0 to 959 go in, and the
            // whole buffer is offered for output.
            encodeArgs[0] = pcm; encodeArgs[1] = 0; encodeArgs[2] = Frame; encodeArgs[3] = encoded; encodeArgs[4] = 0; encodeArgs[5] = encoded.Length;
            int n = (int)encode.Invoke(encoder, encodeArgs);
            // A failed encode throws, and Tick's catch aborts the line.
            if (n <= 0) throw new InvalidOperationException("the Opus encoder returned " + n);
            // Copied out because encoded is overwritten by the next frame.
            byte[] data = new byte[n];
            Buffer.BlockCopy(encoded, 0, data, 0, n);
            // The third value is the sample position: the fourth packet (sent = 3) starts at 2880.
            object p = newPacket.Invoke(new object[] { n, data, sent * Frame });
            sendPacket.Invoke(stream, new object[] { p });
            sent++;
        }
        // Let go: what is left is sent, a line shorter than a second is padded with silence so
        // that it plays at all, and Mirage is put back a little later.
        static void End()
        {
            // Capture stops first, so only what is already in the ring is sent.
            mic.capturing = false;
            Talking = false;
            try
            {
                if (stream != null)
                {
                    Pump();
                    // A 400 ms line (20 packets) gets 30 silent frames. A line with no packets
                    // gets none.
                    if (sent > 0 && sent < StartPackets && !saidPadded)
                    {
                        saidPadded = true;
                        Check.Info(Part, "a short line (" + sent * 20 + " ms) was padded to a second, or it wouldn't play");
                    }
                    while (sent > 0 && sent < StartPackets) Send(silence);
                }
            }
            finally
            {
                // Runs even if the last sends throw. The exception then reaches Tick, whose Abort
                // puts the enemy back at once.
                if (saved != null) saved.Due = Time.time + PutBackAfter;
                stream = null; talkingAs = null; encoder = null;
            }
        }
        static void Abort()
        {
            // Abort puts the enemy back immediately, without the delay.
            mic.capturing = false;
            Talking = false;
            stream = null; talkingAs = null; encoder = null;
            // If PutBack throws, saved is dropped so it is not tried again.
            try { if (saved != null) PutBack(); }
            catch (Exception ex) { Check.Problem(Part, "putting Mirage back: " + ex.Message); saved = null; }
        }
        static void PutBack()
        {
            var b = saved;
            // Cleared before any call that can throw, so a failing put-back is not retried.
            saved = null;
            if (b == null) return;
            if (b.Stream == null || b.Mimic == null) return;
            // A Masked's mimic was never changed, so only its allowed sender is restored.
            if (!b.Masked && b.Mimic != null)
            {
                var now = mimicking.GetValue(b.Mimic, null) as PlayerControllerB;
                // The mimic is set again only if it changed: back to the saved player, or reset
                // when it had mimicked nobody.
                if (now != b.Mimicked)
                {
                    if (b.Mimicked != null) mimicPlayer.Invoke(b.Mimic, new object[] { (int)b.Mimicked.playerClientId });
                    else resetMimic.Invoke(b.Mimic, null);
                }
            }
            if (b.Stream != null) allowedSender.SetValue(b.Stream, b.Allowed, null);
            Check.Info(Part, "the enemy mimics " + (b.Mimicked != null ? b.Mimicked.playerUsername : "nobody") + " again");
        }
        /// <summary>
        /// Drops everything without putting the enemy back, and unsubscribes, ignoring any error.
        /// </summary>
        internal static void Forget()
        {
            mic.capturing = false;
            Talking = false;
            stream = null; talkingAs = null; encoder = null; saved = null;
            if (subscribed != null)
            {
                try { subscribed.UnsubscribeFromRecordedAudio(mic); }
                catch (Exception) { }
                subscribed = null;
            }
        }
        sealed class Before
        {
            internal Component Stream, Mimic;
            internal PlayerControllerB Mimicked;
            internal object Allowed;
            internal bool Masked;
            internal float Due = float.MaxValue;   // When to put the enemy back.
        }
        /// <summary>
        /// The first match wins: the enemy itself, then its parents, then its children.
        /// </summary>
        static Component On(EnemyAI e, Type t)
        {
            var c = e.GetComponent(t);
            if (c == null) c = e.GetComponentInParent(t);
            if (c == null) c = e.GetComponentInChildren(t);
            return c;
        }
        // Dissonance's side: it hands us the recorded microphone at its own rate and channel
        // count, read off the format that comes with every buffer; it is mixed to mono and
        // resampled to the 48 kHz the encoder counts in.
        static readonly EnemyVoice mic = new EnemyVoice();
        static readonly float[] frame = new float[Frame];
        /// <summary>
        /// 96000 samples, two seconds at 48 kHz. Once full, each new sample overwrites the oldest.
        /// </summary>
        readonly float[] ring = new float[Rate * 2];
        /// <summary>
        /// Grown to fit the largest buffer seen; starts at 480.
        /// </summary>
        float[] mono = new float[Rate / 100];
        int head, count;
        /// <summary>
        /// Read in the microphone callback without taking the lock.
        /// </summary>
        volatile bool capturing;
        /// <summary>
        /// Position of the next output sample among the current buffer's input frames. It carries
        /// over between buffers and can be just below zero.
        /// </summary>
        double resampleAt;
        /// <summary>
        /// The previous buffer's last sample, used when the position falls before this buffer's
        /// first.
        /// </summary>
        float lastIn;
        volatile string firstFormat;
        bool saidFormat;
        readonly object gate = new object();
        public void ReceiveMicrophoneData(ArraySegment<float> buffer, WaveFormat format)
        {
            // Nothing is kept while capture is off.
            if (!capturing || buffer.Array == null || format == null) return;
            int channels = Math.Max(1, format.Channels);
            int rate = format.SampleRate;
            // Samples are interleaved: 960 floats of stereo make 480 frames.
            int frames = buffer.Count / channels;
            if (frames <= 0 || rate <= 0) return;
            lock (gate)
            {
                // Only the first format seen is recorded for the log.
                if (firstFormat == null) firstFormat = rate + " Hz, " + channels + " channel(s)";
                if (mono.Length < frames) mono = new float[frames];
                for (int i = 0; i < frames; i++)
                {
                    float a = 0; for (int c = 0; c < channels; c++) a += buffer.Array[buffer.Offset + i * channels + c];
                    // The channels are averaged into one mono sample.
                    mono[i] = a / channels;
                }
                // At 48 kHz the samples go straight in and the resampler is left alone.
                if (rate == Rate) { for (int i = 0; i < frames; i++) Push(mono[i]); return; }
                // Linear interpolation: it sits at a continuous position across buffers, so
                // nothing is dropped or doubled at the seams.
                double step = rate / (double)Rate;
                while (resampleAt <= frames - 1)
                {
                    int i = (int)Math.Floor(resampleAt);
                    float t = (float)(resampleAt - i);
                    // A negative position lies between lastIn and mono[0].
                    float a = i < 0 ? lastIn : mono[i];
                    float b = mono[i + 1 < frames ? i + 1 : frames - 1];
                    Push(a + (b - a) * t);
                    resampleAt += step;
                }
                // Made relative to the next buffer: 440.6 after 441 frames becomes -0.4, which
                // lastIn then covers.
                resampleAt -= frames;
                lastIn = mono[frames - 1];
            }
        }
        /// <summary>
        /// The subscriber interface's Reset clears the ring and the resampler.
        /// </summary>
        public void Reset() { Clear(); }
        void Clear()
        {
            lock (gate) { head = 0; count = 0; resampleAt = 0; lastIn = 0; }
        }
        void Push(float x)
        {
            ring[(head + count) % ring.Length] = x;
            // When the ring is full, head moves on and the oldest sample is lost.
            if (count < ring.Length) count++; else head = (head + 1) % ring.Length;
        }
        // All of a frame, or none.
        bool Take(float[] into)
        {
            // With fewer samples than the frame length, it returns false and leaves the ring
            // untouched.
            lock (gate)
            {
                if (count < into.Length) return false;
                for (int i = 0; i < into.Length; i++) { into[i] = ring[head]; head = (head + 1) % ring.Length; }
                count -= into.Length;
                return true;
            }
        }
        /// <summary>
        /// A frame of zeros for padding short lines.
        /// </summary>
        static readonly float[] silence = new float[Frame];
        static readonly byte[] encoded = new byte[1275];
        static readonly object[] encodeArgs = new object[6];
    }
}
