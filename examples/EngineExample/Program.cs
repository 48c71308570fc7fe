/*
 * What a game does with the engine: a scene with a sprite whose texture is drawn in code, moved
 * by an easing mover while the frame loop runs, then Exit and FinalizeCore.
 */
using System;
using pelvodex;

namespace EngineExample
{
	class Program
	{
		static void Main()
		{
			FileManager.SetRootDirectories(AppDomain.CurrentDomain.BaseDirectory);
			if (!Core.Initialize("EngineExample", new Point2D(640, 480), false)) return;

			var scene = new Scene2D();
			Core.AddScene(scene);

			var texture = GraphicsManager.CreateTexture(new Point2D(32, 32));
			var info = new TextureLockInfo();
			texture.Lock(ref info);
			info.FillRectangle(new RectI(0, 0, 32, 32), Color.White);
			texture.Unlock();

			var sprite = new Actor2DSprite { Texture = texture, Position = new Vector2D(100, 100) };
			scene.AddActor(sprite);
			sprite.AddMover(Actor2DMover.EasePositionTo(new Vector2D(500, 300), EasingStart.Late, EasingEnd.Over), 0, 60);

			int frame = 0;
			while (Core.DoEvent())
			{
				Core.Update();
				frame++;
				if (frame % 15 == 0)
				{
					Console.WriteLine("frame {0,3}: sprite at ({1:F1}, {2:F1})", frame, sprite.Position.X, sprite.Position.Y);
				}
				if (frame == 90) Core.Exit();
			}
			Console.WriteLine("frame rate: {0:F1} fps", Core.FPS);

			Core.FinalizeCore();
			Console.WriteLine("finalized");
		}
	}
}
