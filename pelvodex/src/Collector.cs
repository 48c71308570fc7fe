/*
 * Delays the destruction of native engine objects and tracks wrapper objects through weak
 * references so they can all be destroyed together. Objects given to Push move through three
 * queues, advancing one stage on each Update, and are destroyed only after leaving the last stage,
 * within a per-call time budget. Once StoppedApplication is set, Push destroys objects immediately
 * instead. Clear forces a garbage collection, destroys every wrapper that is still alive, then
 * destroys everything left in the queues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelvodex
{
	public class Collector
	{
		/// <summary>
		/// Number of Update calls between sweeps of dead weak references. The counter starts at 0,
		/// so the first Update sweeps.
		/// </summary>
		const int weakCollectTime = 900;
		static int weakCollectCount = 0;
		static List<WeakReference> weakObjects = new List<WeakReference>();

		static System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

		/// <summary>
		/// An object pushed before an Update moves to released1 on that Update and to released2 on
		/// the next one. The Update after that destroys it at the earliest.
		/// </summary>
		static ThreadSafeQueue<object> released0 = new ThreadSafeQueue<object>();
		static ThreadSafeQueue<object> released1 = new ThreadSafeQueue<object>();
		static ThreadSafeQueue<object> released2 = new ThreadSafeQueue<object>();

		static bool stoppedApplication = false;
		public static bool StoppedApplication
		{
			get => stoppedApplication;
			set => stoppedApplication = value;
		}

		/// <summary>
		/// 未解放の数。
		/// </summary>
		public static int Count { get { return released0.Count + released1.Count + released2.Count; } }

		/// <summary>
		/// Counts only references whose target is still alive, and walks the whole list on each
		/// call.
		/// </summary>
		public static int WeakObjectCount { get { return weakObjects.Count((a) => a.IsAlive); } }

		internal static void RegistWeakObject(object o)
		{
			weakObjects.Add(new WeakReference(o));
		}

		/// <summary>
		/// The stopwatch is reset once and runs only around each Destroy, so it adds up destroy
		/// time only. The loop stops after the call that pushes the total past ms, so at least one
		/// waiting object is destroyed per call. Objects left over stay at the head of released2.
		/// </summary>
		internal static void Update(int ms = 16)
		{
			sw.Reset();
			while (released2.Count > 0)
			{
				sw.Start();
				Destroy(released2.Dequeue());
				sw.Stop();
				if (sw.ElapsedMilliseconds > ms)
				{
					break;
				}
			}

			// Destruction comes before the stage shifts, so objects moved in this call are not
			// destroyed in the same call. released1 is emptied before released0 moves into it, so
			// each object advances exactly one stage.
			while (released1.Count > 0)
			{
				released2.Enqueue(released1.Dequeue());
			}

			while (released0.Count > 0)
			{
				released1.Enqueue(released0.Dequeue());
			}

			if (weakCollectCount % weakCollectTime == 0)
			{
				for (int i = 0; i < weakObjects.Count; i++)
				{
					if (!weakObjects[i].IsAlive)
					{
						// The dead entry is overwritten by the last element and the list is
						// shortened, which avoids shifting elements but does not keep list order.
						weakObjects[i] = weakObjects[weakObjects.Count - 1];
						weakObjects.RemoveAt(weakObjects.Count - 1);
					}
				}
			}
			weakCollectCount++;
		}

		public static void Clear()
		{
			// Collecting twice around the finalizer wait also reclaims objects that were kept
			// alive only until their finalizers ran, before the list is filtered.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();

			weakObjects.RemoveAll(a => !a.IsAlive);
			// DestroyFrontObject throws for any type it does not list, so only those types can be
			// registered here.
			foreach (var weakObject in weakObjects)
			{
				object o = weakObject.Target;
				if (o != null)
				{
					DestroyFrontObject(o);
				}
			}
			weakObjects.Clear();

			// The queues are emptied oldest stage first, with no time budget.
			while (released2.Count > 0)
			{
				Destroy(released2.Dequeue());
			}
			while (released1.Count > 0)
			{
				Destroy(released1.Dequeue());
			}
			while (released0.Count > 0)
			{
				Destroy(released0.Dequeue());
			}
		}

		internal static void Push(object o)
		{
			// When StoppedApplication is true the stages are skipped and the object is destroyed
			// right away on the caller's thread.
			if (StoppedApplication)
			{
				Destroy(o);
			}
			else
			{
				released0.Enqueue(o);
			}
		}

		private static void DestroyFrontObject(object o)
		{
			if (o is Texture)
			{
				Texture texture = (Texture)o;
				texture.Destroy();
			}
			else if (o is Font)
			{
				Font font = (Font)o;
				font.Destroy();
			}
			else if (o is EffectManager)
			{
				EffectManager manager = (EffectManager)o;
				manager.Destroy();
			}
			else if (o is Effect)
			{
				Effect effect = (Effect)o;
				effect.Destroy();
			}
			else if (o is Scene3D)
			{
				Scene3D scene = (Scene3D)o;
				scene._Destroy();
			}
			else if (o is ModelObject3D)
			{
				ModelObject3D model = (ModelObject3D)o;
				model.Destroy();
			}
			else if (o is TerrainObject3D)
			{
				TerrainObject3D terrain = (TerrainObject3D)o;
				terrain.Destroy();
			}
			else if (o is ShallowFogObject3D)
			{
				ShallowFogObject3D shallowFog = (ShallowFogObject3D)o;
				shallowFog.Destroy();
			}
			else { throw new Exception(); }

		}

		private static void Destroy(object o)
		{
			// The first matching type check wins, and any type not listed throws. A StreamSound is
			// stopped before it is destroyed.
			if (o is swig.StaticSound)
			{
				swig.StaticSound sound = (swig.StaticSound)o;
				sound.Destroy();
			}
			else if (o is swig.StreamSound)
			{
				swig.StreamSound sound = (swig.StreamSound)o;
				sound.Stop();
				sound.Destroy();
			}
			else if (o is swig.Texture)
			{
				swig.Texture texture = (swig.Texture)o;
				texture.Destroy();
			}
			else if (o is swig.SpriteRenderer)
			{
				swig.SpriteRenderer renderer = (swig.SpriteRenderer)o;
				renderer.Destroy();
			}
			else if (o is swig.Font)
			{
				swig.Font font = (swig.Font)o;
				font.Destroy();
			}
			else if (o is swig.Effect)
			{
				swig.Effect effect = (swig.Effect)o;
				effect.Destroy();
			}
			else if (o is swig.EffectManager)
			{
				swig.EffectManager effect = (swig.EffectManager)o;
				effect.Destroy();
			}
			else if (o is swig.Scene3D)
			{
				swig.Scene3D scene = (swig.Scene3D)o;
				scene.Destroy();
			}
			else if (o is swig.Model3D)
			{
				swig.Model3D model = (swig.Model3D)o;
				model.Destroy();
			}
			else if (o is swig.ModelObject3D)
			{
				swig.ModelObject3D model = (swig.ModelObject3D)o;
				model.Destroy();
			}
			else if (o is swig.SpriteRenderer3D)
			{
				swig.SpriteRenderer3D renderer = (swig.SpriteRenderer3D)o;
				renderer.Destroy();
			}
			else if (o is swig.TerrainObject3D)
			{
				swig.TerrainObject3D terrain = (swig.TerrainObject3D)o;
				terrain.Destroy();
			}
			else if (o is swig.LineRenderer3D)
			{
				swig.LineRenderer3D lineRenderer = (swig.LineRenderer3D)o;
				lineRenderer.Destroy();
			}
			else if (o is swig.ShallowFogObject3D)
			{
				swig.ShallowFogObject3D fog = (swig.ShallowFogObject3D)o;
				fog.Destroy();
			}
			else { throw new Exception(); }
		}

	}
}
