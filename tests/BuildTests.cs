using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BuildTests : GameTest
{
	[Fact]
	public void StartRegistersThePlayerAndQuitSavesIt()
	{
		// Build is attached only for this one load, so scene loads in other tests do not create a
		// MainScene.
		SceneManager.sceneLoaded += Build;
		SceneManager.LoadScene("Main");
		SceneManager.sceneLoaded -= Build;
		Until(() => DataControl.GetUID() != 0, 2f);
		// BestScore gives -1 for a UID the server does not know, so a value of zero or more means
		// registration reached the server.
		Assert.True(Server.BestScore(DataControl.GetUID()) >= 0);
		EngineHost.Quit();
		Assert.Contains("uid_2_1", File.ReadAllText(System.Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")));
	}

	private static void Build(Scene scene, LoadSceneMode mode) => new GameObject("MainScene").AddComponent<MainScene>();

	[Fact]
	public void PlayerDataSurvivesARestartAndTamperingReadsAsDefault()
	{
		Assert.Equal(200, DataControl.Point);
		Assert.True(DataControl.GetUsableChar(0));
		Assert.False(DataControl.GetUsableChar(1));
		DataControl.Point = 350;
		Restart();
		Assert.Equal(350, DataControl.Point);
		// Changing point_1 directly, without going through DataControl, makes the points read as
		// the default 200 after the next restart.
		PlayerPrefs.SetInt("point_1", PlayerPrefs.GetInt("point_1") + 1);
		Restart();
		Assert.Equal(200, DataControl.Point);
	}

	[Fact]
	public void MusicPlaysLoopsTogglesAndRemembersTheChoice()
	{
		BgmControl.Play("main");
		AudioSource source = Find("BgmControl").GetComponent<AudioSource>();
		Assert.True(source.isPlaying && source.loop);
		Assert.Equal("main", source.clip.name);
		source.Stop();
		BgmControl.Play("main");
		// After the source is stopped by hand, the test expects these two calls to leave it
		// stopped and still holding the main clip.
		BgmControl.Play("unknown");
		Assert.False(source.isPlaying);
		Assert.Equal("main", source.clip.name);
		BgmControl.SetPitch(1.5f);
		Assert.Equal(1.5f, source.pitch);
		BgmControl.Stop();
		BgmControl.Play("main");
		BgmControl.ToggleOnOff();
		Assert.False(source.isPlaying);
		// Turning music off with ToggleOnOff is remembered across a restart, and Play then starts
		// nothing.
		Restart();
		Assert.False(BgmControl.IsOn());
		BgmControl.Play("main");
		Assert.False(Find("BgmControl").GetComponent<AudioSource>().isPlaying);
	}

	private static ContinueUI MakeContinueUI()
	{
		ContinueUI ui = Make<ContinueUI>();
		ui.numberText = Make<Text>("Number", ui.gameObject);
		ui.pointText = Make<Text>("Point", ui.gameObject);
		ui.gauge = Make<Image>("Gauge", ui.gameObject);
		ui.continueButton = Make<Button>("Continue", ui.gameObject);
		// The continue button also needs an Image, because ContinueUI sets that Image's sprite.
		ui.continueButton.gameObject.AddComponent<Image>();
		ui.moveShop = new GameObject("MoveShop");
		return ui;
	}

	[Fact]
	public void ContinueButtonFollowsThePoints()
	{
		int continued = 0;
		// Exactly iContinueCost points is enough to continue. With one point fewer, the button is
		// disabled, the shop link is shown and a click does not continue.
		DataControl.Point = DataControl.iContinueCost;
		ContinueUI ui = MakeContinueUI();
		ui.resultDelegateContinue = () => continued++;
		EngineHost.Frame();
		Assert.True(ui.continueButton.interactable);
		Assert.Equal("bt_continue", ui.continueButton.GetComponent<Image>().sprite.name);
		Assert.Equal(1f, ui.gauge.fillAmount);
		ui.OnClickContinue();
		Assert.Equal(1, continued);

		DataControl.Point = DataControl.iContinueCost - 1;
		ui = MakeContinueUI();
		ui.resultDelegateContinue = () => continued++;
		EngineHost.Frame();
		Assert.False(ui.continueButton.interactable);
		Assert.True(ui.moveShop.activeSelf);
		Assert.Equal("bt_get_lock", ui.continueButton.GetComponent<Image>().sprite.name);
		ui.OnClickContinue();
		Assert.Equal(1, continued);
	}

	[Fact]
	public void ContinueCountsDownWithSoundAndClosesAfterElevenSeconds()
	{
		int closed = 0;
		ContinueUI ui = MakeContinueUI();
		ui.resultDelegateClose = () => closed++;
		// About 1.1 seconds after start the count reads 9, and two count sounds have played. At
		// about 10.4 seconds it reads 0 but has not closed yet, and it closes within the next 1.5
		// seconds.
		string log = Logged(() => EngineHost.Run(1.1f));
		Assert.Equal("9", ui.numberText.text);
		Assert.Equal(2, log.Split("AudioSource.PlayOneShot count").Length - 1);
		EngineHost.Run(9.3f);
		Assert.Equal("0", ui.numberText.text);
		Assert.Equal(0, closed);
		Until(() => closed == 1, 1.5f);

		ui = MakeContinueUI();
		EngineHost.Run(1.1f);
		// StopCounting freezes the number. UpdateInfo still refreshes the points text, gauge and
		// button, but leaves the count as it is.
		ui.StopCounting();
		EngineHost.Run(2f);
		Assert.Equal("9", ui.numberText.text);
		DataControl.Point = DataControl.iContinueCost;
		ui.UpdateInfo();
		Assert.Equal("9", ui.numberText.text);
		Assert.Equal($"{DataControl.iContinueCost} / {DataControl.iContinueCost}", ui.pointText.text);
		Assert.Equal(1f, ui.gauge.fillAmount);
		Assert.True(ui.continueButton.interactable);
	}

	[Fact]
	public void OptionPausesAndClosesOrMovesToTheLobby()
	{
		GameObject canvas = new GameObject("Canvas");
		Time.timeScale = 0.5f;
		Option option = Make<Option>("Option", canvas);
		option.overlay = PrefabControl.MakeOverlay(canvas.transform);
		EngineHost.Frame();
		// While the option screen is open time stands still, and closing it restores the earlier
		// 0.5 rather than 1.
		Assert.Equal(0f, Time.timeScale);
		option.OnClickCloseButton();
		EngineHost.Frame();
		Assert.Equal(0.5f, Time.timeScale);
		// Comparing to null uses the engine's equality, which treats destroyed objects as null.
		// The overlay is destroyed together with the option.
		Assert.True(option == null && option.overlay == null);

		bool loaded = false;
		SceneManager.sceneLoaded += (scene, mode) => loaded = scene.name == "Main";
		option = Make<Option>("Option", canvas);
		EngineHost.Frame();
		option.OnClickLobbyButton();
		Assert.True(loaded);
		Assert.Equal("Main", SceneManager.GetActiveScene().name);
		Assert.Equal(0.5f, Time.timeScale);
		// Loading Main destroys Canvas because it is a root object not kept by DontDestroyOnLoad.
		Assert.Null(Find("Canvas"));
	}

	[Fact]
	public void SmallBehaviours()
	{
		Screen.height = 2436;
		Screen.dpi = 458f;
		ChangeUIHeight tall = Make<ChangeUIHeight>();
		EngineHost.Frame();
		Screen.height = 1136;
		Screen.dpi = 326f;
		ChangeUIHeight small = Make<ChangeUIHeight>();
		EngineHost.Frame();
		// On the 2436-high, 458-dpi screen the object moves up by 20, while on the 1136-high
		// screen it stays at zero.
		Assert.Equal(new Vector3(0f, 20f, 0f), tall.transform.localPosition);
		Assert.Equal(new Vector3(0f, 0f, 0f), small.transform.localPosition);

		DestroyTime timed = Make<DestroyTime>();
		timed.fTime = 1f;
		EngineHost.Run(0.9f);
		// A destroyed object converts to false, so these checks show DestroyTime with fTime 1 is
		// still alive at 0.9 seconds and gone by 1.1.
		Assert.True(timed);
		EngineHost.Run(0.2f);
		Assert.False(timed);

		Collider2D other = Make<Collider2D>("Obstacle");
		Make<DestroyScript>("Wall").gameObject.SendMessage("OnTriggerEnter2D", other);
		EngineHost.Frame();
		Assert.Null(Find("Obstacle"));

		// With no camera given, IgnoreTouch rejects this point.
		Assert.False(new IgnoreTouch().IsRaycastLocationValid(new Vector2(1f, 1f), null));
	}
}
