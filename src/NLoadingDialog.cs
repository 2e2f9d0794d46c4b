/*
 * While shown, labels the bottom right corner with a loading notice.
 */
using UnityEngine;

public class NLoadingDialog : NDialog<NLoadingDialog> {
	void OnGUI() {
		if (_IsShown) GUI.Label(new Rect(Screen.width - 200, Screen.height - 40, 200, 40), "Now Loading");
	}
}
