// Stand-in for Unity's rendering, audio and animation components (CoreModule, AudioModule, AnimationModule, HDRP):
// they hold what is set on them. AudioSource plays for its clip's length; Animator keeps its parameters by name hash
// and the state set by Play, whose normalizedTime runs one unit a second.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }

public partial class Texture : Object
{
    public int width { get; set; }
    public int height { get; set; }
}
public partial class RenderTexture : Texture
{
    public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
}

public partial class Camera : Behaviour
{
    public float fieldOfView { get; set; } = 60f;
    public float nearClipPlane { get; set; } = 0.3f;
    public float farClipPlane { get; set; } = 1000f;
    public int cullingMask { get; set; } = -1;
    public float depth { get; set; }
    public float aspect { get; set; } = 16f / 9f;
    public bool orthographic { get; set; }
    public RenderTexture targetTexture { get; set; }
    public static Camera main
    {
        get
        {
            foreach (Camera c in Object.FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
            return null;
        }
    }
    // Copies the settings, the transform's place and the layer, as Unity does.
    [MethodImpl(MethodImplOptions.NoInlining)] public void CopyFrom(Camera other)
    {
        fieldOfView = other.fieldOfView;
        nearClipPlane = other.nearClipPlane;
        farClipPlane = other.farClipPlane;
        cullingMask = other.cullingMask;
        depth = other.depth;
        aspect = other.aspect;
        orthographic = other.orthographic;
        targetTexture = other.targetTexture;
        transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        gameObject.layer = other.gameObject.layer;
    }
}

public partial class Light : Behaviour
{
    public LightType type { get; set; } = LightType.Point;
    public Color color { get; set; } = Color.white;
    public float intensity { get; set; } = 1f;
    public float range { get; set; } = 10f;
}

public partial class Renderer : Component
{
    private bool on = true;
    public bool enabled { get => on; set => on = value; }
    public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
}
public partial class MeshRenderer : Renderer { }
public partial class SkinnedMeshRenderer : Renderer { }

public partial class AudioListener : Behaviour
{
    public static float volume { get; set; } = 1f;
}

public partial class AudioClip : Object
{
    private float[] data = new float[0];
    public int samples { get; private set; }
    public int channels { get; private set; } = 1;
    public int frequency { get; private set; } = 44100;
    public float length => frequency > 0 ? samples / (float)frequency : 0f;
    /// <summary>
    /// The stream argument is ignored here, and every clip keeps all its samples in one array; in
    /// Unity a true value makes a streamed clip.
    /// </summary>
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
    public bool SetData(float[] data, int offsetSamples)
    {
        int at = offsetSamples * channels, n = Math.Min(data.Length, this.data.Length - at);
        if (n > 0) Array.Copy(data, 0, this.data, at, n);
        return n >= 0;
    }
    /// <summary>
    /// Reading past the clip's end stops at the end here, where Unity wraps around to the clip's
    /// start.
    /// </summary>
    public bool GetData(float[] data, int offsetSamples)
    {
        int at = offsetSamples * channels, n = Math.Min(data.Length, this.data.Length - at);
        if (n > 0) Array.Copy(this.data, at, data, 0, n);
        return n >= 0;
    }
}

public partial class AudioSource : Behaviour
{
    private bool playing;
    private float started, shotUntil = float.NegativeInfinity;
    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1f;
    public float pitch { get; set; } = 1f;
    public bool loop { get; set; }
    public bool mute { get; set; }
    public bool playOnAwake { get; set; } = true;
    public float spatialBlend { get; set; }
    public float maxDistance { get; set; } = 500f;
    /// <summary>
    /// Counts seconds since Play, not scaled by pitch and not wrapped for a looping clip, unlike
    /// Unity, whose time is the position within the clip.
    /// </summary>
    public float time => isPlaying && clip != null ? Time.time - started : 0f;
    public bool isPlaying
        => isActiveAndEnabled && ((playing && clip != null && (loop || Time.time - started < clip.length)) || Time.time < shotUntil);
    [MethodImpl(MethodImplOptions.NoInlining)] public void Play()
    {
        if (clip == null || !isActiveAndEnabled) return;
        playing = true;
        started = Time.time;
    }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Stop() { playing = false; shotUntil = float.NegativeInfinity; }
    /// <summary>
    /// This only clears playing, so a later Play starts over from zero and one-shots keep going;
    /// this stub has no UnPause.
    /// </summary>
    public void Pause() => playing = false;
    public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
    /// <summary>
    /// volumeScale is ignored in this stub.
    /// </summary>
    public void PlayOneShot(AudioClip clip, float volumeScale)
    {
        if (clip != null && isActiveAndEnabled) shotUntil = Math.Max(shotUntil, Time.time + clip.length);
    }
    private void OnEnable() { if (playOnAwake && clip != null) Play(); }
    private void OnDisable() => Stop();
}

public partial struct AnimatorStateInfo
{
    internal float start, len;
    public int fullPathHash { get; internal set; }
    public int shortNameHash { get; internal set; }
    public float length => len;
    public float normalizedTime => len > 0f ? (Time.time - start) / len : 0f;
    [MethodImpl(MethodImplOptions.NoInlining)] public bool IsName(string name)
    {
        int h = Animator.StringToHash(name);
        return h == shortNameHash || h == fullPathHash;
    }
}

public partial class Animator : Behaviour
{
    private readonly Dictionary<int, float> values = new Dictionary<int, float>();
    private readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
    public int layerCount { get; set; } = 1;
    public float speed { get; set; } = 1f;

    // Unity's hash is its own; any fixed hash of the name does here.
    public static int StringToHash(string name)
    {
        unchecked
        {
            int h = (int)2166136261;
            foreach (char c in name ?? "") h = (h ^ c) * 16777619;
            return h;
        }
    }
    private float Get(int id) => values.TryGetValue(id, out float v) ? v : 0f;

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
    public void SetBool(int id, bool value) => values[id] = value ? 1f : 0f;
    [MethodImpl(MethodImplOptions.NoInlining)] public bool GetBool(string name) => GetBool(StringToHash(name));
    public bool GetBool(int id) => Get(id) != 0f;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetFloat(string name, float value) => values[StringToHash(name)] = value;
    public void SetFloat(int id, float value) => values[id] = value;
    public float GetFloat(string name) => Get(StringToHash(name));
    public float GetFloat(int id) => Get(id);
    public void SetInteger(string name, int value) => values[StringToHash(name)] = value;
    public void SetInteger(int id, int value) => values[id] = value;
    public int GetInteger(string name) => (int)Get(StringToHash(name));
    public int GetInteger(int id) => (int)Get(id);
    /// <summary>
    /// A trigger stays set until ResetTrigger, because no transition consumes it here as one does
    /// in Unity.
    /// </summary>
    public void SetTrigger(string name) => values[StringToHash(name)] = 1f;
    public void SetTrigger(int id) => values[id] = 1f;
    [MethodImpl(MethodImplOptions.NoInlining)] public void ResetTrigger(string name) => values[StringToHash(name)] = 0f;
    public void ResetTrigger(int id) => values[id] = 0f;

    // The state to be in, on a layer (-1: the first); the name may be "Layer.State".
    public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
    {
        string shortName = stateName.Substring(stateName.LastIndexOf('.') + 1);
        states[Math.Max(layer, 0)] = new AnimatorStateInfo
        {
            shortNameHash = StringToHash(shortName),
            fullPathHash = StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName),
            len = 1f,
            start = Time.time - normalizedTime,
        };
    }
    [MethodImpl(MethodImplOptions.NoInlining)] public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        => states.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default;
    /// <summary>
    /// No transitions happen in this stub, so this is always false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public bool IsInTransition(int layerIndex) => false;
    [MethodImpl(MethodImplOptions.NoInlining)] public void Rebind() { values.Clear(); states.Clear(); }
}
}

namespace UnityEngine.Rendering
{
public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine.Rendering.HighDefinition
{
public partial class HDAdditionalCameraData : MonoBehaviour
{
    public bool customRenderingSettings;
    public LayerMask volumeLayerMask = 1;
    public Color backgroundColorHDR = Color.black;
    [MethodImpl(MethodImplOptions.NoInlining)] public void CopyTo(HDAdditionalCameraData data)
    {
        data.customRenderingSettings = customRenderingSettings;
        data.volumeLayerMask = volumeLayerMask;
        data.backgroundColorHDR = backgroundColorHDR;
    }
}

// Its range is the Light's beside it.
public partial class HDAdditionalLightData : MonoBehaviour
{
    public float intensity { get; set; } = 1f;
    public float range
    {
        get { Light l = GetComponent<Light>(); return l != null ? l.range : 10f; }
        set { Light l = GetComponent<Light>(); if (l != null) l.range = value; }
    }
}

public partial class LocalVolumetricFog : MonoBehaviour { }
}
