/*
 * An integer rectangle from top-left X and Y plus width and height; sequential layout fixes the
 * field order.
 */
using System.Runtime.InteropServices;

namespace pelvodex
{
	/// <summary>
	/// 整数の矩形
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RectI
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public RectI(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}
}
