// Stand-in for the game's story server (not rebuilt): answers the four cgi requests of the story
// screen from its data/ folder over HttpListener, on the prefix it is given.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

/// <summary>
/// Serves the four story cgi requests from files under data/type on a background thread. A missing
/// file or an unknown path answers 404, and error reports are kept in LastReport.
/// </summary>
public static class StoryServer {
	// The last error report, for the tests.
	public static string LastReport;

	public static void Main(string[] args) {
		Start(args[0]);
		Console.WriteLine("story server stand-in on " + args[0]);
		Thread.Sleep(Timeout.Infinite);
	}

	public static HttpListener Start(string prefix) {
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(prefix);
		listener.Start();
		new Thread(delegate() {
			while (listener.IsListening) Answer(listener.GetContext());
		}) {IsBackground = true}.Start();
		return listener;
	}

	static void Answer(HttpListenerContext context) {
		NameValueCollection q = context.Request.QueryString;
		string dir = Path.Combine(AppContext.BaseDirectory, "data", q["gstory_type_id"] ?? "");
		string story = Path.Combine(dir, q["scenario_id"] + ".ss");
		string body = null;
		switch (Path.GetFileName(context.Request.Url.AbsolutePath)) {
		case "appli_get_story.cgi":
			if (File.Exists(story)) body = File.ReadAllText(story);
			break;
		case "appli_get_story_list.cgi":
			if (Directory.Exists(dir)) body = String.Join("\n", Directory.GetFiles(dir, "*.ss").Select(Path.GetFileNameWithoutExtension));
			break;
		case "appli_check_next_story.cgi":
			string next = Path.Combine(dir, "next.json");
			JToken answer = File.Exists(next) ? JObject.Parse(File.ReadAllText(next))[q["scenario_id"] + "/" + q["choiced"]] : null;
			if (answer!=null) body = answer.ToString();
			break;
		case "appli_send_error.cgi":
			LastReport = q["dlap_uid"] + " " + q["error_report"];
			Console.WriteLine("error report: " + LastReport);
			body = "OK";
			break;
		}
		context.Response.StatusCode = body==null ? 404 : 200;
		byte[] data = Encoding.UTF8.GetBytes(body ?? "not found");
		context.Response.OutputStream.Write(data, 0, data.Length);
		context.Response.Close();
	}
}
