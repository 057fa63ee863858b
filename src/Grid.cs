/*
 * Holds the maze tiles made by MazeGenerator, caches the start, finish and chest tiles, and tracks
 * the head of the trail the player marks. Player input comes in through FlagNeighbour, which turns
 * a direction into the adjacent location and hands it to MarkTile. An accepted mark moves the
 * trail head and raises the neighbour, tile-changed, finish-marked and treasure-marked callbacks.
 * Movement comes in through SetPlayerLocation, which raises the reached-finish and
 * collected-treasure callbacks and turns collected treasure tiles into floor. Generate must run
 * first, and MarkTile reads the trail head that FlagNeighbour or InitializeLastCurrentTile sets to
 * the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    /// <summary>
    /// Snapshot of one tile sent to the tile-changed callback; Flag holds the TileFlag as an int.
    /// </summary>
    public class TileChangedInfo
    {
        public int Directions;
        public int Flag;
        public Vector2 Location;
    }

    public class Grid
    {
        #region Private Vars

        /// <summary>
        /// Column offsets per direction. Together with DirectionY, Up lowers Y, so from (3, 4) Up
        /// leads to (3, 3) and Left leads to (2, 4).
        /// </summary>
        private readonly Dictionary<Direction, int> DirectionX = new Dictionary<Direction, int>
        {
            {Direction.Left, -1}, {Direction.Right, 1},
            {Direction.Up, 0}, {Direction.Down, 0}
        };

        private readonly Dictionary<Direction, int> DirectionY = new Dictionary<Direction, int>
        {
            {Direction.Left, 0}, {Direction.Right, 0},
            {Direction.Up, -1}, {Direction.Down, 1}
        };

        private Tile chest;
        private Action<Vector2, TreasureType> collectedTreasure;
        private Action<Vector2, TreasureType> markedTreasure;
        private Tile finish;
        private int height;
        /// <summary>
        /// Head of the marked trail, the tile whose flag is Current. MarkTile accepts a player mark
        /// only on one of its neighbours and then moves the head there.
        /// </summary>
        private Tile lastCurrentTile;

        private Action<string> log;
        private Action<Vector2> neighbourFlagged;
        /// <summary>
        /// Last position from SetPlayerLocation; MarkTile unmarks a tile only when this position is
        /// on it.
        /// </summary>
        private Vector2f playerLocation;
        private Action markedFinish;
        private Action reachedFinish;

        private Tile start;
        private Action<TileChangedInfo> tileChanged;

        private Tile[,] tiles;
        /// <summary>
        /// A position within 0.002 of a tile on both axes counts as on it, so a player at (4.001,
        /// 2) is on tile (4, 2).
        /// </summary>
        private float tolerance = 0.002f;

        private int width;

        #endregion

        #region Properties

        public int Seed { get; private set; }

        public MazeType Type { get; private set; }

        public Vector2 Size
        {
            get { return new Vector2(width, height); }
        }

        #endregion

        #region Callbacks

        public void RegisterLogger(Action<string> log)
        {
            this.log = log;
        }

        public void RegisterNeighbourFlaggedCallback(Action<Vector2> callback)
        {
            neighbourFlagged = callback;
        }

        public void RegisterTileChangedCallback(Action<TileChangedInfo> callback)
        {
            tileChanged = callback;
        }

        public void RegisterCollectedTreasureCallback(Action<Vector2, TreasureType> callback)
        {
            collectedTreasure = callback;
        }

        public void RegisterMarkedTreasureCallback(Action<Vector2, TreasureType> callback)
        {
            markedTreasure = callback;
        }

        public void RegisterMarkedFinishCallback(Action callback)
        {
            markedFinish = callback;
        }

        public void RegisterReachedFinishCallback(Action callback)
        {
            reachedFinish = callback;
        }

        #endregion

        private void Log(object message)
        {
            log(message.ToString());
        }

        public IEnumerable<Tile> GetTiles()
        {
            // Builds a new list on each call, with x outer and y inner; it is empty before the
            // first Generate.
            var result = new List<Tile>();
            if (tiles != null)
            {
                for (var x = tiles.GetLowerBound(0); x <= tiles.GetUpperBound(0); x++)
                    for (var y = tiles.GetLowerBound(1); y <= tiles.GetUpperBound(1); y++)
                        result.Add(tiles[x, y]);
            }
            return result;
        }

        /// <summary>
        /// Start, finish and chest are cached from tile types after generation. A maze without a
        /// chest leaves GetChest null.
        /// </summary>
        public void Generate(Vector2 size, MazeType type, int seed, bool spawnTreasures = true)
        {
            // Tiles are indexed [x, y], with the width along X and the height along Y.
            height = size.Y;
            width = size.X;
            Type = type;
            var mg = new MazeGenerator();
            mg.RegisterLogger(Log);
            tiles = mg.GenerateGrid(size, type, seed, spawnTreasures);
            // Taken from the generator rather than from the argument.
            Seed = mg.Seed;
            chest = null;

            Tile t;
            for (var x = tiles.GetLowerBound(0); x <= tiles.GetUpperBound(0); x++)
                for (var y = tiles.GetLowerBound(1); y <= tiles.GetUpperBound(1); y++)
                {
                    t = tiles[x, y];
                    // If several tiles share one of these types, the last one scanned wins.
                    if (t.Type == TileType.Start)
                        start = t;
                    else if (t.Type == TileType.Finish)
                        finish = t;
                    else if (t.Type == TileType.Chest)
                        chest = t;
                }
        }

        /// <summary>
        /// Each of these setters turns the old special tile into floor and caches the new one.
        /// </summary>
        public void SetStart(Vector2 location)
        {
            // Needs a start already cached, so Generate must have run.
            GetStart().Type = TileType.Floor;
            (start = GetTile(location)).Type = TileType.Start;
        }

        public void SetFinish(Vector2 location)
        {
            GetFinish().Type = TileType.Floor;
            (finish = GetTile(location)).Type = TileType.Finish;
        }

        public void SetChest(Vector2 location)
        {
            // Needs an existing chest: with none cached, GetChest returns null and this line
            // throws.
            GetChest().Type = TileType.Floor;
            (chest = GetTile(location)).Type = TileType.Chest;
        }

        public Tile GetTile(int x, int y)
        {
            // No bounds check here; out-of-range coordinates throw IndexOutOfRangeException.
            return tiles[x, y];
        }

        public Tile GetTile(Vector2 location)
        {
            return GetTile(location.X, location.Y);
        }

        public Tile GetStart()
        {
            return start;
        }

        public Tile GetFinish()
        {
            return finish;
        }

        public Tile GetChest()
        {
            return chest;
        }

        public void MarkTile(Vector2 location, bool playerInput = true)
        {
            // Handles two cases. A player mark on a neighbour of the trail head extends the trail.
            // Any other call, including a player mark on a tile that is not adjacent, resets the
            // tile to Floor only when the player's last position is on it. Locations outside the
            // grid are ignored.
            if (!IsOutOfBounds(location))
            {
                var tile = GetTile(location);
                var changed = false;

                // Only a tile in the trail head's Neighbours list is accepted.
                if (playerInput && lastCurrentTile.Neighbours.Contains(tile))
                {
                    tile.Flag = TileFlag.Current;
                    // The old head is reported right away as Marked; the new head is reported at
                    // the end, unless it is the finish.
                    lastCurrentTile.Flag = TileFlag.Marked;
                    if (tileChanged != null)
                    {
                        tileChanged.Invoke(new TileChangedInfo
                        {
                            Directions = lastCurrentTile.Directions,
                            Flag = (int) lastCurrentTile.Flag,
                            Location = lastCurrentTile.Location
                        });
                    }

                    // Moved before neighbourFlagged runs, so the callback gets the new head's
                    // location.
                    lastCurrentTile = tile;
                    if (neighbourFlagged != null)
                        neighbourFlagged.Invoke(lastCurrentTile.Location);
                    // Locations are integers, so zero tolerance means exact equality.
                    if (SameLocation(location, finish.Location, 0f) && markedFinish != null)
                    {
                        Log("marked finish @ " + location);
                        markedFinish.Invoke();
                    }
                    else
                    {
                        // Every marked tile that is not the finish is reported.
                        changed = true;
                        CheckForTreasure(location);
                    }
                }
                else if (SameLocation(playerLocation, location, tolerance))
                {
                    tile.Flag = TileFlag.Floor;
                    changed = true;
                }

                if (changed && tileChanged != null)
                {
                    tileChanged.Invoke(new TileChangedInfo
                    {
                        Directions = tile.Directions,
                        Flag = (int) tile.Flag,
                        Location = tile.Location
                    });
                }
            }
        }

        /// <summary>
        /// Runs while marking. It reports the chest, or else the first coin found at the location,
        /// without changing any tile type. The coin search scans every tile on each call.
        /// </summary>
        private void CheckForTreasure(Vector2 location)
        {
            if (markedTreasure != null)
            {
                Tile t;
                if (chest != null && SameLocation(location, chest.Location, tolerance))
                {
                    markedTreasure.Invoke(chest.Location, TreasureType.Chest);
                }
                else if ((t = GetTiles()
                    .Where(t2 => t2.Type == TileType.Coin)
                    .FirstOrDefault(t2 => SameLocation(location, t2.Location, tolerance))) != null)
                {
                    Log("marked treasure @ " + location);
                    markedTreasure.Invoke(t.Location, TreasureType.Coin);
                }
            }
        }

        /// <summary>
        /// Runs on movement. A chest counts only while its tile is still a Chest, and a reported
        /// treasure tile is turned into Floor, so later position updates on that tile report
        /// nothing again.
        /// </summary>
        private void CheckForTreasure(Vector2f location)
        {
            Tile t;
            if (collectedTreasure != null)
            {
                if (chest != null && chest.Type == TileType.Chest &&
                    SameLocation(location, chest.Location, tolerance))
                {
                    t = chest;
                    collectedTreasure.Invoke(t.Location, TreasureType.Chest);
                }
                else if ((t = GetTiles()
                    .Where(t2 => t2.Type == TileType.Coin)
                    .FirstOrDefault(t2 => SameLocation(location, t2.Location, tolerance))) != null)
                {
                    collectedTreasure.Invoke(t.Location, TreasureType.Coin);
                }

                // t stays null when nothing matched.
                if (t != null)
                {
                    Log("collected treasure @ " + location);
                    t.Type = TileType.Floor;
                }
            }
        }

        private bool SameLocation(Vector2f one, Vector2 two, float tolerance)
        {
            return Math.Abs(one.X - two.X) <= tolerance && Math.Abs(one.Y - two.Y) <= tolerance;
        }

        private bool SameLocation(Vector2 one, Vector2 two, float tolerance)
        {
            return Math.Abs(two.X - one.X) <= tolerance && Math.Abs(two.Y - one.Y) <= tolerance;
        }

        private bool IsOutOfBounds(Vector2 location)
        {
            // Valid coordinates run from 0 to size minus 1, so on a 10 by 10 grid (9, 9) is inside
            // and (10, 3) is outside.
            return !(location.X >= 0 && location.Y >= 0 &&
                     location.X <= Size.X - 1 && location.Y <= Size.Y - 1);
        }

        public void FlagNeighbour(Direction direction, TileFlag flag)
        {
            // Falls back to the start tile when no trail head exists yet; a step off the grid
            // reaches MarkTile and is ignored there.
            if (lastCurrentTile == null)
                lastCurrentTile = start;
            var x = lastCurrentTile.Location.X + DirectionX[direction];
            var y = lastCurrentTile.Location.Y + DirectionY[direction];
            var location = new Vector2(x, y);
            MarkTile(location);
        }

        public void InitializeLastCurrentTile()
        {
            // Needs Generate first; the start tile becomes the trail head with flag Current.
            lastCurrentTile = start;
            lastCurrentTile.Flag = TileFlag.Current;
        }

        public void SetPlayerLocation(Vector2f location)
        {
            playerLocation = location;
            // The finish check runs on every call, so reachedFinish fires on each update while the
            // player stays within tolerance of the finish; treasure is checked afterwards.
            if (SameLocation(location, finish.Location, tolerance) && reachedFinish != null)
            {
                Log("reached finish @ " + location);
                reachedFinish.Invoke();
            }
            CheckForTreasure(location);
        }
    }
}
