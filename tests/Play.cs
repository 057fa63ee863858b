using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core;
using Xunit;

// Game, LevelOverview and Stats are process-wide singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    /// <summary>
    /// Joins Game the way the view does: a session, the shortest route and a walk along it.
    /// </summary>
    internal static class Play
    {
        /// <summary>
        /// Stats keeps the first save path it gets, so every test shares this file.
        /// </summary>
        public static readonly string StatsPath =
            Path.Combine(Path.GetTempPath(), "core-tests-" + Environment.ProcessId + ".txt");

        public static readonly string LevelFile = Path.Combine(AppContext.BaseDirectory, "levels.txt");

        public static readonly List<string> Log = new List<string>();

        /// <summary>
        /// The shipped level list, a stats file holding the given text, then Initialize.
        /// </summary>
        public static Game Session(string stats = "0\n\n", GameMode mode = GameMode.Single)
        {
            var game = Game.GetInstance();
            Log.Clear();
            game.RegisterLogger(Log.Add);
            game.LoadLevelOverviewFromString(File.ReadAllText(LevelFile));
            File.WriteAllText(StatsPath, stats);
            game.Initialize(StatsPath, mode);
            return game;
        }

        public static Tile Find(Game game, TileType type)
        {
            return game.GetTiles().Single(t => t.Type == type);
        }

        /// <summary>
        /// Breadth-first over the neighbour links: each tile reached from the start, with the tile
        /// it was reached from.
        /// </summary>
        public static Dictionary<Tile, Tile> Reach(Game game)
        {
            var start = Find(game, TileType.Start);
            var parents = new Dictionary<Tile, Tile> {{start, null}};
            var queue = new Queue<Tile>(new[] {start});
            while (queue.Count > 0)
            {
                var tile = queue.Dequeue();
                foreach (var next in tile.Neighbours.Where(n => n != null && !parents.ContainsKey(n)))
                {
                    parents[next] = tile;
                    queue.Enqueue(next);
                }
            }
            return parents;
        }

        /// <summary>
        /// The tiles of the shortest route to the given tile (the finish by default), the start left
        /// out.
        /// </summary>
        public static List<Tile> Route(Game game, TileType to = TileType.Finish)
        {
            var parents = Reach(game);
            var route = new List<Tile>();
            for (var tile = Find(game, to); parents[tile] != null; tile = parents[tile])
                route.Insert(0, tile);
            return route;
        }

        public static Direction Step(Tile from, Tile to)
        {
            return (Direction) (1 << Array.IndexOf(from.Neighbours, to));
        }

        /// <summary>
        /// Start, the route marked tile by tile, then the player moved until the run stops. Before
        /// each step the walls and the border of the head are tried: they must mark nothing.
        /// </summary>
        public static void Walk(Game game, IEnumerable<Tile> route)
        {
            game.Start();
            var head = Find(game, TileType.Start);
            foreach (var tile in route)
            {
                for (var i = 0; i < 4; i++)
                    if (head.Neighbours[i] == null)
                        game.FlagNeighbour((Direction) (1 << i), TileFlag.Marked);
                game.FlagNeighbour(Step(head, tile), TileFlag.Marked);
                head = tile;
            }
            for (var tick = 0; game.Running && tick < 100000; tick++)
                game.MoveToNextWaypoint();
        }

        /// <summary>
        /// The scores in the stats file, each split into its nine fields.
        /// </summary>
        public static List<string[]> Scores()
        {
            return File.ReadAllText(StatsPath).Split('\n')[2].Split(':').Select(s => s.Split(';')).ToList();
        }
    }
}
