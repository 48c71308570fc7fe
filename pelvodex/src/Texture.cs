/*
 * Wraps a native texture, caching its width, height and raw pointer at construction. It reports
 * width × height × 4 bytes to the garbage collector as memory pressure until Destroy removes it.
 */
using System;

namespace pelvodex
{
	// テクスチャ
	public class Texture
	{	
		Point2D size;
		public Point2D Size
		{
			get
			{
				return size;
			}
		}

		swig.Texture native;

        internal swig.Texture SwigObject
        {
            get { return native; }
            private set { native = value; }
        }

		IntPtr pointer;
		public IntPtr Pointer
		{
			get { return pointer; }
            private set { pointer = value; }
		}

		int memorySize = 0;

		internal Texture(swig.Texture texture)
		{
			this.SwigObject = texture;
			size.X = texture.GetWidth();
			size.Y = texture.GetHeight();
			this.Pointer = texture.GetPointer();

			// At four bytes per pixel, a 256 × 128 texture adds 131072 bytes of pressure.
			memorySize = size.X * size.Y * 4;
			GC.AddMemoryPressure(memorySize);
		}

		internal void Destroy()
		{
            if (SwigObject == null) throw new Exception();

            lock (this)
            {
                Collector.Push(SwigObject);
                SwigObject = null;

                GC.RemoveMemoryPressure(memorySize);
                GC.SuppressFinalize(this);
            }
		}

        ~Texture()
        {
            Destroy();
        }

		public bool Lock(ref TextureLockInfo info)
		{
			if (SwigObject.Lock(ref info))
			{
				// Only on success does info.texture point back to this wrapper; on failure it is
				// not set here.
				info.texture = this;
				return true;
			}
			return false;
		}

		public void Unlock()
		{
			SwigObject.Unlock();
		}
	}
}
