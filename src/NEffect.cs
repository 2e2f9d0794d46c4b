/*
 * Base for timed effects: On stamps the start, IsOn holds for the 0.3 s after it, and Progress
 * runs from 0 to 1 across that span.
 */
using UnityEngine;

// 呼ばれてから0.3秒動くエフェクト
public class NEffect<T> : NSingleton<T> where T : MonoBehaviour, new() {
	/// <summary>
	/// -1 means not started, so IsOn is false.
	/// </summary>
	protected float _Start = -1f;

	public void On() {
		_Start = Time.time;
	}

	public bool IsOn() {
		return _Start >= 0f && Time.time < _Start + 0.3f;
	}

	// 0から1へ
	protected float Progress() {
		return (Time.time - _Start) / 0.3f;
	}

	// 動いている間、画面を覆う箱にその名前
	protected virtual void OnGUI() {
		if (IsOn()) GUI.Box(new Rect(0, 0, Screen.width, Screen.height), typeof(T).Name);
	}
}
