/*
 * Drives the game singleton through one run in a fixed order. It hooks the logger, loads the level
 * list from beside the executable, initializes stats with the chosen mode, hooks the treasure
 * callback, then loads the level numbered by args[0]. It draws that maze, starts the run, marks
 * one neighbour per letter of args[1], and moves the player until the game stops running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core;

namespace Example
{
    /// <summary>
    /// Does the part of the game engine's view and no more: plays one run of LEVEL with the route
    /// MOVES (letters L, R, U, D) in MODE, printing the maze, the game's log and the stats file.
    /// </summary>
    public static class Program
    {
        #region Private Vars

        /// <summary>
        /// Letters are case-sensitive; any letter outside L, R, U and D throws at the lookup in the
        /// marking loop.
        /// </summary>
        private static readonly Dictionary<char, Direction> Moves = new Dictionary<char, Direction>
        {
            {'L', Direction.Left}, {'R', Direction.Right},
            {'U', Direction.Up}, {'D', Direction.Down}
        };

        /// <summary>
        /// Each mark is two characters, so a cell plus its left wall is three wide, matching the
        /// "+--" wall pieces; a tile type missing here throws.
        /// </summary>
        private static readonly Dictionary<TileType, string> Marks = new Dictionary<TileType, string>
        {
            {TileType.Floor, "  "}, {TileType.Start, "S "}, {TileType.Finish, "F "},
            {TileType.Chest, "C "}, {TileType.Coin, "$ "}
        };

        #endregion

        #region Public Methods

        public static void Main(string[] args)
        {
            var game = Game.GetInstance();
            game.RegisterLogger(Console.WriteLine);
            game.LoadLevelOverview(Path.Combine(AppContext.BaseDirectory, "levels.txt"));
            // args[2] must name a GameMode member or Enum.Parse throws; without it the run is
            // Single.
            var mode = args.Length > 2 ? (GameMode) Enum.Parse(typeof(GameMode), args[2]) : GameMode.Single;
            game.Initialize("stats.txt", mode);
            game.RegisterCollectedTreasureCallback((location, type) =>
                Console.WriteLine("collected " + type + " @ " + location));
            game.LoadLevel(int.Parse(args[0]));

            var size = game.GetSize();
            Console.WriteLine(game.GetType() + " seed " + game.GetSeed() + " size " + size.X + "x" + size.Y);
            // Each row prints its top walls, then its cells with their left walls, and an open
            // passage bit leaves a gap. A Start tile open upward and walled on the left gives "+
            // " over "|S ".
            for (var y = 0; y < size.Y; y++)
            {
                var walls = "";
                var floor = "";
                for (var x = 0; x < size.X; x++)
                {
                    var tile = game.GetTile(x, y);
                    walls += (tile.Directions & (int) Direction.Up) == 0 ? "+--" : "+  ";
                    floor += ((tile.Directions & (int) Direction.Left) == 0 ? "|" : " ") + Marks[tile.Type];
                }
                Console.WriteLine(walls + "+");
                Console.WriteLine(floor + "|");
            }
            Console.WriteLine(string.Concat(Enumerable.Repeat("+--", size.X)) + "+");

            game.Start();
            foreach (var move in args[1])
                game.FlagNeighbour(Moves[move], TileFlag.Marked);
            while (game.Running)
                game.MoveToNextWaypoint();

            foreach (var level in game.GetAllLevels())
                Console.WriteLine("level " + level.Id + " " + level.Type + (level.Unlocked ? " unlocked" : " locked"));
            Console.WriteLine(File.ReadAllText("stats.txt"));
        }

        #endregion
    }
}
