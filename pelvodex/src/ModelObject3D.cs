/*
 * Wraps a native model object. The constructor reads the material count once, and the setters
 * forward transforms and per-material values to the native object. Destroy, called directly or
 * from the finalizer, hands the native object to Collector only once.
 */
using System;

namespace pelvodex
{
	/// <summary>
	/// モデルクラスです。
	/// </summary>
	public class ModelObject3D
	{
		pelvodex.swig.ModelObject3D swigObject;
		internal pelvodex.swig.ModelObject3D SwigObject
		{
			get { return swigObject; }
			private set { swigObject = value; }
		}

		/// <summary>
		/// 内部のマテリアル数を取得します。
		/// </summary>
		public int MaterialCount { get; private set; }

		Vector3D position = default(Vector3D);

		internal ModelObject3D(pelvodex.swig.ModelObject3D model)
		{
			this.SwigObject = model;
			this.MaterialCount = SwigObject.GetMaterialCount();
		}

		internal void Destroy()
		{
			lock (this)
			{
				// A null SwigObject marks a finished Destroy, so later calls, including the
				// finalizer's, return at once.
				if (SwigObject == null) return;
				Collector.Push(SwigObject);
				SwigObject = null;
				GC.SuppressFinalize(this);
			}
		}

		~ModelObject3D()
		{
			Destroy();
		}
		
		public void SetPosition(ref Vector3D pos)
		{
			// The position is copied into a field first, and that field is what gets passed by
			// reference.
			position = pos;
			SwigObject.SetPosition(ref position);
		}
		public void SetRotation(ref Vector3D rotation)
		{
			SwigObject.SetRotation(ref rotation);
		}
		public void SetScale(ref Vector3D scale)
		{
			SwigObject.SetScale(ref scale);
		}

		/// <summary>
		/// UVオフセットを指定した内部マテリアルで設定します。
		/// </summary>
		public void SetUVOffset(int ind, ref Vector2D uvoffset)
		{
			// Valid indices run from 0 to MaterialCount - 1; with 3 materials, an index of 3
			// throws.
			if (ind < 0) throw new IndexOutOfRangeException();
			if (!(ind < MaterialCount)) throw new IndexOutOfRangeException();
			SwigObject.SetUVOffset(ind, ref uvoffset);
		}


		/// <summary>
		/// 頂点カラーを指定した内部マテリアルで設定します。
		/// </summary>
		public void SetVertexColor(int ind, ref Color color)
		{
			if (ind < 0) throw new IndexOutOfRangeException();
			if (!(ind < MaterialCount)) throw new IndexOutOfRangeException();
			SwigObject.SetVertexColor(ind, ref color);
		}
	}
}
