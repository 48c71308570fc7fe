/*
 * Represents an object driven by a per-frame update. InternalUpdate runs the OnUpdate override,
 * then the Update event handlers, and counts frames in Time. BeVanished and Release end its life
 * through the OnVanish and OnDestruct hooks. Scene can be set only from within the assembly.
 */
using System;
using System.Collections.Generic;

namespace pelvodex
{
	public class Actor3D
	{
		private Action<Actor3D> update;
		public byte Priority = 0;

		private Scene3D scene = null;
		public Scene3D Scene
		{
			get { return scene; }
			internal set { scene = value; }
		}

		public event Action<Actor3D> Update
		{
			add
			{
				// Subscribing works without a lock. The handler is combined with a snapshot, which
				// is stored only if update still holds that snapshot; if another thread changed it
				// meanwhile, the loop retries with the new value so no handler is lost.
				Action<Actor3D> current = update;
				Action<Actor3D> previous;
				do
				{
					previous = current;
					Action<Actor3D> combined = (Action<Actor3D>)Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref update, combined, previous);
				} while (current != previous);
			}
			remove
			{
				Action<Actor3D> current = update;
				Action<Actor3D> previous;
				do
				{
					previous = current;
					Action<Actor3D> removed = (Action<Actor3D>)Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref update, removed, previous);
				} while (current != previous);
			}
		}

		private bool isAlive = false;
		public bool IsAlive
		{
			get { return isAlive; }
			private set { isAlive = value; }
		}

		private int time = 0;
		public int Time
		{
			get { return time; }
			private set { time = value; }
		}

		public bool IsShown = true;
		public bool IsUpdated = true;

		public Actor3D()
		{
			IsAlive = true;
		}
		
		public virtual void OnStart()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public virtual void OnVanish()
		{
		}
		public virtual void OnDestruct()
		{
		}

		public virtual void OnBeforeRendering()
		{
		}

		/// <summary>
		/// 外部から削除する場合、BeVanishとします。
		/// </summary>
		public void BeVanished()
		{
			// The IsAlive guard means the hooks run only once, even for repeated calls or calls
			// mixed with Release.
			if (!IsAlive) return;

			IsAlive = false;

			OnVanish();
			OnDestruct();
		}

		/// <summary>
		/// 外部から削除する場合、BeVanishを使用してください。
		/// </summary>
		public void Release()
		{
			if (!IsAlive) return;

			IsAlive = false;

			OnDestruct();
		}

		internal void InternalUpdate()
		{
			// When IsUpdated is false, no hooks or handlers run and Time does not advance.
			if (IsUpdated)
			{
				OnUpdate();
				if (update != null) update(this);
				Time += 1;
			}

		}
	}
}
