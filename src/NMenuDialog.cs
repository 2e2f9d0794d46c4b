/*
 * Shows a menu button while closed; opening it tells StoryHandler and lists six items, and each
 * press hides the menu first. Auto and skip set the shared option's mode and send it, option and
 * history open those dialogs, finish sends a FinishMessage, and close only hides.
 */
using UnityEngine;
using GuiCommunicator;

// メニュー: 閉じている間はmenuボタン
public class NMenuDialog : NDialog<NMenuDialog> {
	/// <summary>
	/// OnGUI matches on these button texts, so renaming an item here also needs its branch below
	/// changed.
	/// </summary>
	private static string[] _Items = {"auto", "skip", "option", "history", "finish", "close"};

	void OnGUI() {
		StoryHandler handler = StoryHandler.Singleton();
		if (!_IsShown) {
			if (GUI.Button(new Rect(Screen.width - 80, 0, 80, 40), "menu")) {
				Show();
				handler.OnReceiveMessage(this, new MenuMessage {IsShown = true});
			}
			return;
		}
		for (int i = 0; i < _Items.Length; i++) {
			string item = _Items[i];
			if (!GUI.Button(new Rect(Screen.width / 2 - 80, 200 + i * 60, 160, 50), item)) continue;
			Hide();
			if (item=="auto" || item=="skip") {
				handler.Option.Mode = item=="auto" ? OptionMessage.PlayMode.Auto : OptionMessage.PlayMode.Skip;
				handler.OnReceiveMessage(this, handler.Option);
			}
			else if (item=="option") {
				NOptionDialog.Singleton().Show();
			}
			else if (item=="history") {
				NHistoryDialog.Singleton().Show();
			}
			else if (item=="finish") {
				handler.OnReceiveMessage(this, new FinishMessage {IsFinishing = true});
			}
		}
	}
}
