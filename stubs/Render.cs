// Stands in for the Unity engine: cameras, lights, particles, renderers, materials, textures, fonts,
// animation and sound clips. Nothing is drawn or played: each keeps the values set on it. The camera's
// projection between world and viewport is computed for real.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Depth = 3 }

	public class Camera : Behaviour
	{
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		/// <summary>Set, it is used instead of the transform (its view looks down -z, as the engine's does).</summary>
		public Matrix4x4? worldToCameraMatrix;
		public float depth;
		public int cullingMask = -1;
		public Rect rect = new Rect(0, 0, 1, 1);
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float near = 0.3f;
		public float far = 1000f;

		public float pixelWidth { get { return Screen.width * rect.width; } }
		public float pixelHeight { get { return Screen.height * rect.height; } }
		public float aspect { get { return pixelHeight > 0 ? pixelWidth / pixelHeight : 1f; } }

		void HalfSize(float dist, out float hw, out float hh)
		{
			hh = orthographic ? orthographicSize : dist * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			hw = hh * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			if (worldToCameraMatrix.HasValue) { local = worldToCameraMatrix.Value.MultiplyPoint3x4(p); local.z = -local.z; }
			HalfSize(local.z, out float hw, out float hh);
			if (hw == 0 || hh == 0) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / hw * 0.5f + 0.5f, local.y / hh * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			HalfSize(v.z, out float hw, out float hh);
			Vector3 local = new Vector3((v.x - 0.5f) * 2f * hw, (v.y - 0.5f) * 2f * hh, v.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 nearPoint = ViewportToWorldPoint(new Vector3(v.x, v.y, near));
			Vector3 origin = orthographic ? nearPoint : transform.position;
			Vector3 dir = orthographic ? transform.forward : nearPoint - transform.position;
			return new Ray(origin, dir);
		}
	}

	public class Light : Behaviour
	{
		public float range = 10f;
	}

	public class ParticleSystem : Component
	{
		public float time;
		public float startSize = 1f;
		public Color startColor = Color.white;
		public float playbackSpeed = 1f;
		public float duration = 1f;
		public bool loop;

		/// <summary>A system lives while it loops or its time has not run past its duration.</summary>
		public bool IsAlive() { return loop || time < duration; }
	}

	public class Renderer : Component
	{
		public Material[] materials = new Material[] { new Material() };
		public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
	}

	public class MeshRenderer : Renderer { }

	/// <summary>Keeps the geometry set on it.</summary>
	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		readonly System.Collections.Generic.List<int[]> triangles = new System.Collections.Generic.List<int[]>();
		public Bounds bounds;
		public int subMeshCount {
			get { return triangles.Count; }
			set { while (triangles.Count < value) triangles.Add(new int[0]); if (triangles.Count > value) triangles.RemoveRange(value, triangles.Count - value); }
		}
		public void SetTriangles(int[] tris, int submesh) { subMeshCount = Math.Max(subMeshCount, submesh + 1); triangles[submesh] = tris; }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles.Clear(); }
		public void MarkDynamic() { }

		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = vertices[0], max = vertices[0];
			foreach (Vector3 v in vertices) {
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	/// <summary>Keeps its shader, texture, colour and the values set on it by name.</summary>
	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public int renderQueue;
		public readonly Dictionary<string, float> values = new Dictionary<string, float>();
		public readonly HashSet<string> keywords = new HashSet<string>();
		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public void SetInt(string name, int value) { values[name] = value; }
		public void SetFloat(string name, float value) { values[name] = value; }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
	}

	public enum FilterMode { Point, Bilinear }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public int width;
		public int height;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	}

	public enum TextureFormat { ARGB32 }

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[Math.Max(0, width * height)];
		}

		/// <summary>Reads the size of a PNG (from its header); the pixels stay blank.</summary>
		internal static Texture2D FromImageFile(string path)
		{
			byte[] head = new byte[24];
			using (FileStream fs = File.OpenRead(path)) fs.Read(head, 0, head.Length);
			int w = 1, h = 1;
			if (head[1] == 'P' && head[2] == 'N' && head[3] == 'G') {
				w = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
				h = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
			}
			return new Texture2D(w, h);
		}

		/// <summary>Takes the size from PNG data; the pixels stay blank.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
			height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			pixels = new Color[width * height];
			return true;
		}

		public Color[] GetPixels(int miplevel) { return (Color[])pixels.Clone(); }

		/// <summary>Reads from the screen, which the stand-in never draws: the pixels come out black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) {
					int i = (destY + y) * width + destX + x;
					if (i >= 0 && i < pixels.Length) pixels[i] = Color.black;
				}
		}

		public void Apply() { }
	}

	public struct CharacterInfo
	{
		public int index;
		public Rect uv;
		public Rect vert;
		public float width;
		public bool flipped;
	}

	/// <summary>A font with a fixed glyph grid on a blank texture: 16 columns, square cells of its size.</summary>
	public class Font : Object
	{
		public readonly Material material = new Material { mainTexture = new Texture2D(1024, 1024) };
		public int fontSize = 24;

		/// <summary>The grid holds every character already, so there is nothing to add.</summary>
		public void RequestCharactersInTexture(string characters) { }

		public bool GetCharacterInfo(char ch, out CharacterInfo info)
		{
			int cells = 1024 / fontSize, i = ch % (cells * cells);
			float cw = fontSize / 1024f;
			float w = ch < 0x100 ? fontSize / 2 : fontSize;
			info = new CharacterInfo {
				index = ch,
				width = w,
				uv = new Rect(i % cells * cw, i / cells * cw, cw * w / fontSize, cw),
				vert = new Rect(0, 0, w, -fontSize),
			};
			return true;
		}
	}

	public static class GL
	{
		public static Color clearColor;
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
		{
			if (clearColor) GL.clearColor = backgroundColor;
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight = Color.white;
	}

	public class AnimationState
	{
		public string name;
		public float length = 1f;
		public float speed = 1f;
		public float time;
		public int layer;
		internal bool playing;
	}

	/// <summary>Clips by name; Play and Stop keep which are playing, and each frame's Update of the
	/// host moves their time on.</summary>
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public bool playAutomatically = true;
		public AnimationClip clip = new AnimationClip { name = "wait00" };

		public AnimationState this[string name] {
			get {
				if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState { name = name };
				return s;
			}
		}

		public bool Play(string name)
		{
			AnimationState s = this[name];
			foreach (AnimationState o in states.Values) if (o.layer == s.layer) o.playing = false;
			s.playing = true;
			s.time = 0;
			return true;
		}

		public void Stop(string name) { AnimationState s = this[name]; s.playing = false; s.time = 0; }

		public bool IsPlaying(string name) { return states.TryGetValue(name, out AnimationState s) && s.playing; }

		/// <summary>Moves the playing clips on by one frame; a clip that reaches its end stops.</summary>
		public void Step(float dt)
		{
			foreach (AnimationState s in states.Values) {
				if (!s.playing) continue;
				s.time += dt * s.speed;
				if (s.time >= s.length) { s.time = 0; s.playing = false; }
			}
		}

		internal override Component CloneComponent()
		{
			Animation a = (Animation)base.CloneComponent();
			typeof(Animation).GetField("states", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(a, new Dictionary<string, AnimationState>());
			return a;
		}
	}

	public class AnimationClip : Object { }

	public class AudioClip : Object
	{
		public float length;
	}

	/// <summary>Plays nothing: keeps its clip, volume and loop, and whether it plays or is paused.
	/// A clip that does not loop counts as playing until the host has run its length in frames.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public float time;
		bool playing, paused;

		public bool isPlaying { get { return playing && !paused && (loop || clip == null || time < clip.length); } }
		public void Play() { playing = true; paused = false; time = 0; }
		public void Stop() { playing = paused = false; time = 0; }
		public void Pause() { paused = true; }
		public void UnPause() { paused = false; }

		/// <summary>Host: the clip's time moves on by one frame.</summary>
		public void Step(float dt) { if (playing && !paused) time += dt; }
	}
}

namespace UnityEngine.Rendering
{
	public enum BlendMode { One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
	public enum CompareFunction { LessEqual = 4, Always = 8 }
	public enum CullMode { Off = 0, Back = 2 }
}
