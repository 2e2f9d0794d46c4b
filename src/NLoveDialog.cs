// 好感度: スコアと分岐スコア、OKで閉じる
public class NLoveDialog : NDialog<NLoveDialog> {
	/// <summary>
	/// Formats the love and branch scores once in Show; OnGUI then keeps them in an OK box until it
	/// is pressed.
	/// </summary>
	private string _Text;

	public void Show(int score, int branchScore) {
		_Text = "love " + score + " / branch " + branchScore;
		Show();
	}

	public bool IsShowing() {
		return _IsShown;
	}

	void OnGUI() {
		if (_IsShown) DrawBoxWithOk(_Text);
	}
}
