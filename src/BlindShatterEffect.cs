/*
 * A blind over the screen: Out closes it and In opens it, each acting only from the other state,
 * and OnGUI draws the covered share as a box.
 */
using UnityEngine;

// 画面を覆うブラインド: Outで閉じ、Inで開く
public class BlindShatterEffect : NEffect<BlindShatterEffect> {
	private bool _IsClosed;

	public void Out() {
		if (_IsClosed) return;
		_IsClosed = true;
		On();
	}

	public void In() {
		if (!_IsClosed) return;
		_IsClosed = false;
		On();
	}

	public void InSoon() {
		_IsClosed = false;
		_Start = -1f;
	}

	protected override void OnGUI() {
		// 覆っている割合
		float cover = IsOn() ? Progress() : 1f;
		// Opening runs the other way: 0.15 s in, cover is 1 - 0.5 = 0.5. After InSoon, IsOn is
		// false, so cover drops to 0 at once.
		if (!_IsClosed) cover = IsOn() ? 1f - cover : 0f;
		if (cover > 0f) GUI.Box(new Rect(0, 0, Screen.width, Screen.height * cover), "BLIND");
	}
}
