using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The one game that all test classes share (the engine's objects are global): [Collection("game")].</summary>
[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameAtTitle> { }

/// <summary>A first start, driven through the host's steps as the start command does, to the title screen.</summary>
public class GameAtTitle : IDisposable
{
	public readonly GameHost host = new GameHost();
	public readonly string persist = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	readonly LocalDownloadServer server;

	public GameAtTitle()
	{
		string root = RepoRoot();
		server = new LocalDownloadServer(Path.Combine(root, "download"));
		Environment.SetEnvironmentVariable("WWW_HOST_MAP", "downloads.example=http://127.0.0.1:" + server.Port);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", persist);
		Resources.Root = Path.Combine(root, "Assets", "Resources");

		host.Boot();
		Run(50);
		// The cloud-save question of the first start: cancel.
		host.Tap(290, 510);
		Run(20);
		// The download prompt: the first choice (already marked) downloads the data.
		host.Tap(480, 250);
		RunUntil(() => Glb.Wk.game_system.gameLibWork.gamMod == 31);
		Run(30);
		// "Download finished": start the game.
		host.Tap(480, 420);
		RunUntil(() => host.Phase == 7);
	}

	static string RepoRoot()
	{
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return d.FullName;
		throw new DirectoryNotFoundException("Game.csproj");
	}

	public void Run(int frames)
	{
		for (int i = 0; i < frames; i++) host.Frame();
	}

	/// <summary>A field of the game's private shared_data (gamPha, mnuFlg, scr_flg ...).</summary>
	public static System.Reflection.FieldInfo SharedField(string name, out object shared)
	{
		const System.Reflection.BindingFlags any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;
		shared = typeof(gameSystem).GetField("shared_data", any).GetValue(Glb.Wk.game_system);
		return shared.GetType().GetField(name, any);
	}
	public static object Shared(string name) { return SharedField(name, out object s).GetValue(s); }
	public static void SetShared(string name, object value)
	{
		System.Reflection.FieldInfo f = SharedField(name, out object s);
		f.SetValue(s, Convert.ChangeType(value, f.FieldType));
	}

	/// <summary>Back to the title screen, as the game's own title phase (5) sets it up.</summary>
	public void ToTitle()
	{
		SetShared("gamPha", 5);
		RunUntil(() => host.Phase == 7);
		Run(30);
	}

	/// <summary>From the title, a new game as a user starts it: NEW GAME (once a quick save adds
	/// CONTINUE, further right and a first tap to move the cursor there), in English no voice,
	/// NORMAL; then frames until the first map has its characters.</summary>
	public void NewGame()
	{
		ToTitle();
		if (Glb.Wk.game_system.game_q_save_data == 1) {
			host.Tap(375, 411);
			Run(30);
		}
		host.Tap(Glb.Wk.game_system.game_q_save_data == 1 ? 375 : 223, 411);
		Run(30);
		if (!gameSystem.japan) {
			host.Tap(543, 411);
			Run(30);
		}
		host.Tap(543, 411);
		RunUntil(() => host.Phase == 13 && Glb.Wk.game_system.gameLibWork.eveChrCnt > 0);
		Run(40);
	}

	/// <summary>Frames until the condition holds; the download takes real time, so the bound is in seconds.</summary>
	public void RunUntil(Func<bool> done)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done() && clock.Elapsed.TotalSeconds < 60) {
			host.Frame();
			System.Threading.Thread.Sleep(1);
		}
	}

	public void Dispose() { server.Dispose(); }
}

[Collection("game")]
public class StartToTitleTest
{
	readonly GameAtTitle game;
	public StartToTitleTest(GameAtTitle game) { this.game = game; }

	[Fact]
	public void FirstStartDownloadsTheDataAndReachesTheTitleScreen()
	{
		Assert.Equal(7L, game.host.Phase);
		Assert.True(File.Exists(Path.Combine(game.persist, "sdcard", "data43_00.bin")));
	}

	static int Points(gameSystem g)
	{
		short[] k = g.gameLibWork.kakin_hensu;
		return (k[0] & 65535) + k[1] * 65536;
	}

	/// <summary>The purchase as game_exec finishes it: the point screen has closed, its points are added.</summary>
	int Buy(int paid)
	{
		gameSystem g = Glb.Wk.game_system;
		Binding.paid_point = paid;
		try {
			g.kakin_req_flg = 8;
			Binding.priritec_plugin_init();
			Binding.priritec_point_buy();
			game.Run(1);
		} finally {
			Binding.paid_point = 0;
		}
		Assert.Equal(0, g.kakin_req_flg);
		return Points(g);
	}

	[Fact]
	public void AnUnpaidPurchaseAddsNoPoints()
	{
		int before = Points(Glb.Wk.game_system);
		Assert.Equal(before, Buy(0));
	}

	[Fact]
	public void PaidPointsAreAddedUpToTheCap()
	{
		gameSystem g = Glb.Wk.game_system;
		g.gameLibWork.kakin_hensu[0] = 0;
		g.gameLibWork.kakin_hensu[1] = 0;
		Assert.Equal(300, Buy(300));
		Assert.Equal(99999, Buy(120000));
	}

	static bool BgmPlaying()
	{
		return Slb.AudioTable.ch_obj[Slb.AudioTable.CH_BGM].GetComponent<AudioSource>().isPlaying;
	}

	[Fact]
	public void PauseStopsTheTitleMusicAndResumeBringsItBack()
	{
		game.Run(1);
		Assert.Equal(8, Slb.SndDrv.old_bgm_no);
		var clock = System.Diagnostics.Stopwatch.StartNew();
		game.host.Pause(true);
		// No frame is drawn while the pause runs, so its render waits don't sleep out their second.
		Assert.True(clock.ElapsedMilliseconds < 2000);
		Assert.False(BgmPlaying());
		game.host.Pause(false);
		game.Run(30);
		Assert.True(BgmPlaying());
		Assert.Equal(8, Slb.SndDrv.old_bgm_no);
		Assert.Equal(7L, game.host.Phase);
	}
}
