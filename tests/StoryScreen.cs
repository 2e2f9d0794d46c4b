/*
 * Drives the whole story scene frame by frame against StoryServer on loopback. The static
 * constructor runs once: it finds a free port, starts the server there, points the cache at a
 * fresh temp directory, builds the scene and runs five frames before any JSON arrives. Every test
 * shares that handler, cache and engine, so each begins by loading its own config JSON. Until
 * polls Engine.Frame and returns the first screen its test accepts, and Press clicks a button and
 * then waits for some text. Screens are plain text, with story lines between '|' marks and buttons
 * in brackets.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// What the story screen does, through StoryHandler as the example joins it, with the story server stand-in on loopback.
public class StoryScreen {
	static StoryHandler _Handler;
	static string _BaseUrl, _Cache, _FirstScreen;

	static StoryScreen() {
		// Port 0 lets the system choose a free port; the listener is stopped so the server can
		// bind that same port.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		_BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		StoryServer.Start(_BaseUrl);
		Application.temporaryCachePath = _Cache = Path.Combine(Path.GetTempPath(), "story-tests-" + Guid.NewGuid());
		_Handler = Example.BuildScene();
		for (int i = 0; i < 5; i++) _FirstScreen = Engine.Frame();
	}

	static string Until(Func<string, bool> done) {
		string screen = null;
		// 1000 frames with 1 ms sleeps bound every wait, and the thrown message carries the last
		// screen for diagnosis.
		for (int i = 0; i < 1000; i++) {
			screen = Engine.Frame();
			if (done(screen)) return screen;
			Thread.Sleep(1);
		}
		throw new Exception("never came, screen:\n" + screen);
	}

	static string Frames(int count) {
		// The test ignores the screen and counts down, so Frames(2) returns the second frame after
		// the call.
		return Until(s => --count==0);
	}

	static string Press(string button, string shown) {
		Engine.Click(button);
		return Until(s => s.Contains(shown));
	}

	static void Load(string scenario, string more = "") {
		// The JSON is built by concatenation, so more must begin with a comma, as
		// ",\"debug\":true" does.
		_Handler.Load("{\"base_url\":\"" + _BaseUrl + "\",\"dlap_uid\":\"u1\",\"debug\":false,\"gstory_type_id\":\"1\",\"scenario_id\":\"" + scenario + "\"" + more + "}");
	}

	// Loads and waits for the whole first line.
	static string Start(string scenario, string firstLine, string more = "") {
		Load(scenario, more);
		// A '|' on both sides means the line has finished streaming, not just started.
		return Until(s => s.Contains("|" + firstLine + "|"));
	}

	[Fact]
	public void StartWaitsForTheHostJson() {
		Assert.Contains("[menu]", _FirstScreen);
		Assert.Contains("background: loading", _FirstScreen);
		// No '|' anywhere means no story text is drawn before the host JSON.
		Assert.DoesNotContain("|", _FirstScreen);
	}

	[Fact]
	public void PlaysTheBundledScenarioLineByLine() {
		Load("110000011");
		// Text streams in, so a partial line shows before the full one.
		string streaming = Until(s => s.Contains("|Spr"));
		Assert.DoesNotContain("Spring came early.", streaming);
		string first = Until(s => s.Contains("|Spring came early.|"));
		Assert.DoesNotContain("[OK]", first);
		Assert.Contains("character left: a\ncharacter right: b", first);
		Assert.Contains("accessory back: acc1", first);
		Engine.Click("");
		// The next line is still streaming when the following tap comes, and that tap is followed
		// by the full line.
		Until(s => s.Contains("|W"));
		Assert.Contains("|We met at the gate.|", Press("", "|We met at the gate.|"));
		string next = Press("", "background: bg02");
		Assert.Contains("character center: c", next);
		// Moving on to bg02 replaces the cast: c stands in the centre and the left character is
		// gone.
		Assert.DoesNotContain("character left", next);
	}

	[Fact]
	public void PlaysTheEffectsAndTheVoice() {
		Assert.Contains("AudioPlayer4c: playing v01.wav", Start("110000011", "Spring came early."));
		Press("", "|We met at the gate.|");
		// The voice from the first line no longer plays once the flash line shows.
		Assert.DoesNotContain("AudioPlayer4c", Press("", "|FlashEffect|"));
		Until(s => s.Contains("|A light flashed.|\n|BLIND|"));
		Engine.Click("");
		Assert.Contains("background: bg02", Frames(10));
		// One extra frame is appended because the effects are checked across both frames.
		string scroll = Press("", "background: bg03") + Frames(1);
		foreach (string effect in new string[] {"(device vibrates)", "<bg03>\n<bg03_2>", "|CharacterVibratingEffect|", "|TextVibratingEffect|"}) {
			Assert.Contains(effect, scroll);
		}
		Engine.Click("");
		Until(s => !s.Contains("<bg03>"));
		Engine.Click("");
		Assert.DoesNotContain("Now Loading", Frames(2));
	}

	[Fact]
	public void DownloadsAScenarioIntoTheCacheAndPreDownloadsTheSet() {
		// 110000011's pre-download of the set ends before both files leave the cache
		Start("110000011", "Spring came early.");
		string file = Path.Combine(_Cache, "1", "110000012.ss"), other = Path.Combine(_Cache, "1", "110000013.ss");
		Assert.True(SpinWait.SpinUntil(() => File.Exists(file) && File.Exists(other), 10000));
		File.Delete(file);
		File.Delete(other);
		Load("110000012");
		// With both files deleted, the very first frame after Load shows the loading screen.
		Assert.Contains("Now Loading", Engine.Frame());
		Until(s => s.Contains("|Which way?|") && !s.Contains("Now Loading"));
		Assert.True(SpinWait.SpinUntil(() => File.Exists(other), 10000));
		Assert.False(File.Exists(file));
	}

	[Fact]
	public void ChoiceGoesToItsSheetAndTheNextScenarioFollows() {
		Start("110000012", "Which way?");
		Press("", "[Go right]");
		Press("Go right", "|The right path was loud.|");
		// Cleared so the wait after OK sees only the intent that OK sends.
		Engine.Intent = null;
		Press("", "|The end of spring.|");
		Press("", "love 12 / branch 1");
		Engine.Click("OK");
		Until(s => Engine.Intent!=null);
		Assert.Contains("\"return_view_id\":\"2\"", Engine.Intent);
	}

	[Fact]
	public void FinishFromTheMenuHandsTheJsonBack() {
		Start("110000011", "Spring came early.");
		Press("menu", "[finish]");
		Engine.Intent = null;
		Engine.Click("finish");
		Until(s => Engine.Intent!=null);
		Assert.Contains("put_extra_unity_data, {", Engine.Intent);
		// Finishing from the menu returns view id 1, where the story's end in the choice test
		// returns 2.
		Assert.Contains("\"return_view_id\":\"1\",", Engine.Intent);
		Assert.Contains("\"scenario_id\":\"110000011\"", Engine.Intent);
	}

	[Fact]
	public void AutoAndSkipGoOnUntilATap() {
		Start("110000011", "Spring came early.");
		Press("menu", "[auto]");
		Press("auto", "AUTO (wait 2s)");
		Until(s => s.Contains("|We met at the gate.|"));
		Engine.Click("");
		// A tap stops auto within two frames.
		Assert.DoesNotContain("AUTO", Frames(2));
		Press("menu", "[skip]");
		Press("skip", "SKIP");
		Until(s => s.Contains("background: bg02"));
		Engine.Click("");
		Assert.DoesNotContain("SKIP", Frames(2));
	}

	[Fact]
	public void MenuStopsAutoAndShowsTheHistory() {
		Start("110000011", "Spring came early.");
		Press("", "|We met at the gate.|");
		Press("", "background: bg02");
		Press("menu", "[auto]");
		Press("auto", "AUTO");
		// Opening the menu alone is enough to clear the AUTO mark.
		Assert.DoesNotContain("AUTO", Press("menu", "[history]"));
		Press("history", "|Spring came early.\nWe met at the gate.|");
		Press("close", "[menu]");
	}

	[Fact]
	public void FailedDownloadIsReportedAndItsErrorFinishes() {
		// Cleared so the wait ends only on this test's report; scenario 110000099 makes the
		// download fail with E4001.
		StoryServer.LastReport = null;
		Load("110000099");
		Until(s => s.Contains("|communication failed|") && StoryServer.LastReport!=null);
		// The report has the form uid, " UNITY/", the error text and a trailing space.
		Assert.Equal("u1 UNITY/E4001: communication failed ", StoryServer.LastReport);
		Engine.Intent = null;
		Engine.Click("OK");
		Until(s => Engine.Intent!=null);
		Assert.Contains("\"error\":\"E4001: communication failed\"", Engine.Intent);
	}

	[Fact]
	public void DebugWindowLoadsByIdsAndShowsInfo() {
		// With debug on, a window can load a scenario by id and show the config, the cached seed
		// URL and the voice file.
		Start("110000012", "Which way?", ",\"debug\":true");
		Press("110000012=110000011", "{110000011}");
		Press("load", "|Spring came early.|");
		string info = Press("info", "CachingApiClient: seed=" + _BaseUrl);
		Assert.Contains("\"scenario_id\":\"110000011\"", info);
		Assert.Contains("v01.wav", info);
	}
}
