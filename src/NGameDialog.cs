/*
 * A full-screen blank button drawn every frame; a press raises OnPressDialog when anyone has
 * subscribed.
 */
using UnityEngine;
using System;

// 画面全体の文字のないボタン、押されたらOnPressDialog
public class NGameDialog : NSingleton<NGameDialog> {
	public event Action OnPressDialog;

	void OnGUI() {
		if (GUI.Button(new Rect(0, 0, Screen.width, Screen.height), "") && OnPressDialog!=null) OnPressDialog();
	}
}
