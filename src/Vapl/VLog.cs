/*
 * Keeps two logs, info and error. Setting a property appends a line and echoes it to Debug.Log;
 * getting it returns all lines since the last get and empties that log, so a second read right
 * after gives nothing.
 */
using System.Text;

namespace Vapl {
	// ログ: 書くと一行足す、読むと前回から足された分を返して空にする
	public class VLog : VSingleton<VLog> {
		private StringBuilder _Info = new StringBuilder();
		private StringBuilder _Error = new StringBuilder();

		public string Info {
			get {return Take(_Info);}
			set {Append(_Info, value);}
		}
		public string Error {
			get {return Take(_Error);}
			set {Append(_Error, value);}
		}

		private static void Append(StringBuilder log, string str) {
			log.AppendLine(str);
			UnityEngine.Debug.Log(str);
		}
		private static string Take(StringBuilder log) {
			string str = log.ToString();
			log.Length = 0;
			return str;
		}
	}
}
