// The start: does the host app's part. It builds the scene, runs the player loop about 30 times
// a second, and reads standard input a line at a time: a json line is the host app's json for
// StoryHandler.Load, any other line is a click (empty: a tap). It takes the next line only when
// the screen has stood unchanged for half a second, and prints that screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Example {
	public static void Main() {
		StoryHandler handler = BuildScene();
		string screen = null, shown = "";
		List<string> seen = new List<string>();
		int still = 0;
		while (true) {
			string next = Engine.Frame();
			seen.AddRange(next.Split('\n'));
			still = next==screen ? still + 1 : 0;
			screen = next;
			if (still==15) {
				still = 0;
				// What showed only while the screen moved (effects, loading), less the text's streamed parts.
				foreach (string s in seen.Distinct()) {
					if (!screen.Contains(s.TrimEnd('|')) && !shown.Contains(s)) Console.WriteLine("(passed) " + s);
				}
				seen.Clear();
				shown = screen;
				Console.WriteLine(screen + "\n--------");
				string line = Console.ReadLine();
				if (line==null) return;
				if (line.StartsWith("{")) handler.Load(line);
				else Engine.Click(line);
			}
			Thread.Sleep(33);
		}
	}

	// The objects that StoryHandler's public fields need.
	public static StoryHandler BuildScene() {
		Texture2D loading = new Texture2D(4, 4);
		loading.name = "loading";
		GameObject background = new GameObject("background");
		background.AddComponent<Renderer>().material.mainTexture = loading;
		StoryHandler handler = new GameObject("story").AddComponent<StoryHandler>();
		handler.BackgroundObj = background;
		handler.AccessoryBackObj = Picture("accessory back");
		handler.CharacterLeftObj = Picture("character left");
		handler.CharacterCenterObj = Picture("character center");
		handler.CharacterRightObj = Picture("character right");
		handler.AccessoryFrontObj = Picture("accessory front");
		handler.NoticeObj = new GameObject("notice");
		handler.NoticeObj.AddComponent<GUIText>();
		return handler;
	}

	static GameObject Picture(string name) {
		GameObject o = new GameObject(name);
		o.AddComponent<GUITexture>();
		return o;
	}
}
