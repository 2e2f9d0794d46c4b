/*
 * Play options that the menu and option dialogs change on StoryHandler's shared Option. The levels
 * index Speeds and Waits, so they must stay between 0 and 2.
 */
using UnityEngine;

namespace GuiCommunicator {
	// ストーリーのオプション: 再生モード、速さ、待ち、背景色、振動
	public class OptionMessage : IMessage {
		public enum PlayMode {Manual, Auto, Skip}

		// 一秒の文字数
		public static float[] Speeds = {10f, 20f, 40f};
		// オートで全文を置いておく秒
		public static float[] Waits = {1f, 2f, 3f};

		public PlayMode Mode;
		public int SpeedLevel = 1;
		public int WaitLevel = 1;
		public Color BackBoardColor = new Color(0f, 0f, 0f, 0.5f);
		public bool EnableVibrate = true;

		public bool IsSkip() {
			return Mode==PlayMode.Skip;
		}

		public bool IsAuto() {
			return Mode==PlayMode.Auto;
		}

		public void ChangeAuto2Manual() {
			Mode = PlayMode.Manual;
		}

		public float CurrentSpeedValue {
			// Skip streams 1000 characters a second, so text is almost instant; otherwise level 1
			// gives 20.
			get {return IsSkip() ? 1000f : Speeds[SpeedLevel];}
		}

		public float CurrentWaitValue {
			// Only auto mode waits; manual and skip give 0 seconds.
			get {return IsAuto() ? Waits[WaitLevel] : 0f;}
		}
	}
}
