using Xunit;

/// <summary>The ship and the airship on the world map, from a new game, through the game's own field code and the shipped script.</summary>
[Collection("game")]
public class ShipTest
{
	readonly GameAtTitle game;
	public ShipTest(GameAtTitle game) { this.game = game; }

	static gameSystem.GameLib App { get { return Glb.Wk.game_system.gameLibWork; } }

	/// <summary>Taps toward map cell (x, y), a few cells at a time so the tap stays on the screen,
	/// until the player stands still there or comes no nearer.</summary>
	void Touch(int x, int y)
	{
		for (int tries = 0; tries < 8 && (App.gchr_x[0] != x * 60 || App.gchr_y[0] != y * 60); tries++) {
			int cx = App.gchr_x[0] / 60, cy = App.gchr_y[0] / 60;
			int tx = cx + System.Math.Clamp(x - cx, -5, 5), ty = cy + System.Math.Clamp(y - cy, -3, 3);
			game.host.Tap(tx * 60 + 30 - App.scr_now_x, ty * 60 + 30 - App.scr_now_y);
			game.Run(120);
		}
	}

	void OnTheWorldMap()
	{
		game.NewGame();
		game.Run(60);
		game.host.Tap(480, 320);
		game.Run(20);
		App.scr_hensu[1106] = 9999;  // no encounter on the way
	}

	[Fact]
	public void TheShipIsBoardedByTalkingCrossesTheSeaAndLandsOnTheFarShore()
	{
		try {
			OnTheWorldMap();
			Assert.Equal(95, App.gchr_image_num[1]);
			Assert.Equal(96, App.gchr_image_num[2]);
			Assert.Equal(34 * 60, App.gchr_x[1]);
			Touch(20, 26);
			Touch(33, 26);
			Assert.Equal(33 * 60, App.gchr_x[0]);
			Touch(34, 26);  // talk to the ship: its words, then aboard
			game.host.Tap(480, 320);
			game.Run(60);
			Assert.Equal(1, App.scr_flg[37]);
			Assert.Equal(34 * 60, App.gchr_x[0]);
			Touch(43, 26);
			Assert.Equal(43 * 60, App.gchr_x[0]);
			Assert.Equal(1, App.ship_btn_ctrl_typ);  // land ahead: the select button lands
			game.host.Tap(800, 480);
			game.Run(120);
			Assert.Equal(0, App.scr_flg[37]);
			Assert.Equal(44 * 60, App.gchr_x[0]);
			Assert.Equal(43 * 60, App.gchr_x[1]);
			Assert.Equal(43 * 60, App.scr_hensu[253]);
			Touch(41, 27);  // on foot the sea stops him
			Assert.Equal(44 * 60, App.gchr_x[0]);
		} finally {
			game.ToTitle();
		}
	}

	[Fact]
	public void TheAirshipTakesOffFromItsPadFliesOverTheWallAndLandsOnThePadAgain()
	{
		try {
			OnTheWorldMap();
			Touch(16, 23);
			Touch(16, 22);  // talk to the airship on its pad (image 94): its words, then aboard
			game.host.Tap(480, 320);
			game.Run(120);
			Assert.Equal(2, App.scr_flg[37]);
			Assert.Equal(16 * 60, App.gchr_x[0]);
			Assert.Equal(22 * 60, App.gchr_y[0]);
			Assert.True(App.air_ship_ofy > 0);
			Touch(26, 22);  // over the wall in column 24
			Assert.Equal(26 * 60, App.gchr_x[0]);
			Touch(16, 22);
			game.host.Tap(800, 480);  // the select button: down onto the pad, then off it
			game.Run(150);
			Assert.Equal(0, App.scr_flg[37]);
			Assert.Equal(0, App.air_ship_ofy);
			Assert.Equal(23 * 60, App.gchr_y[0]);
			Assert.Equal(22 * 60, App.gchr_y[2]);
		} finally {
			game.ToTitle();
		}
	}
}
