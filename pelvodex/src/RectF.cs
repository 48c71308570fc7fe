/*
 * A float rectangle stored as its top-left corner and size. Edges, corners and anchor points are
 * worked out from those four fields on every read, and nothing is cached, so changing a field
 * changes every derived value at once.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex
{
	/// <summary>
	/// 浮動小数点の矩形
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RectF
	{
		public float X;
		public float Y;
		public float Width;
		public float Height;

		public RectF(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public RectF(Vector2D position, Vector2D size) : this(position.X, position.Y, size.X, size.Y) { }

		public float Left { get { return X; } }
		/// <summary>
		/// Right and Bottom are the origin plus the size, e.g. X=10 and Width=40 give Right=50.
		/// </summary>
		public float Right { get { return X + Width; } }
		public float Top { get { return Y; } }
		public float Bottom { get { return Y + Height; } }

		public Vector2D Position { get { return new Vector2D(X, Y); } }
		public Vector2D Size { get { return new Vector2D(Width, Height); } }

		/// <summary>
		/// 四隅の座標。Polygon2DParamater.SetDstと同じ左上、右上、左下、右下の順です。
		/// </summary>
		public Vector2D[] Vertexes
		{
			get
			{
				return new Vector2D[] { new Vector2D(Left, Top), new Vector2D(Right, Top), new Vector2D(Left, Bottom), new Vector2D(Right, Bottom) };
			}
		}

		/// <summary>
		/// 指定した中心位置の絶対座標を返します。
		/// </summary>
		public Vector2D GetCenterPosition(CenterPosition centerPosition)
		{
			switch (centerPosition)
			{
				// Only these two anchors are handled; e.g. X=10, Y=20, Width=40, Height=30 gives
				// MiddleMiddle (30, 35), and any other value throws.
				case CenterPosition.UpperLeft: return new Vector2D(X, Y);
				case CenterPosition.MiddleMiddle: return new Vector2D(X + Width * 0.5f, Y + Height * 0.5f);
				default: throw new ArgumentOutOfRangeException("centerPosition");
			}
		}
	}
}
