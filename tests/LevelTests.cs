/*
 * Checks the level list against the shipped file. Loading it yields the same lines, a read-only
 * copy loads too, and only the first of three levels is unlocked. Each level's seed, size and
 * start, finish and chest places must match the maze LoadLevel builds. A second test checks which
 * id a generated level gets.
 */
using System;
using System.IO;
using System.Linq;
using Core;
using Xunit;

namespace Core.Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Rebuilds a level-file line in field order: id, seed, numeric type, unlocked as 1 or 0,
        /// size, start, finish, chest. The shipped file must match this exactly.
        /// </summary>
        private static string Line(Level l)
        {
            return string.Join(";", l.Id, l.Seed, (int) l.Type, l.Unlocked ? 1 : 0, l.Size.X, l.Size.Y,
                l.LocationStart.X, l.LocationStart.Y, l.LocationFinish.X, l.LocationFinish.Y,
                l.LocationChest.X, l.LocationChest.Y);
        }

        [Fact]
        public void ShippedLevelListLoadsAndTellsTheTruth()
        {
            var game = Play.Session();
            var lines = File.ReadAllLines(Play.LevelFile);
            Assert.Equal(lines, game.GetAllLevels().Select(Line));
            // Emptying the list first means the next comparison can only pass if the read-only
            // copy was read.
            game.LoadLevelOverviewFromString("");
            var readOnly = Path.Combine(Path.GetTempPath(), "core-tests-levels-" + Environment.ProcessId + ".txt");
            File.Copy(Play.LevelFile, readOnly, true);
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);
            game.LoadLevelOverview(readOnly);
            File.Delete(readOnly);
            Assert.Equal(lines, game.GetAllLevels().Select(Line));
            Assert.Equal(new[] {true, false, false}, game.GetAllLevels().Select(l => l.Unlocked));

            foreach (var level in game.GetAllLevels().ToList())
            {
                game.LoadLevel(level.Id);
                Assert.Equal(level.Seed, game.GetSeed());
                Assert.Equal(level.Size.ToString(), game.GetSize().ToString());
                Assert.Equal(new[] {level.LocationStart, level.LocationFinish, level.LocationChest}.Select(v => v.ToString()),
                    new[] {TileType.Start, TileType.Finish, TileType.Chest}.Select(t => Play.Find(game, t).Location.ToString()));
            }
        }

        [Fact]
        public void GeneratedLevelsTakeTheLowestFreeIdOrTheirSeedsLevel()
        {
            var game = Play.Session();
            // Ids 0, 1 and 3 are taken, so 2 is the lowest free id for the level generated from
            // seed 55.
            game.LoadLevelOverviewFromString("0;5;0;1;10;10;0;0;9;9;1;1\n1;6;0;0;10;10;0;0;9;9;1;1\n3;7;0;0;10;10;0;0;9;9;1;1");
            var overview = LevelOverview.GetInstance();

            var level = overview.GenerateLevel(55, 1);
            Assert.Equal("2 10:10 Braid", level.Id + " " + level.Size + " " + level.Type);
            Assert.Same(level, overview.GenerateLevel(55, 3));
            Assert.Same(level, overview.GetLevel(2));
            overview.UnlockLevel(2);
            Assert.True(level.Unlocked);

            // Level 9 is not listed, so loading it adds a generated level. It takes id 4, the
            // lowest free after 0 to 3, and carries the game's current seed.
            game.LoadLevel(9);
            Assert.Equal(game.GetSeed(), overview.GetLevel(4).Seed);
        }
    }
}
