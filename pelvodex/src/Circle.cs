/*
 * Holds a circle as a center point plus radius, and renders it as "(X, Y; R)" text for display.
 */
namespace pelvodex
{
	public struct Circle
	{
		public Vector2D Center;
		public float Radius;

		public Circle(float centerX, float centerY, float radius)
		{
			Center = new Vector2D(centerX, centerY);
			Radius = radius;
		}
		public Circle(Vector2D center, float radius)
		{
			Center = center;
			Radius = radius;
		}

		public override string ToString()
		{
			return string.Format("(X, Y; R) = ({0}, {1}; {2})", Center.X, Center.Y, Radius);
		}
	}
}
