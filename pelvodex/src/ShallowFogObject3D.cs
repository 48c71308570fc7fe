/*
 * Wraps a native shallow-fog object. Each property setter forwards the new value to the native
 * object and then caches it, and getters return the cached value. Destroy, run explicitly or by
 * the finalizer, hands the native object to Collector once; after that the area and texture
 * methods do nothing.
 */
using System;

namespace pelvodex
{
	// 薄い霧
	public class ShallowFogObject3D
	{

        internal pelvodex.swig.ShallowFogObject3D SwigObject
        {
            get { return fog; }
            private set { fog = value; }
        }

		// 高さ
		float height = 0.0f;
		/// <summary>
		/// Getters report the field defaults (height 0, density 1, white, scale 1) until each
		/// setter is first used; the native object is never read back.
		/// </summary>
		public float Height
		{
			get { return height; }
			set
			{
                SwigObject.SetHeight(value);
				height = value;
			}
		}

		float density = 1.0f;
		public float Density
		{
			get { return density; }
			set
			{
                SwigObject.SetDensity(value);
				density = value;
			}
		}

		Color color = Color.White;

		/// <summary>
		/// 濃さの色
		/// </summary>
		public Color Color
		{
			get { return color; }
			set
			{
                SwigObject.SetColor(ref value);
				color = value;
			}
		}

        Vector2D scale = new Vector2D(1.0f, 1.0f );

		/// <summary>
        /// テクスチャの拡大率
		/// </summary>
		public Vector2D Scale
		{
			get { return scale; }
			set
			{
                SwigObject.SetScale(ref value);
				scale = value;
			}
		}
		swig.ShallowFogObject3D fog;

		internal ShallowFogObject3D(swig.ShallowFogObject3D fog)
		{
            SwigObject = fog;
			
		}

		/// <summary>
		/// 消去
		/// </summary>
		internal void Destroy()
		{

            lock (this)
            {
                // The null check makes a second call return early.
                if (SwigObject == null) return;

                Collector.Push(SwigObject);
                SwigObject = null;

                GC.SuppressFinalize(this);
            }
		}

        ~ShallowFogObject3D()
        {
            Destroy();
        }

		/// <summary>
        /// 俯瞰する領域を追加する
		/// </summary>
		public void AddArea(RectF area)
		{
            if (SwigObject == null) return;
            SwigObject.AddArea(area);
		}

		/// <summary>
        /// 俯瞰する領域を全消しする
		/// </summary>
		public void ClearArea()
		{
            if (SwigObject == null) return;
            SwigObject.ClearArea();
		}

		/// <summary>
		/// テクスチャを設定する
		/// </summary>
		public void SetTexture(Texture texture)
		{
            if (SwigObject == null) return;
            // A null texture returns without touching the native object.
            if (texture == null) return;
            SwigObject.SetTexture(texture.SwigObject);
		}
	}
}
