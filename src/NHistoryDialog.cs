/*
 * While shown, lists the last ten lines of StoryHandler's PlayerHistory, with a close button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// ヒストリ: 読んだ最後の行
public class NHistoryDialog : NDialog<NHistoryDialog> {
	void OnGUI() {
		if (!_IsShown) return;
		List<string> history = StoryHandler.Singleton().PlayerHistory;
		// First index shown: 25 lines give 15, and 4 lines give 0, so all of them show.
		int first = Math.Max(0, history.Count - 10);
		GUI.Box(new Rect(0, 0, Screen.width, Screen.height - 40), String.Join("\n", history.GetRange(first, history.Count - first)));
		if (GUI.Button(new Rect(Screen.width - 80, Screen.height - 40, 80, 40), "close")) Hide();
	}
}
