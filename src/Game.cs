/*
 * Coordinates one maze game as a single shared object. Initialize builds the player and grid and
 * wires the grid's events back into private handlers. Generate picks or creates a level and builds
 * the maze, and Start places the player, measures shortest routes and starts a Score. During play,
 * FlagNeighbour marks tiles through the grid, whose neighbour callback adds each marked tile as a
 * player waypoint, and MoveToNextWaypoint moves the player and feeds its position back to the
 * grid. Initialize must come before everything else, and Generate before Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    public class Game
    {
        #region Fields

        /// <summary>
        /// Created on the first GetInstance call and returned by every later one.
        /// </summary>
        private static Game instance;
        /// <summary>
        /// Outside handler for collected treasure; grid events reach it through CollectedTreasure.
        /// </summary>
        private Action<Vector2, TreasureType> collectedTreasure;
        private Grid grid;
        /// <summary>
        /// Set by Initialize; until then Start only logs, and the Generate and LoadLevel methods do
        /// nothing.
        /// </summary>
        private bool initialized;
        private LevelOverview levelOverview;
        private Action<string> log;
        /// <summary>
        /// Set by the first MarkedFinish and cleared only by Initialize, so a later finish marking
        /// adds no second score.
        /// </summary>
        private bool markedFinish;
        private GameMode mode;
        private Action newMazeGenerated;
        /// <summary>
        /// True after Initialize and after each maze generation until Start, so Running reports
        /// true before play begins even though running is still false.
        /// </summary>
        private bool notStarted;
        private Player player;
        /// <summary>
        /// True from Start until the player dies or reaches the finish; MoveToNextWaypoint and
        /// FlagNeighbour do nothing while it is false.
        /// </summary>
        private bool running;
        private Score score;
        private Stats stats;

        #endregion

        #region Constructor

        private Game()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads player, so Initialize must have run.
        /// </summary>
        public bool Finished => markedFinish || player.IsDead;
        public bool Running => running || notStarted;

        #endregion

        #region Public Methods

        public static Game GetInstance()
        {
            return instance ?? (instance = new Game());
        }

        public IEnumerable<Tile> GetTiles()
        {
            return grid.GetTiles();
        }

        public Tile GetTile(Vector2 location)
        {
            return GetTile(location.X, location.Y);
        }

        public Tile GetTile(int x, int y)
        {
            return grid.GetTile(x, y);
        }

        public Vector2 GetSize()
        {
            return grid.Size;
        }

        public MazeType GetType()
        {
            return grid.Type;
        }

        public Vector2f GetPlayerLocation()
        {
            return player.Location;
        }

        public Vector2 GetPlayerTargetLocation()
        {
            return player.TargetLocation;
        }

        public int GetSeed()
        {
            return grid.Seed;
        }

        public void Start()
        {
            if (initialized)
            {
                // The player goes to the start tile before the grid gets its location, and the
                // start tile becomes the trail's current tile, so the first FlagNeighbour steps
                // from it.
                player.Location = new Vector2f(grid.GetStart().Location);
                grid.InitializeLastCurrentTile();
                grid.SetPlayerLocation(player.Location);
                // Resets the waypoint index and adds the start as a waypoint before the first
                // target is set.
                player.Waypoint = 0;
                player.AddWaypoint(grid.GetStart().Location);
                player.SetFirstTargetLocation();
                var ms = new MazeSolver();
                ms.RegisterLogger(Log);
                // Counts moves, not tiles: the solver leaves the start tile out, so a start and
                // finish two moves apart give 2.
                var shortestPath = new List<Vector2>(ms.Solve(grid));
                // The chest route is start to chest plus chest to finish, so it is never shorter
                // than the direct route. Without a chest it is the direct route.
                var shortestPathWithChest = new List<Vector2>(ms.Solve(grid, grid.GetChest() != null));
                // Coins still on the board when play starts set the score's maximum.
                var treasure = grid.GetTiles().Count(t => t.Type == TileType.Coin);
                // The level id comes from stats.CurrentLevel, which the Generate methods set.
                score = new Score(stats.CurrentLevel.Id);
                score.Start(shortestPath.Count, shortestPathWithChest.Count, treasure);
                running = true;
                notStarted = false;
            }
            else
            {
                Log("game not initialized");
            }
        }

        public void SaveStats(string path)
        {
            var sc = new Score(0);
            sc.Start(36, 50, 10);
            sc.FoundTreasure(TreasureType.Coin);
            sc.FoundTreasure(TreasureType.Coin);
            sc.FoundTreasure(TreasureType.Chest);
            sc.FoundTreasure(TreasureType.Coin);
            sc.Stop(55);
            stats.AddScore(sc);
            stats.SaveAllData();
        }

        public void LoadLevelOverview(string path)
        {
            // LoadData adds lines to whatever levels the shared overview already holds, while
            // LoadLevelOverviewFromString replaces them.
            levelOverview = LevelOverview.GetInstance();
            levelOverview.RegisterLogger(Log);
            levelOverview.LoadData(path);
        }

        public void LoadLevelOverviewFromString(string data)
        {
            levelOverview = LevelOverview.GetInstance();
            levelOverview.RegisterLogger(Log);
            levelOverview.LoadDataFromString(data);
        }

        public IEnumerable<Level> GetAllLevels()
        {
            return levelOverview.GetAllLevels();
        }

        public void Initialize(string saveGamePath, GameMode mode, float playerMovementSpeed = 0.1F)
        {
            // Each call builds a new player and grid, so handlers given earlier through
            // RegisterTileChangedCallback or RegisterCollectedTreasureCallback are lost and must
            // be registered again afterwards.
            player = new Player
            {
                Location = new Vector2f(),
                MovementSpeed = playerMovementSpeed,
                Path = new List<Vector2>()
            };
            player.RegisterLogger(Log);
            // The player reports each reached waypoint, which may clear that tile's mark on the
            // grid.
            player.RegisterReachedWaypointCallback(ReachedWaypoint);
            grid = new Grid();
            grid.RegisterLogger(Log);
            grid.RegisterMarkedFinishCallback(MarkedFinish);
            grid.RegisterReachedFinishCallback(ReachedFinish);
            grid.RegisterMarkedTreasureCallback(MarkedTreasure);
            stats = Stats.GetInstance(saveGamePath);
            stats.RegisterLogger(Log);
            stats.LoadAllData();
            markedFinish = false;
            this.mode = mode;
            initialized = true;
            notStarted = true;
        }

        public void SetPlayerMovementSpeed(float speed)
        {
            player.MovementSpeed = speed;
        }

        public void RegisterLogger(Action<string> log)
        {
            this.log = log;
        }

        public void RegisterTileChangedCallback(Action<TileChangedInfo> tci)
        {
            grid.RegisterTileChangedCallback(tci);
        }

        public void RegisterNewMazeGeneratedCallback(Action newMazeGenerated)
        {
            this.newMazeGenerated = newMazeGenerated;
        }

        public void RegisterCollectedTreasureCallback(Action<Vector2, TreasureType> callback)
        {
            collectedTreasure = callback;
            // The grid gets the private forwarder, which is registered together with the handler
            // it calls, so the forwarder never runs without one.
            grid.RegisterCollectedTreasureCallback(CollectedTreasure);
        }

        private void Generate(Vector2 size, MazeType type, int seed = 0)
        {
            // Registered again on each generation; every accepted mark adds the newly marked tile
            // as a player waypoint.
            grid.RegisterNeighbourFlaggedCallback(AddWaypoint);
            // Treasure is spawned in every mode except Endless.
            grid.Generate(size, type, seed, mode != GameMode.Endless);
            newMazeGenerated?.Invoke();
            notStarted = true;
        }

        public void Generate(Level level = null)
        {
            if (initialized)
            {
                // With no level given, the overview creates a random one and adds it to its list.
                if (level == null)
                    level = levelOverview.GenerateLevel();
                // Remembered so Start can tag the Score with this level's id.
                stats.CurrentLevel = level;
                Generate(level.Size, level.Type, level.Seed);
            }
        }

        public void Generate(int seed = 0, MazeType type = MazeType.HuntAndKill)
        {
            if (initialized)
            {
                // A nonzero seed that matches a stored level returns that level and ignores the
                // type; seed 0 asks for a random unused seed.
                var level = levelOverview.GenerateLevel(seed, (int) type);
                Generate(level);
            }
        }

        public void LoadLevel(int id)
        {
            if (initialized)
            {
                // An unknown id gives null here, so Generate falls back to creating a random
                // level.
                var level = levelOverview.GetLevel(id);
                Generate(level);
            }
        }

        public void MoveToNextWaypoint()
        {
            if (running)
            {
                // Acts only when MoveTowardsNextWaypoint returns true. A dead player ends the
                // round with a failed score that is saved at once. Otherwise the new position goes
                // to the grid, which can end the round at the finish and report treasure on that
                // tile.
                if (player.MoveTowardsNextWaypoint())
                {
                    if (player.IsDead)
                    {
                        Log("player died");
                        score.Stop(player.Path.Count, player.IsDead);
                        stats.AddScore(score);
                        stats.SaveAllData();
                        running = false;
                    }
                    else
                    {
                        grid.SetPlayerLocation(player.Location);
                    }
                }
            }
        }

        /// <summary>
        /// Scoring happens when the finish is first marked, not when it is reached. The path length
        /// is the player's planned path at that moment.
        /// </summary>
        private void MarkedFinish()
        {
            if (markedFinish)
                return;
            markedFinish = true;
            score.Stop(player.Path.Count, player.IsDead);
            stats.AddScore(score);
            stats.SaveAllData();
        }

        private void ReachedFinish()
        {
            // Raised by the grid whenever the player's position is within tolerance of the finish;
            // after it, movement and flagging stop.
            running = false;
        }

        private void ReachedWaypoint(Vector2 location, bool remainingPathContainsLocation)
        {
            // A tile the player leaves for good is unmarked; MarkTile with playerInput false
            // resets its flag to Floor only if the player's last reported position is on that
            // tile.
            if (!remainingPathContainsLocation)
                grid.MarkTile(location, false);
        }

        private void AddWaypoint(Vector2 location)
        {
            // Called by the grid with each tile newly marked as current, so the player's path
            // grows one tile per accepted mark.
            player.AddWaypoint(location);
        }

        public void FlagNeighbour(Direction direction, TileFlag flag)
        {
            if (running)
                grid.FlagNeighbour(direction, flag);
        }

        private void MarkedTreasure(Vector2 location, TreasureType type)
        {
            // Coins and the chest count toward the score when marked, not when the player later
            // collects them.
            score.FoundTreasure(type);
        }

        private void CollectedTreasure(Vector2 location, TreasureType type)
        {
            collectedTreasure.Invoke(location, type);
        }

        private void Log(object message)
        {
            // The logger is called with no null check, so logging before RegisterLogger throws a
            // NullReferenceException; a null message is logged as the text null.
            if (message != null)
                log(message.ToString());
            else
                log("null");
        }

        private bool SameLocation(Vector2f one, Vector2 two, float tolerance)
        {
            return Math.Abs(one.X - two.X) <= tolerance && Math.Abs(one.Y - two.Y) <= tolerance;
        }

        #endregion
    }
}
