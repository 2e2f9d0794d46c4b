/*
 * Message types that dialogs send to StoryHandler.OnReceiveMessage, each carrying one value: a
 * chosen index or a flag.
 */
namespace GuiCommunicator {
	// ダイアログからStoryHandlerへのメッセージ
	public interface IMessage {
	}

	public class SelectMessage : IMessage {
		public int SelectedIndex;
	}

	public class MenuMessage : IMessage {
		public bool IsShown;
	}

	public class ErrorMessage : IMessage {
		public bool IsFinishing;
	}

	public class FinishMessage : IMessage {
		public bool IsFinishing;
	}
}
