/*
 * Keeps the model object registered in Scene in step with the Object property, and pushes Position
 * to it before each render.
 */
using System;

namespace pelvodex
{
	/// <summary>
	/// 3Dのモデルを表示する雛形
	/// </summary>
	public class Actor3DModel : Actor3D
	{
		/// <summary>
		/// モデルオブジェクトを取得または設定する
		/// </summary>
		public ModelObject3D Object
		{
			get
			{
				return modelObject3D;
			}
			set
			{
				modelObject3D = value;
			}
		}

		/// <summary>
		/// モデルの座標
		/// </summary>
		public Vector3D Position;

		private ModelObject3D modelObject3D = null;
		private ModelObject3D modelObject3DRendered = null;

		/// <summary>
		/// モデルクラスを初期化する
		/// </summary>
		public Actor3DModel()
		{
		}

		public override void OnBeforeRendering()
		{
			// A new Object takes effect only here: the old object is removed and the new one
			// added, and null on either side skips that step.
			if( modelObject3D != modelObject3DRendered )
			{
				if(modelObject3DRendered != null)
				{
					Scene.RemoveObject(modelObject3DRendered);
				}

				if(modelObject3D != null)
				{
					Scene.AddObject(modelObject3D);
				}

				modelObject3DRendered = modelObject3D;
			}

			if(modelObject3DRendered != null)
			{
				modelObject3DRendered.SetPosition(ref Position);
			}
		}
	}
}
