/*
 * Parameter structs for sprite drawing: rectangles with per-corner or single colors, text, and
 * lines. Sequential layout places fields in memory in declaration order, so reordering fields
 * changes the layout.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex
{
	// 矩形描画(頂点カラー別)
	[StructLayout(LayoutKind.Sequential)]
	public struct SpriteRendererRectangleParamater
	{
		public Vector2D Position;
		public Vector2D CenterOffset;
		public CenterPosition CenterPosition;
		public Vector2D Scale;
		public RectF Src;
		public AlphaBlend AlphaBlend;
		public int Priority;
		public float Angle;
		/// <summary>
		/// Corner colors run upper-left, upper-right, lower-right, lower-left, which differs from
		/// RectF.Vertexes' order of upper-left, upper-right, lower-left, lower-right.
		/// </summary>
		public Color ColorUL;
		public Color ColorUR;
		public Color ColorLR;
		public Color ColorLL;
		public IntPtr TexturePtr;
	}

	// 矩形描画(単色)
	[StructLayout(LayoutKind.Sequential)]
	public struct SpriteRendererRectangleParamaterEx1
	{
		public Vector2D Position;
		public Vector2D CenterOffset;
		public CenterPosition CenterPosition;
		public Vector2D Scale;
		public RectF Src;
		public AlphaBlend AlphaBlend;
		public int Priority;
		public float Angle;
		public Color RectangleColor;
		public IntPtr TexturePtr;
	}

	// 文字描画
	[StructLayout(LayoutKind.Sequential)]
	public struct SpriteRendererTextParamater
	{
		public Vector2D Position;
		public Vector2D CenterOffset;
		public CenterPosition CenterPosition;
		public int FontSize;
		public Color TextColor;
		public int Priority;
	}

	// 線描画
	[StructLayout(LayoutKind.Sequential)]
	public struct SpriteRendererLineParamater
	{
		public Vector2D StartPosition;
		public Vector2D EndPosition;
		public Color StartColor;
		public Color EndColor;
		public float Size;
		public AlphaBlend AlphaBlend;
		public int Priority;
	}
}
