/*
 * Two small helpers: an extension that copies an integer point's coordinates into a vector, and a
 * generic swap of two variables passed by reference.
 */
namespace pelvodex
{
	public static class MathHelper
	{
		/// <summary>
		/// 整数の座標を浮動小数点のベクトルに変換します。
		/// </summary>
		public static Vector2D AsVector2D(this Point2D point)
		{
			return new Vector2D(point.X, point.Y);
		}
	}

	public static class Helper
	{
		/// <summary>
		/// 二つの値を入れ替えます。
		/// </summary>
		public static void Swap<T>(ref T left, ref T right)
		{
			T temp = left;
			left = right;
			right = temp;
		}
	}
}
