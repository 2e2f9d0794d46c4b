/*
 * While shown, labels auto mode with the wait of the option given to Show, read anew each frame.
 */
using UnityEngine;
using GuiCommunicator;

public class NAutoPlayDialog : NDialog<NAutoPlayDialog> {
	private OptionMessage _Option;

	public void Show(OptionMessage option) {
		_Option = option;
		Show();
	}

	void OnGUI() {
		if (_IsShown) GUI.Label(new Rect(0, 80, 120, 40), "AUTO (wait " + _Option.CurrentWaitValue + "s)");
	}
}
