using System.Reflection;
using System.Linq;
using Xunit;

/// <summary>The town's events through the shipped script: talking and a choice, a flag, boxes,
/// shops, the arena and the story text.</summary>
[Collection("game")]
public class EventTest
{
	readonly GameAtTitle game;
	public EventTest(GameAtTitle game) { this.game = game; }

	static gameSystem Sys { get { return Glb.Wk.game_system; } }
	static gameSystem.GameLib App { get { return Sys.gameLibWork; } }
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

	/// <summary>A new game, then the warp to the town (field 1) as the game makes it.</summary>
	void ToTown()
	{
		game.NewGame();
		game.host.Tap(480, 320);
		game.Run(30);
		App.worpMap = 4;
		App.scr_hensu[6] = 6;
		game.RunUntil(() => game.host.Phase == 13 && App.scr_hensu[299] == 1 && App.scr_msg[0] != "");
		game.Run(60);
		game.host.Tap(480, 320);
		game.Run(30);
		// The steps of walking in through a warp (worpWalk) end once the player walks in the town.
		App.worpWalk = 0;
	}

	/// <summary>The character made at cell (x, y).</summary>
	static short At(int x, int y)
	{
		for (short i = 0; i < App.eveChrCnt; i++)
			if (App.gchr_x[i] == x * 60 && App.gchr_y[i] == y * 60) return i;
		return -1;
	}

	/// <summary>The event of the person at (x, y), started as the select key starts it; its message shows.</summary>
	bool Talk(int x, int y)
	{
		bool go = (bool)typeof(gameSystem).GetMethod("Scr_event_go_chk", Any).Invoke(Sys, new object[] { App, At(x, y) });
		game.Run(60);
		return go;
	}

	void Close()
	{
		game.host.Tap(480, 320);
		game.Run(30);
	}

	/// <summary>One pass of the shop menu with the given key bits.</summary>
	void ShopKey(long key)
	{
		GameAtTitle.SetShared("joyTrg", key);
		typeof(gameSystem).GetMethod("select_shop_item", Any).Invoke(Sys, new object[] { App, (int)App.scr_hensu[301] });
		GameAtTitle.SetShared("joyTrg", 0L);
	}

	/// <summary>A tap on the item's row opens its count at one, then "OK" settles.</summary>
	void ShopOne(short item)
	{
		int row = System.Array.IndexOf(App.shop_item_list[..App.mnuMax], item);
		App.menu_csr = 0;
		ShopKey(1L << (12 + row));
		if (App.shop_sel_flg == 0) ShopKey(1L << (12 + row));
		Assert.Equal(1, App.shop_buy_num_list[row]);
		ShopKey(1L << 17);
		ShopKey(1L << 17);
	}

	static int Gold { get { return App.scr_hensu[308]; } }

	[Fact]
	public void PeopleTalkAskAChoiceChangeTheirWordsByAFlagAndStartABattle()
	{
		try {
			ToTown();
			foreach (int answer in new[] { 0, 1 }) {
				Assert.True(Talk(2, 6));
				Assert.Equal("Girl: Do you like this town?", App.scr_msg[0]);
				Close();
				Assert.Equal(2, App.scr_msg_wait);
				Assert.Equal("%@Yes%@", App.scr_msg[0]);
				// A tap on a row picks it; a tap on the picked row answers ("Yes" starts picked).
				game.host.Tap(480, 510 + 74 * answer);
				game.Run(10);
				Assert.Equal(answer, App.sel_idx);
				if (answer == 1) {
					Assert.Equal(2, App.scr_msg_wait);
					game.host.Tap(480, 584);
				}
				game.Run(30);
				Assert.Equal(answer, App.scr_hensu[4]);
				Assert.Equal(answer == 0 ? "Girl: I am glad!" : "Girl: What a pity.", App.scr_msg[0]);
				Close();
				Assert.Equal("", App.scr_msg[0]);
			}
			Talk(8, 3);
			Assert.Equal("Guard: You may not pass.", App.scr_msg[0]);
			Close();
			Talk(8, 6);
			Close();
			Assert.Equal(1, App.scr_flg[200]);
			Talk(8, 3);
			Assert.Equal("Guard: The mayor allows it. Pass.", App.scr_msg[0]);
			Close();
			// A person who starts a battle with his group.
			Talk(10, 9);
			Close();
			game.RunUntil(() => game.host.Phase == 34);
			Assert.Equal(34L, game.host.Phase);
			Assert.Equal(60, App.scr_hensu[317]);
		} finally {
			game.ToTitle();
		}
	}

	[Fact]
	public void EachBoxOpensOnceAndStaysOpen()
	{
		try {
			ToTown();
			int gold = Gold, potions = App.scr_flg[591];
			Assert.True(Talk(10, 3));
			Close();
			Assert.Equal(potions + 1, App.scr_flg[591]);
			Assert.True(Talk(12, 3));
			Close();
			Assert.Equal(gold + 100, Gold);
			Assert.False(Talk(12, 3));
			App.worpMap = 4;
			App.scr_hensu[6] = 6;
			App.map_reload_flg = 1;
			game.RunUntil(() => game.host.Phase != 13);
			game.RunUntil(() => game.host.Phase == 13 && App.eveChrCnt > 12);
			game.Run(60);
			Assert.Equal(57, App.gchr_image_num[At(10, 3)]);
			Assert.False(Talk(10, 3));
			Assert.False(Talk(12, 3));
			Assert.Equal(gold + 100, Gold);
		} finally {
			game.ToTitle();
		}
	}

	[Fact]
	public void ShopsSellTheirOwnGoodsAndASellerBuys()
	{
		try {
			ToTown();
			int gold = Gold, potions = App.scr_flg[591], spent = App.scr_hensu[1005];
			Talk(2, 9);
			Close();
			Assert.Equal(1, App.scr_hensu[301]);
			Assert.Equal(new short[] { 0, 1, 21 }, App.shop_item_list[..3]);
			ShopOne(1);
			Assert.Equal(gold - 50, Gold);
			// The record of gold spent counts the purchase.
			Assert.Equal(spent + 50, App.scr_hensu[1005]);
			Assert.Equal(potions + 1, App.scr_flg[591]);
			ShopKey(gameSystem._KEY_DIR_SOFT1);
			game.Run(30);
			Assert.Equal(0, App.scr_hensu[301]);
			Talk(6, 9);
			Close();
			Assert.Equal(2, App.scr_hensu[301]);
			ShopOne(1);
			Assert.Equal(gold - 25, Gold);
			Assert.Equal(potions, App.scr_flg[591]);
			ShopKey(gameSystem._KEY_DIR_SOFT1);
			game.Run(30);
			// The weapon shop opens after its keeper's words; the back key closes it.
			Talk(4, 9);
			Close();
			Assert.Equal(1, App.scr_hensu[301]);
			Assert.Equal(4, App.mnuMax);
			Assert.Equal(new short[] { 70, 71, 190, 191 }, App.shop_item_list[..4]);
			game.host.Key(UnityEngine.KeyCode.Escape);
			game.Run(30);
			Assert.Equal(0, App.scr_hensu[301]);
		} finally {
			game.ToTitle();
		}
	}

	[Fact]
	public void TheArenaTakesItsFeeRunsItsRoundsAndGivesThePrizeAndTheNextLevel()
	{
		try {
			ToTown();
			App.scr_hensu[308] = 1000;
			int potions = App.scr_flg[591];
			Talk(8, 9);
			Assert.Equal(5, App.scr_hensu[277]);
			MethodInfo arena = typeof(gameSystem).GetMethod("tougijyou_ctrl", Any);
			// Keys on the arena's lists: select the first cup, the level's row key (0: the first level,
			// marked), select it, Yes.
			void Enter(long level) {
				foreach (long key in new[] { gameSystem._KEY_DIR_SELECT, level, gameSystem._KEY_DIR_SELECT, gameSystem._KEY_DIR_SELECT }) {
					GameAtTitle.SetShared("joyTrg", key);
					arena.Invoke(Sys, new object[] { App });
				}
				GameAtTitle.SetShared("joyTrg", 0L);
			}
			// A round's battle, at the party's command ring (key 13): its line names the team, and
			// its monsters are that team.
			void Round(int round, string team) {
				// The rounds are won without a blow, so the player is kept whole until then.
				for (int i = 0; i < 3000 && !(game.host.Phase == 34 && App.btl_pha == 2 && Sys.sys_button_key[13, 2] > 0); i++) {
					App.btl_chr_hp_write[0] = App.btl_chr_hp_max[0];
					game.Run(1);
				}
				Assert.Equal(round, App.scr_hensu[28]);
				Assert.Equal("Next: " + team + "!", App.scr_msg[0]);
				short[] monsters = App.now_monster_group_tbl.Where(m => m >= 0).ToArray();
				Assert.NotEmpty(monsters);
				Assert.All(monsters, m => Assert.Equal(team, gameSystem.e_monster_name_tbl[m] + " Team"));
			}
			Enter(0);
			Assert.Equal(900, Gold);
			Assert.Equal(1, App.scr_flg[137]);
			string[] teams = { "Slime Team", "Bat Team", "Wolf Team", "Goblin Team" };
			for (int round = 0; round < 4; round++) {
				Round(round, teams[round]);
				// The round's battle is won (the battle itself is the battle code's).
				typeof(gameSystem).GetMethod("btl_main_victory", Any).Invoke(Sys, new object[] { App });
				game.Run(100);
				game.host.Tap(480, 320);
				game.Run(100);
				game.host.Tap(480, 320);
				game.Run(100);
			}
			Assert.Equal(13L, game.host.Phase);
			Assert.Equal(1, App.scr_flg[120]);
			Assert.Equal(potions + 1, App.scr_flg[591]);
			Assert.Equal(0, App.scr_flg[137]);
			// The level now open (its row, key 13) starts with its own first team.
			Talk(8, 9);
			Enter(1L << 13);
			Round(0, "Bat Team");
		} finally {
			game.ToTitle();
		}
	}

	void MenuKey(string menu, long key)
	{
		GameAtTitle.SetShared("joyTrg", key);
		typeof(gameSystem).GetMethod(menu, Any).Invoke(Sys, new object[] { App });
		GameAtTitle.SetShared("joyTrg", 0L);
		game.Run(10);
	}

	/// <summary>Row 0 of a save or load list, then "Yes" (a tap picks it, a second tap confirms).</summary>
	void MenuFirstSlot(string menu)
	{
		MenuKey(menu, gameSystem._KEY_DIR_SELECT);
		MenuKey(menu, 1L << 16);
		MenuKey(menu, 1L << 16);
	}

	void Ending()
	{
		ToTown();
		Talk(12, 9);
		Assert.StartsWith("Storyteller: And so the journey ended.", App.scr_msg[0]);
		Close();
		game.RunUntil(() => game.host.Phase == 43);
		Assert.Equal(8, App.scr_hensu[299]);
	}

	[Fact]
	public void TheStoryTextLeadsIntoPlayOnField8OrToTheClearDataThatLoadsThere()
	{
		try {
			Ending();
			App.scr_hensu[90] = 1;
			App.scr_flg[141] = 1;
			game.RunUntil(() => game.host.Phase == 13 && App.scr_msg[0] != "");
			Assert.Equal(8, App.scr_hensu[299]);
			Assert.Equal("After the story...", App.scr_msg[0]);
			Assert.Equal(new[] { 13680, 13560 }, new int[] { App.gchr_x[App.plyIdx], App.gchr_y[App.plyIdx] });

			Ending();
			game.RunUntil(() => game.host.Phase == 44);
			game.Run(30);
			game.host.Tap(480, 320);
			game.RunUntil(() => game.host.Phase == 25);
			game.Run(30);
			MenuFirstSlot("menu_save_ctrl");
			MenuKey("menu_save_ctrl", gameSystem._KEY_DIR_SELECT);
			MenuKey("menu_save_ctrl", gameSystem._KEY_DIR_SOFT1);
			MenuKey("menu_save_ctrl", 1L << 16);
			MenuKey("menu_save_ctrl", 1L << 16);
			game.RunUntil(() => game.host.Phase == 7);
			game.Run(60);
			game.host.Tap(679, 411);
			game.Run(20);
			game.host.Tap(679, 411);
			game.RunUntil(() => game.host.Phase == 21);
			game.Run(30);
			MenuFirstSlot("menu_load_ctrl");
			game.RunUntil(() => game.host.Phase == 13 && App.scr_msg[0] != "");
			Assert.Equal(8, App.scr_hensu[299]);
			Assert.Equal(1, App.scr_hensu[90]);
			Assert.Equal("After the story...", App.scr_msg[0]);
			// The clear data's cell lies on field 8's map, and the player walks from there.
			Assert.Equal(new[] { 13680, 13560 }, new int[] { App.gchr_x[App.plyIdx], App.gchr_y[App.plyIdx] });
			Assert.True(App.map_size_x > 228 && App.map_size_y > 226);
			game.Run(60);
			Close();
			game.host.Tap(222 * 60 + 30 - App.scr_now_x, 226 * 60 + 30 - App.scr_now_y);
			game.Run(60);
			Assert.Equal(222 * 60, App.gchr_x[App.plyIdx]);
		} finally {
			game.ToTitle();
		}
	}
}
