/*
 * Lists three game modes, and Single is the default value zero.
 */
namespace Core
{
    public enum GameMode
    {
        Single,
        Endless,
        Dark
    }
}
