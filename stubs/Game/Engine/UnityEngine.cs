using System;
using System.Collections;
using System.Collections.Generic;
using Dissonance;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.EventSystems;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Unity.Netcode;
using GameNetcodeStuff;
using NAudio.Wave;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Dissonance.Audio.Capture;
namespace UnityEngine
{
public partial class Animator : Behaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)] public bool GetBool(string name) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public bool IsInTransition(int layerIndex) { return default; }
    public int layerCount { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Rebind() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void ResetTrigger(string name) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBool(string name, bool value) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetFloat(string name, float value) { }
}

public partial struct AnimatorStateInfo
{
    public int fullPathHash { get { return default; } set { } }
    [MethodImpl(MethodImplOptions.NoInlining)] public bool IsName(string name) { return default; }
    public float normalizedTime { get { return default; } set { } }
}

public partial class AudioClip : Object
{
}

public partial class AudioListener : Behaviour
{
}

public partial class AudioSource : Behaviour
{
    public AudioClip clip { get; set; }
    public bool isPlaying { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Play() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Stop() { }
    public float volume { get; set; }
}

public partial class Behaviour : Component
{
    public bool enabled { get; set; }
    public bool isActiveAndEnabled { get; set; }
}

public partial struct Bounds
{
    public Vector3 center { get { return default; } set { } }
}

public partial class BoxCollider : Collider
{
    public Vector3 center { get; set; }
}

public partial class Camera : Behaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void CopyFrom(Camera other) { }
    public int cullingMask { get; set; }
    public float fieldOfView { get; set; }
}

public partial class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }
    public int sortingOrder { get; set; }
}

public partial class CharacterController : Collider
{
    public Vector3 center { get; set; }
    public LayerMask excludeLayers { get; set; }
    public float height { get; set; }
    public LayerMask includeLayers { get; set; }
    public bool isGrounded { get; set; }
    public float minMoveDistance { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public CollisionFlags Move(Vector3 motion) { return default; }
    public float radius { get; set; }
    public float skinWidth { get; set; }
    public float slopeLimit { get; set; }
    public float stepOffset { get; set; }
}

public partial class Collider : Component
{
    public Bounds bounds { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public Vector3 ClosestPoint(Vector3 position) { return default; }
    public bool enabled { get; set; }
}

public enum CollisionFlags
{
    Above,
    Below,
}

public struct Color
{
    public Color(float r, float g, float b, float a) { }
    public static Color white { get { return default; } }
}

public partial class Component : Object
{
    public GameObject gameObject { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponent<T>() { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public Component GetComponent(Type type) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public Component GetComponentInChildren(Type t) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponentInChildren<T>(bool includeInactive) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponentInChildren<T>() { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public Component GetComponentInParent(Type t) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponentInParent<T>() { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public T[] GetComponents<T>() { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public T[] GetComponentsInChildren<T>() { return default; }
    public Transform transform { get; set; }
}

public partial class ControllerColliderHit
{
    public Collider collider { get; set; }
    public Vector3 normal { get; set; }
}

public partial class Coroutine
{
}

public partial class DefaultExecutionOrder : System.Attribute
{
    public DefaultExecutionOrder(int order) { }
}

public partial class Font : Object
{
    [MethodImpl(MethodImplOptions.NoInlining)] public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) { return default; }
}

public partial class GameObject : Object
{
    public GameObject(string name) { }
    public GameObject(string name, params Type[] components) { }
    public GameObject() { }
    public bool activeSelf { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public T AddComponent<T>() where T : Component { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponent<T>() { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponentInChildren<T>(bool includeInactive) { return default; }
    public int layer { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetActive(bool value) { }
    public Transform transform { get; set; }
}

public enum HideFlags
{
    HideAndDontSave,
}

public enum HorizontalWrapMode
{
    Overflow,
}

public partial struct LayerMask
{
    [MethodImpl(MethodImplOptions.NoInlining)] public static string LayerToName(int layer) { return default; }
    public static implicit operator LayerMask(int intVal) => default;
}

public partial class Light : Behaviour
{
    public Color color { get; set; }
    public float intensity { get; set; }
    public float range { get; set; }
    public LightType type { get; set; }
}

public enum LightType
{
    Point,
}

public partial struct Mathf
{
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Abs(float f) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static int CeilToInt(float f) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Clamp(float value, float min, float max) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float DeltaAngle(float current, float target) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Lerp(float a, float b, float t) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Max(float a, float b) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Min(float a, float b) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float MoveTowards(float current, float target, float maxDelta) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float MoveTowardsAngle(float current, float target, float maxDelta) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Repeat(float t, float length) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Sqrt(float f) { return default; }
}

public partial class MonoBehaviour : Behaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)] public Coroutine StartCoroutine(IEnumerator routine) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopAllCoroutines() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopCoroutine(Coroutine routine) { }
}

public partial class Object
{
    [MethodImpl(MethodImplOptions.NoInlining)] public static void Destroy(Object obj) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public static void DontDestroyOnLoad(Object target) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public static T FindObjectOfType<T>() where T : Object { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static T[] FindObjectsOfType<T>() where T : Object { return default; }
    public HideFlags hideFlags { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static T Instantiate<T>(T original, Transform parent) where T : Object { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return default; }
    public string name { get; set; }
    public static bool operator ==(Object x, Object y) => default;
    public static bool operator !=(Object x, Object y) => default;
}

public partial class Physics
{
    [MethodImpl(MethodImplOptions.NoInlining)] public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { hitInfo = default; return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { hitInfo = default; return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static void SyncTransforms() { }
}

public struct Quaternion
{
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Angle(Quaternion a, Quaternion b) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static Quaternion Euler(float x, float y, float z) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static Quaternion Euler(Vector3 euler) { return default; }
    public Vector3 eulerAngles { get { return default; } set { } }
    public static Quaternion identity { get { return default; } }
    [MethodImpl(MethodImplOptions.NoInlining)] public static Quaternion LookRotation(Vector3 forward) { return default; }
    public static Vector3 operator *(Quaternion rotation, Vector3 point) => default;
    [MethodImpl(MethodImplOptions.NoInlining)] public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) { return default; }
}

public enum QueryTriggerInteraction
{
    Collide,
    Ignore,
}

public partial class Random
{
    [MethodImpl(MethodImplOptions.NoInlining)] public static int Range(int minInclusive, int maxExclusive) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Range(float minInclusive, float maxInclusive) { return default; }
}

public partial struct RaycastHit
{
    public Collider collider { get { return default; } set { } }
    public float distance { get { return default; } set { } }
    public Vector3 point { get { return default; } set { } }
}

public partial class RectTransform : Transform
{
    public Vector2 anchoredPosition { get; set; }
    public Vector2 anchorMax { get; set; }
    public Vector2 anchorMin { get; set; }
    public Vector2 pivot { get; set; }
    public Vector2 sizeDelta { get; set; }
}

public partial class Renderer : Component
{
    public bool enabled { get; set; }
    public ShadowCastingMode shadowCastingMode { get; set; }
}

public enum RenderMode
{
    ScreenSpaceOverlay,
}

public partial class Resources
{
    [MethodImpl(MethodImplOptions.NoInlining)] public static T GetBuiltinResource<T>(string path) where T : Object { return default; }
}

public partial class Rigidbody : Component
{
}

public partial class ScriptableObject : Object
{
}

public partial class SkinnedMeshRenderer : Renderer
{
}

public enum Space
{
    Self,
}

public enum TextAnchor
{
    UpperRight,
}

public partial class Time
{
    public static float deltaTime { get; }
    public static int frameCount { get; }
    public static float realtimeSinceStartup { get; }
    public static float time { get; }
    public static float unscaledTime { get; }
}

public partial class Transform : Component
{
    public int childCount { get; set; }
    public Vector3 eulerAngles { get; set; }
    public Vector3 forward { get; set; }
    public Vector3 localEulerAngles { get; set; }
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; }
    public Vector3 localScale { get; set; }
    public Transform parent { get; set; }
    public Vector3 position { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { }
    public Quaternion rotation { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetParent(Transform parent, bool worldPositionStays) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public Vector3 TransformPoint(Vector3 position) { return default; }
}

public struct Vector2
{
    public Vector2(float x, float y) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public static Vector2 ClampMagnitude(Vector2 vector, float maxLength) { return default; }
    public static Vector2 operator *(Vector2 a, float d) => default;
    public float x;
    public float y;
    public static Vector2 zero { get { return default; } }
}

public struct Vector3
{
    public Vector3(float x, float y, float z) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Angle(Vector3 from, Vector3 to) { return default; }
    public static Vector3 back { get { return default; } }
    [MethodImpl(MethodImplOptions.NoInlining)] public static float Distance(Vector3 a, Vector3 b) { return default; }
    public static Vector3 down { get { return default; } }
    public static Vector3 forward { get { return default; } }
    [MethodImpl(MethodImplOptions.NoInlining)] public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return default; }
    public float magnitude { get { return default; } set { } }
    [MethodImpl(MethodImplOptions.NoInlining)] public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Normalize() { }
    public Vector3 normalized { get { return default; } set { } }
    public static Vector3 operator +(Vector3 a, Vector3 b) => default;
    public static Vector3 operator /(Vector3 a, float d) => default;
    public static bool operator ==(Vector3 lhs, Vector3 rhs) => default;
    public static bool operator !=(Vector3 lhs, Vector3 rhs) => default;
    public static Vector3 operator *(Vector3 a, float d) => default;
    public static Vector3 operator -(Vector3 a, Vector3 b) => default;
    public static Vector3 positiveInfinity { get { return default; } }
    public float sqrMagnitude { get { return default; } set { } }
    [MethodImpl(MethodImplOptions.NoInlining)] public string ToString(string format) { return default; }
    public static Vector3 up { get { return default; } }
    public float y;
    public static Vector3 zero { get { return default; } }
}

public enum VerticalWrapMode
{
    Overflow,
}

}
