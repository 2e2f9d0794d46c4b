/*
 * Slides the background from the first texture to the next over the 0.3 s effect, drawing the two
 * side by side in GuiConfig's background rectangle. In moves them left, and Out moves them right.
 */
using UnityEngine;
using System.IO;
using Vapl;

// 背景を一枚目から二枚目へ滑らせる、In と Out は向き
public class ScrollEffect : NEffect<ScrollEffect> {
	private VStory.Text.EffectType _Type;
	private Texture2D _First;
	private Texture2D _Next;

	public void On(VStory.Text.EffectType type, Texture2D first, Texture2D next) {
		_Type = type;
		_First = first;
		_Next = next;
		On();
	}

	// bg01.png → bg01_2.png
	public string GetAnotherTextureName(string name) {
		return Path.GetFileNameWithoutExtension(name) + "_2" + Path.GetExtension(name);
	}

	protected override void OnGUI() {
		if (!IsOn()) return;
		Rect r = GuiConfig.Singleton().BackgroundRect;
		float shift = _Type==VStory.Text.EffectType.In ? r.width : -r.width;
		// Halfway, with width 640 and In, the first texture is at x - 320 and the next at x + 320.
		float x = r.x - shift * Progress();
		GUI.DrawTexture(new Rect(x, r.y, r.width, r.height), _First);
		GUI.DrawTexture(new Rect(x + shift, r.y, r.width, r.height), _Next);
	}
}
