/*
 * Builds a maze as a width-by-height array of Tile objects indexed [x, y]. Initialize seeds rnd
 * and fills the array with closed tiles, one carving algorithm opens passages, and then a start, a
 * finish and optional treasures are placed. Each passage is recorded on both tiles: the direction
 * bit is OR-ed into Directions on one side and the reverse bit on the other, and both Neighbours
 * slots are linked. The carvers treat a Directions value of zero as unvisited. The methods share
 * tiles, width, height and rnd, so Initialize must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
	public class MazeGenerator
	{
		/// <summary>
		/// Column step to each direction's neighbour; DirectionY gives the row step, where Up is y
		/// - 1.
		/// </summary>
		readonly Dictionary<Direction, int> DirectionX = new Dictionary<Direction, int>
		{
			{ Direction.Left,  -1 },
			{ Direction.Right, 1 },
			{ Direction.Up,    0 },
			{ Direction.Down,  0 }
		};

		readonly Dictionary<Direction, int> DirectionY = new Dictionary<Direction, int>()
		{
			{ Direction.Left,  0 },
			{ Direction.Right, 0 },
			{ Direction.Up,   -1 },
			{ Direction.Down,  1 }
		};

		readonly Dictionary<Direction, int> Directions = new Dictionary<Direction, int>
		{
			{ Direction.Left,  0 },
			{ Direction.Right, 1 },
			{ Direction.Up,    2 },
			{ Direction.Down,  3 }
		};

		/// <summary>
		/// Used by RemoveDeadEnds: for a dead end open only in this direction, the step along the
		/// same axis to the tile on its far side. A tile open only to Left gets +1, which is the
		/// tile to its right.
		/// </summary>
		readonly Dictionary<Direction, int> OppositeDirection = new Dictionary<Direction, int>
		{
			{ Direction.Up, 1 },
			{ Direction.Down, -1 },
			{ Direction.Left, 1 },
			{ Direction.Right, -1 }
		};

		readonly Dictionary<Direction, Direction> Opposites = new Dictionary<Direction, Direction>
		{
			{ Direction.Up, Direction.Down },
			{ Direction.Down, Direction.Up },
			{ Direction.Left, Direction.Right },
			{ Direction.Right, Direction.Left }
		};

		int height, width;

		Tile[,] tiles;
		Random rnd;

		public int Seed { get; private set; }

		Action<string> log;

		void Log(object message)
		{
			log(message.ToString());
		}

		public void RegisterLogger(Action<string> logger)
		{
			log = logger;
		}

		/// <summary>
		/// Braid builds a backtracker maze and then removes dead ends, which adds loops. A type
		/// with no case leaves every tile closed but still gets a start, a finish and treasures.
		/// </summary>
		public Tile[,] GenerateGrid(Vector2 size, MazeType type, int seed, bool spawnTreasures = true)
		{
			Initialize(size.X, size.Y, seed);

			switch(type)
			{
				case MazeType.RecursiveBacktracker:
					GenerateRecursiveBacktracker(new Vector2(rnd.Next(width), rnd.Next(height)));
					break;
				case MazeType.Braid:
					GenerateRecursiveBacktracker(new Vector2(rnd.Next(width), rnd.Next(height)));
					RemoveDeadEnds();
					break;
				case MazeType.Prim:
					GeneratePrim();
					break;
				case MazeType.HuntAndKill:
					GenerateHuntAndKill();
					break;
			}

			SetStartAndFinish();
			if (spawnTreasures)
				SpawnTreasures();

			return tiles;
		}

		void Initialize(int width, int height, int seed)
		{
			// Zero asks for a random seed: one is drawn from an unseeded Random and rnd is rebuilt
			// from it, so Seed reports the seed rnd was made from.
			if(seed == 0)
			{
				rnd = new Random();
				seed = rnd.Next(int.MinValue, int.MaxValue);
				rnd = new Random(seed);
				Seed = seed;
			}
			else
			{
				rnd = new Random(seed);
				Seed = seed;
			}

			this.height = height;
			this.width  = width;

			tiles = new Tile[width, height];

			for (var x = 0; x < width; x++) 
			{
				for(var y = 0; y < height; y++)
				{
					var t = new Tile
					{
						Location       = new Vector2(x, y),
						Directions     = 0
					};

					tiles[x, y] = t;
				}
			}
		}

		/// <summary>
		/// Start and finish both begin at (0,0) with distance 0, so the loop draws at least once.
		/// On a 1 by 1 grid the threshold is 0, so the loop is skipped and Finish overwrites Start
		/// on the single tile.
		/// </summary>
		void SetStartAndFinish()
		{
			int side = 0;
			int startX = 0, startY = 0;
			int finishX = 0, finishY = 0;

			var maxDistance = Vector2.Distance(new Vector2(0, 0), new Vector2(width, height));
			var currentDistance = Vector2.Distance(new Vector2(startX, startY), new Vector2(finishX, finishY));
			var farthestTiles = Vector2.Distance(new Vector2(0, 0), new Vector2(width - 1, height - 1));

			// side is never changed, so only the left-to-right placement runs; a grid too small
			// to reach 75% takes its farthest tiles instead.
			while(currentDistance < Math.Min(maxDistance*0.75, farthestTiles))
			{
				switch(side)
				{
					// Start stays in column 0 and finish in the last column, and their rows are
					// redrawn until they are far enough apart. On a 10 by 10 grid the threshold is
					// min(0.75 × 14.14, 12.73) ≈ 10.6, so with 9 columns between them the rows
					// must differ by at least 6.
					case 0:
						startY = rnd.Next(height);
						finishX = width - 1;
						finishY = rnd.Next(height);
						break;
					
					case 1:
						startY = rnd.Next(height);
						startX = width - 1;
						finishX = 0;
						finishY = rnd.Next(height);
						break;
					
					case 2:
						startX = rnd.Next(width);
						finishY = height - 1;
						finishX = rnd.Next(width);
						break;
					
					case 3:
						startX = rnd.Next(width);
						startY = height - 1;
						finishY = 0;
						finishX = rnd.Next(width);
						break;
				}
				currentDistance = Vector2.Distance(new Vector2(startX, startY), new Vector2(finishX, finishY));
			}

			tiles[startX, startY].Type   = TileType.Start;
			tiles[finishX, finishY].Type = TileType.Finish;
		}

		void SpawnTreasures()
		{
			SpawnTreasure(TileType.Chest);

			var coinCount = (int)(width*height*0.075);
			for (var i = 0; i < coinCount; i++)
			{
				SpawnTreasure(TileType.Coin);
			}
		}

		void SpawnTreasure(TileType type)
		{
			var x = rnd.Next(width);
			var y = rnd.Next(height);

			// Cells are redrawn until one is still Floor, so Start, Finish and earlier treasures
			// are not overwritten.
			while(tiles[x,y].Type != TileType.Floor)
				{
					x = rnd.Next(width);
					y = rnd.Next(height);
				}

			tiles[x, y].Type = type;
		}

		/// <summary>
		/// Depth-first carve: a neighbour is tested when the loop reaches it, not when the order is
		/// drawn. A neighbour already opened by a deeper call is therefore skipped, each tile is
		/// entered at most once, and the result is a tree with no loops.
		/// </summary>
		void GenerateRecursiveBacktracker(Vector2 currentLocation)
		{
			var directions = new List<Direction>()
			{
				Direction.Left,
				Direction.Right,
				Direction.Up,
				Direction.Down
			};

			var randomDirections = directions.OrderBy(d => rnd.Next());

			foreach(var dir in randomDirections)
			{
				var neighbourX = currentLocation.X + DirectionX[dir];
				var neighbourY = currentLocation.Y + DirectionY[dir];
				var neighbourLoc = new Vector2(neighbourX, neighbourY);

				if (IsOutOfBounds(neighbourLoc))
					continue;

				if (GetTilePassages(neighbourLoc) != 0)
					continue;

				tiles[currentLocation.X, currentLocation.Y].Directions |= (int)dir;
				tiles[neighbourX,        neighbourY       ].Directions |= (int)Opposites[dir];

				tiles[currentLocation.X, currentLocation.Y].Neighbours[Directions[dir]] = tiles[neighbourLoc.X, neighbourLoc.Y];
				tiles[neighbourLoc.X, neighbourLoc.Y].Neighbours[Directions[Opposites[dir]]] = tiles[currentLocation.X, currentLocation.Y];

				GenerateRecursiveBacktracker(neighbourLoc);
			}                                          
		}

		/// <summary>
		/// A dead end has one passage, so its Directions equals a single direction, and the wall
		/// opposite that passage is opened to the tile behind it. Dead ends backed by the border
		/// stay. Directions is read as the loop reaches each tile, so a tile that already gained a
		/// passage from an earlier opening is left alone.
		/// </summary>
		void RemoveDeadEnds ()
		{
			foreach(var t in tiles)
			{
				var t1 = new Vector2(t.Location.X, t.Location.Y);
				Vector2 t2 = null;
				var neighbourDirection = t.Directions;

				// Only single-bit values are dead ends; Left and Right are horizontal, Up and Down vertical.
				if(neighbourDirection == (int)Direction.Left || neighbourDirection == (int)Direction.Right)
				{
					t2 = new Vector2(t.Location.X + OppositeDirection[(Direction)neighbourDirection], t1.Y);
				}
				else if(neighbourDirection == (int)Direction.Up || neighbourDirection == (int)Direction.Down)
				{
					t2 = new Vector2(t.Location.X, t.Location.Y + OppositeDirection[(Direction)neighbourDirection]);
				}

				if(t2 != null && !IsOutOfBounds(t2))
				{
					tiles[t1.X, t1.Y].Directions |= (int)Opposites[(Direction)neighbourDirection];
					tiles[t2.X, t2.Y].Directions |= neighbourDirection;

					tiles[t1.X, t1.Y].Neighbours[Directions[Opposites[(Direction)neighbourDirection]]] = tiles[t2.X, t2.Y];
					tiles[t2.X, t2.Y].Neighbours[Directions[(Direction)neighbourDirection]] = tiles[t1.X, t1.Y];
				}
			}
		}

		/// <summary>
		/// frontier holds maze tiles that may still have closed neighbours. Each round a random one
		/// is joined to one random unvisited neighbour, which then joins the frontier.
		/// </summary>
		void GeneratePrim()
		{
			var startX = rnd.Next(width);
			var startY = rnd.Next(height);
			
			var frontier = new List<Tile> { tiles[startX, startY]};

			while(frontier.Any())
			{
				var index 		  = rnd.Next(frontier.Count);
				var nextTileInLine  = frontier[index];
				var location        = nextTileInLine.Location;
				var unvisited 	  = new List<Direction>(UnvisitedNeighbours(location).OrderBy(n => rnd.Next()));

				if(unvisited.Any())
				{
					var dir = unvisited.First();
					var x = location.X + DirectionX[dir]; 
					var y = location.Y + DirectionY[dir];

					tiles[location.X, location.Y].Directions |= (int)dir;
					tiles[x, y].Directions                     |= (int)Opposites[dir];

					tiles[location.X, location.Y].Neighbours[Directions[dir]] = tiles[x, y];
					tiles[x, y].Neighbours[Directions[Opposites[dir]]] = tiles[location.X, location.Y];
					frontier.Add(tiles[x, y]);
				}

				// With at most one unvisited neighbour before this round's carve, none remain
				// after it, so the tile leaves the frontier. Otherwise it can be picked again.
				if(unvisited.Count <= 1)
				{
					frontier.Remove(nextTileInLine);
				}
			}
		}

		/// <summary>
		/// Walks from a random tile, carving into a random unvisited neighbour at each step. When
		/// stuck, it scans column by column for the first unvisited tile that borders a visited
		/// one, joins the two and walks on from there. It stops once no tile has Directions 0.
		/// </summary>
		void GenerateHuntAndKill()
		{
			var startX = rnd.Next(width-1);
			var startY = rnd.Next(height-1);

			var unvisitedTiles = new List<Tile>();

			// The list holds every tile, not only unvisited ones, and the Directions == 0 filters
			// below select the unvisited ones. It is rebuilt the same way each round.
			foreach(var tile in tiles) unvisitedTiles.Add(tile);
			var currentLocation = new Vector2 (startX, startY);

			while(unvisitedTiles.Any(t => t.Directions == 0))
			{
				var unvisited = UnvisitedNeighbours(currentLocation);			
				// This query is deferred: Any and First each run it, so First shuffles the same
				// unvisited set afresh.
				var randomNeighbours = unvisited.OrderBy(d => rnd.Next());

				if(randomNeighbours.Any())
				{
					var direction = randomNeighbours.First();
					var x = currentLocation.X + DirectionX[direction]; 
					var y = currentLocation.Y + DirectionY[direction];

					tiles[currentLocation.X, currentLocation.Y].Directions |= (int)direction;
					tiles[x, y].Directions                                 |= (int)Opposites[direction];
					tiles[currentLocation.X, currentLocation.Y].Neighbours[Directions[direction]] = tiles[x, y];
					tiles[x, y].Neighbours[Directions[Opposites[direction]]] = tiles[currentLocation.X, currentLocation.Y];

					currentLocation = new Vector2(x, y);
				}
				else
				{
					List<Direction> visitedNeighbours = null;

					// The predicate stores the tile's visited directions in visitedNeighbours as a
					// side effect. First stops at the first match, so afterwards the variable
					// belongs to the chosen tile.
					var unvisitedWithVisitedNeighbours = unvisitedTiles.First(
							unvisitedTile => {
								if(unvisitedTile.Directions == 0)
									return (visitedNeighbours = VisitedNeighbours(unvisitedTile.Location).ToList()).Any();
								return false;
							});

					var travelTo = visitedNeighbours.First();
					currentLocation = unvisitedWithVisitedNeighbours.Location;

					var vLoc = new Vector2 (
						currentLocation.X + DirectionX[travelTo],
						currentLocation.Y + DirectionY[travelTo]);
					var vTile = tiles[vLoc.X, vLoc.Y];

					unvisitedWithVisitedNeighbours.Directions |= (int)travelTo;
					vTile.Directions |= (int)Opposites[travelTo];

					unvisitedWithVisitedNeighbours.Neighbours[Directions[travelTo]] = vTile;
					vTile.Neighbours[Directions[Opposites[travelTo]]] = unvisitedWithVisitedNeighbours;
				}

				unvisitedTiles = new List<Tile>();
				foreach(var tile in tiles) unvisitedTiles.Add(tile);
			}
		}

		/// <summary>
		/// Lazily yields, in Left, Right, Up, Down order, the directions to in-bounds neighbours
		/// with no passages, checked during enumeration. VisitedNeighbours yields the remaining
		/// in-bounds directions.
		/// </summary>
		IEnumerable<Direction> UnvisitedNeighbours(Vector2 tileLocation)
		{
			var directions = new List<Direction>()
			{
				Direction.Left,
				Direction.Right,
				Direction.Up,
				Direction.Down
			};

			foreach(var dir in directions)
			{
				var neighbourLoc = new Vector2(tileLocation.X + DirectionX[dir], tileLocation.Y + DirectionY[dir]);

				if (IsOutOfBounds(neighbourLoc))
					continue;

				if (GetTilePassages(neighbourLoc) != 0)
					continue;

				yield return dir;
			}
		}

		IEnumerable<Direction> VisitedNeighbours(Vector2 tileLocation)
		{
			var directions = new List<Direction>
			{
				Direction.Left,
				Direction.Right,
				Direction.Up,
				Direction.Down
			};

			foreach(var dir in directions)
			{
				var neighbourLoc = new Vector2(tileLocation.X + DirectionX[dir], tileLocation.Y + DirectionY[dir]);

				if (IsOutOfBounds(neighbourLoc))
					continue;

				if (GetTilePassages(neighbourLoc) == 0)
					continue;

				yield return dir;
			}
		}

		bool IsOutOfBounds(Vector2 location)
		{
			if (location.X < 0 || location.Y < 0 ||
				location.X > width - 1 || location.Y > height - 1)
			{
				return true;
			}

			return false;
		}

		int GetTilePassages(Vector2 location)
		{
			return tiles[location.X,location.Y].Directions;
		}
	}
}
