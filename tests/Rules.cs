/*
 * Checks the config, the story player and the downloader on their own, without the scene. Each
 * test builds fresh objects. The download test works in a new temp directory named with a Guid, so
 * separate runs never share cache files. The player test parses an inline XML story: sheet 1 holds
 * two lines and a selector, and sheets 2 and 3 hold one line each.
 */
using System;
using System.IO;
using System.Text;
using Vapl;
using Xunit;

// The rules of the config, the player and the downloader that the story screen rests on.
public class Rules {
	[Fact]
	public void ConfigParsesMergesAndClearsTheScenario() {
		VConfig config = new VConfig();
		config.Width = 640;
		config.Parse("{\"gstory_type_id\":\"1\",\"scenario_id\":\"110000011\",\"is_free_play_end\":true,\"return_view_id\":\"2\"}");
		VConfig other = new VConfig();
		other.CachePath = "/cache";
		// Merge must leave Width at 640, so unset values in other do not overwrite it, while
		// other's CachePath is taken.
		config.Merge(other);
		Assert.Equal(640, config.Width);
		Assert.Equal("/cache", config.CachePath);
		Assert.Equal("1", config.GstoryTypeId);
		Assert.True(config.IsGoingToFinish());
		Assert.Contains("\"is_free_play_end\":true", config.ToJson());
		// ClearScenario drops the scenario id and the finish flag but keeps the story type id.
		config.ClearScenario();
		Assert.False(config.IsGoingToFinish());
		Assert.Null(config.ScenarioId);
		Assert.False(config.IsFreePlayEnd);
		Assert.Equal("1", config.GstoryTypeId);
		// A 1200-character string comes back cut to 1000 characters.
		Assert.Equal(1000, VError.SafeConvert(new string('c', 1200)).Length);
	}

	[Fact]
	public void PlayerStepsThroughSheetsAndChoices() {
		VStoryPlayer player = new VStoryPlayer();
		player.LoadStory(VStory.Parse(Encoding.UTF8.GetBytes("<story><sheet id=\"1\"><text><line>a</line><line>b</line></text>"
			+ "<selector><choice sheet=\"3\">left</choice><choice sheet=\"2\">right</choice></selector></sheet>"
			+ "<sheet id=\"2\"><text><line>c</line></text></sheet><sheet id=\"3\"><text><line>d</line></text></sheet></story>")));
		player.SelectSheet(1);
		// One Next after selecting sheet 1 lands on the selector, and History still records both
		// lines of the text band.
		player.Next();
		Assert.IsType<VStory.Selector>(player.CurrentBand);
		// The argument is the choice's position, not its sheet id: index 1 is "right", which leads
		// to sheet 2.
		player.SwitchChoice(1);
		Assert.Equal(1, player.Choiced);
		Assert.Equal("c", (player.CurrentBand as VStory.Text).Lines[0]);
		// Sheet 2 has one band, so this Next ends the story with a null band and Finished, and
		// sheet 3 is never visited.
		player.Next();
		Assert.Null(player.CurrentBand);
		Assert.Equal(VStoryPlayer.PlayerStatus.Finished, player.Status);
		Assert.Equal(new string[] {"a", "b", "right", "c"}, player.History);
		player.TearDownByForce();
		Assert.Equal(-1, player.Choiced);
		Assert.Equal(VStoryPlayer.PlayerStatus.StandBy, player.Status);
	}

	[Fact]
	public void DownloadRaisesBrokenDataOnceAndFindsWritableStorage() {
		VStoryDownload download = new VStoryDownload();
		string root = Path.Combine(Path.GetTempPath(), "story-rules-" + Guid.NewGuid());
		// "/dev/null/cache" cannot be created because /dev/null is not a directory, so a list
		// holding only that gives null.
		Assert.Null(download.CheckWritableStorage(new string[] {"/dev/null/cache"}));
		VConfig config = download.CheckWritableStorage(new string[] {"/dev/null/cache", root});
		Assert.Equal(root, config.CachePath);
		download.SetConfig(config);
		int errors = 0;
		// The handler sums error codes, so the 4002 asserted below proves the two failed loads
		// raised exactly one error.
		download.OnError += delegate(object sender, VError.Item error) { errors += error.Code; };
		Directory.CreateDirectory(Path.Combine(root, "1"));
		// A truncated document stored at cache/type id/scenario id.ss.
		File.WriteAllText(Path.Combine(root, "1", "9.ss"), "<story");
		Assert.Null(download.LoadCurrentStory("1", "9"));
		Assert.Null(download.LoadCurrentStory("1", "9"));
		Assert.Equal(4002, errors);
		Assert.True(download.IsError());
		Assert.Equal("E4002: broken story data", config.Error);
	}
}
