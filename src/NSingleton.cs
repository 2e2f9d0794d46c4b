/*
 * One component per type: the cached one, else the first found in the scene, else a new GameObject
 * named after the type with the component added.
 */
using UnityEngine;

// シーンにあるもの、なければ新しいGameObjectに付けたもの
public class NSingleton<T> : MonoBehaviour where T : MonoBehaviour, new() {
	private static T _Instance;

	public static T Singleton() {
		if (_Instance==null) {
			_Instance = FindObjectOfType(typeof(T)) as T;
		}
		if (_Instance==null) {
			_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
		}
		return _Instance;
	}
}
