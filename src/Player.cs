/*
 * Moves a player along a list of waypoints, one step per call to MoveTowardsNextWaypoint. Each
 * call checks whether the location is within a small tolerance of the current waypoint. If it is,
 * the registered callback is told the waypoint and whether that point recurs later in the path,
 * and the index advances. Reaching past the last waypoint sets IsDead. Path and the callback must
 * be set before stepping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    internal class Player
    {
        /// <summary>
        /// Allowed difference per axis when deciding that a waypoint is reached.
        /// </summary>
        private const float tolerance = 0.002f;
        public float MovementSpeed;
        private Action<Vector2, bool> ReachedWaypoint;
        public List<Vector2> WalkedPath;
        private Action<String> log;

        public Player()
        {
            WalkedPath = new List<Vector2>();
            Waypoint = 0;
        }

        public Vector2f Location { get; set; }
        public bool IsDead { get; set; }
        public Vector2 TargetLocation { get; set; }
        public List<Vector2> Path { get; set; }
        public int Waypoint { get; set; }

        public void RegisterLogger(Action<String> logger)
        {
            log = logger;
        }

        public void RegisterReachedWaypointCallback(Action<Vector2, bool> callback)
        {
            ReachedWaypoint = callback;
        }

        /// <summary>
        /// Moves MovementSpeed units along the unit vector to the target, or only the rest of the
        /// way when it is nearer. Example: diff (3,4), dist 5, speed 1 gives a step of (0.6,0.8).
        /// At zero distance the division gives NaN.
        /// </summary>
        public void MoveTowards(Vector2 target)
        {
            TargetLocation = target;
            var diff = target - Location;
            var dist = (float) (Math.Sqrt(Math.Pow(diff.X, 2) + Math.Pow(diff.Y, 2)));

            float directionX = diff.X/dist;
            float directionY = diff.Y/dist;
            var step = Math.Min(MovementSpeed, dist);

            Location.X += (directionX*step);
            Location.Y += (directionY*step);
        }

        public void MoveTowards(Vector2f target)
        {
            // Truncates toward zero, so a target of (2.7, 3.9) becomes (2, 3).
            MoveTowards(new Vector2((int) target.X, (int) target.Y));
        }


        public void SetFirstTargetLocation()
        {
            // Path must hold at least one point.
            TargetLocation = Path[0];
        }

        public void AddWaypoint(Vector2 location)
        {
            Path.Add(location);
        }

        public bool MoveTowardsNextWaypoint()
        {
            // Returns false once Waypoint has passed the end, so callers can tell stepping is
            // over.
            if (TargetLocation != null && Waypoint < Path.Count)
            {
                if (SameLocation(Location, Path[Waypoint], tolerance))
                {

                    // The flag lets the callback know whether this spot will be visited again.
                    ReachedWaypoint(Path[Waypoint], RemainingPathContainsSameLocation());
                    Waypoint++;
                    // After the last waypoint the player is marked dead and does not move this
                    // call.
                    if (Waypoint >= Path.Count)
                    {
                        IsDead = true;
                        return true;
                    }
                }

                // Steps toward the current waypoint, which may be the one just advanced to.
                MoveTowards(Path[Waypoint]);
                return true;
            }

            return false;
        }

        private void Log(Object message)
        {
            log(message.ToString());
        }

        private bool RemainingPathContainsSameLocation()
        {
            // Keeps only the points after the current one; for the path A, B, A at Waypoint 0 it
            // checks B and A, giving true.
            var remainingPaths = Path.Where((t, i) => i > Waypoint).ToList();
            return remainingPaths.Any(w => SameLocation(w, Path[Waypoint]));
        }

        private bool SameLocation(Vector2 one, Vector2 two)
        {
            // Exact match, because the tolerance is zero.
            return SameLocation(new Vector2f(one.X, one.Y), two, 0.0f);
        }

        private bool SameLocation(Vector2f one, Vector2 two, float tolerance)
        {
            return Math.Abs(one.X - two.X) <= tolerance && Math.Abs(one.Y - two.Y) <= tolerance;
        }
    }
}
