/*
 * Four single-bit direction flags, so values can be combined with bitwise OR.
 */
using System;

namespace Core
{
    [Flags]
    public enum Direction
    {
        Left = 0b0001,
        Right = 0b0010,
        Up = 0b0100,
        Down = 0b1000
    }
}
