/*
 * Names four maze generation algorithms that a maze type can select.
 */
namespace Core
{
    public enum MazeType
    {
        RecursiveBacktracker,
        Braid,
        Prim,
        HuntAndKill
    }
}
