using System;
using System.Reflection;
using Xunit;

/// <summary>
/// Battles from the moment an encounter ends (gamPha 32), with the party of a new game, played by
/// touch on the areas that the battle registers (sys_button_key).
/// </summary>
[Collection("game")]
public class BattleTest
{
	// Keys of the battle: the ring's three buttons, escape, the page button beside the ring, the
	// first list row (and first party member, first answer of the game over screen), enemy areas.
	const int RING0 = 13, RING1 = 14, RING2 = 15, ESCAPE = 19, PAGE = 22, ROW0 = 12, AREA4 = 16;
	// Fixed group 62: two slimes in areas 4 and 5.
	const short SLIMES = 62;

	readonly GameAtTitle game;
	readonly gameSystem g = Glb.Wk.game_system;
	readonly gameSystem.GameLib app = Glb.Wk.game_system.gameLibWork;
	public BattleTest(GameAtTitle game) { this.game = game; }

	int Ply { get { return Convert.ToInt32(GameAtTitle.Shared("btl_ply_max")); } }
	int Actor { get { return ((short[])GameAtTitle.Shared("btl_act_que_tbl"))[0]; } }

	/// <summary>A new game from the title, then the encounter with the group ends: the battle runs to the command ring.</summary>
	void Encounter(short group, Action<gameSystem.GameLib> party = null)
	{
		game.NewGame();
		game.Run(60);
		game.host.Tap(480, 320);
		game.Run(20);
		party?.Invoke(app);
		app.scr_hensu[317] = group;
		app.scr_hensu[276] = 0;
		app.scr_hensu[277] = 0;
		GameAtTitle.SetShared("gamPha", 32);
		Until(() => Ring());
		Assert.True(Ring());
	}

	void Until(Func<bool> done, int frames = 3000)
	{
		for (int i = 0; i < frames && !done(); i++) game.Run(1);
	}

	bool Shown(int key) { return g.sys_button_key[key, 2] > 0; }
	bool Ring() { return game.host.Phase == 34 && app.btl_pha == 2 && Actor < Ply && Shown(RING0); }

	/// <summary>Waits for the key's area, taps its centre and lets a few frames run.</summary>
	void Tap(int key)
	{
		Until(() => Shown(key), 300);
		Assert.True(Shown(key), "key " + key);
		long[,] k = g.sys_button_key;
		game.host.Tap(k[key, 0] + k[key, 2] / 2, k[key, 1] + k[key, 3] / 2);
		game.Run(3);
	}

	int EnemyKey(int idx) { return AREA4 + ((short[])GameAtTitle.Shared("btl_chr_area"))[idx] - 4; }
	int LivingEnemy()
	{
		for (int i = Ply; i < app.btl_chr_max; i++) if (app.btl_chr_hp[i] > 0) return i;
		return -1;
	}

	void Attack(int enemy)
	{
		Until(() => Ring() || app.btl_pha == 19);
		if (app.btl_pha == 19) return;
		Tap(RING0);
		Tap(EnemyKey(enemy));
	}

	static int Exp(gameSystem.GameLib a) { return (a.scr_hensu[808] & 65535) + a.scr_hensu[809] * 65536; }

	void Done()
	{
		gameSystem.touch_mode = 0;
		app.btl_end_chr = app.btl_eve_target = -1;
		app.btl_chr_no_death = app.btl_menu_sel_chr = 0;
		app.btl_last_flg = app.scr_btl_sakusen_lock = 0;
		game.ToTitle();
	}

	[Fact]
	public void ANewPartyWinsByTouchWithASkillAnItemAndAttacksAndGainsTheRewards()
	{
		Encounter(SLIMES, a => {
			// A herb (a new game holds none; shops and drops give them), and reward rates that
			// the battle's start must set back to 1.
			a.scr_flg[590] = 1;
			a.get_exp_late = a.get_exp_late2 = a.get_gold_late = a.get_gold_late2 = 0;
		});
		try {
			int gold = app.scr_hensu[308], exp = Exp(app);
			// Ordinary monsters: a slime has its plain 20 HP.
			Assert.Equal(20, app.btl_chr_hp_max[Ply]);

			// A skill from the Energi list on the first slime.
			long ep = app.btl_chr_sp[0];
			Tap(RING2);
			Tap(ROW0);
			Assert.Equal(7, app.btl_pha);
			Tap(EnemyKey(Ply));
			Assert.Equal(2, app.btl_com_dat);
			Until(() => Ring() || app.btl_pha == 19);
			Assert.True(app.btl_chr_sp[0] < ep);

			// The herb from the ring's second page heals HP; the ring is not there under the list.
			app.btl_chr_hp[0] = app.btl_chr_hp_write[0] = 5;
			ep = app.btl_chr_sp[0];
			Tap(PAGE);
			Until(() => Ring() && app.btl_com_roll == 1, 30);
			Tap(RING0);
			Assert.Equal(1, app.item_show_mode);
			Assert.False(Shown(PAGE));
			Tap(ROW0);
			Assert.Equal(6, app.btl_pha);
			Tap(ROW0);
			Until(() => app.btl_pha == 5);
			Assert.Equal(app.btl_chr_hp_max[0], app.btl_chr_hp[0]);
			Assert.Equal(ep, app.btl_chr_sp[0]);

			// Attacks until the slimes are down.
			for (int i = 0; i < 20 && LivingEnemy() >= 0; i++) Attack(LivingEnemy());
			Until(() => app.btl_pha == 19);
			Assert.Equal(19, app.btl_pha);
			for (int i = 0; i < 20 && game.host.Phase != 13; i++) {
				if (Shown(ROW0)) Tap(ROW0);
				game.Run(20);
			}
			Assert.Equal(13L, game.host.Phase);
			Assert.True(app.scr_hensu[308] > gold);
			Assert.True(Exp(app) > exp);
		} finally {
			Done();
		}
	}

	[Fact]
	public void AnEscapeGoesBackToTheMapWithoutRewards()
	{
		Encounter(SLIMES);
		try {
			int gold = app.scr_hensu[308], exp = Exp(app);
			for (int i = 0; i < 10 && game.host.Phase == 34; i++) {
				Until(() => Ring() || game.host.Phase != 34);
				if (Ring()) Tap(ESCAPE);
			}
			Until(() => game.host.Phase == 13);
			Assert.Equal(13L, game.host.Phase);
			Assert.Equal(gold, app.scr_hensu[308]);
			Assert.Equal(exp, Exp(app));
		} finally {
			Done();
		}
	}

	/// <summary>A party member at 1 HP guards (the ring's second page) and falls.</summary>
	void Fall()
	{
		for (int i = 0; i < 10 && game.host.Phase == 34; i++) {
			Until(() => Ring() || game.host.Phase != 34);
			if (!Ring()) break;
			Tap(PAGE);
			Tap(RING1);
		}
	}

	[Fact]
	public void ALostBattleShowsTheGameOverScreenAndItsRetryStartsTheBattleAgain()
	{
		Encounter(SLIMES, a => a.scr_hensu[394 + a.scr_hensu[269]] = 1);
		try {
			Fall();
			Until(() => game.host.Phase == 39);
			Assert.Equal(39L, game.host.Phase);
			// The second answer, retry from the start: a tap moves the cursor, the next confirms.
			Tap(ROW0 + 1);
			Tap(ROW0 + 1);
			Until(() => Ring());
			Assert.True(Ring());
			Assert.Equal(1, app.btl_chr_hp[0]);
			Assert.Equal(20, app.btl_chr_hp[Ply]);
		} finally {
			Done();
		}
	}

	[Fact]
	public void ALostEventBattleMarkedToGoOnReturnsToTheMap()
	{
		Encounter(SLIMES, a => a.scr_hensu[394 + a.scr_hensu[269]] = 1);
		try {
			app.btl_last_flg = 5;
			Fall();
			Until(() => game.host.Phase == 13 || game.host.Phase == 39);
			Assert.Equal(13L, game.host.Phase);
		} finally {
			Done();
		}
	}

	[Fact]
	public void BattleScriptControlsEndTheBattleKeepAFighterAndFixTheTarget()
	{
		Encounter(SLIMES);
		try {
			int a = Ply, b = Ply + 1;
			// TGT: only the named enemy can be chosen, also where one tap confirms.
			app.btl_eve_target = (short)b;
			gameSystem.touch_mode = 1;
			Tap(RING0);
			Tap(EnemyKey(a));
			Assert.Equal(7, app.btl_pha);
			Tap(EnemyKey(b));
			gameSystem.touch_mode = 0;
			Assert.Equal(b, app.Attack_Target);
			app.btl_eve_target = -1;
			// The strategy lock refuses auto battle (the ring's second page, third button).
			app.scr_btl_sakusen_lock = 1;
			Until(() => Ring());
			Tap(PAGE);
			Until(() => Ring() && app.btl_com_roll == 1, 30);
			Tap(RING2);
			Assert.False(app.btl_auto_flg);
			Assert.Equal(2, app.btl_pha);
			Tap(PAGE);
			// ND keeps slime a standing at 1 HP; EC ends the battle when slime b falls.
			app.btl_chr_no_death = 1 << a;
			app.btl_end_chr = b;
			for (int i = 0; i < 10 && app.btl_chr_hp[a] > 1; i++) Attack(a);
			Attack(a);
			Until(() => Ring());
			Assert.Equal(1, app.btl_chr_hp[a]);
			for (int i = 0; i < 10 && app.btl_chr_hp[b] > 0 && app.btl_pha != 19; i++) Attack(b);
			Until(() => app.btl_pha == 19);
			Assert.Equal(19, app.btl_pha);
			Assert.Equal(1, app.btl_chr_hp[a]);
		} finally {
			Done();
		}
	}

	/// <summary>Auto battle (the ring's second page, third button) runs turns with no input; its
	/// Return label, or the back key, leaves it, and the ring is back on the next party turn.</summary>
	[Fact]
	public void AutoBattleRunsTurnsByItselfUntilTheReturnLabelOrTheBackKeyLeavesIt()
	{
		Encounter(SLIMES);
		try {
			app.btl_chr_no_death = 3 << Ply;
			foreach (bool backKey in new[] { false, true }) {
				Until(() => Ring());
				if (app.btl_com_roll == 0) Tap(PAGE);
				Until(() => Ring() && app.btl_com_roll == 1, 30);
				Tap(RING2);
				int turn = app.btl_turn_cnt;
				Until(() => app.btl_turn_cnt >= turn + 2);
				Assert.True(app.btl_auto_flg);
				if (backKey) game.host.Key(UnityEngine.KeyCode.Escape);
				else Tap(8);
				Assert.False(app.btl_auto_flg);
				Until(() => Ring());
				Assert.True(Ring());
			}
			// An attack by touch lands.
			app.btl_chr_no_death = 0;
			int hp = app.btl_chr_hp[Ply];
			Attack(Ply);
			Until(() => Ring() || app.btl_pha == 19);
			Assert.True(app.btl_chr_hp[Ply] < hp);
		} finally {
			Done();
		}
	}

	[Fact]
	public void TheEnemyUsesOnlySkillsItsEpPaysForAndNotTwiceInARow()
	{
		Encounter(SLIMES);
		try {
			MethodInfo brain = typeof(gameSystem).GetMethod("btl_main_emy_brain", BindingFlags.Instance | BindingFlags.NonPublic);
			int act = Ply, e = 0;
			// Fire (5 EP) only.
			app.btl_emy_skill[e] = new short[] { 1, 0, 0, 0, 0 };
			int skills = 0, last = 0;
			for (int i = 0; i < 60; i++) {
				app.btl_chr_sp[act] = i < 30 ? 4 : 99;
				brain.Invoke(g, new object[] { app, act });
				int now = app.btl_com_dat == 2 ? 1 : 0;
				if (now == 0) Assert.Equal(app.btl_emy_atk_tag[e], app.Attack_Target);
				if (i < 30) Assert.Equal(0, now);
				Assert.False(now == 1 && last == 1);
				skills += now;
				last = now;
			}
			Assert.True(skills > 0);
		} finally {
			Done();
		}
	}
}
