using UnityEngine;

/// <summary>
/// The single instance of a behaviour, created on its own GameObject on first use.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour {
	private static T instance;

	public static T Instance {
		get {
			if (instance == null) {
				GameObject obj = new GameObject(typeof(T).Name);
				instance = obj.AddComponent(typeof(T)) as T;
			}
			return instance;
		}
	}
}
