/*
 * While shown, edits StoryHandler's shared Option in place on each press, so the object changes
 * before ok is pressed. Ok hides the dialog and sends that same option back.
 */
using UnityEngine;
using GuiCommunicator;

// オプション: 速さ、待ち、振動を変えてokで送る
public class NOptionDialog : NDialog<NOptionDialog> {
	void OnGUI() {
		if (!_IsShown) return;
		OptionMessage option = StoryHandler.Singleton().Option;
		GUI.Label(new Rect(40, 140, 400, 40), "speed " + option.SpeedLevel + " wait " + option.WaitLevel + " vibrate " + option.EnableVibrate);
		if (GUI.Button(new Rect(40, 200, 160, 50), "speed")) {
			// Levels wrap around: with three speeds, level 2 goes back to 0.
			option.SpeedLevel = (option.SpeedLevel + 1) % OptionMessage.Speeds.Length;
		}
		if (GUI.Button(new Rect(40, 260, 160, 50), "wait")) {
			option.WaitLevel = (option.WaitLevel + 1) % OptionMessage.Waits.Length;
		}
		if (GUI.Button(new Rect(40, 320, 160, 50), "vibrate")) {
			option.EnableVibrate = !option.EnableVibrate;
		}
		if (GUI.Button(new Rect(40, 380, 160, 50), "ok")) {
			Hide();
			StoryHandler.Singleton().OnReceiveMessage(this, option);
		}
	}
}
