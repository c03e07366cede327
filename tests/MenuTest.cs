using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The field menu, save and load, continue, and the title's options and help, as a user
/// reaches them: the menu key, taps on the buttons the menus register, the back key (Escape).</summary>
[Collection("game")]
public class MenuTest
{
	readonly GameAtTitle game;
	public MenuTest(GameAtTitle game) { this.game = game; }

	static gameSystem.GameLib App { get { return Glb.Wk.game_system.gameLibWork; } }
	static long MnuFlg { get { return (long)GameAtTitle.Shared("mnuFlg"); } }
	const BindingFlags Own = BindingFlags.Instance | BindingFlags.NonPublic;

	void Tap(int x, int y)
	{
		game.host.Tap(x, y);
		game.Run(30);
	}

	void Key(KeyCode key)
	{
		game.host.Key(key);
		game.Run(30);
	}

	/// <summary>A field menu entry (two rows of five buttons): the first tap moves the cursor there, the second opens it.</summary>
	void Entry(int i)
	{
		Tap(70 + i % 5 * 180, 122 + i / 5 * 180);
		Tap(70 + i % 5 * 180, 122 + i / 5 * 180);
	}

	/// <summary>A new game with its opening message closed, the gold set to a mark.</summary>
	void OnTheField(int gold)
	{
		game.NewGame();
		game.Run(60);
		Tap(480, 320);
		App.scr_hensu[308] = (short)gold;
	}

	/// <summary>Menu key, System, Save, the first slot, Yes; then a tap and the back key out of the
	/// save list, the system menu and the field menu.</summary>
	void SaveToTheFirstSlot()
	{
		Key(KeyCode.Menu);
		Entry(9);
		Tap(62, 176);
		Tap(480, 160);
		Tap(296, 276);
		Tap(296, 276);
		Assert.Equal(27, (int)App.sys_menu_pha);
		Tap(480, 320);
		Key(KeyCode.Escape);
		Key(KeyCode.Escape);
		Key(KeyCode.Escape);
		Assert.Equal(0L, MnuFlg);
	}

	void AssertBackOnTheField(int gold, int x, int y)
	{
		game.RunUntil(() => game.host.Phase == 13 && App.eveChrCnt > 0);
		game.Run(30);
		Assert.Equal(13L, game.host.Phase);
		Assert.Equal(gold, (int)App.scr_hensu[308]);
		Assert.Equal(x, (int)App.gchr_object_x[App.plyIdx]);
		Assert.Equal(y, (int)App.gchr_object_y[App.plyIdx]);
		Assert.Equal(0L, MnuFlg);
	}

	[Fact]
	public void TheMenuKeyOpensTheFieldMenuAndASubMenuThatTheBackKeyCloses()
	{
		try {
			OnTheField(0);
			Key(KeyCode.Menu);
			Assert.Equal(32L, MnuFlg);
			Entry(0);
			Assert.Equal(48L, MnuFlg);
			Assert.Equal(1, gameSystem.delegate_idx);
			Key(KeyCode.Escape);
			Assert.Equal(32L, MnuFlg);
			Assert.Equal(0, gameSystem.delegate_idx);
			Key(KeyCode.Escape);
			Assert.Equal(0L, MnuFlg);
		} finally {
			game.ToTitle();
		}
	}

	/// <summary>Tactics by keys: the member's tactic is set, and the cursor then stays on the rows
	/// drawn (all members, then each one), so a confirm writes no other script variable.</summary>
	[Fact]
	public void TacticsSetByKeysKeepTheCursorOnTheMembersRows()
	{
		try {
			OnTheField(0);
			App.scr_hensu[1012] = 77;
			int tactic = App.scr_hensu[1013 + App.scr_hensu[269]];
			Key(KeyCode.Menu);
			Entry(2);
			foreach (KeyCode k in new[] { KeyCode.DownArrow, KeyCode.K, KeyCode.P, KeyCode.DownArrow, KeyCode.K, KeyCode.P }) Key(k);
			Assert.Equal(tactic + 1, (int)App.scr_hensu[1013 + App.scr_hensu[269]]);
			foreach (KeyCode k in new[] { KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.K, KeyCode.P, KeyCode.K, KeyCode.P }) Key(k);
			Assert.InRange((int)App.selSys, 0, App.player_max);
			Assert.Equal(77, (int)App.scr_hensu[1012]);
		} finally {
			game.ToTitle();
		}
	}

	/// <summary>By touch, the field menu opens on a flick up from the bottom edge.</summary>
	[Fact]
	public void AFlickUpFromTheBottomOpensTheFieldMenu()
	{
		try {
			OnTheField(0);
			game.host.Swipe(480, 620, 480, 480, 5);
			game.Run(30);
			Assert.Equal(32L, MnuFlg);
			Key(KeyCode.Escape);
			Assert.Equal(0L, MnuFlg);
		} finally {
			game.ToTitle();
		}
	}

	/// <summary>The back key on the field with no menu open asks to quit; No (a tap moves the
	/// cursor there, a second confirms) goes back to the game, where the menu key opens the menu.</summary>
	[Fact]
	public void TheBackKeyOnTheFieldAsksToQuitAndNoGoesBackToTheGame()
	{
		try {
			OnTheField(0);
			Key(KeyCode.Escape);
			Assert.Equal(2, (int)App.game_end_flg);
			Tap(540, 410);
			Tap(540, 410);
			Assert.Equal(0, (int)App.game_end_flg);
			Key(KeyCode.Menu);
			Assert.Equal(32L, MnuFlg);
			Key(KeyCode.Escape);
			Assert.Equal(0L, MnuFlg);
		} finally {
			App.game_end_flg = 0;
			game.ToTitle();
		}
	}

	/// <summary>Item, a herb, the member: a tap on him heals him, a second (at full HP) is refused
	/// by a dialog that a tap closes; the back key leaves the member choice for the list, spending
	/// nothing.</summary>
	[Fact]
	public void TheBackKeyLeavesAnItemsMemberChoice()
	{
		try {
			OnTheField(0);
			App.scr_flg[590] = 2;
			App.scr_hensu[394] = 5;
			Key(KeyCode.Menu);
			Entry(0);
			Tap(149, 139);
			Assert.Equal(176L, MnuFlg);
			Tap(95, 570);
			Assert.True(App.scr_hensu[394] > 5);
			Assert.Equal(1, (int)App.scr_flg[590]);
			Tap(95, 570);
			Assert.Equal(2, (int)GameAtTitle.Shared("dialogFlg"));
			Tap(480, 320);
			Assert.Equal(0, (int)GameAtTitle.Shared("dialogFlg"));
			Key(KeyCode.Escape);
			Assert.Equal(48L, MnuFlg);
			Assert.Equal(1, (int)App.scr_flg[590]);
		} finally {
			game.ToTitle();
		}
	}

	/// <summary>A controller (iCade) walks with its letter keys: D holds right down, C lets it go.</summary>
	[Fact]
	public void TheControllersKeysWalkThePlayer()
	{
		try {
			OnTheField(0);
			int x = App.gchr_object_x[App.plyIdx], y = App.gchr_object_y[App.plyIdx];
			Key(KeyCode.D);
			int walked = App.gchr_object_x[App.plyIdx];
			Assert.True(walked > x);
			Key(KeyCode.C);
			int stopped = App.gchr_object_x[App.plyIdx];
			game.Run(30);
			Assert.Equal(stopped, (int)App.gchr_object_x[App.plyIdx]);
			Assert.Equal(y, (int)App.gchr_object_y[App.plyIdx]);
		} finally {
			game.ToTitle();
		}
	}

	/// <summary>The controller's settings (the title's options, second page, Game Pad): K pressed on
	/// the cancel row gives it K's button and the confirm row the other one; it is saved, K now leaves
	/// the settings, and on the field it closes the menu while L (now confirm) does not.</summary>
	[Fact]
	public void AControllerButtonSetInItsSettingsCancelsOnTheField()
	{
		gameSystem g = Glb.Wk.game_system;
		sbyte[] sys = (sbyte[])GameAtTitle.Shared("sys_save");
		try {
			game.ToTitle();
			Tap(375, 531);
			Tap(375, 531);
			Tap(480, 390);
			Key(KeyCode.D);
			Key(KeyCode.C);
			Tap(800, 580);
			Assert.Equal(59L, game.host.Phase);
			foreach (KeyCode k in new[] { KeyCode.X, KeyCode.Z, KeyCode.X, KeyCode.Z, KeyCode.K, KeyCode.P }) Key(k);
			Assert.Equal(new sbyte[] { 11, 9 }, sys[102..104]);
			sbyte[] kept = new sbyte[256];
			typeof(gameSystem).GetMethod("data_idx_load", Own).Invoke(g, new object[] { App, kept, 0, 256 });
			Assert.Equal(new sbyte[] { 11, 9 }, kept[102..104]);
			foreach (KeyCode k in new[] { KeyCode.W, KeyCode.E, KeyCode.W, KeyCode.E, KeyCode.K, KeyCode.P }) Key(k);
			Assert.Equal(19L, game.host.Phase);
			OnTheField(0);
			Key(KeyCode.Menu);
			Key(KeyCode.L);
			Key(KeyCode.V);
			Assert.Equal(32L, MnuFlg);
			Key(KeyCode.K);
			Key(KeyCode.P);
			Assert.Equal(0L, MnuFlg);
		} finally {
			sys[102] = 9;
			sys[103] = 11;
			typeof(gameSystem).GetMethod("icade_joy_data_work_set", Own).Invoke(g, null);
			typeof(gameSystem).GetMethod("data_idx_save", Own).Invoke(g, new object[] { App, sys, 0, 0, 256 });
			game.ToTitle();
		}
	}

	[Fact]
	public void ASlotSavedFromTheSystemMenuLoadsFromTheTitle()
	{
		try {
			OnTheField(1234);
			int x = App.gchr_object_x[App.plyIdx], y = App.gchr_object_y[App.plyIdx];
			SaveToTheFirstSlot();
			App.scr_hensu[308] = 0;
			game.ToTitle();
			// LOAD GAME: a first tap moves the cursor there, a second opens the slots.
			for (int i = 0; i < 3 && game.host.Phase == 7; i++) Tap(695, 411);
			Tap(480, 160);
			Tap(296, 276);
			AssertBackOnTheField(1234, x, y);
		} finally {
			game.ToTitle();
		}
	}

	[Fact]
	public void ContinueFromTheTitleLandsWhereTheQuickSaveWas()
	{
		try {
			OnTheField(4321);
			int x = App.gchr_object_x[App.plyIdx], y = App.gchr_object_y[App.plyIdx];
			SaveToTheFirstSlot();
			App.scr_hensu[308] = 0;
			game.ToTitle();
			Assert.Equal(5, App.selNum);
			Tap(55, 411);
			AssertBackOnTheField(4321, x, y);
		} finally {
			game.ToTitle();
		}
	}

	/// <summary>The soft-key labels, in both languages: 2 draws the Menu button, and the back key
	/// (key_ctrl) returns on 3 and 4 and ends on 9.</summary>
	[Fact]
	public void TheBackKeyReturnsOnTheReturnLabelsAndEndsOnEnd()
	{
		gameSystem g = Glb.Wk.game_system;
		MethodInfo label = typeof(gameSystem).GetMethod("_setSoftLabel", Own);
		MethodInfo keys = typeof(gameSystem).GetMethod("key_ctrl", Own);
		bool japan = gameSystem.japan;
		try {
			foreach (bool j in new[] { true, false }) {
				gameSystem.japan = j;
				string[] tbl = j ? gameSystem.sftKeyTbl : gameSystem.e_sftKeyTbl;
				Assert.Equal(j ? "メニュー" : "Menu", tbl[2]);
				foreach (int i in new[] { 3, 4, 9 }) {
					label.Invoke(g, new object[] { App, 0, tbl[i] });
					keys.Invoke(g, null);
					Assert.Equal(i, (int)App.c_menu_return[0]);
					Assert.Equal(i == 9 ? 0 : 1, App.menu_return[0]);
					Assert.Equal(i == 9 ? 1 : 0, App.menu_end[0]);
				}
			}
		} finally {
			gameSystem.japan = japan;
			game.ToTitle();
		}
	}

	[Fact]
	public void OptionsAndHelpOpenFromTheTitleAndAChangedOptionIsKept()
	{
		try {
			game.ToTitle();
			// Option: the control type row (sys_save[28], the on-screen pad), chosen, then changed,
			// and at the end turned back through its three values.
			Tap(375, 531);
			Tap(375, 531);
			Assert.Equal(19L, game.host.Phase);
			Tap(480, 465);
			Assert.Equal(4, App.selOpt);
			sbyte[] sys = (sbyte[])GameAtTitle.Shared("sys_save");
			int type = sys[28];
			Tap(480, 465);
			Assert.Equal((type + 1) % 3, (int)sys[28]);
			sbyte[] kept = new sbyte[256];
			typeof(gameSystem).GetMethod("data_idx_load", Own).Invoke(Glb.Wk.game_system, new object[] { App, kept, 0, 256 });
			Assert.Equal(sys[28], kept[28]);
			Tap(480, 465);
			Tap(480, 465);
			Assert.Equal(type, (int)sys[28]);
			// The second page (right, here the controller's D and C), whose rows show their values:
			// vibration (sys_save[3]) on and off.
			Tap(480, 390);
			Key(KeyCode.D);
			Key(KeyCode.C);
			Assert.Equal(6, App.selOptSta);
			int vib = sys[3];
			Tap(480, 310);
			Tap(480, 310);
			Assert.Equal(1 - vib, (int)sys[3]);
			Tap(480, 310);
			Assert.Equal(vib, (int)sys[3]);
			Key(KeyCode.Escape);
			game.Run(30);
			Assert.Equal(7L, game.host.Phase);
			// Help, and back.
			Tap(55, 531);
			Tap(55, 531);
			Assert.Equal(18L, game.host.Phase);
			Key(KeyCode.Escape);
			game.Run(30);
			Assert.Equal(7L, game.host.Phase);
		} finally {
			game.ToTitle();
		}
	}
}
