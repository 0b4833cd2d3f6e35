// Stand-in for the Unity engine: a small object model with Unity's lifetime rules, so the plug-in runs outside Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
  internal bool destroyed;
  public virtual string name { get; set; }
  public static implicit operator bool(Object o) => o is not null && !o.destroyed;
  public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
  public static bool operator !=(Object a, Object b) => !(a == b);
  /// <summary>
  /// Unity delays destruction until the end of the frame; this stub destroys at once, including
  /// children and components, and calls OnDestroy immediately.
  /// </summary>
  public static void Destroy(Object o) => DestroyImmediate(o);
  public static void DestroyImmediate(Object o)
  {
    if(!o) return;
    o.destroyed = true;
    if(o is GameObject go) { foreach(var t in go.transform.children.ToArray()) DestroyImmediate(t.gameObject); foreach(var c in go.components.ToArray()) DestroyImmediate(c); }
    if(o is Component component) { component.gameObject.components.Remove(component); Component.all.Remove(component); component.Call("OnDestroy"); }
  }
  /// <summary>
  /// Unlike Unity, this returns only components, never GameObjects or ScriptableObjects, and it
  /// includes components on inactive objects.
  /// </summary>
  public static T[] FindObjectsOfType<T>() where T : Object => Component.all.OfType<T>().ToArray();
}

public sealed class GameObject : Object
{
  internal readonly List<Component> components = new();
  public bool activeSelf { get; private set; } = true;
  public Transform transform { get; }
  public GameObject(string name = null) { this.name = name; transform = AddComponent<Transform>(); }
  public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
  public Component AddComponent(Type type)
  {
    var c = (Component)Activator.CreateInstance(type, true);
    c.gameObject = this; components.Add(c); Component.all.Add(c);
    if(activeSelf) c.Wake();
    return c;
  }
  /// <summary>As in Unity, components added while inactive wake when the object is activated.</summary>
  public void SetActive(bool value) { activeSelf = value; if(value) foreach(var c in components.ToArray()) c.Wake(); }
  public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
  /// <summary>
  /// The includeInactive argument is ignored here, unlike Unity, which skips inactive children
  /// unless it is true.
  /// </summary>
  public T[] GetComponentsInChildren<T>(bool includeInactive = false) => components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
}

public class Component : Object
{
  internal static readonly List<Component> all = new();
  bool awake;
  public GameObject gameObject { get; internal set; }
  public Transform transform => gameObject.transform;
  public override string name { get => gameObject.name; set => gameObject.name = value; }
  internal void Wake() { if(!awake) { awake = true; Call("Awake"); } }
  internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
  public T GetComponent<T>() => gameObject.GetComponent<T>();
  public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? (transform.parent ? transform.parent.GetComponentInParent<T>() : null);
  public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public class Transform : Component
{
  internal readonly List<Transform> children = new();
  public Transform parent { get; private set; }
  public Vector3 position { get; set; }
  /// <summary>
  /// worldPositionStays is ignored, and position is a plain value that never follows the parent,
  /// unlike a Unity Transform.
  /// </summary>
  public void SetParent(Transform p, bool worldPositionStays = true) { parent?.children.Remove(this); parent = p; p?.children.Add(this); }
}

public class Behaviour : Component { public bool enabled = true; }
public class MonoBehaviour : Behaviour { }
public class ScriptableObject : Object { }
public class Renderer : Component { public bool enabled = true; }
public class AudioSource : Behaviour { public bool mute; }
public class ParticleSystemForceField : Behaviour { public float endRange; }
public class Light : Behaviour { public LightType type; public Color color; public LightShadows shadows; public float range, intensity; }
public class Texture2D : Object
{
  byte[] data;
  public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
  public void LoadRawTextureData(byte[] bytes) => data = bytes;
  public byte[] GetRawTextureData() => data;
  public void Apply() { }
}
public class Sprite : Object
{
  public Texture2D texture { get; private set; }
  public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
}

public record struct Vector2(float x, float y);
public record struct Vector3(float x, float y, float z) { public static Vector3 up => new(0, 1, 0); public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z); }
public record struct Rect(float x, float y, float width, float height);
public record struct Color(float r, float g, float b, float a) { public static Color white => new(1, 1, 1, 1); }
public enum LightType { Point }
public enum LightShadows { None }
public enum TextureFormat { RGBA32 }
public enum KeyCode { None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

public static class Time { public static float unscaledTime { get; internal set; } }
public static class Mathf { public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value)); }
public static class Input
{
  internal static KeyCode down;
  public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == down;
}

/// <summary>Plays the engine's player loop for the example and the tests.</summary>
public static class Host
{
  /// <summary>Each frame is 0.05 s: Update, then LateUpdate, on every live enabled MonoBehaviour.</summary>
  public static void Frame(int count = 1)
  {
    for(int i = 0; i < count; i++)
    {
      Time.unscaledTime += .05f;
      foreach(var method in new[]{"Update", "LateUpdate"}) foreach(var b in Component.all.OfType<MonoBehaviour>().ToArray()) if(b && b.enabled) b.Call(method);
    }
  }
  /// <summary>The key reads as down for one frame.</summary>
  public static void Press(KeyCode key) { Input.down = key; Frame(); Input.down = KeyCode.None; }
  /// <summary>Destroys every object, as leaving a scene does.</summary>
  public static void Reset() { foreach(var c in Component.all.ToArray()) Object.Destroy(c.gameObject); }
}
