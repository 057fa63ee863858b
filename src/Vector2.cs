/*
 * Integer grid coordinate, as a reference type, with Euclidean distance, x:y text and subtraction
 * that yields a Vector2f when the right side is a Vector2f.
 */
using System;
namespace Core
{
	public class Vector2
	{
		public int X;
		public int Y;

		public Vector2(int x, int y)
		{
			X = x;
			Y = y;
		}

		public Vector2()
		{
			X = 0;
			Y = 0;
		}

		/// <summary>
		/// (0,0) to (3,4) gives 5.
		/// </summary>
		public static double Distance (Vector2 one, Vector2 two)
		{
			return Math.Sqrt(Math.Pow(two.X - one.X, 2)+Math.Pow(two.Y - one.Y, 2));
		}

		public override string ToString ()
		{
			return string.Format("{0}:{1}", X, Y);
		}

		public static Vector2 operator - (Vector2 one, Vector2 two)
		{
			return new Vector2(one.X-two.X, one.Y-two.Y);
		}
		public static Vector2f operator - (Vector2 one, Vector2f two)
		{
			return new Vector2f(one.X-two.X, one.Y-two.Y);
		}
	}
}
