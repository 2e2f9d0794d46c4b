/*
 * Lays out text and background from the config's size; e.g. 640x960 gives a 640-wide background at
 * x 0 and text from y 720 down.
 */
using UnityEngine;
using Vapl;

// 画面の大きさから決まる配置
public class GuiConfig : VSingleton<GuiConfig> {
	public Rect TextAreaRect;
	public Rect BackgroundRect;

	// テキストは下の1/4、背景は縦いっぱい (2:3) で真ん中
	public void FitDisplay(VConfig config) {
		TextAreaRect = new Rect(0, config.Height * 0.75f, config.Width, config.Height * 0.25f);
		float width = config.Height * 2f / 3f;
		BackgroundRect = new Rect((config.Width - width) / 2f, 0, width, config.Height);
	}
}
