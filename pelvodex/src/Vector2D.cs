/*
 * A float 2D vector with componentwise addition, subtraction, scalar scaling, and degree-based
 * rotation and construction.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex
{
	/// <summary>
	/// 2次元ベクトル。角度は度数法で、y軸は下向きです(正の角度は画面上で時計回り)。
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector2D
	{
		public float X;
		public float Y;

		public Vector2D(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// 両成分に同じ値を持つベクトルを生成します。
		/// </summary>
		public Vector2D(float value) : this(value, value) { }

		public static Vector2D Zero
		{
			get { return new Vector2D(0, 0); }
		}

		/// <summary>
		/// 長さの二乗
		/// </summary>
		public float LengthSquared
		{
			// Leaves out the square root, which is enough for comparing lengths.
			get { return X * X + Y * Y; }
		}

		/// <summary>
		/// 指定した角度(度)だけ回転したベクトルを返します。
		/// </summary>
		public Vector2D GetRotatedVector(float degree)
		{
			// Degrees become radians in double before the float casts; e.g. (1, 0) rotated by 90
			// gives about (0, 1), pointing down on screen, with a tiny nonzero X from rounding.
			double rad = degree / 180.0 * Math.PI;
			float cos = (float)Math.Cos(rad);
			float sin = (float)Math.Sin(rad);
			return new Vector2D(X * cos - Y * sin, X * sin + Y * cos);
		}

		/// <summary>
		/// 角度(度)と長さからベクトルを生成します。0度は右向きです。
		/// </summary>
		public static Vector2D FromDegree(float degree, float length)
		{
			double rad = degree / 180.0 * Math.PI;
			// E.g. degree 180 and length 2 give about (-2, 0).
			return new Vector2D((float)Math.Cos(rad) * length, (float)Math.Sin(rad) * length);
		}

		public static Vector2D operator +(Vector2D left, Vector2D right)
		{
			return new Vector2D(left.X + right.X, left.Y + right.Y);
		}

		public static Vector2D operator -(Vector2D left, Vector2D right)
		{
			return new Vector2D(left.X - right.X, left.Y - right.Y);
		}

		/// <summary>
		/// Only vector times scalar is defined; scalar times vector does not compile.
		/// </summary>
		public static Vector2D operator *(Vector2D left, float right)
		{
			return new Vector2D(left.X * right, left.Y * right);
		}
	}
}
