/*
 * Checks maze generation through Game and Grid. Each maze type must come out connected, with
 * passage bits and neighbour links agreeing both ways, one chest, seven coins, start and finish
 * far apart, and the same tiles again for the same seed. Grid setters must move the special tiles,
 * and the Direction and Vector2 helpers are checked on small cases.
 */
using System.Linq;
using System.Threading.Tasks;
using Core;
using Xunit;

namespace Core.Tests
{
    public class MazeTests
    {
        [Theory]
        [InlineData(MazeType.RecursiveBacktracker)]
        [InlineData(MazeType.Braid)]
        [InlineData(MazeType.Prim)]
        [InlineData(MazeType.HuntAndKill)]
        public void EachMazeTypeIsPlayable(MazeType type)
        {
            var game = Play.Session();
            var generated = 0;
            game.RegisterNewMazeGeneratedCallback(() => generated++);
            game.Generate(4321, type);
            var tiles = game.GetTiles().ToList();
            var size = game.GetSize();

            Assert.Equal(1, generated);
            Assert.Equal(type, game.GetType());
            // The breadth-first reach from the start covers every tile, so no part of the maze is
            // cut off.
            Assert.Equal(tiles.Count, Play.Reach(game).Count);
            // Neighbours and passage bits share the order Left, Right, Up, Down.
            var dx = new[] {-1, 1, 0, 0};
            var dy = new[] {0, 0, -1, 1};
            foreach (var tile in tiles)
                for (var i = 0; i < 4; i++)
                {
                    var next = tile.Neighbours[i];
                    // Bit i of Directions is set exactly when neighbour i exists. Since i ^ 1
                    // swaps 0 with 1 and 2 with 3, each link must come back from the opposite
                    // side.
                    Assert.Equal((tile.Directions & 1 << i) != 0, next != null);
                    if (next != null)
                    {
                        Assert.Same(game.GetTile(tile.Location.X + dx[i], tile.Location.Y + dy[i]), next);
                        Assert.Same(tile, next.Neighbours[i ^ 1]);
                    }
                }
            Assert.Single(tiles, t => t.Type == TileType.Chest);
            Assert.Equal(7, tiles.Count(t => t.Type == TileType.Coin));
            var apart = Vector2.Distance(Play.Find(game, TileType.Start).Location, Play.Find(game, TileType.Finish).Location);
            // For a 10x10 size the diagonal is about 14.14, so start and finish must lie at least
            // about 10.61 apart.
            Assert.True(apart >= 0.75 * Vector2.Distance(new Vector2(), size));

            // Regenerating with the same size, type and seed must give the same passages and tile
            // types in the same order.
            var again = new MazeGenerator().GenerateGrid(size, type, game.GetSeed()).Cast<Tile>();
            Assert.Equal(tiles.Select(t => t.Directions + " " + t.Type), again.Select(t => t.Directions + " " + t.Type));
            // 75% of a 3x3 diagonal is farther than its corner tiles lie apart.
            Assert.True(Task.Run(() => new MazeGenerator().GenerateGrid(new Vector2(3, 3), type, 1)).Wait(5000));
        }

        [Fact]
        public void SettersMoveTheStartFinishAndChest()
        {
            var grid = new Grid();
            grid.Generate(new Vector2(10, 10), MazeType.Prim, 5);
            var old = new[] {grid.GetStart(), grid.GetFinish(), grid.GetChest()};

            grid.SetStart(new Vector2(4, 4));
            grid.SetFinish(new Vector2(5, 5));
            grid.SetChest(new Vector2(6, 6));

            // Each old special tile reverts to Floor, so a move leaves no second copy behind.
            Assert.All(old, t => Assert.Equal(TileType.Floor, t.Type));
            Assert.Equal(new[] {"4:4 Start", "5:5 Finish", "6:6 Chest"},
                new[] {grid.GetStart(), grid.GetFinish(), grid.GetChest()}.Select(t => t.Location + " " + t.Type));
        }

        [Fact]
        public void DirectionsCountTheirBitsAndKnowOpposites()
        {
            Assert.Equal(2u, (Direction.Left | Direction.Up).Count());
            // Opposites holds only for a left-right or up-down pair; a lone direction or a mixed
            // pair gives false.
            Assert.True((Direction.Left | Direction.Right).Opposites());
            Assert.True((Direction.Up | Direction.Down).Opposites());
            Assert.False((Direction.Left | Direction.Up).Opposites());
            Assert.False(Direction.Left.Opposites());
            Assert.Equal(5, Vector2.Distance(new Vector2(), new Vector2(3, 4)));
        }
    }
}
