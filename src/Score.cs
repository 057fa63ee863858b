/*
 * Records one attempt at a level. Start sets the reference path lengths and coin count and starts
 * a stopwatch, FoundTreasure counts coins and the chest, and Stop records the elapsed milliseconds
 * and the path length, then awards stars. A score converts to and from a nine-field semicolon
 * line.
 */
using System.Diagnostics;

namespace Core
{
    public class Score
    {
        private bool failed;
        private bool foundChest = false;
        private int foundCoins = 0;
        private int foundPathLength = 0;
        public int levelId;
        private int maxCoins;
        private int shortestPathLength;
        private int shortestPathWithChestLength = 0;
        private int stars = 0;
        private Stopwatch stopwatch;
        private float time;
        private int totalScore = 0;

        public Score(int levelId)
        {
            this.levelId = levelId;
        }

        public Score(string score)
        {
            ImportScoreFromString(score);
        }

        public int GetCoins
        {
            get { return foundCoins; }
        }

        public void Start(int shortestPath, int shortestPathWithChest, int maxCoins)
        {
            // Must come before Stop, which reads the stopwatch created here; found treasure is
            // reset.
            stopwatch = new Stopwatch();
            stopwatch.Start();
            shortestPathLength = shortestPath;
            shortestPathWithChestLength = shortestPathWithChest;
            this.maxCoins = maxCoins;
            foundChest = false;
            foundCoins = 0;
        }

        public void Stop(int foundPath, bool failed = false)
        {
            time = stopwatch.ElapsedMilliseconds;
            foundPathLength = foundPath;
            this.failed = failed;
            CalcScore();
        }

        private void CalcScore()
        {
            totalScore = 0;
            if (!failed)
            {
                // Path length as a percentage of the shortest one: 40 against 36 gives about 111
                // and earns a star, while 45 gives 125 and does not. Finding the chest earns
                // another star, and a failed attempt gets none.
                var distanceMultiplier = foundPathLength / (float) shortestPathLength * 100f;
                if (foundChest) stars++;
                if (distanceMultiplier <= 115) stars++;
            }
        }

        public void FoundTreasure(TreasureType type)
        {
            switch (type)
            {
                case TreasureType.Chest:
                    foundChest = true;
                    break;
                case TreasureType.Coin:
                    foundCoins++;
                    break;
            }
        }

        private void ImportScoreFromString(string data)
        {
            // The field order matches GetDataAsString: level id, chest (1 or 0), coins, max coins,
            // found path, shortest path, shortest path with chest, time, failed (1 or 0). Stars
            // are not stored.
            var tmp = data.Split(';');
            levelId = int.Parse(tmp[0]);
            foundChest = int.Parse(tmp[1]) == 1;
            foundCoins = int.Parse(tmp[2]);
            maxCoins = int.Parse(tmp[3]);
            foundPathLength = int.Parse(tmp[4]);
            shortestPathLength = int.Parse(tmp[5]);
            shortestPathWithChestLength = int.Parse(tmp[6]);
            time = int.Parse(tmp[7]);
            failed = int.Parse(tmp[8]) == 1;
        }

        public string GetDataAsString()
        {
            return string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8}",
                levelId, foundChest ? 1 : 0, foundCoins, maxCoins,
                foundPathLength, shortestPathLength, shortestPathWithChestLength,
                time, failed ? 1 : 0);
        }
    }
}
