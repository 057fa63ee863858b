/*
 * Two treasure kinds, matching the Chest and Coin tile types by name.
 */
namespace Core
{
    public enum TreasureType
    {
        Chest,
        Coin
    }
}
