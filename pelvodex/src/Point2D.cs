/*
 * An integer 2D coordinate; sequential layout keeps X before Y in memory.
 */
using System.Runtime.InteropServices;

namespace pelvodex
{
	/// <summary>
	/// 整数の2次元座標
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Point2D
	{
		public int X;
		public int Y;

		public Point2D(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}
