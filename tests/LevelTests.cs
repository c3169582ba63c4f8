using System;
using Xunit;

public class LevelTests
{
    /// <summary>
    /// Every stored path of every level, swiped from the start, clears the level on its last
    /// move and not before.
    /// </summary>
    [Fact]
    public void EveryStoredPathClearsItsLevelOnItsLastMove()
    {
        GameSession game = new GameSession();
        game.Do("click ContinueButton");
        for (int id = 1; id <= 100; id++)
        {
            Assert.Equal(id, Level.level.Id);
            string[] paths = Level.level.stepPath;
            for (int p = 0; p < paths.Length; p++)
            {
                for (int move = 0; move < paths[p].Length; move++)
                {
                    game.Swipe(paths[p][move].ToString());
                    GameState expected = move == paths[p].Length - 1 ? GameState.Clear : GameState.Playing;
                    Assert.True(game.State == expected, "level " + id + " path " + paths[p] + " move " + (move + 1) + ": " + game.State);
                }
                game.Do("wait 1");
                if (game.Screen.Contains("AllLevelsClearPanel [Idle]"))
                {
                    // Every level so far was cleared in its step count, so the all-goals panel
                    // follows the all-levels one.
                    game.Do("click CloseAllLevelsClearButton", "wait 1", "click CloseAllGoalsAchieveButton");
                }
                game.Do(p == paths.Length - 1 ? "click NextButtonOnPopUI" : "click RestartButtonOnPopUI");
            }
        }
    }
}
