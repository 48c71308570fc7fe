/*
 * Keeps scenes in 256 lists indexed by priority and drives each frame's passes over them in
 * ascending priority order. Added scenes wait in a queue and join their list at the next
 * StartUpdate, which first snapshots the living scenes for Rendering. Update runs three passes
 * over every list, then destroys and unlinks dead scenes. StartUpdate must run before Rendering,
 * since the snapshot starts null.
 */
using System.Collections.Generic;

namespace pelvodex
{
	internal class SceneManager
	{
		/// <summary>
		/// True only while Update's three passes or Rendering's draw pass are running.
		/// </summary>
		internal static bool Drawing
		{
			get;
			private set;
		}
		public static IEnumerable<Scene> AllScenes
		{
			get
			{
				return new SceneCollection();
			}
		}
		/// <summary>
		/// Index is the scene priority, so list 0 is visited first by every pass.
		/// </summary>
		private static LinkedList<Scene>[] scenes = null;
		private static Queue<Scene> newScenes = new Queue<Scene>();
		/// <summary>
		/// Taken before queued scenes are moved in, so a newly added scene is first rendered one
		/// frame after it joins a list, while a scene dying during Update is still rendered this
		/// frame.
		/// </summary>
		private static Scene[] renderingScenes = null;
		private static List<Scene> renderingScenesArray = new List<Scene>();

		static SceneManager()
		{
			Drawing = false;
			scenes = new LinkedList<Scene>[256];
			for (int i = 0; i < 256; i++)
			{
				scenes[i] = new LinkedList<Scene>();
			}
		}
		public static void AddScene(Scene scene)
		{
			// The scene is started at once but stays out of every frame pass until StartUpdate
			// moves it into its priority list.
			scene.InternalStart();
			newScenes.Enqueue(scene);
		}
		public static void StartUpdate()
		{
			renderingScenesArray.Clear();
			for (int i = 0; i < 256; i++)
			{
				foreach (Scene scene in scenes[i])
				{
					if (!scene.IsAlive)
						continue;
					renderingScenesArray.Add(scene);
				}
			}
			renderingScenes = renderingScenesArray.ToArray();
			while (newScenes.Count > 0)
			{
				Scene scene = newScenes.Dequeue();
				// Priority must index one of the 256 lists, or this throws.
				scenes[scene.Priority].AddLast(scene);
			}
			for (int i = 0; i < 256; i++)
			{
				// Walks nodes by hand because removing inside foreach throws; next is read before
				// Remove detaches the node.
				LinkedListNode<Scene> scene = scenes[i].First;
				while (scene != null)
				{
					if (scene.Value.IsAlive)
					{
						scene.Value.InternalFrameBegin();
						scene = scene.Next;
					}
					else
					{
						LinkedListNode<Scene> next = scene.Next;
						scene.Value.Destroy();
						scenes[i].Remove(scene);
						scene = next;
					}
				}
			}
		}
		public static void EndUpdate()
		{
			for (int i = 0; i < 256; i++)
			{
				foreach (Scene scene in scenes[i])
				{
					if (!scene.IsAlive)
						continue;
					scene.InternalFrameEnd();
				}
			}
		}
		public static void Update()
		{
			Drawing = true;
			// Separate loops ensure every scene's InternalUpdating finishes before any
			// InternalUpdate, and likewise for InternalUpdated.
			for (int i = 0; i < 256; i++)
			{
				foreach (Scene scene in scenes[i])
				{
					if (!scene.IsAlive)
						continue;
					scene.InternalUpdating();
				}
			}
			for (int i = 0; i < 256; i++)
			{
				foreach (Scene scene in scenes[i])
				{
					if (!scene.IsAlive)
						continue;
					scene.InternalUpdate();
				}
			}
			for (int i = 0; i < 256; i++)
			{
				foreach (Scene scene in scenes[i])
				{
					if (!scene.IsAlive)
						continue;
					scene.InternalUpdated();
				}
			}
			Drawing = false;

			for (int i = 0; i < 256; i++)
			{
				LinkedListNode<Scene> scene = scenes[i].First;
				while (scene != null)
				{
					if (scene.Value.IsAlive)
					{
						scene = scene.Next;
					}
					else
					{
						LinkedListNode<Scene> next = scene.Next;
						scene.Value.Destroy();
						scenes[i].Remove(scene);
						scene = next;
					}
				}
			}
		}
		public static void Rendering()
		{
			Drawing = true;
			for (int i = 0; i < 256; i++)
			{
				foreach (Scene scene in scenes[i])
				{
					if (!scene.IsAlive)
						continue;
					scene.InternalDraw();
				}
			}
			Drawing = false;

			Core.InternalCore.FrameBegin();
			Color clearColor = Color.Black;
			Core.GraphicsManager.Clear(true, true, ref clearColor);

			// Uses the snapshot, not the lists, so the rendered set matches the scenes alive when
			// StartUpdate ran.
			foreach (Scene scene in renderingScenes)
			{
				scene.InternalRendering();
			}

			Core.InternalCore.FrameEnd();
		}
		public static void FinalizeManager()
		{
			// Queued scenes never joined a list, so they are handled here; across both loops only
			// living or queued scenes are released, and every scene is destroyed.
			foreach (Scene scene in newScenes)
			{
				scene.Release();
				scene.Destroy();
			}
			newScenes.Clear();
			for (int i = 0; i < 256; i++)
			{
				foreach (Scene scene in scenes[i])
				{
					if (scene.IsAlive)
					{
						scene.Release();
						scene.Destroy();
					}
					else
					{
						scene.Destroy();
					}
				}
				scenes[i].Clear();
			}
		}

		internal static void OnLostDevice()
		{
			// Device events also reach queued scenes and dead ones not yet removed, unlike the
			// frame passes.
			foreach (Scene scene in newScenes)
			{
				scene.OnLostDevice();
			}
			for (int i = 0; i < 256; i++)
			{
				foreach (Scene scene in scenes[i])
				{
					scene.OnLostDevice();
				}
			}
		}
		internal static void OnResetDevice()
		{
			foreach (Scene scene in newScenes)
			{
				scene.OnResetDevice();
			}
			for (int i = 0; i < 256; i++)
			{
				foreach (Scene scene in scenes[i])
				{
					scene.OnResetDevice();
				}
			}
		}

		/// <summary>
		/// Each AllScenes read creates a new collection; it yields dead scenes not yet removed but
		/// never queued ones.
		/// </summary>
		public class SceneCollection : IEnumerable<Scene>
		{
			internal SceneCollection()
			{
			}

			public IEnumerator<Scene> GetEnumerator()
			{
				return new Enumerator();
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public class Enumerator : IEnumerator<Scene>
			{
				/// <summary>
				/// Kept in a non-readonly field so MoveNext advances this struct enumerator in
				/// place.
				/// </summary>
				private LinkedList<Scene>.Enumerator enumerator;
				private int priority = 0;
				internal Enumerator()
				{
					enumerator = SceneManager.scenes[0].GetEnumerator();
				}

				public Scene Current
				{
					get
					{
						return enumerator.Current;
					}
				}

				object System.Collections.IEnumerator.Current
				{
					get
					{
						return enumerator.Current;
					}
				}

				/// <summary>
				/// With scenes only in list 3, the loop steps priority to 1, 2, 3, then yields;
				/// once priority hits 256, every later call returns false.
				/// </summary>
				public bool MoveNext()
				{
					if (priority == 256)
						return false;
					while (!enumerator.MoveNext())
					{
						priority++;
						if (priority < 256)
						{
							enumerator = SceneManager.scenes[priority].GetEnumerator();
						}
						else if (priority == 256)
						{
							return false;
						}
					}
					return priority < 256;
				}

				public void Reset()
				{
					priority = 0;
					enumerator = SceneManager.scenes[0].GetEnumerator();
				}

				public void Dispose()
				{
					enumerator.Dispose();
				}
			}
		}
	}
}
