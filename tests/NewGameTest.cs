using UnityEngine;
using Xunit;

/// <summary>A new game from the title to the first map, through the game's own script and field code.</summary>
[Collection("game")]
public class NewGameTest
{
	readonly GameAtTitle game;
	public NewGameTest(GameAtTitle game) { this.game = game; }

	static gameSystem.GameLib App { get { return Glb.Wk.game_system.gameLibWork; } }

	/// <summary>The map fades in with the player and the people the field's script makes; its opening
	/// message shows and closes on a tap.</summary>
	void NewGameOpensTheFirstMap(string opening)
	{
		game.NewGame();
		gameSystem.GameLib app = App;
		Assert.Equal(13L, game.host.Phase);
		Assert.Equal(0, app.plyIdx);
		Assert.True(app.eveChrCnt >= 2);
		Assert.NotEqual(0, app.gchr_flg[app.plyIdx] & 1);
		Assert.NotEqual(0, app.gchr_flg[1] & 1);
		Assert.Equal(0, app.scr_flg[59]);
		Assert.Equal(-1, app.npc_eve_req);
		Assert.Equal(opening, app.scr_msg[0]);
		game.Run(60);
		game.host.Tap(480, 320);
		game.Run(20);
		Assert.Equal(0, app.scr_msg_wait);
		Assert.Equal("", app.scr_msg[0]);
	}

	[Fact]
	public void ANewGameOpensTheFirstMapInJapaneseAndInEnglish()
	{
		bool japan = gameSystem.japan;
		try {
			gameSystem.japan = true;
			NewGameOpensTheFirstMap("広い　世界に　旅立つ　時が　来た。");
			gameSystem.japan = false;
			NewGameOpensTheFirstMap("The time has come to set out into the wide world.");
		} finally {
			gameSystem.japan = japan;
			game.ToTitle();
		}
	}
}
