/*
 * Steps through a loaded story. SelectSheet starts a sheet at its first band, Next moves one band
 * on and sets Finished once past the last, and SwitchChoice records the chosen text and jumps to
 * the choice's sheet. LoadStory must come before SelectSheet, and TearDownByForce returns the
 * player to StandBy.
 */
using System.Collections.Generic;

namespace Vapl {
	// ストーリーのプレイ: シートのバンドを順に進め、選択肢でシートを切り替える
	public class VStoryPlayer {
		public enum PlayerStatus {StandBy, Playing, Finished}

		public PlayerStatus Status;
		public List<string> History = new List<string>();
		// 最後に選んだ番号、なしは-1
		public int Choiced = -1;

		private VStory _Story;
		private VStory.Sheet _Sheet;
		private int _BandNo;

		// 今のバンド、シートの最後を過ぎたらnull
		public VStory.Band CurrentBand {
			get {return _Sheet!=null && _BandNo < _Sheet.Bands.Count ? _Sheet.Bands[_BandNo] : null;}
		}

		public void LoadConfig(VConfig config) {
			History.Clear();
		}

		public void LoadStory(VStory story) {
			_Story = story;
		}

		public void SelectSheet(int id) {
			// An id not in the story leaves _Sheet null, so CurrentBand is null while Status is
			// Playing.
			_Sheet = _Story.Sheets.Find(s => s.Id==id);
			_BandNo = 0;
			Status = PlayerStatus.Playing;
		}

		public void Next() {
			VStory.Text text = CurrentBand as VStory.Text;
			// A text band's lines join History only when Next leaves that band.
			if (text!=null) History.AddRange(text.Lines);
			_BandNo++;
			// E.g. with 3 bands, the third call to Next finishes the sheet.
			if (CurrentBand==null) Status = PlayerStatus.Finished;
		}

		public void SwitchChoice(int index) {
			// The current band must be a Selector, and index must lie within its choices.
			VStory.Choice choice = (CurrentBand as VStory.Selector).Choices[index];
			Choiced = index;
			History.Add(choice.Text);
			SelectSheet(choice.Sheet);
		}

		public void TearDownByForce() {
			_Story = null;
			_Sheet = null;
			Choiced = -1;
			Status = PlayerStatus.StandBy;
		}
	}
}
