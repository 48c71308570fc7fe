/*
 * Describes a locked texture's pixel memory: a pointer, a row pitch in bytes and a size in pixels.
 * Its methods write to that memory directly through unsafe pointers. Each method assumes 4 bytes
 * per pixel, addressing pixel (x, y) at Pixels + Pitch*y + 4*x, and the Color overloads pack
 * colors into one 32-bit value before writing.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex
{
	[StructLayout(LayoutKind.Sequential)]
	public struct TextureLockInfo
	{
		public IntPtr Pixels;
		public UInt32 Pitch;
		public Point2D Size;

		internal Texture texture;

		public bool FillRectangle(RectI rect, Color color)
		{


			uint size = 4;

			int ULx = rect.X;
			int ULy = rect.Y;
			int LRx = rect.X + rect.Width;
			int LRy = rect.Y + rect.Height;

			ULx = Math.Max(0, ULx);
			ULy = Math.Max(0, ULy);

			// Right and bottom edges are clamped to the size but never before the start, so a
			// rectangle off the texture writes nothing; e.g. X=-2, Width=5 on a 10-wide texture
			// fills columns 0 to 2.
			LRx = Math.Max(Math.Min(Size.X, LRx), ULx);
			LRy = Math.Max(Math.Min(Size.Y, LRy), ULy);


			if (size == 4)
			{
				UInt32 _color = 0;

				// Each channel is scaled by 255 and packed as alpha, red, green, blue from the
				// high byte down, so the value reads 0xAARRGGBB.
				_color += (UInt32)(color.A * 255 ) * 65536 * 256;
				_color += (UInt32)(color.R * 255 ) * 65536;
				_color += (UInt32)(color.G * 255 ) * 256;
				_color += (UInt32)(color.B * 255 );

				unsafe
				{
					for (int y = ULy; y < LRy; y++)
					{
						for (int x = ULx; x < LRx; x++)
						{
							UInt32* _pdest = (UInt32*)((byte*)Pixels + Pitch * y + size *  x);
							*(_pdest) = _color;
						}
					}

				}
				return true;

			}

			return false;

		}

		public bool FillPoint(int x, int y, uint color)
		{

			uint size = 4;

			// Coordinates outside the size return false without writing; the color is written as
			// given, with no packing.
			if (x < 0) return false;
			if (y < 0) return false;
			if (x >= Size.X) return false;
			if (y >= Size.Y) return false;

			if (size == 4)
			{
				unsafe
				{
					uint* _pdest = (uint*)((byte*)Pixels + Pitch * y + size * x);
					*(_pdest) = color;

				}
				return true;

			}

			return false;

		}
		public bool FillRectangle(RectI rect, uint color)
		{
			uint size = 4;

			int ULx = rect.X;
			int ULy = rect.Y;
			int LRx = rect.X + rect.Width;
			int LRy = rect.Y + rect.Height;

			ULx = Math.Max(0, ULx);
			ULy = Math.Max(0, ULy);

			LRx = Math.Max(Math.Min(Size.X, LRx), ULx);
			LRy = Math.Max(Math.Min(Size.Y, LRy), ULy);


			if (size == 4)
			{
				unsafe
				{
					for (int y = ULy; y < LRy; y++)
					{
						for (int x = ULx; x < LRx; x++)
						{
							uint* _pdest = (uint*)((byte*)Pixels + Pitch * y + size * x);
							*(_pdest) = color;
						}
					}

				}
				return true;

			}

			return false;

		}

		public bool ChangeColor(Color original, Color changed)
		{


			var size = 4;

			if (size == 4)
			{
				UInt32 _color = 0;

				_color += (UInt32)(original.A * 255 ) * 65536 * 256;
				_color += (UInt32)(original.R * 255 ) * 65536;
				_color += (UInt32)(original.G * 255 ) * 256;
				_color += (UInt32)(original.B * 255 );


				UInt32 _changed = 0;
				_changed += (UInt32)(changed.A * 255 ) * 65536 * 256;
				_changed += (UInt32)(changed.R * 255 ) * 65536;
				_changed += (UInt32)(changed.G * 255 ) * 256;
				_changed += (UInt32)(changed.B * 255 );


				unsafe
				{
					for (int y = 0; y < Size.Y; y++)
					{
						for (int x = 0; x < Size.X; x++)
						{
							UInt32* _pdest = (UInt32*)((byte*)Pixels + Pitch * y + size * x);
							// Only pixels exactly equal to the packed original change, so a pixel
							// whose channels differ in any byte after scaling and truncation is
							// left alone.
							if (*(_pdest) == _color)
							{
								*(_pdest) = _changed;
							}
						}
					}

				}
				return true;

			}

			return false;

		}
	}
}
