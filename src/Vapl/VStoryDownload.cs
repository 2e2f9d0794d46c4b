/*
 * Works with the story server and the cache folder. CheckWritableStorage picks the cache,
 * DownloadCurrentStory and PreDownloadStories save stories as type/id.ss under it,
 * LoadCurrentStory reads a story back and writes its wav resources into the cache root, and
 * CheckNextStory asks which story follows a choice. Network work runs on pool threads through Run
 * and is counted in _Working; results and errors come back as events raised on those threads.
 * SetConfig must come before any call that builds a path or url, since they read _Config.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Vapl {
	// 端末とサーバーの通信、リクエストはすべて裏のスレッドで
	public class VStoryDownload {
		public delegate void ConfigHandler(VConfig config);
		public delegate void ErrorHandler(object sender, VError.Item error);
		public event ConfigHandler OnDownloadedCurrentStory;
		public event ConfigHandler OnCheckedNextStory;
		public event ErrorHandler OnError;

		private VConfig _Config;
		/// <summary>
		/// Requests in flight; changed with Interlocked because pool threads decrement it.
		/// </summary>
		private int _Working;
		/// <summary>
		/// Set by RaiseError and cleared only by ClearWork.
		/// </summary>
		private bool _IsError;

		// 最初に書き込めた場所
		public VConfig CheckWritableStorage(string[] paths) {
			foreach (string path in paths) {
				try {
					Directory.CreateDirectory(path);
					// Writing a test file proves the folder is writable; any exception moves on to
					// the next path. The returned config holds only CachePath.
					File.WriteAllText(Path.Combine(path, ".writable"), "");
					VConfig config = new VConfig();
					config.CachePath = path;
					return config;
				}
				catch (Exception) {
				}
			}
			// Null when no path takes a write.
			return null;
		}

		public void SetConfig(VConfig config) {
			_Config = config;
		}

		// 読めたら声をキャッシュへ、壊れていたら4002
		public VStory LoadCurrentStory(byte[] data) {
			try {
				VStory story = VStory.Parse(data);
				foreach (VStory.Resource resource in story.Resources.Values) {
					// Only wav resources are written, under their own names in the cache root,
					// where AudioPlayer4c.Play looks for a voice.
					if (resource.Ext=="wav") File.WriteAllBytes(Path.Combine(_Config.CachePath, resource.Name), resource.Data);
				}
				return story;
			}
			catch (Exception) {
				// Bad xml and a failed voice write both count as 4002, raised before null is
				// returned.
				RaiseError(4002);
				return null;
			}
		}

		// キャッシュから、壊れたファイルは消す
		public VStory LoadCurrentStory(string type, string id) {
			string path = CacheFile(type, id);
			if (!File.Exists(path)) return null;
			VStory story = LoadCurrentStory(File.ReadAllBytes(path));
			// A file that fails to load is deleted, so a later call finds no file and returns null
			// instead of reading it again.
			if (story==null) File.Delete(path);
			return story;
		}

		public void DownloadCurrentStory(string type, string id) {
			Run(delegate {
				if (!Download(type, id)) {
					RaiseError(4001);
				}
				else if (OnDownloadedCurrentStory!=null) {
					OnDownloadedCurrentStory(_Config);
				}
			});
		}

		// 同じセットの他のシナリオを先にキャッシュへ、失敗は黙る
		public void PreDownloadStories(string type, string id) {
			Run(delegate {
				// Goes through CachingApiClient, so repeating the list request for the same set
				// and story is answered from memory.
				byte[] data = Request(CachingApiClient.Factory(), "appli_get_story_list.cgi", type, id);
				if (data==null) return;
				foreach (string line in Encoding.UTF8.GetString(data).Split('\n')) {
					string next = line.Trim();
					// Blank lines, the current story and stories already cached are skipped; the
					// rest download one after another on this thread.
					if (next.Length > 0 && next!=id && !File.Exists(CacheFile(type, next))) Download(type, next);
				}
			});
		}

		public void CheckNextStory(string type, string id, int choiced) {
			Run(delegate {
				ApiClient client = UserClient();
				client.Set("choiced", choiced.ToString());
				byte[] data = Request(client, "appli_check_next_story.cgi", type, id);
				if (data==null) {
					RaiseError(4001);
					return;
				}
				// Only fields in the answer are set. This new config goes to the handler, and
				// _Config is left alone.
				VConfig config = new VConfig();
				config.Parse(Encoding.UTF8.GetString(data));
				if (OnCheckedNextStory!=null) OnCheckedNextStory(config);
			});
		}

		public void Delete(string id) {
			// Looks in the folder of the config's current GstoryTypeId.
			string path = CacheFile(_Config.GstoryTypeId, id);
			if (File.Exists(path)) File.Delete(path);
		}

		public bool IsWorking() {
			return _Working > 0;
		}

		public bool IsError() {
			return _IsError;
		}

		public void ClearWork() {
			_IsError = false;
		}

		private string CacheFile(string type, string id) {
			// E.g. type 3 and id 12 give 12.ss in folder 3 under CachePath.
			return Path.Combine(_Config.CachePath, type, id + ".ss");
		}

		private ApiClient UserClient() {
			ApiClient client = ApiClient.Factory();
			client.Set("dlap_uid", _Config.DlapUid);
			return client;
		}

		private byte[] Request(ApiClient client, string cgi, string type, string id) {
			client.Set("gstory_type_id", type);
			client.Set("scenario_id", id);
			// BaseUrl is prefixed as it is, so it must end with a slash.
			return client.RequestByGet(_Config.BaseUrl + "cgi-bin/appli/" + cgi);
		}

		// 別名で書いてから移すので、読む側が半分のファイルを見ることはない
		private bool Download(string type, string id) {
			byte[] data = Request(UserClient(), "appli_get_story.cgi", type, id);
			if (data==null) return false;
			string path = CacheFile(type, id);
			// The thread id in the name keeps two threads fetching the same story from writing one
			// part file.
			string part = path + "." + Thread.CurrentThread.ManagedThreadId;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(part, data);
			// Replaces any older copy of the story.
			File.Move(part, path, true);
			return true;
		}

		private void RaiseError(int code) {
			VError.Item error = VError.Get(code);
			_IsError = true;
			// The system text goes into the config, e.g. "E4002: broken story data".
			_Config.Error = error.ForSystem;
			// Handlers run on the raising thread: a pool thread for network work, and the caller's
			// thread for LoadCurrentStory.
			if (OnError!=null) OnError(this, error);
		}

		// 裏のスレッドで、例外はログへ
		private void Run(ThreadStart work) {
			// Incremented before queuing, so IsWorking is already true when Run returns; the
			// finally below brings it back down.
			Interlocked.Increment(ref _Working);
			ThreadPool.QueueUserWorkItem(delegate {
				try {
					work();
				}
				catch (Exception e) {
					// An exception here is only logged: it neither sets _IsError nor raises
					// OnError.
					VLog.Singleton().Error = "VStoryDownload: " + e.Message;
				}
				finally {
					Interlocked.Decrement(ref _Working);
				}
			});
		}
	}
}
