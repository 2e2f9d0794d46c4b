/*
 * Plays a named voice file from the config's cache folder on an AudioSource added in Awake.
 * SetConfig must come before Play or GetAudioFiles, since both read its CachePath. Play first
 * stops and drops the current clip, so an empty name or a missing file leaves silence.
 */
using UnityEngine;
using System;
using System.IO;
using Vapl;

// 声: キャッシュに書かれた音声ファイルを鳴らす
public class AudioPlayer4c : NSingleton<AudioPlayer4c> {
	private AudioSource _Source;
	private VConfig _Config;

	void Awake() {
		_Source = gameObject.AddComponent<AudioSource>();
	}

	public void SetConfig(VConfig config) {
		_Config = config;
	}

	// 名前が空、ファイルがないときは鳴らさない
	public void Play(string name) {
		Unload();
		if (String.IsNullOrEmpty(name)) return;
		string path = Path.Combine(_Config.CachePath, name);
		if (!File.Exists(path)) return;
		_Source.clip = new WWW("file://" + path).GetAudioClip(false);
		_Source.Play();
	}

	public string GetAudioFiles() {
		return String.Join("\n", Directory.GetFiles(_Config.CachePath, "*.wav"));
	}

	public void Unload() {
		_Source.Stop();
		_Source.clip = null;
	}
}
