using Xunit;

/// <summary>Walking the world map and the town by touch, from a new game, through the game's own field code.</summary>
[Collection("game")]
public class FieldTest
{
	readonly GameAtTitle game;
	public FieldTest(GameAtTitle game) { this.game = game; }

	static gameSystem.GameLib App { get { return Glb.Wk.game_system.gameLibWork; } }

	/// <summary>A new game on the world map, its opening message closed.</summary>
	void OnTheWorldMap()
	{
		game.NewGame();
		game.Run(60);
		game.host.Tap(480, 320);
		game.Run(20);
	}

	/// <summary>A tap on map cell (x, y), or a touch held there for n frames.</summary>
	void Touch(int x, int y, int n = 1)
	{
		game.host.Press(x * 60 + 30 - App.scr_now_x, y * 60 + 30 - App.scr_now_y, n);
	}

	[Fact]
	public void TheWallStopsThePlayerWalkingToATappedCellAndTheMapScrolls()
	{
		try {
			OnTheWorldMap();
			int scroll = App.scr_now_x;
			Assert.Equal(1200, App.gchr_x[0]);
			Touch(27, 20);
			game.Run(200);
			// The wall stands in column 24: the player stops in the cell before it.
			Assert.Equal(23 * 60, App.gchr_x[0]);
			Assert.Equal(1200, App.gchr_y[0]);
			Assert.True(App.scr_now_x > scroll);
		} finally {
			game.ToTitle();
		}
	}

	[Fact]
	public void AHeldArrowKeyWalksThePlayerAndHeStopsWhenItIsLetGo()
	{
		try {
			OnTheWorldMap();
			game.host.Key(UnityEngine.KeyCode.DownArrow, 30);
			int y = App.gchr_y[0];
			Assert.True(y >= 1200 + 60);
			game.Run(30);
			Assert.Equal(y, App.gchr_y[0]);
			Assert.Equal(1200, App.gchr_x[0]);
		} finally {
			game.ToTitle();
		}
	}

	[Fact]
	public void TheTownEntranceAndTheTownGateWarpBothWays()
	{
		try {
			OnTheWorldMap();
			Touch(18, 17);
			game.Run(150);
			Touch(18, 14);
			game.RunUntil(() => App.scr_hensu[299] == 1 && game.host.Phase == 13 && App.eveChrCnt > 0);
			game.Run(60);
			Assert.Equal(5 * 60, App.gchr_x[0]);
			Assert.Equal(14 * 60, App.gchr_y[0]);
			game.host.Tap(480, 320);
			game.Run(20);
			Touch(5, 15);
			game.RunUntil(() => App.scr_hensu[299] == 0 && game.host.Phase == 13 && App.eveChrCnt > 0);
			game.Run(30);
			Assert.Equal(18 * 60, App.gchr_x[0]);
			Assert.Equal(15 * 60, App.gchr_y[0]);
		} finally {
			game.ToTitle();
		}
	}

	[Fact]
	public void AHeldTouchWalksOnAnEncounterComesAfterTheCountedStepsAndTheyAreCountedAnewAfterTheBattle()
	{
		try {
			OnTheWorldMap();
			int steps = App.scr_hensu[1106];
			Assert.True(steps > 0);
			game.host.Press(480, 500, 400);
			game.Run(10);
			Assert.True(App.gchr_y[0] > 1200);
			Assert.True(App.scr_hensu[1106] > 0 && App.scr_hensu[1106] < steps);
			Assert.Equal(0, App.map_effect_mode);
			game.RunUntil(() => App.map_effect_mode != 0);
			Assert.Equal(-1, App.scr_hensu[1106]);
			Assert.Contains(App.scr_hensu[317], gameSystem.map_monster_group_tbl[0]);
			// The battle ends as an escape ends it (phase 37): back on the map the steps are counted anew.
			game.RunUntil(() => game.host.Phase == 34);
			GameAtTitle.SetShared("gamPha", 37);
			game.RunUntil(() => game.host.Phase == 13);
			game.Run(10);
			Assert.True(App.scr_hensu[1106] > 0);
		} finally {
			game.host.Press(480, 500, 1);
			game.Run(2);
			game.ToTitle();
		}
	}
}
