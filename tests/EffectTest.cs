using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Effect objects in a battle reached from a new game: made for their slot, their behaviours run, removed at their end.</summary>
[Collection("game")]
public class EffectTest
{
	readonly GameAtTitle game;
	public EffectTest(GameAtTitle game) { this.game = game; }

	static gameSystem G { get { return Glb.Wk.game_system; } }
	static object Get(string name) { return typeof(gameSystem).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(G); }
	static object Call(string name, params object[] args) { return typeof(gameSystem).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(G, args); }
	static short[] SlotEffect { get { return (short[])GameAtTitle.Shared("efe_buff_data_efe_no"); } }
	static int Markers { get { return GameObject.AllObjects().Count(o => o.name.StartsWith("efe_tag")); } }

	/// <summary>A new game, then the moment its first encounter ends (phase 32), until the party's command ring is up.</summary>
	void ToBattle()
	{
		game.NewGame();
		game.Run(60);
		game.host.Tap(480, 320);
		game.Run(20);
		// Effects left running by an earlier battle end first (their ends count req_efe_idx down).
		game.RunUntil(() => !GameObject.AllObjects().Any(o => o.GetComponent("star2") != null));
		// The encounter's group, as encounter_chk sets it: the map's first.
		G.gameLibWork.scr_hensu[317] = 0;
		GameAtTitle.SetShared("gamPha", 32);
		game.RunUntil(() => G.gameLibWork.btl_pha == 2);
	}

	[Fact]
	public void AnAttackShowsItsEffectWhileTheBattleWaitsAndTheMarkersStay()
	{
		ToBattle();
		int markers = Markers;
		Assert.True(markers >= 8);
		game.host.Tap(338, 510);
		game.RunUntil(() => G.gameLibWork.btl_pha == 7);
		int t = Convert.ToInt32(GameAtTitle.Shared("btl_ply_max"));
		short[] x = (short[])GameAtTitle.Shared("btl_chr_down_x"), y = (short[])GameAtTitle.Shared("btl_chr_down_y");
		for (int i = 0; i < 5 && G.gameLibWork.btl_pha == 7; i++) {
			game.host.Tap(x[t], y[t] - 40);
			game.Run(20);
		}
		int slot = -1;
		game.RunUntil(() => (slot = G.gameLibWork.battle_efe_idx) >= 0 && ((GameObject[])Get("efe_buff_obj"))[slot] != null);
		GameObject made = ((GameObject[])Get("efe_buff_obj"))[slot];
		Assert.Equal(string.Format("pefe{0:D3}", SlotEffect[slot]), made.name);
		Assert.NotNull(made.GetComponent("star3"));
		while (made != null) {
			Assert.Equal(32, G.gameLibWork.btl_pha);
			game.Run(1);
		}
		game.RunUntil(() => G.gameLibWork.btl_pha != 32);
		Assert.Equal(-1, SlotEffect[slot]);
		Assert.Equal(markers, Markers);
		game.ToTitle();
	}

	/// <summary>Taps the centre of a battle key's area once it is shown (as BattleTest does).</summary>
	void Tap(int key)
	{
		game.RunUntil(() => G.sys_button_key[key, 2] > 0);
		long[,] k = G.sys_button_key;
		game.host.Tap(k[key, 0] + k[key, 2] / 2, k[key, 1] + k[key, 3] / 2);
		game.Run(3);
	}

	[Fact]
	public void AHerbShowsItsEffectAndHealsOnlyOnceTheEffectIsGone()
	{
		ToBattle();
		int markers = Markers;
		G.gameLibWork.scr_flg[590] = 1;
		G.gameLibWork.btl_chr_hp[0] = G.gameLibWork.btl_chr_hp_write[0] = 5;
		// The ring's second page, its item button, the herb, the first party member.
		Tap(22);
		Tap(13);
		Tap(12);
		Tap(12);
		int slot = -1;
		game.RunUntil(() => (slot = G.gameLibWork.battle_efe_idx) >= 0 && ((GameObject[])Get("efe_buff_obj"))[slot] != null);
		GameObject made = ((GameObject[])Get("efe_buff_obj"))[slot];
		Assert.Equal(string.Format("pefe{0:D3}", SlotEffect[slot]), made.name);
		// The herb's target owns it.
		Assert.Equal(1, ((int[])Get("efe_buff_data_mode"))[slot]);
		Assert.NotNull(made.GetComponent("star3"));
		while (made != null) {
			Assert.Equal(5, G.gameLibWork.btl_chr_hp[0]);
			game.Run(1);
		}
		game.RunUntil(() => G.gameLibWork.btl_chr_hp[0] > 5);
		Assert.Equal(G.gameLibWork.btl_chr_hp_max[0], G.gameLibWork.btl_chr_hp[0]);
		Assert.Equal(markers, Markers);
		game.ToTitle();
	}

	[Fact]
	public void ASkillShowsItsCastingLightWhichShrinksWhileTheBattleWaits()
	{
		ToBattle();
		// The ring's skill button, the first skill, the first enemy's area.
		Tap(15);
		Tap(12);
		// A first tap on another enemy than the one chosen moves the choice, a second confirms.
		for (int i = 0; i < 2 && G.gameLibWork.btl_pha == 7; i++)
			Tap(16 + ((short[])GameAtTitle.Shared("btl_chr_area"))[Convert.ToInt32(GameAtTitle.Shared("btl_ply_max"))] - 4);
		int slot = -1;
		game.RunUntil(() => (slot = G.gameLibWork.battle_efe_idx) >= 0 && ((GameObject[])Get("efe_buff_obj"))[slot] != null);
		GameObject made = ((GameObject[])Get("efe_buff_obj"))[slot];
		Assert.Equal("pefe122", made.name);
		Assert.NotNull(made.GetComponent("star2"));
		Light light = made.GetComponentsInChildren<Light>().Single();
		Assert.NotNull(light.GetComponent("light"));
		float range = light.range;
		bool shrunk = false;
		while (made != null) {
			Assert.Equal(4, G.gameLibWork.btl_pha);
			shrunk |= light.range < range;
			game.Run(1);
		}
		Assert.True(shrunk);
		game.ToTitle();
	}

	[Fact]
	public void ALargeEffectShakesFlashesShrinksItsLightHoldsTheStatusAndEnds()
	{
		ToBattle();
		int slot = (int)Call("effect_request", 179, 0, 0, 250, 1, 0, 1f, Vector3.zero, Vector3.zero);
		game.RunUntil(() => ((GameObject[])Get("efe_buff_obj"))[slot] != null);
		GameObject made = ((GameObject[])Get("efe_buff_obj"))[slot];
		Assert.Equal(1, G.req_efe_idx);
		Light light = made.GetComponentsInChildren<Light>().Single();
		Assert.NotNull(light.GetComponent("light10"));
		float range = light.range;
		bool shook = false, flashed = false, held = false;
		for (int f = 0; f < 140; f++) {
			game.Run(1);
			shook |= G.cam_shake_flg;
			flashed |= G.cam_flush_flg[0];
			held |= (int)Call("btl_efe_status_chk") == 1;
		}
		Assert.True(shook && flashed && held);
		// The effect data read at start gives the slot its frames.
		Assert.True(((int[])Get("efe_buff_life"))[slot] > 0);
		Assert.Equal(range, light.range);
		game.Run(10);
		Assert.True(light.range < range);
		game.RunUntil(() => made == null);
		Assert.False(G.cam_shake_flg);
		Assert.Equal(0, G.req_efe_idx);
		game.Run(1);
		Assert.Equal(-1, SlotEffect[slot]);
		game.ToTitle();
	}
}
