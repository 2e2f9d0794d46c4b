/*
 * Builds a GET query from escaped key=value pairs and fetches the bytes, giving null on any
 * failure. CachingApiClient keeps each successful answer, keyed by full url, in a static map
 * shared by all its instances until SetSeed gets a different base url.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Vapl {
	// サーバーへのGET、失敗はnull
	public class ApiClient {
		private static HttpClient _Http = new HttpClient();
		private List<string> _Query = new List<string>();

		public static ApiClient Factory() {
			return new ApiClient();
		}

		public void Set(string key, string value) {
			// A null value still sends its key, with nothing after the equals sign.
			_Query.Add(Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? ""));
		}

		public byte[] RequestByGet(string url) {
			// Pairs go out in the order they were set, and a key set twice is sent twice.
			return Get(url + "?" + String.Join("&", _Query));
		}

		protected virtual byte[] Get(string url) {
			try {
				// Blocks the calling thread until the answer comes; a non-success status throws
				// too, so it also gives null.
				return _Http.GetByteArrayAsync(url).Result;
			}
			catch (Exception) {
				return null;
			}
		}
	}

	// 一度したGETの答えはメモリから
	public class CachingApiClient : ApiClient {
		private static string _Seed;
		private static Dictionary<string, byte[]> _Cache = new Dictionary<string, byte[]>();

		public static void SetSeed(string baseUrl) {
			// The same seed keeps the cache; a different base url empties it.
			if (baseUrl==_Seed) return;
			_Seed = baseUrl;
			_Cache.Clear();
		}

		public static new CachingApiClient Factory() {
			return new CachingApiClient();
		}

		protected override byte[] Get(string url) {
			byte[] data;
			if (_Cache.TryGetValue(url, out data)) return data;
			data = base.Get(url);
			// Failures are not stored, so the next call tries the server again.
			if (data!=null) _Cache[url] = data;
			return data;
		}

		public string PrintStatus() {
			return "CachingApiClient: seed=" + _Seed + " cached=" + _Cache.Count;
		}
	}
}
