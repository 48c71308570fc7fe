/*
 * Checks that textures, fonts, models and sounds load from files in the directory Engine.Files
 * returns and are cached by path. A missing or unreadable file gives null. Locked texture memory
 * and sound settings must reach the native side as expected. Pixel reads raw 32-bit values from
 * locked memory, and the sound tests inspect native objects through Stand.
 */
using System.IO;
using pelvodex;
using Stand = pelvodex.swig.pelvodexUnmanagedPINVOKE;
using Xunit;

public class ResourceTests
{
	/// <summary>
	/// Rows are Pitch bytes apart and each pixel takes 4 bytes, so (2, 1) is read at Pixels + Pitch
	/// + 8; callers use it only between Lock and Unlock.
	/// </summary>
	static uint Pixel(TextureLockInfo info, int x, int y)
	{
		unsafe { return *(uint*)((byte*)info.Pixels + info.Pitch * y + 4 * x); }
	}

	[Fact]
	public void ATextureFromAFileIsCachedByPathAndAMissingFileGivesNull()
	{
		Engine.Start();
		string dir = Engine.Files();
		using (var bitmap = new System.Drawing.Bitmap(3, 2))
		{
			bitmap.SetPixel(2, 1, System.Drawing.Color.FromArgb(unchecked((int)0xFF102030)));
			bitmap.Save(Path.Combine(dir, "image.png"), System.Drawing.Imaging.ImageFormat.Png);
		}
		File.WriteAllBytes(Path.Combine(dir, "junk.png"), new byte[] { 1, 2, 3, 4 });

		var texture = GraphicsManager.CreateTexture("image.png");
		Assert.Equal(new Point2D(3, 2), texture.Size);
		// A second load of the same path returns the cached instance, while the editable load
		// below is a separate object.
		Assert.Same(texture, GraphicsManager.CreateTexture("image.png"));
		var editable = GraphicsManager.CreateEditableTexture("image.png");
		Assert.NotSame(texture, editable);
		var info = new TextureLockInfo();
		Assert.True(editable.Lock(ref info));
		Assert.Equal(0xFF102030u, Pixel(info, 2, 1));
		// A new Bitmap starts fully transparent, so pixels that were never set read as 0.
		Assert.Equal(0u, Pixel(info, 0, 0));
		editable.Unlock();
		// Four bytes that are not an image, and a file that does not exist, both give null from
		// either factory.
		Assert.Null(GraphicsManager.CreateTexture("junk.png"));
		Assert.Null(GraphicsManager.CreateEditableTexture("junk.png"));
		Assert.Null(GraphicsManager.CreateTexture("missing.png"));
		Assert.Null(GraphicsManager.CreateEditableTexture("missing.png"));
	}

	[Fact]
	public void LockedPixelsAreFilledChangedAndCopied()
	{
		Engine.Start();
		var texture = GraphicsManager.CreateTexture(new Point2D(4, 3));
		var info = new TextureLockInfo();
		Assert.True(texture.Lock(ref info));
		Assert.Equal(new Point2D(4, 3), info.Size);

		// The rectangle starts at x -1 and is clipped to the 4 by 3 texture. It colours columns 0
		// and 1 of rows 1 and 2 as 0xFFFF00FF and leaves (2, 2) at 0, as asserted below.
		Assert.True(info.FillRectangle(new RectI(-1, 1, 3, 5), new Color { R = 1, G = 0, B = 1, A = 1 }));
		Assert.True(info.FillPoint(3, 0, 0x11223344));
		// x 4 is one past the last column, so nothing is written and false is returned.
		Assert.False(info.FillPoint(4, 0, 0x11223344));
		Assert.True(info.FillRectangle(new RectI(3, 1, 1, 1), 0xFF00FF00));
		Assert.Equal(0xFFFF00FFu, Pixel(info, 1, 2));
		Assert.Equal(0u, Pixel(info, 2, 2));
		Assert.Equal(0x11223344u, Pixel(info, 3, 0));

		// Every magenta pixel from the clipped fill turns white, and the copy below still shows
		// this at (1, 2).
		Assert.True(info.ChangeColor(new Color { R = 1, G = 0, B = 1, A = 1 }, Color.White));
		Assert.Equal(0xFFFFFFFFu, Pixel(info, 0, 1));
		texture.Unlock();

		// The copy is made after Unlock and keeps the white, green and single-point pixels.
		var copy = GraphicsManager.CreateEditableTexture(texture);
		var copied = new TextureLockInfo();
		copy.Lock(ref copied);
		Assert.Equal(0xFFFFFFFFu, Pixel(copied, 1, 2));
		Assert.Equal(0xFF00FF00u, Pixel(copied, 3, 1));
		Assert.Equal(0x11223344u, Pixel(copied, 3, 0));
		copy.Unlock();
	}

	[Fact]
	public void FontsAndModelsAreCreatedFromFilesAndCachedByPath()
	{
		Engine.Start();
		Engine.Files("f.font", "m.model");

		var font = GraphicsManager.CreateFont("f.font");
		Assert.Same(font, GraphicsManager.CreateFont("f.font"));
		Assert.True(font.GetTextLength("ab") > 0);
		Assert.Null(GraphicsManager.CreateFont("missing.font"));
		var model = GraphicsManager.CreateModel3D("m.model");
		Assert.Same(model, GraphicsManager.CreateModel3D("m.model"));
		Assert.Null(GraphicsManager.CreateModel3D("missing.model"));
	}

	[Fact]
	public void StaticSoundTakesAFreeLayerAndGetsAStoppedOneBack()
	{
		Engine.Start();
		string dir = Engine.Files("se.wav");
		var sound = SoundManager.CreateStaticSound("se.wav", 2, 1);
		Assert.Same(sound, SoundManager.CreateStaticSound("se.wav", 2, 1));

		// Two plays get distinct ids, and once both layers are taken a third play returns -1.
		long first = sound.Play(false);
		long second = sound.Play(true);
		Assert.NotEqual(-1, first);
		Assert.NotEqual(first, second);
		Assert.Equal(-1, sound.Play(false));

		StaticSound.Stop(first);
		// A stopped layer comes back only after frames have run, and then exactly one play fits
		// again because second is still playing.
		Engine.Frames(100);
		Assert.NotEqual(-1, sound.Play(false));
		Assert.Equal(-1, sound.Play(false));

		StaticSound.Stop(second);
		Engine.Frames(100);
		// With static output off, play returns -1 even though a layer is free; the setting is
		// static, so it is switched back on.
		SoundManager.OutputStatic = false;
		Assert.Equal(-1, sound.Play(false));
		SoundManager.OutputStatic = true;
		Assert.Null(SoundManager.CreateStaticSound("missing.wav", 2, 1));
		// Given no data, the native side reads the file by its path.
		Assert.NotNull(SoundManager.CreateStaticSound(Path.Combine(dir, "se.wav"), null, 1, 1));

		// A one-second wave (8000 bytes a second) played once gives its layer back after its length.
		var wave = new System.Collections.Generic.List<byte>();
		wave.AddRange(System.Text.Encoding.ASCII.GetBytes("RIFF\0\0\0\0WAVEfmt "));
		// Five 32-bit fields follow "fmt ", then comes a data chunk of 8000 zero bytes, and the
		// RIFF size is left at 0.
		foreach (int field in new[] { 16, 0x10001, 8000, 8000, 0x80001 }) wave.AddRange(System.BitConverter.GetBytes(field));
		wave.AddRange(System.Text.Encoding.ASCII.GetBytes("data"));
		wave.AddRange(System.BitConverter.GetBytes(8000));
		wave.AddRange(new byte[8000]);
		File.WriteAllBytes(Path.Combine(dir, "second.wav"), wave.ToArray());
		var once = SoundManager.CreateStaticSound("second.wav", 1, 1);
		Assert.NotEqual(-1, once.Play(false));
		// A hundred quick frames do not free the single layer, but after a real second has passed
		// it is free again, so the release follows elapsed time rather than the frame count.
		Engine.Frames(100);
		Assert.Equal(-1, once.Play(false));
		System.Threading.Thread.Sleep(1000);
		Engine.Frames(100);
		Assert.NotEqual(-1, once.Play(false));
	}

	[Fact]
	public void StreamSoundVolumeFollowsTheMasterVolumes()
	{
		Engine.Start();
		string dir = Engine.Files("bgm.ogg");
		var sound = SoundManager.CreateStreamSound("bgm.ogg", 0.5f);
		// native is taken at index 0 before the second stream is created from its full path below.
		var native = Stand.LiveObjects<Stand.StreamSoundObject>()[0];
		Assert.NotNull(SoundManager.CreateStreamSound(Path.Combine(dir, "bgm.ogg"), null, 1));
		// The native volume uses a 0 to 100 scale, so a creation volume of 0.5 reads as 50.
		Assert.Equal(50f, native.Volume);

		SoundManager.MasterVolume = 0.5f;
		SoundManager.StreamVolume = -1;
		sound.SetVolume(1);
		// A negative stream volume gives 0 on the native side.
		Assert.Equal(0f, native.Volume);
		SoundManager.StreamVolume = 0.8f;
		sound.SetVolume(1);
		// 20 matches 1 × 0.5 master × 0.8 stream × the 0.5 given at creation × 100.
		Assert.Equal(20f, native.Volume, 3);

		SoundManager.OutputStream = false;
		sound.SetVolume(0.1f);
		sound.Play(-1);
		// With stream output off, neither the new volume nor the play request reaches the native
		// object.
		Assert.Equal(20f, native.Volume, 3);
		Assert.False(native.Playing);
		SoundManager.OutputStream = true;
		sound.Play(-1);
		Assert.True(native.Playing);
		// The master and stream volumes are static, so they are set back to 1.
		SoundManager.MasterVolume = 1;
		SoundManager.StreamVolume = 1;
	}
}
