/*
 * Lists the titles given to Show as buttons. A press hides the list and sends that button's index
 * as a SelectMessage.
 */
using UnityEngine;
using System.Collections.Generic;
using GuiCommunicator;

// 選択肢: 押された番号をSelectMessageで送る
public class NSelectorDialog : NDialog<NSelectorDialog> {
	private List<string> _Titles = new List<string>();

	public void Show(List<string> titles) {
		_Titles = titles;
		Show();
	}

	void OnGUI() {
		if (!_IsShown) return;
		for (int i = 0; i < _Titles.Count; i++) {
			if (GUI.Button(new Rect(40, 200 + i * 80, Screen.width - 80, 60), _Titles[i])) {
				Hide();
				StoryHandler.Singleton().OnReceiveMessage(this, new SelectMessage {SelectedIndex = i});
				// Stops at once, so the titles after the pressed one are not drawn in that frame.
				return;
			}
		}
	}
}
