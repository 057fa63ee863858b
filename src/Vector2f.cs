/*
 * Float counterpart of Vector2, returned by its mixed subtraction; it can also be built from a
 * Vector2.
 */
namespace Core
{
	public class Vector2f
	{
		public float X;
		public float Y;

		public Vector2f(float x, float y)
		{
			X = x;
			Y = y;
		}

		public Vector2f(Vector2 location)
		{
			X = location.X;
			Y = location.Y;
		}

		public Vector2f()
		{
			X = 0f;
			Y = 0f;
		}

		public override string ToString ()
		{
			return string.Format("{0}:{1}", X, Y);
		}
	}
}
