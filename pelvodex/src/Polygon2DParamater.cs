/*
 * Holds a textured quad in sequential layout: four destination corners, four source corners, four
 * corner colours, a texture pointer, blend mode, priority and repeat flag. Paired Get and Set
 * methods move the corners in and out as four-element arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex
{
	// 多角形
	[StructLayout(LayoutKind.Sequential)]
	public struct Polygon2DParamater
	{
		public Vector2D DstUL;
		public Vector2D DstUR;
		public Vector2D DstLR;
		public Vector2D DstLL;

		public Vector2D SrcUL;
		public Vector2D SrcUR;
		public Vector2D SrcLR;
		public Vector2D SrcLL;

		public IntPtr TexturePtr;

		public Color ColorUL;
		public Color ColorUR;
		public Color ColorLR;
		public Color ColorLL;

		public AlphaBlend AlphaBlend;

		public int Priority;

		public int IsRepeating;

		public Vector2D[] GetDst()
		{
			// The array order is UL, UR, LL, LR, which differs from the field order, and the Set
			// methods read the same order, so a Get result round-trips.
			return new Vector2D[]{ DstUL, DstUR, DstLL, DstLR };
		}
		public Vector2D[] GetSrc()
		{
			return new Vector2D[] { SrcUL, SrcUR, SrcLL, SrcLR };
		}
		public Color[] GetColor()
		{
			return new Color[] { ColorUL, ColorUR, ColorLL, ColorLR };
		}
		/// <summary>
		/// The array needs at least four elements and any extra ones are ignored. A shorter array
		/// throws after the earlier corners have already been assigned.
		/// </summary>
		public void SetDst(Vector2D[] datas)
		{
			DstUL = datas[0];
			DstUR = datas[1];
			DstLL = datas[2];
			DstLR = datas[3];
		}
		public void SetSrc(Vector2D[] datas)
		{
			SrcUL = datas[0];
			SrcUR = datas[1];
			SrcLL = datas[2];
			SrcLR = datas[3];

		}
		public void SetColor(Color[] datas)
		{
			ColorUL = datas[0];
			ColorUR = datas[1];
			ColorLL = datas[2];
			ColorLR = datas[3];
		}
	}
}
