namespace pelvodex
{
	/// <summary>
	/// シーンの基底クラスです。SceneManagerが優先度順に各段階を呼び出します。
	/// </summary>
	public abstract class Scene
	{
		/// <summary>
		/// 更新・描画の優先度。小さいほど先に処理されます。
		/// </summary>
		public byte Priority = 0;

		/// <summary>
		/// 破棄されるまでtrueです。
		/// </summary>
		public bool IsAlive { get; protected set; } = true;

		/// <summary>
		/// 描画するか否か。
		/// </summary>
		public bool IsShown = true;

		/// <summary>
		/// 更新するか否か。
		/// </summary>
		public bool IsUpdated = true;

		/// <summary>
		/// 破棄された際に呼ばれます。
		/// </summary>
		public virtual void OnVanish() { }

		/// <summary>
		/// 破棄または解放された際に呼ばれます。
		/// </summary>
		public virtual void OnDestruct() { }

		/// <summary>
		/// 全ての更新が終わった後に呼ばれます。
		/// </summary>
		public virtual void OnUpdated() { }

		/// <summary>
		/// シーンを破棄します。
		/// </summary>
		public abstract void BeVanished();

		/// <summary>
		/// シーンを解放します。OnVanishは呼ばれません。
		/// </summary>
		public abstract void Release();

		internal abstract void InternalStart();
		internal abstract void InternalFrameBegin();
		internal virtual void InternalUpdating() { }
		internal abstract void InternalUpdate();
		internal abstract void InternalUpdated();
		internal abstract void InternalDraw();
		internal abstract void InternalFrameEnd();
		internal abstract void InternalRendering();
		internal abstract void Destroy();
		internal abstract void OnLostDevice();
		internal abstract void OnResetDevice();
	}
}
