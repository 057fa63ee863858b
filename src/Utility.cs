/*
 * Enum helpers: a flag test and, for Direction, a set-bit count and a check for two opposite
 * directions.
 */
using System;

namespace Core
{
	public static class Utility
	{
		/// <summary>
		/// Returns true when every bit of value is set in variable, for example Left|Up with Up; a
		/// zero-valued member always passes. value must be a declared member.
		/// </summary>
		public static bool HasFlag(this Enum variable, Enum value)
		{
			if (variable == null)
				return false;

			if (value == null)
				throw new ArgumentNullException("value");

			// Not as good as the .NET 4 version of this function, but should be good enough
			if (!Enum.IsDefined(variable.GetType(), value))
			{
				throw new ArgumentException(string.Format(
					"Enumeration type mismatch.  The flag is of type '{0}', was expecting '{1}'.",
					value.GetType(), variable.GetType()));
			}

			ulong num = Convert.ToUInt64(value);
			return ((Convert.ToUInt64(variable) & num) == num);

		}

		public static uint Count (this Direction direction)
		{
			uint uintValue = (uint)direction;
			// Parallel bit count: 6 (0110) becomes 5, then 2, and the multiply moves the 2 into
			// the top byte.
			uintValue -= (uintValue >> 1) & 0x55555555u;
			uintValue = (uintValue & 0x33333333u) + ((uintValue >> 2) & 0x33333333u);
			var count = (((uintValue + (uintValue >> 4)) & 0x0F0F0F0F) * 0x01010101) >> 24;

			return count;
		}

		/// <summary>
		/// Returns true only for exactly Left|Right or Up|Down.
		/// </summary>
		public static bool Opposites (this Direction direction)
		{
			if(Count(direction) == 2)
			{
				if(direction.HasFlag(Direction.Left) && direction.HasFlag(Direction.Right) ||
				   direction.HasFlag(Direction.Up) && direction.HasFlag(Direction.Down))
					return true;
			}
			return false;
		}
	}
}
