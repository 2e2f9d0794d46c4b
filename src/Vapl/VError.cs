/*
 * Turns error codes into user and system texts, and flattens strings to one line for a GET query.
 */
using System.Collections.Generic;

namespace Vapl {
	// エラーの一覧
	public class VError {
		public class Item {
			public int Code;
			public string ForUser;
			public string ForSystem;
		}

		private static Dictionary<int, string> _Messages = new Dictionary<int, string> {
			{4001, "communication failed"}, {4002, "broken story data"}, {4004, "no writable storage"}
		};

		public static Item Get(int code) {
			Item item = new Item();
			item.Code = code;
			// Only 4001, 4002 and 4004 are listed; any other code throws KeyNotFoundException.
			item.ForUser = _Messages[code];
			// E.g. 4001 gives "E4001: communication failed".
			item.ForSystem = "E" + code + ": " + item.ForUser;
			return item;
		}

		// GETで送れるように: 改行とタブは空白に、1000文字まで
		public static string SafeConvert(string str) {
			str = str.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
			return str.Length > 1000 ? str.Substring(0, 1000) : str;
		}
	}
}
