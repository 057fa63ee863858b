/*
 * Checks the stats file round trip. Initialize reads the first number, the colon list and the
 * scores, and SaveStats writes them back with the new score appended. Each run in one process
 * appends only its own score.
 */
using System.IO;
using System.Linq;
using Core;
using Xunit;

namespace Core.Tests
{
    public class StatsTests
    {
        private const string Saved = "0;1;2;7;20;18;25;1000;0";

        [Fact]
        public void InitializeReadsTheStatsFileAndSaveStatsWritesIt()
        {
            var game = Play.Session("12\n3;1:4;0\n" + Saved);
            Assert.True(game.GetAllLevels().Single(l => l.Id == 1).Unlocked);

            game.SaveStats(Play.StatsPath);

            // The example score brings three coins and records level 0, chest found, 3 of 10 coins.
            var lines = File.ReadAllText(Play.StatsPath).Split('\n');
            // 12 from the file plus the three coins gives 15.
            Assert.Equal("15", lines[0]);
            Assert.Equal("3;1:4;0", lines[1]);
            Assert.StartsWith(Saved + ":0;1;3;10;55;36;50;", lines[2]);
            Assert.Equal(Saved, new Score(Saved).GetDataAsString());
        }

        [Fact]
        public void ScoresOfTheLastLevelAreReadAndSaved()
        {
            var game = Play.Session("0\n\n2;0;0;3;20;18;25;1000;0");
            game.LoadLevel(2);
            Play.Walk(game, Play.Route(game));

            // The stored level 2 score survives, and the finished run adds a second one; neither
            // is failed.
            Assert.Equal(new[] {"2;0", "2;0"}, Play.Scores().Select(s => s[0] + ";" + s[8]));
        }

        [Fact]
        public void EachRunInOneProcessSavesOnlyItsOwnScore()
        {
            var game = Play.Session();
            game.LoadLevel(0);
            Play.Walk(game, Play.Route(game));
            // Re-initializing from the file between runs means the second save adds only the level
            // 1 score.
            game.Initialize(Play.StatsPath, GameMode.Single);
            game.LoadLevel(1);
            Play.Walk(game, Play.Route(game));

            Assert.Equal(new[] {"0", "1"}, Play.Scores().Select(s => s[0]));
        }
    }
}
