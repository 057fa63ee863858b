/*
 * Keeps one shared list of levels, filled from semicolon-separated lines read from a file or a
 * string, and creates new random levels on request. GenerateLevel either returns a stored level
 * with a matching seed or adds a new one with the smallest free id and an unused seed. The logger
 * must be registered before loading, because Log calls it directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Core
{
    public class LevelOverview
    {
        private static LevelOverview instance;
        private List<Level> Levels;
        private Action<string> log;

        private LevelOverview()
        {
            Levels = new List<Level>();
        }

        private void Log(object message)
        {
            log(message.ToString());
        }

        public void RegisterLogger(Action<string> logger)
        {
            log = logger;
        }

        public static LevelOverview GetInstance()
        {
            return instance ?? (instance = new LevelOverview());
        }

        public Level GetLevel(int id)
        {
            // Null when no level has the id.
            return Levels.FirstOrDefault(l => l.Id == id);
        }

        public IEnumerable<Level> GetAllLevels()
        {
            // Returns the live list itself, not a copy.
            return Levels;
        }

        public void LoadData(string path)
        {
            // Adds to the levels already held instead of replacing them.
            Log("loading levelOverview from file");
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var sr = new StreamReader(fs))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    AddLevelFromString(line);
                }
            }
        }

        private void AddLevelFromString(string line)
        {
            // Expects twelve fields in this order: id, seed, maze type, unlocked, size X and Y,
            // start X and Y, finish X and Y, chest X and Y, for example
            // 2;77;1;1;10;10;0;0;9;9;4;5. Unlocked is true only for 1, empty lines are skipped,
            // extra fields are ignored, and too few fields throw IndexOutOfRangeException.
            if (!string.IsNullOrEmpty(line))
            {
                var parts = line.Split(';');
                int i = 0;
                var level = new Level
                {
                    Id = int.Parse(parts[i++]),
                    Seed = int.Parse(parts[i++]),
                    Type = (MazeType) int.Parse(parts[i++]),
                    Unlocked = int.Parse(parts[i++]) == 1
                };
                int x = int.Parse(parts[i++]);
                int y = int.Parse(parts[i++]);
                level.Size = new Vector2(x, y);
                x = int.Parse(parts[i++]);
                y = int.Parse(parts[i++]);
                level.LocationStart = new Vector2(x, y);
                x = int.Parse(parts[i++]);
                y = int.Parse(parts[i++]);
                level.LocationFinish = new Vector2(x, y);
                x = int.Parse(parts[i++]);
                y = int.Parse(parts[i]);
                level.LocationChest = new Vector2(x, y);
                AddLevel(level);
            }
        }

        public void LoadDataFromString(string data)
        {
            Log("loading levelOverview data from string");
            // Replaces the list before parsing, unlike LoadData.
            Levels = new List<Level>();
            var lines = data.Split('\n');
            foreach (var line in lines)
            {
                AddLevelFromString(line);
            }
        }

        public void AddLevel(Level level)
        {
            Levels.Add(level);
        }

        public Level GenerateLevel(int seed = 0, int type = -1)
        {
            // A nonzero seed already in the list returns that level unchanged, whatever type is
            // asked for.
            if (seed != 0)
            {
                var existing = Levels.FirstOrDefault(lvl => lvl.Seed == seed);
                if (existing != null)
                    return existing;
            }
            Level level = new Level();
            var id = 0;
            while (Levels.Any(l => l.Id == id)) id++;
            level.Id = id;
            level.Size = new Vector2(10, 10);
            var r = new Random();
            if (seed == 0)
            {
                // Seed 0 is replaced by random seeds until one is found that no stored level uses.
                seed = r.Next(int.MaxValue);
                while (Levels.Any(l => l.Seed == seed))
                    seed = r.Next(int.MaxValue);
            }
            if (type == -1)
                type = r.Next(3);
            level.Seed = seed;
            level.Type = (MazeType) type;
            Levels.Add(level);
            return level;
        }

        public void UnlockLevel(int id)
        {
            // An id the list does not hold unlocks nothing.
            var level = Levels.FirstOrDefault(l => l.Id == id);
            if (level != null)
                level.Unlocked = true;
        }
    }

    /// <summary>
    /// Plain level data; Game builds mazes from Size, Type and Seed only.
    /// </summary>
    public class Level
    {
        public Vector2 LocationChest;
        public Vector2 LocationFinish;
        public Vector2 LocationStart;
        public bool Unlocked;
        public int Seed;
        public Vector2 Size;
        public MazeType Type;
        public int Id { get; set; }
    }
}
