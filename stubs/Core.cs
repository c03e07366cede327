// Stands in for the Unity engine: the object tree (Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour), coroutines, Resources and AssetBundle. Plain code written from the
// game's calls; the host example plays the engine's part of sending the messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name = string.Empty;
		internal bool destroyed;

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		/// <summary>
		/// Unity destroys after the current Update loop and only after t seconds more; this stub
		/// marks the object destroyed at once and ignores t.
		/// </summary>
		public static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			obj.destroyed = true;
			if (obj is GameObject go) {
				GameObject.all.Remove(go);
				foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
				go.transform.parent = null;
			} else if (obj is Component c && c.gameObject != null) {
				c.gameObject.components.Remove(c);
			}
		}

		public static Object Instantiate(Object original)
		{
			// The copy keeps the original's name; Unity appends "(Clone)" to it.
			if (original is GameObject go) return go.Clone(null);
			if (original is Component c) return c.gameObject.Clone(null).components[c.gameObject.components.IndexOf(c)];
			Object copy = (Object)original.MemberwiseClone();
			copy.destroyed = false;
			return copy;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			Transform t = copy is GameObject go ? go.transform : (copy as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return copy;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object other ? this == other : false; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name; }
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		public int layer;
		public readonly Transform transform;
		bool activeSelf_ = true;

		/// <summary>An inactive object is not found by Find and gets no messages.</summary>
		public bool active { get { return activeSelf_; } set { activeSelf_ = value; } }
		public bool activeSelf { get { return activeSelf_; } }
		public void SetActive(bool value) { activeSelf_ = value; }

		public void SetActiveRecursively(bool state)
		{
			SetActive(state);
			foreach (Transform child in transform.children) child.gameObject.SetActiveRecursively(state);
		}

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			all.Add(this);
		}

		/// <summary>Every live object, in creation order (the host sends messages through it).</summary>
		public static GameObject[] AllObjects() { return all.ToArray(); }

		public static GameObject Find(string name)
		{
			// Only the object's own active flag is checked, so an object under an inactive parent
			// is still found, unlike Unity; a name with '/' is compared whole, not walked as a
			// path.
			return all.FirstOrDefault(g => g.name == name && g.activeSelf);
		}

		/// <summary>
		/// Unity runs a new behaviour's Awake at once on an active object; this stub only attaches
		/// it.
		/// </summary>
		public T AddComponent<T>() where T : Component, new() { return (T)Attach(new T()); }

		public Component AddComponent(Type type) { return Attach((Component)Activator.CreateInstance(type)); }

		internal Component Attach(Component c)
		{
			c.gameObject = this;
			c.name = name;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : class { return components.OfType<T>().FirstOrDefault(); }

		public T[] GetComponents<T>() where T : class { return components.OfType<T>().ToArray(); }

		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type); }

		/// <summary>
		/// Components of inactive children are included; Unity's call without arguments skips them.
		/// </summary>
		public T[] GetComponentsInChildren<T>() where T : class
		{
			List<T> list = new List<T>();
			Collect(list);
			return list.ToArray();
		}

		void Collect<T>(List<T> list) where T : class
		{
			list.AddRange(components.OfType<T>());
			foreach (Transform child in transform.children) child.gameObject.Collect(list);
		}

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		internal GameObject Clone(Transform parent)
		{
			GameObject copy = new GameObject(name);
			copy.layer = layer;
			copy.components.Clear();
			foreach (Component c in components) {
				if (c is Transform t) {
					copy.Attach(copy.transform);
					copy.transform.localPosition = t.localPosition;
					copy.transform.localRotation = t.localRotation;
					copy.transform.localScale = t.localScale;
				} else {
					Component cc = c.CloneComponent();
					cc.destroyed = false;
					copy.Attach(cc);
				}
			}
			copy.transform.parent = parent;
			foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject?.transform; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		internal virtual Component CloneComponent() { return (Component)MemberwiseClone(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class Coroutine
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		public bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = this };
			co.stack.Push(routine);
			running.Add(co);
			Step(co);
			return co;
		}

		/// <summary>Sends a message (Awake, Start, Update, OnGUI ...) if the behaviour has it.</summary>
		public void SendMessage(string methodName)
		{
			// Only this behaviour is searched and a missing method is ignored; Unity's SendMessage
			// calls every MonoBehaviour on the object and by default logs an error when none has
			// it.
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m == null) return;
			if (m.ReturnType == typeof(IEnumerator)) StartCoroutine((IEnumerator)m.Invoke(this, null));
			else m.Invoke(this, null);
		}

		/// <summary>Sends a message that takes one argument (OnApplicationPause ...) if the behaviour has it.</summary>
		public void SendMessage(string methodName, object value)
		{
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { value.GetType() }, null);
			m?.Invoke(this, new[] { value });
		}

		/// <summary>Runs every started coroutine on to its next yield (the host calls it once a frame).</summary>
		public static void StepCoroutines()
		{
			// Coroutines go on after their owner is destroyed; Unity stops them.
			foreach (Coroutine co in running.ToArray()) Step(co);
			running.RemoveAll(c => c.done);
		}

		static void Step(Coroutine co)
		{
			while (co.stack.Count > 0) {
				IEnumerator top = co.stack.Peek();
				if (top.Current is WWW w && !w.isDone) return;
				if (top.Current is Coroutine inner && !inner.done) return;
				if (!top.MoveNext()) { co.stack.Pop(); continue; }
				if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
				return;
			}
			co.done = true;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform _parent;
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent {
			get { return _parent; }
			// Local values are kept, so the world position moves; Unity's parent setter keeps the
			// world position.
			set {
				_parent?.children.Remove(this);
				_parent = value;
				value?.children.Add(this);
			}
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public Quaternion rotation {
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 position {
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up {
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(up, value) * rotation; }
		}

		/// <summary>
		/// Only this transform's localScale is applied, so ancestors' scales do not compound as in
		/// Unity.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = rotation * Vector3.Scale(localScale, p);
			return position + local;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 d = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(d.x / localScale.x, d.y / localScale.y, d.z / localScale.z);
		}

		public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler.x, euler.y, euler.z); }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 target)
		{
			Vector3 dir = target - position;
			if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, Vector3.up);
		}
	}

	/// <summary>Reads the files under Assets/Resources (the folder is found from the working directory
	/// upwards, or set through the RESOURCES_DIR environment variable).</summary>
	public static class Resources
	{
		static string root;

		public static string Root {
			get {
				if (root != null) return root;
				string env = Environment.GetEnvironmentVariable("RESOURCES_DIR");
				if (!string.IsNullOrEmpty(env)) return root = env;
				for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent) {
					string p = Path.Combine(d.FullName, "Assets", "Resources");
					if (Directory.Exists(p)) return root = p;
				}
				return root = Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources");
			}
			set { root = value; }
		}

		/// <summary>The file that a resource name (no extension) stands for, or null.</summary>
		public static string FindFile(string name)
		{
			string dir = Path.Combine(Root, Path.GetDirectoryName(name) ?? string.Empty);
			if (!Directory.Exists(dir)) return null;
			string file = Path.GetFileName(name);
			return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == file || Path.GetFileName(f) == file).OrderBy(f => f).FirstOrDefault();
		}

		public static Object Load(string name)
		{
			string path = FindFile(name);
			return path == null ? null : LoadFile(path, Path.GetFileName(name));
		}

		internal static Object LoadFile(string path, string name)
		{
			Object obj;
			switch (Path.GetExtension(path).ToLowerInvariant()) {
			case ".png": case ".jpg": obj = Texture2D.FromImageFile(path); break;
			case ".ttf": case ".otf": case ".fontsettings": obj = new Font(); break;
			case ".prefab": obj = Prefab.Read(path); break;
			case ".wav": case ".ogg": case ".mp3": obj = new AudioClip(); break;
			default: obj = new TextAsset(File.ReadAllBytes(path)); break;
			}
			obj.name = name;
			return obj;
		}

		/// <summary>
		/// Does nothing, whereas Unity frees the asset.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class AsyncOperation { }

	public class TextAsset : Object
	{
		public readonly byte[] bytes;
		public TextAsset(byte[] bytes) { this.bytes = bytes; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}

	/// <summary>A prefab in its plainest form: a text file, one line an object, "path: Component Component ...",
	/// the path naming the object and its parents with '/', the first line the root. Components are found
	/// by type name in the loaded assemblies; a "field=value" after a component sets that field of it.</summary>
	static class Prefab
	{
		internal static GameObject Read(string path)
		{
			GameObject root = null;
			Dictionary<string, GameObject> byPath = new Dictionary<string, GameObject>();
			foreach (string raw in File.ReadAllLines(path)) {
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				int colon = line.IndexOf(':');
				string objPath = colon < 0 ? line : line.Substring(0, colon).Trim();
				string[] comps = colon < 0 ? new string[0] : line.Substring(colon + 1).Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
				GameObject go = new GameObject(objPath.Contains('/') ? objPath.Substring(objPath.LastIndexOf('/') + 1) : objPath);
				GameObject.all.Remove(go);
				if (root == null) root = go;
				else {
					string parent = objPath.Contains('/') ? objPath.Substring(0, objPath.LastIndexOf('/')) : string.Empty;
					go.transform.parent = byPath.TryGetValue(parent, out GameObject p) ? p.transform : root.transform;
				}
				byPath[objPath] = go;
				Component last = null;
				foreach (string comp in comps) {
					int eq = comp.IndexOf('=');
					if (eq > 0) {
						// name=value sets a field of the component before it (a ParticleSystem's duration ...).
						System.Reflection.FieldInfo f = last?.GetType().GetField(comp.Substring(0, eq));
						f?.SetValue(last, Convert.ChangeType(comp.Substring(eq + 1), f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
						continue;
					}
					Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(comp) ?? a.GetType("UnityEngine." + comp)).FirstOrDefault(x => x != null);
					if (t != null && typeof(Component).IsAssignableFrom(t)) last = go.AddComponent(t);
				}
			}
			return root;
		}
	}

	/// <summary>A bundle in its plainest form: a zip archive whose entries are its assets.</summary>
	public class AssetBundle : Object
	{
		readonly string path;
		AssetBundle(string path) { this.path = path; }

		public static AssetBundle CreateFromFile(string path)
		{
			return File.Exists(path) ? new AssetBundle(path) : null;
		}

		public Object Load(string name)
		{
			using (ZipArchive zip = ZipFile.OpenRead(path)) {
				ZipArchiveEntry e = zip.Entries.FirstOrDefault(x => Path.GetFileNameWithoutExtension(x.Name) == name);
				if (e == null) return null;
				string tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(e.Name));
				e.ExtractToFile(tmp);
				try { return Resources.LoadFile(tmp, name); } finally { File.Delete(tmp); }
			}
		}

		/// <summary>
		/// Nothing is unloaded here, unlike Unity, which frees the bundle and, given true, destroys
		/// objects loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
