/*
 * A scene that holds 3D actors and a native 3D scene. AddActor queues actors, and each frame
 * begins by merging the queue in priority order; actors are then updated in that order and
 * prepared before the native scene renders. The native scene exists only from InternalStart until
 * _Destroy hands it to Collector, and the viewpoint and object methods call it directly in that
 * window. BeVanished or Release ends the scene's life, and only after that may Destroy run.
 */
using System;
using System.Collections.Generic;

namespace pelvodex
{
	/// <summary>
	/// 3Dのアクターを管理し、ネイティブの3Dシーンを描画するシーンです。
	/// </summary>
	public class Scene3D : Scene
	{
		private List<Actor3D> actors = new List<Actor3D>();

		//生成されたがまだ追加されていないアクター
		private Queue<Actor3D> newActors = new Queue<Actor3D>();

		private swig.Scene3D native = null;

		public Scene3D()
		{
			Collector.RegistWeakObject(this);
		}

		~Scene3D()
		{
			_Destroy();
		}

		/// <summary>
		/// シーンにアクターを追加します。<br/>
		/// 既にシーンに所属している場合と、既に破棄されたシーンに追加しようとした場合に例外を起こします。
		/// </summary>
		public void AddActor(Actor3D actor)
		{
			if (!IsAlive) { throw new Exception("既に削除されたシーンにアクターを追加しようとしました。"); }
			if (actor.Scene != null) { throw new Exception("既にシーンに所属しています。"); }
			// The actor is bound and started at once but stays queued, so it is neither updated
			// nor rendered until the next InternalFrameBegin.
			actor.Scene = this;
			actor.OnStart();
			newActors.Enqueue(actor);
		}

		public override void BeVanished()
		{
			// The IsAlive check makes a second BeVanished or Release a no-op; actors still waiting
			// in the queue are vanished too.
			if (!IsAlive) { return; }
			IsAlive = false;

			foreach (Actor3D actor in actors) { actor.BeVanished(); }
			while (newActors.Count > 0) { newActors.Dequeue().BeVanished(); }

			OnVanish();
			OnDestruct();
		}

		public override void Release()
		{
			if (!IsAlive) { return; }
			IsAlive = false;

			foreach (Actor3D actor in actors) { actor.Release(); }
			// Unlike BeVanished, the actor list is emptied here instead of waiting for
			// InternalFrameBegin to drop dead actors.
			actors.Clear();
			while (newActors.Count > 0) { newActors.Dequeue().Release(); }

			OnDestruct();
		}

		public void SetViewpointEnable(int index, bool value)
		{
			native.SetViewpointEnable(index, value);
		}

		public void SetViewpointCamera(int index, Vector3D eye, Vector3D at, Vector3D up)
		{
			native.SetViewpointCamera(index, ref eye, ref at, ref up);
		}

		/// <summary>
		/// 指定した視点の描画先の矩形を設定します。
		/// </summary>
		public void SetViewpointTarget(int index, RectI target)
		{
			native.SetViewpointViewport(index, ref target);
		}

		public void SetViewpointPerspectiveProjection(int index, float ovY, float aspect, float zn, float zf)
		{
			native.SetViewpointPerspectiveProjection(index, ovY, aspect, zn, zf);
		}

		public void SetViewpointOrthographicProjection(int index, float width, float height, float zn, float zf)
		{
			native.SetViewpointOrthographicProjection(index, width, height, zn, zf);
		}

		public void AddObject(ModelObject3D o)
		{
			native.AddObject(o.SwigObject);
		}

		public void RemoveObject(ModelObject3D o)
		{
			native.RemoveObject(o.SwigObject);
		}

		public void AddObject(TerrainObject3D o)
		{
			native.AddObject(o.SwigObject);
		}

		public void RemoveObject(TerrainObject3D o)
		{
			native.RemoveObject(o.SwigObject);
		}

		public void AddObject(ShallowFogObject3D o)
		{
			native.AddObject(o.SwigObject);
		}

		public void RemoveObject(ShallowFogObject3D o)
		{
			native.RemoveObject(o.SwigObject);
		}

		/// <summary>
		/// ネイティブのシーンを解放待ちに回します。
		/// </summary>
		internal void _Destroy()
		{
			// The lock and null check let the finalizer and an explicit Destroy both call this,
			// with only the first call handing the native scene on.
			lock (this)
			{
				if (native == null) return;
				Collector.Push(native);
				native = null;
				GC.SuppressFinalize(this);
			}
		}

		internal override void InternalStart()
		{
			native = swig.Scene3D.Create(Core.GraphicsManager);
		}

		internal override void InternalFrameBegin()
		{
			//優先度の順に、同じ優先度では追加した順に並べる
			while (newActors.Count > 0)
			{
				Actor3D actor = newActors.Dequeue();
				// FindLastIndex finds the last actor whose priority is not higher, so equal
				// priorities keep arrival order; e.g. priorities [1,3,5] with a new 3 insert at
				// index 2, and when no actor qualifies it returns -1 and the actor goes to index
				// 0.
				actors.Insert(actors.FindLastIndex(a => a.Priority <= actor.Priority) + 1, actor);
			}
			// Dead actors, including ones vanished along with the scene, leave the list here
			// rather than during any iteration over it.
			actors.RemoveAll(a => !a.IsAlive);
		}

		internal override void InternalUpdate()
		{
			if (!IsUpdated) return;
			foreach (Actor3D actor in actors)
			{
				if (actor.IsAlive) actor.InternalUpdate();
			}
		}

		internal override void InternalUpdated()
		{
			if (IsUpdated) OnUpdated();
		}

		internal override void InternalDraw()
		{
		}

		internal override void InternalFrameEnd()
		{
		}

		internal override void InternalRendering()
		{
			if (!IsShown) return;

			foreach (Actor3D actor in actors)
			{
				if (actor.IsAlive && actor.IsShown) actor.OnBeforeRendering();
			}

			native.Rendering();
		}

		internal override void Destroy()
		{
			// The scene must have been vanished or released before Destroy.
			if (IsAlive) { throw new Exception(); }
			_Destroy();
		}

		internal override void OnLostDevice()
		{
			if (native != null) native.OnLostDevice();
		}

		internal override void OnResetDevice()
		{
			if (native != null) native.OnResetDevice();
		}
	}
}
