/*
 * Drives the startup scripts, ads, popup, control-size screen, UI texture building and small scene
 * helpers through the Host class, with one fresh scene per test. Web is a local HTTP server whose
 * recorded paths show what the stats and ad code requested. Helpers build each object inactive,
 * set its fields and then activate it. Host.Frame and Host.Run advance time, so each time limit is
 * checked just before and just after it runs out. Static ad and settings state is reset in the
 * constructor because it outlives a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using Ads = com.belrevik.googleplayservices;
using Object = UnityEngine.Object;
using Cap = UiTextureBuilder.Capabilities;
using Anchor = UiTextureBuilder.Anchors;
using Stretch = UiTextureBuilder.StretchMode;
using SizeBy = UiTexturePositionOverride.ButtonPlacement.CalcSizeMode;
using Size = BannerManager.BannerSize;

// on 127.0.0.1, from a background thread: answers every path with Body, keeps each path and query
sealed class Web : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly List<string> asked = new List<string>();
	public readonly string Url;
	public volatile byte[] Body = new byte[0];

	public Web()
	{
		// Binding port 0 on loopback lets the system pick a free port; the probe is stopped so
		// HttpListener can then take that port for its prefix.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		listener.Prefixes.Add(Url);
		listener.Start();
		// The loop serves one request at a time until Dispose closes the listener, which makes
		// GetContext throw and the empty catch ends the thread quietly.
		new Thread(() =>
		{
			try
			{
				while (true)
				{
					HttpListenerContext c = listener.GetContext();
					lock (asked) asked.Add(c.Request.Url.PathAndQuery);
					// Body is read once per request into a local, so a test swapping it
					// mid-response cannot mix two bodies; volatile makes a newly assigned array
					// visible to this thread.
					byte[] body = Body;
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			}
			catch { }
		}) { IsBackground = true }.Start();
	}

	/// <summary>
	/// Returns a copy taken under the lock, so assertions see a fixed snapshot while the server
	/// thread may still add paths.
	/// </summary>
	public string[] Asked { get { lock (asked) return asked.ToArray(); } }
	public void Dispose() { listener.Close(); }
}

public class StartupUiTests : SceneTest
{
	const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;

	/// <summary>
	/// The base constructor has already reset the host; these ad manager fields and the private
	/// lastOpened time are static as well and would otherwise carry over from the previous test.
	/// </summary>
	public StartupUiTests()
	{
		Ads.BannerManager.adUnit = null;
		Ads.BannerManager.loaded = Ads.BannerManager.showing = Ads.BannerManager.paused = false;
		Ads.BannerManager.prepareCount = Ads.InterstitialManager.loadCount = Ads.InterstitialManager.openCount = 0;
		Ads.AppManager.prepared = Ads.AppManager.immersive = false;
		// default(DateTime) puts the last opening far in the past, so the first interstitial is
		// not held back by the 60-second gap checked further down.
		typeof(InterstitialManager).GetField("lastOpened", Static).SetValue(null, default(DateTime));
		Language(SystemLanguage.English);
	}

	/// <summary>
	/// Both the host's system language and gSys.Info's private static language field are set,
	/// because that field is static and so survives from test to test.
	/// </summary>
	static void Language(SystemLanguage language)
	{
		Host.Language = language;
		typeof(gSys.Info).GetField("language", Static).SetValue(null, string.Empty);
	}

	/// <summary>
	/// Objects start inactive so the fields a test sets after AddComponent are already in place
	/// when SetActive(true) enables the components.
	/// </summary>
	static GameObject Lay(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Mouse y counts from the bottom of the screen; the press and the release each get their own
	/// frame so the scripts see the button go down and then come up.
	/// </summary>
	static void Click(float x, float y)
	{
		Host.MousePosition = new Vector3(x, y, 0);
		Host.Mouse(0, true);
		Host.Frame();
		Host.Mouse(0, false);
		Host.Frame();
	}

	static void SetScreen(int width, int height)
	{
		Host.ScreenWidth = width;
		Host.ScreenHeight = height;
	}

	static void Teaser(float logoSeconds)
	{
		GameObject go = Lay("Teaser");
		// The logo controller is added only for a positive time, so Teaser(0f) starts without a
		// logo.
		if (logoSeconds > 0)
			go.AddComponent<WsLogoController>().DisplayTime = logoSeconds;
		go.AddComponent<TeaserController>().SignFor = TeaserController.SignData.GooglePlay;
		go.SetActive(true);
	}

	[Fact]
	public void FirstStartWritesDefaultsThenLoadsPolicyOnceTheLogoIsDone()
	{
		Teaser(3f);
		Host.Frame();
		// On a first start each of these defaults is written; -1 is the fallback for a missing
		// key, so any key that was not written shows up as -1 and fails the check.
		Assert.Equal(new[] { 1, 1, 1, 1, 0, 1, 0, 1, 0, 1 }, new[] { "sys_ram", "sys_menu_music", "sys_game_music", "sys_autorev", "sys_autodet",
			"sys_legacyView", "sys_steering", "sys_quality", "sys_sTone", "sys_fs" }.Select(k => PlayerPrefs.GetInt(k, -1)));
		// sys_acc is written and the second key is not; reading ACCAH twice must give the same
		// value.
		Assert.True(PlayerPrefs.HasKey("sys_acc") && !PlayerPrefs.HasKey("mGzw+0JQN+6z5/hZA/Df"));
		string key = gEncrypt.ACCAH;
		Assert.Equal(key, gEncrypt.ACCAH);
		Assert.Equal(1, gSys.Info.BackLink);
		// With a 3-second logo and no policy accepted yet, nothing has loaded at 2.9 s and the
		// policy level has loaded by 3.1 s.
		Host.Run(2.9f);
		Assert.Null(Host.LoadedLevel);
		Host.Run(0.2f);
		Assert.Equal("policy", Host.LoadedLevel);
	}

	[Theory]
	[InlineData(512, 1920, 1080, QualityStage.Low, false)]
	[InlineData(1024, 1920, 1080, QualityStage.High, true)]
	public void FirstStartQualityFollowsRamAndScreen(int memory, int width, int height, QualityStage quality, bool sTone)
	{
		// RamOk follows memory above 600 MB: 512 gives Low quality with sTone off, while 1024 on a
		// 1920×1080 screen gives High with sTone on.
		Host.SystemMemorySize = memory;
		SetScreen(width, height);
		Teaser(0f);
		Host.Frame();
		Assert.Equal(memory > 600, gSys.Info.RamOk);
		Assert.Equal(quality, gSys.Settings.Quality);
		Assert.Equal(sTone, gSys.Settings.sTone);
	}

	[Fact]
	public void SecondStartKeepsStoredSettings()
	{
		// An existing sys_fs key marks a later start, so the stored steering value survives and
		// defaults such as sys_ram are not written.
		PlayerPrefs.SetInt("sys_fs", 1);
		gSys.Settings.Steering = 2;
		Teaser(0f);
		Host.Frame();
		Assert.Equal(2, gSys.Settings.Steering);
		Assert.False(PlayerPrefs.HasKey("sys_ram") || PlayerPrefs.HasKey("sys_menu_music"));
	}

	[Theory]
	[InlineData(0f, false, "loader_t", 0f)]
	[InlineData(100f, true, "loader_s", 20f)]
	public void StartLoadsByTutorialWithoutLogoOrAfter20Seconds(float logoSeconds, bool tutorial, string level, float loadsAt)
	{
		// With the policy accepted, the level depends on the tutorial flag: without it loader_t
		// loads at once when there is no logo; with it loader_s loads after 20 s even though the
		// logo asks for 100 s, checked at 19.9 s and 20.1 s.
		PlayerPrefs.SetInt("sys_policy_ok", 1);
		if (tutorial)
			PlayerPrefs.SetInt("sys_tut_ok", 1);
		Teaser(logoSeconds);
		if (loadsAt > 0)
		{
			Host.Run(loadsAt - 0.1f);
			Assert.Null(Host.LoadedLevel);
		}
		Host.Run(0.2f);
		Assert.Equal(level, Host.LoadedLevel);
	}

	[Fact]
	public void SettingsClampAndReadDefaultsWhenAbsent()
	{
		// With nothing stored, quality reads Medium and the flags read false.
		Assert.Equal(QualityStage.Medium, gSys.Settings.Quality);
		Assert.False(gSys.Info.RamOk || gSys.Info.Rated || gSys.Settings.MusicMenu);
		Assert.False(gSys.Info.CpuAvgEfficiency);
		gSys.Info.Rated = true;
		Assert.True(gSys.Info.Rated);
		var got = new List<int>();
		// Each setter clamps: 99 and -99 give Steering 2 and 0, ControlButtonSize 6 and -6,
		// ControlWheelSize 8 and -8, AmAc 8 and 0, LastLvTime 40 and 0.
		foreach (int v in new[] { 99, -99 })
		{
			gSys.Settings.Steering = v;
			gSys.Settings.ControlButtonSize = v;
			gSys.Settings.ControlWheelSize = v;
			gSys.LoadInfo.AmAc = v;
			gSys.LoadInfo.LastLvTime = v;
			got.AddRange(new[] { gSys.Settings.Steering, gSys.Settings.ControlButtonSize, gSys.Settings.ControlWheelSize, gSys.LoadInfo.AmAc, gSys.LoadInfo.LastLvTime });
		}
		Assert.Equal(new[] { 2, 6, 8, 8, 40, 0, -6, -8, 0, 0 }, got);
	}

	[Theory]
	[InlineData(800, 320, ScreenSizes.LD, 1f, ScreenSizes.LD, 1f)]
	[InlineData(1024, 600, ScreenSizes.LD, 1f, ScreenSizes.LD, 1f)]
	[InlineData(1280, 720, ScreenSizes.MD, 1.6f, ScreenSizes.MD, 1.6f)]
	[InlineData(1920, 1080, ScreenSizes.HD, 2.15f, ScreenSizes.HD, 2.15f)]
	[InlineData(2560, 1440, ScreenSizes.UD, 2.7f, ScreenSizes.HD, 2.15f)]
	public void ScreenSizeClasses(int width, int height, ScreenSizes mode, float mul, ScreenSizes legacy, float legacyMul)
	{
		// Screens up to 1024×600 are LD with factor 1, 1280×720 is MD with 1.6, 1920×1080 is HD
		// with 2.15 and 2560×1440 is UD with 2.7; the legacy pair stops at HD and 2.15.
		SetScreen(width, height);
		Assert.Equal(new object[] { mode, mul, legacy, legacyMul },
			new object[] { gSys.Info.SizeMode, gSys.Info.SizeMul, gSys.Info.SizeModeLegacy, gSys.Info.SizeMulLegacy });
	}

	[Fact]
	public void LevelStatusIsSentOnceThroughABackgroundRequestThatOutlivesALevelLoad()
	{
		using (var web = new Web())
		{
			// The query carries c from Car 3, w from theme 2, l from Mission 7 and s from state 1,
			// and it is already recorded right after the call.
			gSys.LoadInfo.Car = 3;
			gSys.LoadInfo.Mission = 7;
			gSys.LogLevelStatus(web.Url + "stats.php", (LevelLogState)1, (Themes)2);
			Assert.Equal(new[] { "/stats.php?t=l&g=vp3d&c=3&w=2&l=7&s=1" }, web.Asked);
			// The request object must survive the level load and be gone about a second later.
			var request = Object.FindObjectOfType<wsBackgroundRequest>();
			Application.LoadLevel("level1");
			Host.Frame();
			Assert.True(request);
			Host.Run(1.1f);
			Assert.False(request);
			// The action query carries only t=a, the game and a=0 for AdImage.
			gSys.LogActionCall(web.Url + "stats.php", ActionName.AdImage);
			Host.Run(1.1f);
			Assert.Equal(new[] { "/stats.php?t=l&g=vp3d&c=3&w=2&l=7&s=1", "/stats.php?t=a&g=vp3d&a=0" }, web.Asked);
		}
	}

	[Fact]
	public void EmptyStatsUrlSendsNothing()
	{
		// An empty or a null URL creates no background request at all.
		gSys.LogLevelStatus(string.Empty, (LevelLogState)1, (Themes)2);
		gSys.LogActionCall(null, ActionName.AdImage);
		Assert.Empty(Object.FindObjectsOfType<wsBackgroundRequest>());
	}

	static byte[] Jpeg(int width, int height)
	{
		return new Texture2D(width, height).EncodeToJPG(90);
	}

	/// <summary>
	/// Gives the width and height of the cached file for a tag, or null when that file does not
	/// exist.
	/// </summary>
	static int[] Stored(string tag)
	{
		string file = Path.Combine(Application.persistentDataPath, tag + ".jpg");
		if (!File.Exists(file))
			return null;
		var t = new Texture2D(2, 2);
		t.LoadImage(File.ReadAllBytes(file));
		return Dim(t);
	}

	static int[] Dim(Texture t)
	{
		return new[] { t.width, t.height };
	}

	[Fact]
	public void DownloadedAdImageIsCachedAndGivenBack()
	{
		using (var web = new Web())
		{
			web.Body = Jpeg(320, 100);
			// The wsha_ prefix is dropped, so the image is cached as ab12c.jpg in the persistent
			// data folder, and asking with the same URL returns it.
			string url = web.Url + "ads/wsha_ab12c.jpg";
			gSys.ToAdCache(new WWW(url));
			Host.Frame();
			Assert.Equal(new[] { 320, 100 }, Stored("ab12c"));
			Assert.Equal(new[] { 320, 100 }, Dim(gSys.FromAdCache(url)));
		}
	}

	[Fact]
	public void AdCacheSkipsSmallAndSameCreativesReplacesOtherQualityAndFallsBackToBlank()
	{
		using (var web = new Web())
		{
			// A 100×100 image is not cached; a second download of ab12c is ignored, so the first
			// 320×100 stays; ab12d, which the test treats as another quality, removes ab12c after
			// a frame; 80×250 is kept although 100×100 was not.
			web.Body = Jpeg(100, 100);
			gSys.ToAdCache(new WWW(web.Url + "wsha_sm001.jpg"));
			Assert.Null(Stored("sm001"));
			web.Body = Jpeg(320, 100);
			gSys.ToAdCache(new WWW(web.Url + "wsha_ab12c.jpg"));
			web.Body = Jpeg(400, 200);
			gSys.ToAdCache(new WWW(web.Url + "wsha_ab12c.jpg"));
			Assert.Equal(new[] { 320, 100 }, Stored("ab12c"));
			gSys.ToAdCache(new WWW(web.Url + "wsha_ab12d.jpg"));
			Host.Frame();
			Assert.Null(Stored("ab12c"));
			Assert.Equal(new[] { 400, 200 }, Stored("ab12d"));
			web.Body = Jpeg(80, 250);
			gSys.ToAdCache(new WWW(web.Url + "wsha_nr001.jpg"));
			Assert.NotNull(Stored("nr001"));
			// Each of these gives the 2×2 blank texture: nr001 although its file exists, ab12c
			// whose file was removed, and a URL without the wsha_ prefix.
			foreach (string url in new[] { web.Url + "wsha_nr001.jpg", web.Url + "wsha_ab12c.jpg", web.Url + "ab12d.jpg" })
				Assert.Equal(new[] { 2, 2 }, Dim(gSys.FromAdCache(url)));
		}
	}

	static BannerAd Banner(string adUnit, Size size = Size.FullWidth90dpMaxHeight)
	{
		GameObject go = Lay("Banner");
		var ad = go.AddComponent<BannerAd>();
		ad.MyAdUnit = adUnit;
		ad.Size = size;
		// Orange 1, 0.5, 0 is expected as 0xFF7F00, with 0.5 × 255 = 127.5 becoming 0x7F.
		ad.BackgroundColor = new Color(1f, 0.5f, 0f);
		go.SetActive(true);
		return ad;
	}

	[Fact]
	public void BannerIsPreparedShownHiddenWhenDisabledPausedAndKeptSingleAcrossLevels()
	{
		BannerAd ad = Banner("unit-b");
		// FullWidth90dpMaxHeight is passed on as SMART_BANNER, and the banner shows as soon as it
		// is activated.
		Assert.Equal(new object[] { "unit-b", "SMART_BANNER", 0x51, 0xFF7F00, true },
			new object[] { Ads.BannerManager.adUnit, Ads.BannerManager.size.name, Ads.BannerManager.placement, Ads.BannerManager.color, BannerManager.IsReady });
		Assert.True(BannerManager.IsBannerShowing());
		ad.enabled = false;
		Assert.False(BannerManager.IsBannerShowing());
		ad.enabled = true;
		Assert.True(BannerManager.IsBannerShowing());
		Host.Pause(true);
		Assert.True(Ads.BannerManager.paused);
		Host.Pause(false);
		Assert.False(Ads.BannerManager.paused);
		// After a level load the first banner is kept, the second is destroyed within a frame and
		// no second prepare happens.
		Application.LoadLevel("level1");
		BannerAd second = Banner("unit-other");
		Host.Frame();
		Assert.True(ad && BannerManager.IsBannerShowing());
		Assert.False(second);
		Assert.Equal(new object[] { 1, "unit-b" }, new object[] { Ads.BannerManager.prepareCount, Ads.BannerManager.adUnit });
	}

	[Theory]
	[InlineData(Size.FullWidth90dpMaxHeight, 2)]
	[InlineData(Size._320X50dp, 1)]
	public void OrientationChangeReinitsOnlyFullWidthBanner(Size size, int prepares)
	{
		Banner("unit-b", size);
		Host.Frame();
		// After a switch to portrait only the full-width banner is prepared again, so its prepare
		// count reaches 2 while the 320×50 banner stays at 1.
		Host.Orientation = ScreenOrientation.Portrait;
		Host.Frame();
		Host.Frame();
		Assert.Equal(prepares, Ads.BannerManager.prepareCount);
	}

	static InterstitialAd Interstitial(string adUnit, bool auto)
	{
		GameObject go = Lay("Interstitial");
		var ad = go.AddComponent<InterstitialAd>();
		ad.MyInterstitialAdUnit = adUnit;
		ad.OpenAutomaticallyWhenReady = auto;
		go.SetActive(true);
		return ad;
	}

	static Host.GuiCall ShowButton()
	{
		// The show button is the only GUI button drawn at y 250.
		return Host.Gui.Single(g => g.Kind == "Button" && g.Position.y == 250);
	}

	[Fact]
	public void InterstitialLoadsOpensOnItsButtonAndLoadsAgainAfterClose()
	{
		Interstitial("unit-i", false);
		Host.Frame();
		Assert.Equal(new object[] { "Show Interstitial", true }, new object[] { ShowButton().Text, ShowButton().Enabled });
		int loads = Ads.InterstitialManager.loadCount;
		// GUI y counts from the top and mouse y from the bottom, so on the 720-pixel-high screen
		// these clicks assume, GUI y 270 becomes 450. Opening loads the next ad at once, and the
		// button then waits out 59 more seconds.
		Click(100, 720 - 270);
		Host.Frame();
		Assert.Equal(1, Ads.InterstitialManager.openCount);
		Assert.Equal(loads + 1, Ads.InterstitialManager.loadCount);
		Assert.Equal(new object[] { "Not ready (59sec)", false }, new object[] { ShowButton().Text, ShowButton().Enabled });
	}

	[Theory]
	[InlineData(120, "0")]
	[InlineData(170, "1")]
	[InlineData(220, "2")]
	public void InterstitialSceneButtonsLoadTheirLevel(float guiY, string level)
	{
		Interstitial("unit-i", false);
		// The buttons at GUI y 120, 170 and 220 load levels 0, 1 and 2.
		Click(100, 720 - guiY);
		Assert.Equal(level, Host.LoadedLevel);
	}

	[Fact]
	public void InterstitialOpensAutomaticallyOnlyOnceTheDelayPassed()
	{
		// Auto-open fires on activation but not again a second later; only after lastOpened is set
		// 61 s back does the next frame open it again.
		Interstitial("unit-i", true);
		Assert.Equal(1, Ads.InterstitialManager.openCount);
		Host.Run(1f);
		Assert.Equal(1, Ads.InterstitialManager.openCount);
		typeof(InterstitialManager).GetField("lastOpened", Static).SetValue(null, DateTime.Now.AddSeconds(-61));
		Host.Frame();
		Assert.Equal(2, Ads.InterstitialManager.openCount);
	}

	[Fact]
	public void FailedBannerAndInterstitialLoadsRetryAfter60Seconds()
	{
		// Empty ad units make both loads fail. The units are filled in afterwards, and neither is
		// ready at 59.9 s, but at 60.1 s both are ready and the banner shows.
		Banner(string.Empty);
		Interstitial(string.Empty, false);
		Host.Frame();
		Assert.Equal("Not yet loaded..", ShowButton().Text);
		Ads.BannerManager.adUnit = "unit-b";
		Ads.InterstitialManager.adUnit = "unit-i";
		Host.Run(59.9f);
		Assert.False(BannerManager.IsReady || InterstitialManager.IsReady);
		Host.Run(0.2f);
		Assert.True(BannerManager.IsReady && InterstitialManager.IsReady && BannerManager.IsBannerShowing());
	}

	static ImmersiveMode Immersive()
	{
		GameObject go = Lay("Immersive");
		var mode = go.AddComponent<ImmersiveMode>();
		go.SetActive(true);
		return mode;
	}

	[Fact]
	public void ImmersiveModeIsSingleKeptAcrossLevelsOnWhenEnabledOrResumedOffWhenDisabled()
	{
		// Activation prepares the app and turns immersive mode on; disabling turns it off, and
		// resuming from a pause turns it on again even after it was cleared from outside.
		ImmersiveMode mode = Immersive();
		Assert.True(Ads.AppManager.prepared && Ads.AppManager.immersive);
		mode.enabled = false;
		Assert.False(Ads.AppManager.immersive);
		mode.enabled = true;
		Assert.True(Ads.AppManager.immersive);
		Ads.AppManager.immersive = false;
		Host.Pause(true);
		Assert.False(Ads.AppManager.immersive);
		Host.Pause(false);
		Assert.True(Ads.AppManager.immersive);
		// As with banners, the first object survives a level load and a second one is destroyed
		// within a frame.
		Application.LoadLevel("level1");
		ImmersiveMode second = Immersive();
		Host.Frame();
		Assert.True(mode && Ads.AppManager.immersive);
		Assert.False(second);
	}

	static PopupInfo Popup(string logUrl)
	{
		GameObject go = Lay("Popup");
		var p = go.AddComponent<PopupInfo>();
		p.Head = Child<GUITexture>(go, "Head");
		p.msgHead = Child<GUIText>(go, "HeadText");
		p.Content = Child<GUITexture>(go, "Content");
		p.Content.pixelInset = new Rect(-150, -100, 300, 200);
		p.msgContent = Child<GUIText>(go, "ContentText");
		p.Button = Child<GUITexture>(go, "Button");
		p.Button.pixelInset = new Rect(-60, -20, 120, 40);
		p.msgButton = Child<GUIText>(go, "ButtonText");
		p.Background = Child<GUITexture>(go, "Background");
		p.HeadEn = "News"; p.HeadDe = "Neu";
		p.ContentEn = "New car"; p.ContentDe = "Neues Auto";
		p.ButtonEn = "Close"; p.ButtonDe = "Schliessen";
		// The popup flies between these viewport positions along FlyCurve, which reaches 0.8 at
		// time 0.5.
		p.PosOutside = new Vector3(0.5f, -0.5f, 0f);
		p.PosInside = new Vector3(0.5f, 0.5f, 0f);
		p.FlyCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.8f), new Keyframe(1f, 1f));
		p.LogActionUrl = logUrl;
		go.SetActive(true);
		return p;
	}

	[Fact]
	public void PopupFliesInAndAClickOnItsButtonLogsTheActionAndRemovesIt()
	{
		using (var web = new Web())
		{
			PopupInfo p = Popup(web.Url + "act");
			Host.Frame();
			// The expected 0.3 matches -0.5 + 0.8 × (0.5 - (-0.5)), taking the curve's 0.8 at time
			// 0.5.
			Host.Run(0.5f);
			Assert.Equal(0.3f, p.transform.position.y, 3);
			Assert.Equal(0.4f, p.Content.color.a, 3);
			Assert.Equal(0.8f, p.msgContent.color.a, 3);
			Host.Run(0.6f);
			// A click away from the button sends nothing; a click on it logs a=0 and starts the
			// flight out, during which the popup still exists; it is destroyed about a second
			// later.
			Click(100, 100);
			Assert.Empty(web.Asked);
			Click(790, 256);
			Assert.Equal(new[] { "/act?t=a&g=vp3d&a=0" }, web.Asked);
			Host.Run(0.5f);
			Assert.True(p);
			Assert.InRange(p.transform.position.y, -0.45f, 0.45f);
			Host.Run(0.6f);
			Assert.False(p);
		}
	}

	[Theory]
	[InlineData(SystemLanguage.German, "Neu", "Neues Auto", "Schliessen")]
	[InlineData(SystemLanguage.French, "News", "New car", "Close")]
	public void PopupTextsFollowSystemLanguage(SystemLanguage language, string head, string content, string button)
	{
		// German picks the De texts; any other language, here French, falls back to English.
		Language(language);
		PopupInfo p = Popup(string.Empty);
		Host.Frame();
		Assert.Equal(new[] { head, content, button }, new[] { p.msgHead.text, p.msgContent.text, p.msgButton.text });
	}

	static SetupControlSizes ControlSizes(bool allowAction)
	{
		GameObject go = Lay("ControlSizes");
		var setup = go.AddComponent<SetupControlSizes>();
		// The two size buttons sit at viewport x 0.3 and 0.7 at middle height, each 200×50 pixels
		// around its position.
		setup.ButtonScaleButtons = SizeButton(go, 0.3f);
		setup.ButtonScaleWheel = SizeButton(go, 0.7f);
		setup.allowAction = allowAction;
		go.SetActive(true);
		// One frame runs so the screen can build its preview before the test looks at it.
		Host.Frame();
		return setup;
	}

	static UiButton SizeButton(GameObject parent, float x)
	{
		var area = Child<GUITexture>(parent, "SizeButton");
		area.transform.position = new Vector3(x, 0.5f, 0f);
		area.pixelInset = new Rect(-100, -25, 200, 50);
		area.gameObject.AddComponent<GUIText>();
		var button = area.gameObject.AddComponent<UiButton>();
		// Buttons start hidden; the tests expect the screen to show them only while allowAction is
		// set.
		button.Visible = false;
		return button;
	}

	static IEnumerable<float> Round(Rect r)
	{
		// Rounds to two decimals so computed insets compare with the literal values.
		return new[] { r.x, r.y, r.width, r.height }.Select(v => (float)Math.Round(v, 2));
	}

	static Rect Inset(string name)
	{
		// Single throws unless exactly one texture has this name.
		return Object.FindObjectsOfType<GUITexture>().Single(t => t.name == name).pixelInset;
	}

	static Host.GuiCall WheelDrawn()
	{
		return Host.Gui.Single(g => g.Kind == "DrawTexture");
	}

	[Fact]
	public void ControlSizesScreenShowsPreviewAndTapsResizeWithinClamp()
	{
		// The preset sizes +2 and -1 show as the button labels and shape the preview: the gas key
		// is 197 pixels and the wheel 375.
		gSys.Settings.ControlButtonSize = 2;
		gSys.Settings.ControlWheelSize = -1;
		SetupControlSizes setup = ControlSizes(true);
		Assert.True(setup.ButtonScaleButtons.Visible && setup.ButtonScaleWheel.Visible);
		Assert.Equal(new[] { "+2", "-1" }, new[] { setup.ButtonScaleButtons.guiText.text, setup.ButtonScaleWheel.guiText.text });
		Assert.Equal(new Rect(1053.5f, 225.5f, 197, 197), Inset("mKey_gas"));
		Assert.Equal(new Rect(512, 32, 256, 64), Inset("mKey_blink_base(Clone)"));
		Assert.Equal(284.575f, Inset("mKey_camReset").y, 3);
		Assert.Equal(new Rect(40, 305, 375, 375), WheelDrawn().Position);
		Assert.Equal("steer_wheel", WheelDrawn().Image.name);
		// The two taps on the button-size control leave it one step lower, at +1, and the gas key
		// shrinks by 9 pixels, from 197 to 188.
		Click(300, 360);
		Click(384, 360);
		Assert.Equal("+1", setup.ButtonScaleButtons.guiText.text);
		Assert.Equal(188f, Inset("mKey_gas").width);
		// A tap at 980, right of the wheel control's centre at 0.7 × 1280 = 896, raises -1 to 0.
		Click(980, 360);
		Assert.Equal("0", setup.ButtonScaleWheel.guiText.text);
		// Ten raises from -1 would reach +9, but the value stops at +8, and the wheel grows 9
		// pixels per step, from 375 to 456; the tap at 810, left of centre, then lowers it to 7.
		for (int i = 0; i < 9; i++)
			Click(980, 360);
		Assert.Equal("+8", setup.ButtonScaleWheel.guiText.text);
		Assert.Equal(456f, WheelDrawn().Position.width);
		Click(810, 360);
		Assert.Equal(7, gSys.Settings.ControlWheelSize);
	}

	[Fact]
	public void ControlSizesPreviewIsGoneWithoutAllowActionOrAfterDisableImmediate()
	{
		SetupControlSizes setup = ControlSizes(false);
		// Without allowAction only the two size textures exist and no wheel is drawn; setting it
		// adds six preview textures, and clearing it removes them again within two frames and
		// hides both buttons.
		Assert.Equal(2, Object.FindObjectsOfType<GUITexture>().Length);
		Assert.DoesNotContain(Host.Gui, g => g.Kind == "DrawTexture");
		setup.allowAction = true;
		Host.Frame();
		Assert.Equal(8, Object.FindObjectsOfType<GUITexture>().Length);
		setup.allowAction = false;
		Host.Frame();
		Host.Frame();
		Assert.Equal(2, Object.FindObjectsOfType<GUITexture>().Length);
		Assert.False(setup.ButtonScaleButtons.Visible || setup.ButtonScaleWheel.Visible);
		setup.allowAction = true;
		Host.Frame();
		// DisableImmediate(true) destroys the screen itself, and its preview textures go with it.
		setup.DisableImmediate(true);
		Host.Frame();
		Assert.False(setup);
		Assert.Equal(2, Object.FindObjectsOfType<GUITexture>().Length);
	}

	static UiTextureBuilder Builder(GameObject go, Cap capable, string subPath, string texName)
	{
		var b = go.AddComponent<UiTextureBuilder>();
		b.Capable = capable;
		b.SubPath = subPath;
		b.TexName = texName;
		return b;
	}

	[Fact]
	public void UiTextureLoadedByClassAndLanguageThenPlacedAndBlended()
	{
		// At 1920×1080 with German and LanguageCheck, the HD DE variant is loaded, and the
		// TopRight anchor puts the inset left of and below the position.
		SetScreen(1920, 1080);
		Language(SystemLanguage.German);
		GameObject go = Lay("Sign");
		UiTextureBuilder b = Builder(go, Cap.LowHigh, "Test", "sign");
		b.LanguageCheck = true;
		b.AnchorAt = Anchor.TopRight;
		var place = go.AddComponent<UiTexturePositionOverride>();
		place.Placement.ScreenPosition = new Vector3(0.5f, 0.9f, 1f);
		place.Placement.CalculateSizeBy = SizeBy.LdSize;
		place.Placement.LdSize = new Vector2(40, 20);
		var blend = go.AddComponent<Superblend>();
		go.SetActive(true);
		GUITexture tex = go.guiTexture;
		Assert.Equal("sign_HD_DE", tex.texture.name);
		Assert.Equal(new Rect(-120, -48, 120, 48), tex.pixelInset);
		// After a frame the override moves it to its screen position and sizes it from LdSize
		// times the HD factor, centred: 40 × 2.15 = 86 and 20 × 2.15 = 43.
		Host.Frame();
		Assert.Equal(new Vector3(0.5f, 0.9f, 1f), go.transform.position);
		Assert.Equal(new Rect(-43, -21.5f, 86, 43), tex.pixelInset);
		Assert.Equal(0f, tex.color.a);
		// Alpha rises by 1.334 × 0.334 per second, so 0.38 s gives 0.334 × 0.38 × 1.334, and the
		// 0.334 target is reached after about 0.75 s; when fading out, one frame removes 0.02 ×
		// 1.334 of it, as for a frame of 0.02 s.
		blend.Blend(true);
		Host.Run(0.38f);
		Assert.Equal(0.334f * 0.38f * 1.334f, tex.color.a, 3);
		Host.Run(1f);
		Assert.Equal(0.334f, tex.color.a, 4);
		blend.Blend(false);
		Host.Frame();
		Assert.Equal(0.334f * (1f - 0.02f * 1.334f), tex.color.a, 3);
	}

	[Theory]
	[InlineData(Cap.Low, 1920, 1080, true, "Test", "UI/Test/none_LD_EN")]
	[InlineData(Cap.LowHigh, 1280, 720, true, "Test", "UI/Test/none_LD_EN")]
	[InlineData(Cap.LowMedHigh, 1280, 720, false, "Test", "UI/Test/none_MD")]
	[InlineData(Cap.LowMedHigh, 1024, 600, false, "Test", "UI/Test/none_LD")]
	[InlineData(Cap.RecalculateFromHd, 1920, 1080, false, "", "UI/none")]
	public void MissingUiTextureFallsBackWithAnErrorNamingThePathBuilt(Cap capable, int width, int height, bool language, string subPath, string path)
	{
		// The path names the variant tried: Low always gives LD and LowHigh gives LD below HD,
		// LowMedHigh picks MD or LD, language adds _EN, and RecalculateFromHd with an empty
		// SubPath gives UI/none; the fallback texture then gets a 64×64 inset.
		SetScreen(width, height);
		GameObject go = Lay("Sign");
		Builder(go, capable, subPath, "none").LanguageCheck = language;
		go.SetActive(true);
		Assert.Contains(Host.Log, l => l.StartsWith("Error: [UiTextureBuilder]: <Sign> Could not find the texture at '" + path + "'."));
		Assert.Equal("fallback", go.guiTexture.texture.name);
		Assert.Equal(new Rect(-32, 0, 64, 64), go.guiTexture.pixelInset);
	}

	[Theory]
	[InlineData(Cap.RecalculateFromHd, Anchor.Center, 1024, 600, -59.53f, -59.53f, 119.07f, 119.07f)]
	[InlineData(Cap.RecalculateFromHd, Anchor.Right, 1280, 720, -160f, -80f, 160f, 160f)]
	[InlineData(Cap.RecalculateFromLd, Anchor.TopLeft, 1920, 1080, 0f, -550f, 550f, 550f)]
	[InlineData(Cap.CustomFixed, Anchor.Left, 1280, 720, 0f, -15f, 60f, 30f)]
	[InlineData(Cap.CustomFromLd, Anchor.BottomRight, 1920, 1080, -86f, 0f, 86f, 43f)]
	[InlineData(Cap.None, Anchor.CenterTop, 1280, 720, -640f, -720f, 1280f, 720f, Stretch.FullScreen)]
	public void UiTextureInsetBySizeModeAndAnchor(Cap capable, Anchor anchor, int width, int height,
		float x, float y, float w, float h, Stretch stretch = Stretch.None)
	{
		// The anchor sets the offset: Center -w/2, -h/2; Right -w, -h/2; TopLeft 0, -h; Left 0,
		// -h/2; BottomRight -w, 0; CenterTop -w/2, -h. CustomFixed uses CustomMdSize as it is,
		// CustomFromLd scales CustomPxSize by 2.15 to 86×43, and FullScreen covers the 1280×720
		// screen.
		SetScreen(width, height);
		GameObject go = Lay("Wheel");
		UiTextureBuilder b = Builder(go, capable, "Controls", "steer_wheel");
		b.Stretch = stretch;
		b.AnchorAt = anchor;
		b.CustomPxSize = new Vector2(40, 20);
		b.CustomMdSize = new Vector2(60, 30);
		go.SetActive(true);
		Assert.Equal(new[] { x, y, w, h }, Round(go.guiTexture.pixelInset));
	}

	[Theory]
	[InlineData(SizeBy.Never, -35f, -17.5f, 70f, 35f)]
	[InlineData(SizeBy.LoadedTexture, -179.2f, -179.2f, 358.4f, 358.4f)]
	[InlineData(SizeBy.PlaceOnly, -128f, 0f, 256f, 256f)]
	public void PositionOverrideSizesByItsMode(SizeBy mode, float x, float y, float w, float h)
	{
		GameObject go = Lay("Wheel");
		Builder(go, Cap.None, "Controls", "steer_wheel");
		var place = go.AddComponent<UiTexturePositionOverride>();
		place.Placement.ScreenPosition = new Vector3(0.2f, 0.3f, 2f);
		// Never uses MdSize 70×35, centred, and LoadedTexture gives a centred 358.4 square; in
		// every mode the object moves to ScreenPosition.
		place.Placement.CalculateSizeBy = mode;
		place.Placement.MdSize = new Vector2(70, 35);
		go.SetActive(true);
		Host.Frame();
		Assert.Equal(new Vector3(0.2f, 0.3f, 2f), go.transform.position);
		Assert.Equal(new[] { x, y, w, h }, Round(go.guiTexture.pixelInset));
	}

	[Fact]
	public void ShowRealFpsCountsFramesPerInterval()
	{
		GameObject go = Lay("Fps");
		var fps = go.AddComponent<ShowRealFPS>();
		go.SetActive(true);
		// Frames of 0.04 s should read about 25 fps and frames of 0.01 s about 100, with the value
		// drawn as a single label; DoDisplay false stops all drawing.
		Host.Run(2f, 0.04f);
		Assert.InRange(ShowRealFPS.FPS, 24f, 28f);
		Host.Run(2f, 0.01f);
		Assert.InRange(ShowRealFPS.FPS, 98f, 104f);
		Assert.Equal(ShowRealFPS.FPS + " fps", Host.Gui.Single().Text);
		fps.DoDisplay = false;
		Host.Frame();
		Assert.Empty(Host.Gui);
	}

	[Fact]
	public void EnvironmentKeepsDomeUnderItsReference()
	{
		var dome = new GameObject("Dome").transform;
		dome.rotation = Quaternion.Euler(0, 40, 0);
		GameObject go = Lay("Car");
		go.AddComponent<Environment>().Dome = dome;
		go.SetActive(true);
		// The dome follows the car's x and z at height 0 and its rotation is reset; an Environment
		// with no Dome removes itself within a frame.
		go.transform.position = new Vector3(10, 5, -3);
		Host.Frame();
		Assert.Equal(new Vector3(10, 0, -3), dome.position);
		Assert.Equal(Quaternion.identity, dome.rotation);
		GameObject bare = Lay("NoDome");
		bare.AddComponent<Environment>();
		bare.SetActive(true);
		Host.Frame();
		Assert.False(bare.GetComponent<Environment>());
	}
}
