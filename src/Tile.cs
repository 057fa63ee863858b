/*
 * Holds one maze cell: its location, type, marking flag, direction bits, four neighbour slots and
 * a parent reference.
 */
namespace Core
{
    public enum TileType
    {
        Floor,
        Start,
        Finish,
        Chest,
        Coin
    }

    public enum TileFlag
    {
        Floor,
        Marked,
        Current
    }

    public class Tile
    {
        public int Directions = 0;
        public TileFlag Flag;
        public Vector2 Location;

        public Tile[] Neighbours;

        public TileType Type = TileType.Floor;

        public Tile()
        {
            // The four slots stay null until they are filled.
            Neighbours = new Tile[4];
        }

        public Tile Parent { get; set; }
    }
}
