/*
 * A text box that reveals its text over time. Write shows the text at once, while WriteByStreming
 * sets the time at which the whole text will show, and OnGUI draws, each frame, the prefix due by
 * then. ShowFullText jumps to that end, and IsFullTextShown waits a further StreamWait seconds
 * after it.
 */
using UnityEngine;
using System;

// テキストの窓: 一文字ずつ流して書く
public class NTextDialog : NDialog<NTextDialog> {
	public Rect TextAreaRect;
	// 一秒の文字数
	public float StreamSpeed;
	// 全文を置いておく秒
	public float StreamWait;

	private string _Text = "";
	// 全文が出る時刻
	private float _FullAt;
	private Color _Color;
	private bool _IsBig;

	public void Write(string str) {
		_Text = str;
		_FullAt = Time.time;
	}

	public void WriteByStreming(string str) {
		_Text = str;
		// E.g. 40 characters at speed 20 are shown in full 2 s from now.
		_FullAt = Time.time + str.Length / StreamSpeed;
	}

	// 全文が出ていればtrue、でなければ全文を出してfalse
	public bool ShowFullText() {
		if (Time.time >= _FullAt) return true;
		_FullAt = Time.time;
		return false;
	}

	public bool IsFullTextShown() {
		return Time.time >= _FullAt + StreamWait;
	}

	public void HideSoon() {
		Hide();
		// Clears the text as well, so a later Show starts empty.
		Write(String.Empty);
	}

	public void SetBackgroundColor(Color color) {
		_Color = color;
	}

	public void SetBigFont(bool isBig) {
		_IsBig = isBig;
	}

	void OnGUI() {
		if (!_IsShown) return;
		// Characters still due are cut off: 40 characters at speed 20 with 1 s left gives 20. The
		// result is clamped to between 0 and the text's length.
		int length = (int)(_Text.Length - (_FullAt - Time.time) * StreamSpeed);
		string str = _Text.Substring(0, Math.Max(0, Math.Min(_Text.Length, length)));
		if (_IsBig) str = "<size=40>" + str + "</size>";
		GUI.backgroundColor = _Color;
		GUI.Box(TextAreaRect, str);
	}
}
