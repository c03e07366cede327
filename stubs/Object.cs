namespace UnityEngine {
public class Object {}
public class Component : Object {}
public class Behaviour : Component {}
public class MonoBehaviour : Behaviour {}
public class GameObject : Object {}
public class Transform : Component {}
public class Camera : Behaviour {}
public class Light : Behaviour {}
public class ParticleSystem : Component {}
public class Renderer : Component {}
public class Material : Object {}
public class Texture : Object {}
public class Texture2D : Texture {}
public enum TextureFormat { ARGB32 }
public class Font : Object {}
public struct CharacterInfo {}
public class GUI {}
public class GUIStyle {}
public class GUIContent {}
public class RectOffset {}
public class Input {}
public struct Touch {}
public enum TouchPhase { Began }
public enum KeyCode { None }
public class Screen {}
public class Time {}
public class Application {}
public class PlayerPrefs {}
public class Resources {}
public class Debug {}
public struct Mathf {}
public class GL {}
public class Handheld {}
public class RenderSettings {}
public class WWW {}
public class AssetBundle : Object {}
public class Random {}
public class Animation : Behaviour {}
public class AnimationState {}
public struct Bounds {}
public struct Ray {}
public class AudioClip : Object {}
public class Event {}
public struct Vector2 {}
public struct Vector3 {}
public struct Quaternion {}
public struct Color {}
public struct Matrix4x4 {}
public struct Rect {}
public static class Social {}
}
namespace UnityEngine.SocialPlatforms { public interface ISocialPlatform {} public interface ILocalUser {} }
namespace UnityEngine.SocialPlatforms.Impl { public class Achievement {} }
namespace UnityEngine.Rendering {}
namespace UnityEngine.Rendering { public enum ShadowCastingMode { Off, On } }
