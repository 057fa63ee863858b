/*
 * Plays level 0 through Game with the Play helpers and checks how a run ends. The shortest route
 * reaches the finish, reports its treasure and saves a score. A route cut after three tiles makes
 * the player die with a failed score. Stepping back and forth over the chest collects it once, and
 * an Endless run has no treasure tiles yet still finishes.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Xunit;

namespace Core.Tests
{
    public class RunTests
    {
        [Fact]
        public void ShortestRouteReachesTheFinishAndSavesTheScore()
        {
            var game = Play.Session();
            var collected = new List<string>();
            game.RegisterCollectedTreasureCallback((location, type) => collected.Add(type + " @ " + location));
            game.LoadLevel(0);
            var route = Play.Route(game);
            // The expected treasure is the coin and chest tiles on the route, in route order and
            // in the callback's "type @ location" form.
            var treasure = route.Where(t => t.Type == TileType.Coin || t.Type == TileType.Chest)
                .Select(t => (t.Type == TileType.Coin ? TreasureType.Coin : TreasureType.Chest) + " @ " + t.Location)
                .ToList();
            // Level 0's route must pass a coin, or the collection check would prove nothing.
            Assert.Contains(treasure, t => t.StartsWith("Coin"));

            Play.Walk(game, route);

            Assert.True(game.Finished);
            var finish = Play.Find(game, TileType.Finish).Location;
            Assert.Contains(Play.Log, l => l.StartsWith("reached finish"));
            Assert.Equal(finish.ToString(), game.GetPlayerTargetLocation().ToString());
            Assert.Equal(treasure, collected);
            // The marks behind the player are cleared; the finish keeps its own.
            Assert.Equal(new[] {finish}, game.GetTiles().Where(t => t.Flag != TileFlag.Floor).Select(t => t.Location));
            // Exactly one score is saved. For a route of 12 tiles, the found route would read 13
            // and the shortest 12.
            var score = Assert.Single(Play.Scores());
            var coins = treasure.Count(t => t.StartsWith("Coin"));
            // The found route is the player's planned path, which holds the start as well.
            // Level, coins, of all coins, found route, shortest route, failed.
            Assert.Equal(new[] {"0", coins.ToString(), "7", (route.Count + 1).ToString(), route.Count.ToString(), "0"},
                new[] {score[0], score[2], score[3], score[4], score[5], score[8]});
            // Finishing level 0 unlocks level 1.
            Assert.True(game.GetAllLevels().Single(l => l.Id == 1).Unlocked);
        }

        [Fact]
        public void PlayerWhoRunsOutOfRouteDiesAndTheFailedScoreIsSaved()
        {
            var game = Play.Session();
            // A speed that does not divide one cell must still land on every waypoint.
            game.SetPlayerMovementSpeed(0.3f);
            game.LoadLevel(0);
            // Only three route tiles are marked, so the player stops short of the finish and dies.
            Play.Walk(game, Play.Route(game).Take(3));

            Assert.Contains("player died", Play.Log);
            Assert.False(game.Running);
            var score = Assert.Single(Play.Scores());
            // The found route is the three marked tiles plus the start, giving 4; field 8 set to 1
            // records the failure.
            Assert.Equal("4", score[4]);
            Assert.Equal("1", score[8]);
        }

        [Fact]
        public void WalkingOverTheChestAgainCollectsItOnce()
        {
            var game = Play.Session();
            var chests = 0;
            game.RegisterCollectedTreasureCallback((location, type) => chests += type == TreasureType.Chest ? 1 : 0);
            game.LoadLevel(0);
            // Appending the second-to-last tile twice turns the end of the route from P, C into P,
            // C, P, C. The walk then crosses the chest twice and never reaches the finish.
            var route = Play.Route(game, TileType.Chest);
            route.Add(route[route.Count - 2]);
            route.Add(route[route.Count - 2]);

            Play.Walk(game, route);

            Assert.Contains("player died", Play.Log);
            Assert.Equal(1, chests);
        }

        [Fact]
        public void EndlessRunHasNoTreasureAndStillFinishes()
        {
            var game = Play.Session(mode: GameMode.Endless);
            var collected = 0;
            game.RegisterCollectedTreasureCallback((location, type) => collected++);
            game.LoadLevel(0);
            Assert.DoesNotContain(game.GetTiles(), t => t.Type == TileType.Chest || t.Type == TileType.Coin);

            Play.Walk(game, Play.Route(game));

            Assert.Contains(Play.Log, l => l.StartsWith("reached finish"));
            Assert.Equal(0, collected);
            var score = Assert.Single(Play.Scores());
            // Chest found, coins and total coins are all zero in Endless mode.
            Assert.Equal(new[] {"0", "0", "0"}, new[] {score[1], score[2], score[3]});
        }
    }
}
