/*
 * Runs a Unity story scene: it builds the configuration, finds or downloads the current scenario,
 * plays its text bands line by line on dialogs and sprite objects, and then hands control to an
 * Android activity. Start wires the downloader events and the dialog singletons, then calls
 * Load(null), which resets state, prepares the config and GUI, and tries StartStory. StartStory
 * returns early until the config has its ids and story data is found, so Update keeps calling it
 * while the player is in StandBy. Taps, Update and OnReceiveMessage move through lines and bands;
 * at the end, OnCheckedNextStory sets the next ids that StartStory waits for.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Vapl;
using GuiCommunicator;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;

public class StoryHandler : MonoBehaviour {
	/// <summary>
	/// Filled by FindObjectOfType on the first Singleton call; stays null if no StoryHandler is in
	/// the scene.
	/// </summary>
	private static StoryHandler _Instance;

	private VLog _Log = VLog.Singleton();
	private UnityEngine.Object _Lock = new UnityEngine.Object();

	// ジェスチャ
	private VGesture _Gesture;

	// 「設定（情報ファイル）」データ
	private VConfig _Config;

	// 端末、サーバー銘通信するやさん　※直接の通信系操作はすべてVDownloadに依頼
	private VStoryDownload _Download;

	// ストーリーのプレイ 
	private VStoryPlayer _StoryPlayer;

	/// <summary>
	/// A non-null story makes StartStory return at once; OnEndStory and Unload set it to null so
	/// the next story can load.
	/// </summary>
	private VStory _Story;
	/// <summary>
	/// Index into the current Text band's Lines: AssignStoryText resets it to 0 and MoveNextLine
	/// increments it.
	/// </summary>
	private int _LineNo;

	// ストーリーのオプション系設定
	public OptionMessage Option;

	// オーディオ
	private AudioPlayer4c _AudioPlayer;

	// Dialog

	private ErrorDialog _ErrorDialog;
	private NMenuDialog _MenuDialog;
	private NLoadingDialog _LoadingDialog;
	private NSkipDialog _SkipDialog;
	private NAutoPlayDialog _AutoDialog;
	private NOptionDialog _OptionDialog;
	private NHistoryDialog _HistoryDialog;
	private NGameDialog _GameDialog;
	private NTextDialog _TextDialog;
	private NSelectorDialog _SelectorDialog;

	// GUI

	private Texture2D LoadingImage;

	public GameObject NoticeObj;
	public GameObject BackgroundObj;
	public GameObject CharacterLeftObj;
	public GameObject CharacterCenterObj;
	public GameObject CharacterRightObj;
	public GameObject AccessoryFrontObj;
	public GameObject AccessoryBackObj;

	// Finishフラグ
	private bool _IsFinished;

	// ハンドラ当たりのシングルトン
	public static StoryHandler Singleton() {
		if (_Instance==null) {
			_Instance = FindObjectOfType(typeof(StoryHandler)) as StoryHandler;
		}
		return _Instance;
	}

	// ヒストリ参照用
	public List<string> PlayerHistory { 
		// Reads through to the player created in Start, so this property throws before Start has
		// run.
		get {return _StoryPlayer.History;}
	}

	// 最初のスクリプトが最初に呼ばれる
	void Start() {
		_Gesture = VGesture.Singleton();

		// The background's starting texture is kept as the loading picture; Unload and OnEndStory
		// put it back between stories.
		LoadingImage = BackgroundObj.GetComponent<Renderer>().material.mainTexture as Texture2D;

		Option = new OptionMessage();

		ClearTextImages();

		_AudioPlayer = AudioPlayer4c.Singleton();

		_StoryPlayer = new VStoryPlayer();

		// Vapl ダウンローダ
		_Download = new VStoryDownload();
		// Handlers are attached before Load(null) so that downloader results and errors from the
		// first load reach this class.
		_Download.OnDownloadedCurrentStory += OnDownloadedCurrentStory;
		_Download.OnCheckedNextStory += OnCheckedNextStory;
		_Download.OnError += OnError;

		// メニュー。
		_MenuDialog = NMenuDialog.Singleton();
		_SkipDialog = NSkipDialog.Singleton();
		_AutoDialog = NAutoPlayDialog.Singleton();
		_LoadingDialog = NLoadingDialog.Singleton();
		_OptionDialog = NOptionDialog.Singleton();
		_HistoryDialog = NHistoryDialog.Singleton();
		_GameDialog = NGameDialog.Singleton();
		// Taps on the game dialog go to OnPress.
		_GameDialog.OnPressDialog += OnPress;

		_ErrorDialog = ErrorDialog.Singleton();

		_TextDialog = NTextDialog.Singleton();
		AssignTextStream();

		_SelectorDialog = NSelectorDialog.Singleton();

		// ストーリー開始Ready
		Load(null);
	}

    /// <summary>
    /// A null json keeps the current config; a debug reload passes ids. Exceptions are only logged,
    /// so a failed load leaves the scene wherever it stopped.
    /// </summary>
    public void Load(string json)
    {
        try {
            Unload();
            _TextDialog.HideSoon();

            // The config must be complete before the player, downloader and audio receive it.
            PrepareConfig(json);
            _StoryPlayer.LoadConfig(_Config);
            _Download.SetConfig(_Config);
            _AudioPlayer.SetConfig(_Config);

            // GUI レイアウトが確定したら始める
            PrepareGui();
            // ここから本当のスタート、ということなので一旦解説
            StartStory();
        }
        catch (Exception e) {
            _Log.Error = "Load(): " + e.Message + "\n" + e.StackTrace;
        }
    }
    
    /// <summary>
    /// The config is built only once. Later calls only parse json into it. This resets _IsFinished
    /// so Finish can run again, and it ends by copying ScenarioId into GotoScenarioId, the value
    /// StartStory waits for.
    /// </summary>
    private void PrepareConfig(string json)
    {
        _IsFinished = false;

        // Config 初期値
        if (_Config == null) {
            _Config = new VConfig();
            _Config.Width = Screen.width;
            _Config.Height = Screen.height;
            // 環境構築情報、引数なければnullのままで。
            VEnvironement.Singleton().Assign(_Config);
            // Tries the temporary cache path, then the persistent data path; if neither is
            // writable, error 4004 is raised and setup goes on without the storage settings.
            VConfig selected = _Download.CheckWritableStorage(new string[]{Application.temporaryCachePath, Application.persistentDataPath});
            if (selected != null) {
                _Config.Merge(selected);
            }
            else {
                OnError(this, VError.Get(4004));
            }
        }

        // parse invoked json
        if (json!=null) {
            _Config.Parse(json);
            // 相場分からないが結構早いはずなのでreadできるようにする
            CachingApiClient.SetSeed(_Config.BaseUrl);
        }

        // これがもうトリガーなので。
        _Config.GotoScenarioId = _Config.ScenarioId;
    }

    /// <summary>
    /// Unload's ClearTextImages has hidden the background, so it is turned on again here to show
    /// the loading picture.
    /// </summary>
    private void PrepareGui() {
        GuiConfig guiConfig = GuiConfig.Singleton();
        guiConfig.FitDisplay(_Config);
        guiConfig.FitDisplay(_Config);
        
        BackgroundObj.SetActive(true);
        _TextDialog.TextAreaRect = guiConfig.TextAreaRect;
    }
	
	// 必要なデータ( .ssがロードされてストーリーのデータが整っている状態)に達するまで動く。
	private void StartStory() {
		// もう動き始めてる状態
		if (_Story!=null) return;

		// 必要なデータが揃ってない
		// ↓↓↓、結構重要です。1回目のロードはこのnullでいっちゃう
		if (_Config.DlapUid==null || _Config.GotoScenarioId==null || _Config.GstoryTypeId==null) {
			// Not ready yet: this waits 30 ms and returns, and Update calls again on a later frame
			// while the player is in StandBy.
			System.Threading.Thread.Sleep(30);
			return;
		}

		string scenarioid = _Config.GotoScenarioId;
		string type = _Config.GstoryTypeId;

		// ローカルキャッシュ
		TextAsset asset = Resources.Load(scenarioid) as TextAsset;
		// Sources are tried in order: a bundled Resources asset, then the downloader's file cache,
		// then a download.
		if (asset != null) {
			_Story = _Download.LoadCurrentStory(asset.bytes);
			// The asset is released once its bytes have been handed to LoadCurrentStory.
			Resources.UnloadAsset(asset);
			Resources.UnloadUnusedAssets();
			_Log.Info = "load LOCAL scenario: " + scenarioid;
		}

		// ファイルキャッシュ
		if (_Story==null) {
			_Story = _Download.LoadCurrentStory(type, scenarioid);
		}

		// ダウンロード
		if (_Story==null) {
			// A download starts only when the downloader is idle and not in error, so repeated
			// calls each frame don't start duplicates; after an error, nothing retries it here.
			if (!_Download.IsWorking() && !_Download.IsError()) {
				_LoadingDialog.Show();

				// ローディング開始の時にだけ起動する、こないとストーリストップ。
				_Download.DownloadCurrentStory(type, scenarioid);
			}
		}

		// ダウンロード中///
		if (_Story==null) {
			// Still nothing loaded; the next call tries every source again.
			System.Threading.Thread.Sleep(30);
			return;
		}
		
		// ストーリー物語準備中
		StartCoroutine(OnStartStory());
	}
	
	// ストーリー物語
	private IEnumerator OnStartStory() {
		// Each yield return 0 below gives up one frame between heavy steps.
		string scenarioid = _Config.GotoScenarioId;
		string type = _Config.GstoryTypeId;
		_Log.Info = "OnStartStory(): " + type + "/" +scenarioid;

		// テクスチャビルド
		BuildTextures(_Story);
		// ※雑
		yield return 0;

		// 配役準備
		_StoryPlayer.LoadStory(_Story);
		// Playback always starts on sheet 1.
		_StoryPlayer.SelectSheet(1);

        // 最初のテキストだけ先に再生したい
        AssignStoryText(_StoryPlayer.CurrentBand as VStory.Text);

		// ストーリー開始準備
		_Config.ScenarioId = scenarioid;
		// Clearing the goto id means that, once OnEndStory empties _Story, StartStory waits until
		// OnCheckedNextStory supplies the next id.
		_Config.GotoScenarioId = null;

		// Loading画像を消しておく
		_LoadingDialog.Hide();
		
		// Optionの調整
		if (Option.IsSkip()) {
			_SkipDialog.Show();
		}
		if (Option.IsAuto()) {
			_AutoDialog.Show(Option);
		}
		// ※雑
		yield return 0;

		// 100%、シナリオ1まで全ストーリーセットをものすごく☆ダウンロード
		_Download.PreDownloadStories(type, scenarioid);
		// ※雑
		yield return 0;
		
		// ここで前のscenarioを破棄しても大丈夫ですよ
		// 再生直前にブラインド
		BlindShatterEffect.Singleton().In();

		// ガベコレ
		System.GC.Collect();
		// Calls the downloader's Delete for this scenario only after the player holds the story.
		_Download.Delete(scenarioid);

		// ※雑
		yield return 0;

		// 自由再生エンドはここでポップアップ
		if (_Config.IsFreePlayEnd) {
			// Waits frame by frame while the score dialog is shown; IsRunningEffect also checks
			// it, so taps don't move the text meanwhile.
			NLoveDialog.Singleton().Show(_Config.Score, _Config.BranchScore);
			while (NLoveDialog.Singleton().IsShowing()) {
				yield return 0;
			}
		}
	}


	// 開始するボタンがない
	void OnGUI() {
		// The debug window is drawn only after the config exists and only in debug mode.
		if (_Config==null) return;
		if (!_Config.IsDebug()) return;
		
		ShowDebugWindow();
	}
	
	private void ShowDebugWindow() {
		float y = 0.0f;
		// 種類
		string gstoryTypeId = _Config.GstoryTypeId;
		if (gstoryTypeId==null) gstoryTypeId = "1";
		// An id that is null is shown with a fixed default in the field, and the edited value is
		// written back to the config.
		_Config.GstoryTypeId = GUI.TextField(new Rect(0, y, 40, 40), gstoryTypeId);
		// シナリオ
		string scenarioId = _Config.ScenarioId;
		if (scenarioId==null) scenarioId = "110000011";
		_Config.ScenarioId = GUI.TextField(new Rect(40, y, 80, 40), scenarioId);
		// ロード
		if (GUI.Button(new Rect(120, y, 80, 80), "load")) {
			Unload();
			// Passes gstory_type_id and scenario_id to Load, which parses them into the existing
			// config and restarts.
			string json = "{\"gstory_type_id\":\"" + _Config.GstoryTypeId + "\", \"scenario_id\":\"" + _Config.ScenarioId + "\"}";
			Load(json);
		}
		y += 40.0f;
		// 表示
		if (GUI.Button(new Rect(0, y, 40, 40), "info")) {
			_Log.Info = _Config.ToString();
			_Log.Info =  CachingApiClient.Factory().PrintStatus();
			_Log.Info = _AudioPlayer.GetAudioFiles();
			Notice(_Log.Info);
		}
		// エラー
		if (GUI.Button(new Rect(40, y, 40, 40), "error")) {
			_Log.Error = _Config.Error;
			Notice(_Log.Error);
		}
		y += 40.0f;

		// 終
		if (GUI.Button(new Rect(0, Screen.height-40, 40, 40), "fin.")) {
			// Quits the application.
			Quit(null);
		}
	}
	
	/// <summary>
	/// Order matters: a tap first cancels auto or skip mode, then closes an open menu, and only if
	/// neither applies does it move to the next line.
	/// </summary>
	public void OnPress() {
		try {
			// タッチしたらログを表示
			if (_Config.IsDebug()) {
				string log = _Log.Info;
				if (log.Length>0) {
					Notice(log);
				}
			}

			if (Option.IsSkip() || Option.IsAuto()) {
				ChangeAuto2Manual();
				return;
			}
			
			// メニュー表示中は消去
			if (_MenuDialog.IsShown()) {
				_MenuDialog.Hide();
				return;
			}
			MoveNextLine();
		}
		catch (Exception e) {
			_Log.Error = "OnPress(): " + e.Message + "@" + e.StackTrace;
		}
	}
	

	// オプション切替の作業
	private void ChangeAuto2Manual () {
		Option.ChangeAuto2Manual();
		AssignTextStream();
		_SkipDialog.Hide();
		_AutoDialog.Hide();
	}

	// 次のセーブデータの通知
	public void OnDownloadedCurrentStory(VConfig config) {
	}
	
	// 最終ステップが終わった時以外ほとんど影響なし、何もしない
	// ただの確認用。
	public void OnCheckedNextStory(VConfig config) {
		// Merges the server's result, then promotes the next type and scenario ids. The new
		// GotoScenarioId is what lets StartStory, run from Update in StandBy, load the next story.
		_Config.Merge(config);
		_Config.GstoryTypeId = _Config.NextGstoryTypeId;
		_Config.GotoScenarioId = _Config.NextScenarioId;
		_Log.Info = "OnCheckedNextStory(): config=" + _Config.ToString();
	}
	
	// エラー受信
	public void OnError(object sender, VError.Item error) {
		// Each error is logged, sent to the server by Report, and shown in the error dialog.
		_Log.Error = error.ForSystem;
		Report(_Log.Error);
		_ErrorDialog.Show(error);
	}
	
	// 物語終了
	// ストーリーを再生するところ
	void Update () {
		// In StandBy it either finishes, when the config says so, or retries StartStory; while a
		// Text band plays, UpdateGuiText handles the automatic advance.
		try {
			// valpで再生中じゃない、回線切れてストリーの無限コール防止のために一応このタイミングでも捕捉

			// 再生中じゃなくて読み込みは終わって動かすだけ状態になってる状態
			if (_StoryPlayer.Status == VStoryPlayer.PlayerStatus.StandBy) {
				// Checked before StartStory so a finishing config doesn't load another story.
				if (_Config.IsGoingToFinish()) {
					Finish();
					return;
				}
				// ごくまれにこけるのでもうちょっとがんばる
				StartStory();
			}
			// メインの物語動き開始
			if (_StoryPlayer.Status == VStoryPlayer.PlayerStatus.Playing && _StoryPlayer.CurrentBand is VStory.Text) {
				UpdateGuiText(_StoryPlayer.CurrentBand as VStory.Text);
				return;
			}
		}
		catch (Exception e) {
			_Log.Error = "Update():" + e.Message + "@" + e.StackTrace;
		}
	}
	
	/// <summary>
	/// Hides the play dialogs, shows loading, and asks for the next story with the player's choices
	/// before tearing the player down. It then restores the loading background and frees the band
	/// textures.
	/// </summary>
	private void OnEndStory() {
		_SkipDialog.Hide();
		_AutoDialog.Hide();
		_TextDialog.HideSoon();
		_LoadingDialog.Show();
		_Download.CheckNextStory(_Config.GstoryTypeId, _Config.ScenarioId, _StoryPlayer.Choiced);
	    _StoryPlayer.TearDownByForce();
		// ストーリー開始直前が通信エラーなどでスキップされてしまい、次に進まなくなるのを防ぐ。
		AssignTextureOnGameObject(BackgroundObj, LoadingImage);
		ClearTextures();

		_Story = null;
	}
	
	// テキストバンドの状態管理、_PlayerのUpdateで、ストリーム成功なら次に飛ぶ処理が入ります
	private void UpdateGuiText(VStory.Text text) {
		// Bands that are null or have no lines are ignored.
		if (text==null || text.Lines.Length==0) return;
		// ブラインド
		if (text.Lines.Length-1==_LineNo && _TextDialog.IsFullTextShown() && text.Blind==VStory.Text.EffectType.Out) {
			BlindShatterEffect.Singleton().Out();
		}
		// オートやスキップ中
		if (Option.IsAuto() || Option.IsSkip()) {
			// 全文表示はストリーム待ちときだけしかなるケースが無い。
			if (_TextDialog.IsFullTextShown() || !_TextDialog.IsShown()) {
				MoveNextLine();
			}
		}
	}
	
	// テキスト更新は、ここへ入ってきます。
	private void MoveNextLine() {
		// Effects block any change. The index moves only when ShowFullText returns true. Example:
		// with Lines length 2 and _LineNo 1, the index becomes 2, which is at least 2, so the next
		// band is entered.
		try {
			// 特殊エフェクト中は何も変えられない
			if (IsRunningEffect()) return;
			// テキスト取得
			VStory.Text text = _StoryPlayer.CurrentBand as VStory.Text;
			if (text==null) return;
			if (_TextDialog.ShowFullText()) {
				_LineNo++;
				if (text.Lines.Length <= _LineNo) {
					// ここで一つ進むように再生も進められる、外から呼んではだめそう
					MoveNextBand();
					return;
				} else {
					AssignStoryLine(text);
				}
			}
		}
		catch (Exception e) {
			_Log.Error = "MoveNextLine(): " + e.Message + "@" + e.StackTrace;
		}
	}

	private void MoveNextBand() {
		// Advances the player: a Text band is shown, and a Selector band opens the selector, whose
		// SelectMessage arrives later in OnReceiveMessage. A Finished status ends the story.
		try {
			_StoryPlayer.Next();
			if (_StoryPlayer.CurrentBand is VStory.Text) {
				AssignStoryText(_StoryPlayer.CurrentBand as VStory.Text);
			}
			else if (_StoryPlayer.CurrentBand is VStory.Selector) {
				VStory.Selector selector = _StoryPlayer.CurrentBand as VStory.Selector;
				List<string> titles = new List<string>();
				// Titles keep the choice order, so the index the selector returns matches
				// SwitchChoice's index.
				foreach (VStory.Choice c in selector.Choices) {
					titles.Add(c.Text);
				}
				// status playing中にpost requestが発生するとストーリー再生やめちゃう
				_SelectorDialog.Show(titles);
				if (Option.IsSkip()) {
					_SkipDialog.Hide();
				}
			}
			if (_StoryPlayer.Status == VStoryPlayer.PlayerStatus.Finished) {
				OnEndStory();
				return;
			}
		}
		catch (Exception e) {
			_Log.Error = "NextBand(): " + e.Message + "@" + e.StackTrace;
		}
	}
	
	// テキストバンド変更
	private void AssignStoryText(VStory.Text text) {
		// Textures of the previous band are destroyed first; GetTexture then decodes this band's
		// images again from the story resources.
		if (text == null) return;
		// オプションの切り分け
		// 前テキスト画像を全部消しておく
		ClearTextures();

		// テキストバンドと１行目を確定
		_LineNo = 0;
		// The sprites are hidden before the new images are set, so objects the new band doesn't
		// use stay hidden.
		AssignStoryLine(text);

		// 画像はここできめてます

		// 前テキスト画像を全部消しておく
		ClearTextImages();
		// 次テキスト画像を貼っておく
		AssignTextImages(text);
		_AudioPlayer.Play(text.Voice);

		if (Option.IsSkip()) {
			_SkipDialog.Show();
		}
		if (Option.IsAuto()) {
			_AutoDialog.Show(Option);
		}
		
		// テキストバンドのウィンドウ全部を消しちゃうタイプ
		if (text.Mode == VStory.Text.ModeType.FullScreen) {
			_TextDialog.Hide();
		} else {
			_TextDialog.Show();
		}

		// ブラインドインは当たり方問わず入れておく
		if (text.Blind == VStory.Text.EffectType.None) {
			// A band with no blind effect gets In; any other value gets InSoon.
			BlindShatterEffect.Singleton().In();
		} else {
			BlindShatterEffect.Singleton().InSoon();
		}

		// 画面のフラッシュ
		// 濃い履歴などのチェックはここで行う。
		if (text.IsFlash) {
			FlashEffect.Singleton().On();
		}

		// パディングは判定外で入れる
		// ただし、表示サイズはどれも同じになるので固定（ここではbのたけきを入れてる。
		_TextDialog.SetBigFont(text.FontSize == VStory.Text.Size.Big);

		// キャラクタの文字がぶれるやつ
		if (text.IsCharacterVibrating) {
			CharacterVibratingEffect.Singleton().On();
		}

		// テキストの文字がぶれるやつ
		if (text.IsTextVibrating) {
			TextVibratingEffect.Singleton().On();
		}

		// 端末そのものがブルブルするシーン
		// オプションのSEがOnの時だけ動作する
		if (Option.EnableVibrate && text.IsDeviceVibrating) {
			// Device vibration needs both the option and the band flag.
			Handheld.Vibrate();
		}

		// 背景のスクロール
		if (text.Scroll != VStory.Text.EffectType.None) {
			ScrollEffect effect = ScrollEffect.Singleton();
			// Scrolling pairs the back image with the name the effect gives for its partner
			// texture.
			Texture2D firstTexture = GetTexture(text.BackImg) as Texture2D;
			Texture2D nextTexture = GetTexture(effect.GetAnotherTextureName(text.BackImg)) as Texture2D;
			effect.On(text.Scroll, firstTexture, nextTexture);
		}
	}
	// バンド内の一行を設定
	private void AssignStoryLine(VStory.Text text) {
		// Streams Lines[_LineNo]; callers keep the index below Lines.Length.
		_TextDialog.WriteByStreming(text.Lines[_LineNo]);
	}
	
	// オプションから色々変更
	public void OnReceiveMessage(MonoBehaviour o, IMessage m) {
		// Messages are dispatched by their runtime type; only the first match is handled.
		_Log.Info = "OnReceiveMessage(): " + m.ToString();
		// セレクター分岐
		if (m is SelectMessage) {
			SelectMessage message = m as SelectMessage;
			// After a choice, the band the player switched to is displayed; AssignStoryText
			// ignores it if it isn't a Text band.
			_StoryPlayer.SwitchChoice(message.SelectedIndex);
			AssignStoryText(_StoryPlayer.CurrentBand as VStory.Text);
		}
		// オプションメッセージ
		else if (m is OptionMessage) {
			// The incoming option replaces the current one, and the stream settings and both mode
			// dialogs are synced to it.
			Option = m as OptionMessage;
			AssignTextStream();
			if (Option.IsSkip()) {
				_SkipDialog.Show();
			} else {
				_SkipDialog.Hide();
			}
			if (Option.IsAuto()) {
				_AutoDialog.Show(Option);
			} else {
				_AutoDialog.Hide();
			}
		}
		// メニューメッセージ
		else if (m is MenuMessage) {
			MenuMessage message = m as MenuMessage;
			// Opening the menu turns auto or skip off.
			if (message.IsShown) {
				ChangeAuto2Manual();
			}
		}
		// エラーメッセージ
		else if (m is ErrorMessage) {
			ErrorMessage message = m as ErrorMessage;
			if (message.IsFinishing) {
				Finish();
			}
		}
		// 終了メッセージ
		else if (m is FinishMessage) {
			FinishMessage message = m as FinishMessage;
			if (message.IsFinishing) {
				// ReturnViewId is set before Finish, so it goes into the JSON sent by
				// GotoVaplScene.
				_Config.ReturnViewId = "1";
				Finish();
			}
		}
	}
	
	// 全ストーリーテキストの消去
	private void ClearTextImages() {
		// Turns off all six sprite objects.
		CharacterCenterObj.SetActive(false);
		CharacterLeftObj.SetActive(false);
		CharacterRightObj.SetActive(false);
		BackgroundObj.SetActive(false);
		AccessoryFrontObj.SetActive(false);
		AccessoryBackObj.SetActive(false);
	}

	// ストーリーテキストの張り付け、この状態だとAPI初アクセスでバカでかいいライブラリの解凍処理
	private void AssignTextImages(VStory.Text text) {
		// Placement: two character names go to the left and right objects; one name goes to the
		// center object. Example: left empty and right set, so center shows the right image.
		// Accessory 1 goes behind and accessory 2 in front.
		if (text == null) return;
		// 背景
		string backImg = text.BackImg;
		if (backImg != null) {
			// The background object is turned on even if GetTexture finds no match and returns
			// null.
			AssignTextureOnGameObject(BackgroundObj, backImg);
		}
		// キャラクター
		string left = text.CharImgLeft;
		string right = text.CharImgRight;
		string center = string.IsNullOrEmpty(left) ? right : left;
		int charNum = 0;
		if (!string.IsNullOrEmpty(left)) charNum ++;
		if (!string.IsNullOrEmpty(right)) charNum ++;
		if (charNum == 2) {
			AssignTextureOnGameObject(CharacterLeftObj, left);
			AssignTextureOnGameObject(CharacterRightObj, right);
		}
		else if (charNum == 1) {
			AssignTextureOnGameObject(CharacterCenterObj, center);
		}
		// 小物
		if (!string.IsNullOrEmpty(text.AccessoryImg1)) {
			AssignTextureOnGameObject(AccessoryBackObj, text.AccessoryImg1);
		}
		if (!string.IsNullOrEmpty(text.AccessoryImg2)) {
			AssignTextureOnGameObject(AccessoryFrontObj, text.AccessoryImg2);
		}
	}
	// 指定のゲームオブジェクトに指定の画像を張る
	private void AssignTextureOnGameObject(GameObject obj, string name) {
		// Resolves the name through GetTexture's cache before assigning.
		AssignTextureOnGameObject(obj, GetTexture(name));
	}
	private void AssignTextureOnGameObject(GameObject obj, Texture t) {
		// Sets the Renderer texture and/or the GUITexture. A GUITexture is scaled to the
		// background height and centered. Example: height 960 with a 640x1136 texture gives a
		// scale of about 0.845, width about 541, x about -270.4 and y -480.5.
		if (obj.GetComponent<Renderer>() != null && obj.GetComponent<Renderer>().material != null) {
			obj.GetComponent<Renderer>().material.mainTexture = t;
		}
		if (obj.GetComponent<GUITexture>() != null) {
			GuiConfig config = GuiConfig.Singleton();
			obj.GetComponent<GUITexture>().texture = t;
			if (t != null) {
				float s = config.BackgroundRect.height / t.height;
				Rect cusRect = obj.GetComponent<GUITexture>().pixelInset;
				cusRect.x = -0.5f * t.width * s;
				cusRect.y = -0.5f * t.height * s - 0.5f;
				cusRect.width = t.width * s;
				cusRect.height = t.height * s;
				obj.GetComponent<GUITexture>().pixelInset = cusRect;
			}
		}
		// The object is always turned on, even when t is null.
		obj.SetActive(true);
	}
	
	private void BuildTextures(VStory story) {
		return;
	}
	
	// Texture当たりをまとめて葬る
	private List<Texture> _Textures = new List<Texture>();
	private void ClearTextures() {
		// Destroys every texture GetTexture has made and empties the cache; any reference handed
		// out earlier is no longer valid after this.
		foreach(Texture texture in _Textures) {
			Destroy(texture);
		}
		_Textures.Clear();
		Resources.UnloadUnusedAssets();
	}
	
	// Textureを手に入れる
	// ここでフルパスで来る。自分で引数を制限
	private Texture GetTexture(string name) {
		// Compares names without directory or extension, so "bg/room.png" matches "room". A cached
		// texture is returned first; otherwise the first gif, jpg or png resource with that base
		// name is decoded, named and cached. This requires _Story.
		if (name==null) return null;
		name = Path.GetFileNameWithoutExtension(name);
		foreach(Texture t in _Textures) {
			if (t.name==name) {
				return t;
			}
		}
		foreach(VStory.Resource resource in _Story.Resources.Values) {
			if (resource.Ext=="gif" || resource.Ext=="jpg" || resource.Ext=="png") {
				string rName = Path.GetFileNameWithoutExtension(resource.Name);
				if (rName!=name) continue;
				
				// The 4x4 size is replaced by LoadImage with the image's real size.
				Texture2D texture = new Texture2D(4, 4);
				texture.Compress(true);
				texture.LoadImage(resource.Data);
				texture.name = rName;
				_Textures.Add(texture);
				return texture;
			}
		}
		return null;
	}

	// 終了要求
	public void Finish() {
		// 無限コール防止
		if (_IsFinished == true) return;
		// The flag is set first, so repeated calls from Update or messages start only one
		// coroutine until PrepareConfig resets it.
		_IsFinished = true;
		
		GotoVapl();
	}

	// 終了要求
	public void Quit(string arg) {
		// The argument is ignored.
		Application.Quit();
	}

	private void Unload() {
		// Returns the scene to its pre-story state: the player is torn down, sprites and textures
		// are cleared, auto and skip are off, downloader work is cleared and audio is unloaded.
		_Story = null;
	    _StoryPlayer.TearDownByForce();
		// ストーリー開始直前が通信エラーなどでスキップされてしまい、次に進まなくなるのを防ぐ。
		AssignTextureOnGameObject(BackgroundObj, LoadingImage);
		ClearTextImages();
		ClearTextures();
		ChangeAuto2Manual();
		_TextDialog.Write(string.Empty);
		_TextDialog.StreamSpeed = Option.CurrentSpeedValue;
		_MenuDialog.Hide();
		_Download.ClearWork();
		_AudioPlayer.Unload();
	}
	
	// Vaplのアクテビティへいく
	private void GotoVapl(){
		try {
			// The catch covers only starting the coroutine, not the steps that run after it
			// yields.
			StartCoroutine(GotoVaplScene());
		}
		catch (Exception e) {
			_Log.Error = "GotoVapl(): " + e.Message;
		}
	}
	
	// Vaplのアクテビティへいく
	private IEnumerator GotoVaplScene() {
		// 2015-11-02 自由再生エンドはここでポップアップ
		if (_Config.IsFreePlayEnd) {
			// The score dialog, when shown, must close before the scene is unloaded and control
			// leaves.
			NLoveDialog.Singleton().Show(_Config.Score, _Config.BranchScore);
			while (NLoveDialog.Singleton().IsShowing()) {
				yield return 0;
			}
		}
		Unload();

		// The JSON is taken before ClearScenario, so the activity receives the ids of the scenario
		// just played.
		string json = _Config.ToJson();
		_Config.ClearScenario();
		_Log.Info = "FinishActivity(): " + json;
		// Through JNI, this gets the current activity and starts an Intent aimed at an activity
		// class in the same package, with the config JSON as an extra.
		AndroidJavaClass cUnityPlayer  = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject oCurrentActivity = cUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		string packageName = oCurrentActivity.Call<string>("getPackageName");
		AndroidJavaObject oIntent = new AndroidJavaObject("android.content.Intent");
		oIntent.Call<AndroidJavaObject> ("setClassName", packageName, "com.voltage.activity.VLViewUnityNavigateActivity");
		oIntent.Call<AndroidJavaObject> ("putExtra", "put_extra_unity_data", json);
		oCurrentActivity.Call("startActivity", oIntent);
		oIntent.Dispose();
		oCurrentActivity.Dispose();
	}
	
	// 動いてるか否か
	private bool IsRunningEffect() {
		// True while a scroll or blind effect runs or the score dialog is shown; MoveNextLine does
		// nothing then.
		return ScrollEffect.Singleton().IsOn() || BlindShatterEffect.Singleton().IsOn() || NLoveDialog.Singleton().IsShowing();
	}
	
	private void AssignTextStream() {
		// Copies the option's stream speed, wait and board color into the text dialog.
		_TextDialog.StreamSpeed = Option.CurrentSpeedValue;
		_TextDialog.StreamWait = Option.CurrentWaitValue;
		_TextDialog.SetBackgroundColor(Option.BackBoardColor);
	}
	
	private void Notice(string str) {
		// Always prints to the console; the green on-screen text appears only in debug mode when
		// NoticeObj is set.
		print(str);
		if (NoticeObj == null || !_Config.IsDebug()) return;
		NoticeObj.GetComponent<GUIText>().material.color = new Color(0f, 1f, 0f);
		NoticeObj.GetComponent<GUIText>().text = str;
	}

	// ログ送信
	private void Report(string str) {
		// Sends the converted text, prefixed with "UNITY/", and the user's uid as a GET request to
		// the error endpoint under BaseUrl.
		str = VError.SafeConvert(str);
		
		// First…
		ApiClient client = ApiClient.Factory();
		client.Set("dlap_uid", _Config.DlapUid);
		client.Set("error_report", "UNITY/" + str);
		client.RequestByGet(_Config.BaseUrl + "cgi-bin/appli/appli_send_error.cgi");
	}
}
