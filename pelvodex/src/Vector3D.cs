/*
 * A plain three-float vector with no constructor or operators.
 */
using System.Runtime.InteropServices;

namespace pelvodex
{
	/// <summary>
	/// 3次元ベクトル
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3D
	{
		public float X;
		public float Y;
		public float Z;
	}
}
