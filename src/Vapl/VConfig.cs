/*
 * Settings read from and written to snake_case json, so DlapUid is dlap_uid and GstoryTypeId is
 * gstory_type_id. Parse fills fields from one json, Merge overlays another config's set fields,
 * and VEnvironement applies any json found among the command-line arguments.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Vapl {
	// 「設定（情報ファイル）」: ホストアプリ、環境、サーバーのjson (snake_case)
	public class VConfig {
		public string BaseUrl, DlapUid, GstoryTypeId, ScenarioId, GotoScenarioId, NextGstoryTypeId, NextScenarioId, ReturnViewId, Error, CachePath;
		public int Width, Height, Score, BranchScore;
		public bool IsFreePlayEnd, Debug;

		private static JsonSerializerSettings _Settings = new JsonSerializerSettings {
			ContractResolver = new DefaultContractResolver {NamingStrategy = new SnakeCaseNamingStrategy()}
		};

		// jsonにある項目だけ埋める
		public void Parse(string json) {
			// Keys missing from the json leave their fields as they were.
			JsonConvert.PopulateObject(json, this, _Settings);
		}

		// otherで設定されている項目 (null, 0, false 以外) だけ写す
		public void Merge(VConfig other) {
			foreach (FieldInfo field in typeof(VConfig).GetFields()) {
				object value = field.GetValue(other);
				// So Merge cannot clear a field: other's Score 0 or Debug false leaves this
				// config's value as it was.
				if (value!=null && !value.Equals(0) && !value.Equals(false)) field.SetValue(this, value);
			}
		}

		public string ToJson() {
			return JsonConvert.SerializeObject(this, _Settings);
		}
		public override string ToString() {
			return ToJson();
		}

		public bool IsDebug() {
			return Debug;
		}

		// 戻り先が決まったら終わり
		public bool IsGoingToFinish() {
			return !String.IsNullOrEmpty(ReturnViewId);
		}

		public void ClearScenario() {
			// BaseUrl, DlapUid, GstoryTypeId, Width, Height, Error, CachePath and Debug are kept;
			// only per-scenario fields reset.
			ScenarioId = GotoScenarioId = NextGstoryTypeId = NextScenarioId = ReturnViewId = null;
			Score = BranchScore = 0;
			IsFreePlayEnd = false;
		}
	}

	// 環境構築情報: コマンドラインの json 引数
	public class VEnvironement : VSingleton<VEnvironement> {
		public void Assign(VConfig config) {
			// Each json argument is applied in turn, so a later one overrides the fields an
			// earlier one set.
			foreach (string arg in Environment.GetCommandLineArgs()) {
				if (arg.StartsWith("{")) config.Parse(arg);
			}
		}
	}
}
