/*
 * Shows an error's user text in an OK box; pressing OK hides it and sends StoryHandler an
 * ErrorMessage asking to finish.
 */
using GuiCommunicator;
using Vapl;

// エラー: OKで終わる
public class ErrorDialog : NDialog<ErrorDialog> {
	private VError.Item _Error;

	public void Show(VError.Item error) {
		_Error = error;
		Show();
	}

	void OnGUI() {
		if (_IsShown && DrawBoxWithOk(_Error.ForUser)) {
			StoryHandler.Singleton().OnReceiveMessage(this, new ErrorMessage {IsFinishing = true});
		}
	}
}
