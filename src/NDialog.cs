/*
 * Base for dialogs: a shown flag that each subclass's OnGUI checks, and an OK box whose press
 * hides the dialog and returns true for that frame.
 */
using UnityEngine;

// ダイアログの表示、非表示
public class NDialog<T> : NSingleton<T> where T : MonoBehaviour, new() {
	protected bool _IsShown;

	public void Show() {
		_IsShown = true;
	}

	public void Hide() {
		_IsShown = false;
	}

	public bool IsShown() {
		return _IsShown;
	}

	// 真ん中の箱とOKボタン、押されたら隠してtrue
	protected bool DrawBoxWithOk(string text) {
		GUI.Box(new Rect(40, 300, Screen.width - 80, 200), text);
		if (!GUI.Button(new Rect(Screen.width / 2 - 40, 440, 80, 40), "OK")) return false;
		Hide();
		return true;
	}
}
