/*
 * While shown, labels the screen with skip mode near the top left.
 */
using UnityEngine;

public class NSkipDialog : NDialog<NSkipDialog> {
	void OnGUI() {
		if (_IsShown) GUI.Label(new Rect(0, 80, 120, 40), "SKIP");
	}
}
