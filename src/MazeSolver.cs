/*
 * Finds shortest routes through the grid by breadth-first search over each tile's Neighbours list,
 * storing the way back in each tile's Parent field. Solve either searches from start to finish or
 * chains start to chest and chest to finish, and it returns the steps of both segments joined
 * together.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    internal class MazeSolver
    {
        private Action<string> log;

        private IEnumerable<Tile> tiles;

        public void RegisterLogger(Action<string> log)
        {
            this.log = log;
        }

        private void Log(object message)
        {
            log(message.ToString());
        }

        /// <summary>
        /// Each segment lists locations from its target back to the tile after its start, so the
        /// count is the number of moves: start (0, 0) to finish (0, 2) via (0, 1) gives (0, 2), (0,
        /// 1).
        /// </summary>
        public IEnumerable<Vector2> Solve(Grid grid, bool withChest = false)
        {
            tiles = grid.GetTiles();
            var start = grid.GetStart();
            // A null Parent marks where backtracking stops.
            start.Parent = null;
            var path = new List<Vector2>();
            if (withChest)
            {
                // AddRange enumerates the lazy first segment fully before the chest's Parent is
                // cleared; clearing it first would end that segment's backtrack at once.
                path.AddRange(CalcPath(start, grid.GetChest()));
                start = grid.GetChest();
                start.Parent = null;
                path.AddRange(CalcPath(start, grid.GetFinish()));
            }
            else
            {
                path.AddRange(CalcPath(start, grid.GetFinish()));
            }
            return path;
        }

        private IEnumerable<Vector2> CalcPath(Tile current, Tile target)
        {
            // Used as a FIFO queue, so tiles are examined in order of distance and each
            // first-found Parent lies on a shortest route.
            var notExaminedNeighbours = new List<Tile>();
            var examinedTiles = new List<Tile>();
            while (current != target)
            {
                foreach (var neighbour in current.Neighbours)
                {
                    if(neighbour == null)
                        continue;

                    if (!examinedTiles.Contains(neighbour) &&
                        !notExaminedNeighbours.Contains(neighbour))
                    {
                            neighbour.Parent = current;
                            notExaminedNeighbours.Add(neighbour);
                    }
                }
                examinedTiles.Add(current);
                if(notExaminedNeighbours.Count > 0)
                {
                    current = notExaminedNeighbours[0];
                    notExaminedNeighbours.RemoveAt(0);
                    continue;
                }
                // The queue ran empty before the target was found.
                break;
            }
            while (current.Parent != null)
            {
                yield return current.Location;
                current = current.Parent;
            }
        }
    }
}
