/*
 * Wraps a native stream sound and sends it volumes of 100 times the per-sound volume, base volume,
 * SoundManager.MasterVolume and SoundManager.StreamVolume. Playback and volume calls reach the
 * native object only while SoundManager.OutputStream is true. Destroy stops the sound and hands it
 * to Collector.Push.
 */
using System;

namespace pelvodex
{
	public class StreamSound
	{
		swig.StreamSound sound = null;

		float baseVolume = 1.0f;
		float volume = 1.0f;

		internal StreamSound(swig.StreamSound sound, float baseVolume)
		{
			this.sound = sound;
			this.baseVolume = baseVolume;
			// For example, a volume of 1, a base of 0.5, a master volume of 0.8 and a stream
			// volume of 1 give 100 × 1 × 0.5 × 0.8 × 1 = 40.
			sound.SetVolume(100f * volume * this.baseVolume * SoundManager.MasterVolume * SoundManager.StreamVolume);
		}

		/// <summary>
		/// 消去
		/// </summary>

		internal void Destroy()
		{

			// A repeated direct call throws here, and SuppressFinalize below keeps the finalizer
			// from making a second call.
			if (sound == null) throw new Exception();

            lock (this)
            {
                sound.Stop();

                Collector.Push(sound);
                sound = null;

                GC.SuppressFinalize(this);
            }
		}

		~StreamSound()
		{
			Destroy();
		}

		/// <summary>
		/// 再生
		/// </summary>
		/// <param name="loopCount">ループする回数(-1で無限ループ)</param>
		public void Play(int loopCount)
		{
            if (sound == null) throw new Exception();

			if (SoundManager.OutputStream)
			{
				sound.Play(loopCount);
			}
		}

		/// <summary>
		/// 停止
		/// </summary>
		public void Stop()
		{
            if (sound == null) throw new Exception();

			if (SoundManager.OutputStream)
			{
				sound.Stop();
			}
		}

		/// <summary>
		/// 音量を変える
		/// </summary>
		public void SetVolume(float volume)
		{
			// When OutputStream is false, the new volume is not stored either, so it is dropped
			// rather than applied later.
			if (SoundManager.OutputStream)
			{
				this.volume = volume;
				sound.SetVolume(100f * volume * baseVolume * SoundManager.MasterVolume * SoundManager.StreamVolume);
			}
		}

		/// <summary>
		/// 指定した時間をかけてフェードインしながら再生を開始する
		/// </summary>
		public void FadeIn(float second, float volume)
		{
			if (SoundManager.OutputStream)
			{
				this.volume = volume;
				sound.FadeIn(second, 100f * volume * baseVolume * SoundManager.MasterVolume * SoundManager.StreamVolume);
			}
		}

		/// <summary>
		/// 特定の時間をかけてフェードアウトしながら再生を終了する
		/// </summary>
		public void FadeOut(float second)
		{
			if (SoundManager.OutputStream)
			{
				sound.FadeOut(second);
			}
		}

		/// <summary>
		/// 秒でループポイントを指定する
		/// </summary>
		public void SetLoop(float start, float end)
		{
			if (SoundManager.OutputStream)
			{
				sound.SetLoop(start, end);
			}
		}
	}
}
