/*
 * Creates static and streaming sounds and caches them by file path in weak-reference dictionaries,
 * so asking again for a path whose sound is still cached returns the same object. Each creation
 * chain goes from path to bytes to a pinned pointer to the swig native Create. A missing file or a
 * null native result yields null, and nothing is cached. Update advances StaticSound and prunes
 * dead cache entries every 15 calls, and FinalizeManager destroys everything still cached. The
 * volume fields never go below zero.
 */
using System;

namespace pelvodex
{
	/// <summary>
	/// サウンド管理クラス
	/// </summary>
	public class SoundManager
	{
		#region variables
		//マスターボリューム
		static float masterVolume = 1.0f;
		//非ストリーミング音楽のマスターボリューム
		static float staticVolume = 1.0f;
		//ストリーミング音楽のマスターボリューム
		static float streamVolume = 1.0f;
		//非ストリーミングを出力するか取得または設定する
		static bool outputStatic = true;
		//ストリーミングを出力するか取得または設定する
		static bool outputStream = true;
		//弱参照チェック用カウント
		static int weakCheckCount = 0;
		#endregion variables

		#region public member
		/// <summary>
		/// 非ストリーミングオブジェクトを生成する。
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		/// <param name="layer">レイヤー。Soundクラスで予め定義されている。</param>
		/// <param name="baseVolume">音量。1.0で100%、0.0で0%。</param>
		/// <param name="is3D">3Dとして使用するか。</param>
		/// <returns></returns>
		/// <remarks>低レイヤー用のコンストラクタ</remarks>
		public static StaticSound CreateStaticSound(string filepath, int layer, float baseVolume, bool is3D = false)
		{
			// A path that FileManager cannot find returns null without touching the cache.
			if (FileManager.Exists(filepath))
			{
				return CreateStaticSound(filepath, FileManager.ReadAllBytes(filepath), layer, baseVolume, is3D);
			}

			return null;
		}

		/// <summary>
		/// 非ストリーミングオブジェクトを生成する。
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		/// <param name="data">波形データ。拡張子がwavまたはoggでない場合、nullを指定することができる。その場合Directxが解析を行う。</param>
		/// <param name="layer">レイヤー。Soundクラスで予め定義されている。</param>
		/// <param name="baseVolume">音量。1.0で100%、0.0で0%。</param>
		/// <param name="is3D">3Dとして使用するか。</param>
		/// <returns></returns>
		/// <remarks>低レイヤー用のコンストラクタ</remarks>
		public unsafe static StaticSound CreateStaticSound(string filepath, byte[] data, int layer, float baseVolume, bool is3D = false)
		{	
			// fixed pins the array for the duration of the call so the native side gets a stable
			// address; a null or empty array gives a null pointer and a size of 0.
			fixed (byte* pdata = data)
			{
				return CreateStaticSound( filepath, (System.IntPtr)pdata, data != null ? data.Length : 0, layer, baseVolume, is3D );
			}
		}

		/// <summary>
		/// 非ストリーミングオブジェクトを生成する。
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		/// <param name="data">波形データ。拡張子がwavまたはoggでない場合、nullを指定することができる。その場合Directxが解析を行う。</param>
		/// <param name="size">データの大きさ</param>
		/// <param name="layer">レイヤー。Soundクラスで予め定義されている。</param>
		/// <param name="baseVolume">音量。1.0で100%、0.0で0%。</param>
		/// <param name="is3D">3Dとして使用するか。</param>
		/// <returns></returns>
		/// <remarks>低レイヤー用のコンストラクタ</remarks>
		public static StaticSound CreateStaticSound(string filepath, IntPtr data, int size, int layer, float baseVolume, bool is3D = false)
		{
			// A cache hit wins even when layer, baseVolume or is3D differ from the cached sound's.
			var sound = staticSounds.TryGetValue(filepath);
			if (sound != null) return sound;

			var swigSound = pelvodex.swig.StaticSound.Create(Core.InternalCore, filepath, data, size, layer, is3D);
			if (swigSound == null) return null;

			StaticSound s = new StaticSound(swigSound, layer, baseVolume);
			// Only successful creations reach the cache.
			staticSounds.Add(filepath, s);

			return s;
		}

		/// <summary>
		/// ストリーミングオブジェクトを生成する。
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		/// <param name="baseVolume">音量。1.0で100%、0.0で0%。</param>
		/// <returns></returns>
		/// <remarks>低レイヤー用のコンストラクタ</remarks>
		public static StreamSound CreateStreamSound(string filepath, float baseVolume)
		{
			// Streaming sounds follow the same path, bytes and pointer chain as static ones,
			// without the layer or 3D options.
			if (FileManager.Exists(filepath))
			{
				return CreateStreamSound( filepath, FileManager.ReadAllBytes(filepath), baseVolume);
			}

			return null;
		}

		/// <summary>
		/// ストリーミングオブジェクトを生成する。
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		/// <param name="data">波形データ。拡張子がWaveまたはOGGでない場合、nullを指定することができる。その場合Directxが解析を行う。</param>
		/// <param name="baseVolume">音量。1.0で100%、0.0で0%。</param>
		/// <returns></returns>
		/// <remarks>低レイヤー用のコンストラクタ</remarks>
		public unsafe static StreamSound CreateStreamSound(string filepath, byte[] data, float baseVolume)
		{
			fixed (byte* pdata = data)
			{
				return CreateStreamSound(filepath, (System.IntPtr)pdata, data != null ? data.Length : 0, baseVolume);
			}
		}

		/// <summary>
		/// ストリーミングオブジェクトを生成する。
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		/// <param name="data">波形データ。拡張子がWaveまたはOGGでない場合、nullを指定することができる。その場合Directxが解析を行う。</param>
		/// <param name="size">データの大きさ</param>
		/// <param name="baseVolume">音量。1.0で100%、0.0で0%。</param>
		/// <returns></returns>
		/// <remarks>低レイヤー用のコンストラクタ</remarks>
		public static StreamSound CreateStreamSound(string filepath, IntPtr data, int size, float baseVolume)
		{
			var sound = streamSounds.TryGetValue(filepath);
			if (sound != null) return sound;

			string encodeType = string.Empty;
			// The extension test is exact and case-sensitive: only ".wav" selects Wave, and every
			// other path, including ".WAV" or one with no extension, is decoded as OggVorbis.
			if( System.IO.Path.GetExtension(filepath) == ".wav")
			{
				encodeType = "Wave";
			}
			else
			{
				encodeType = "OggVorbis";
			}

			var swigSound = pelvodex.swig.StreamSound.Create(Core.InternalCore, filepath, data, size, encodeType );
			if (swigSound == null) return null;

			StreamSound s= new StreamSound(swigSound, baseVolume);
			streamSounds.Add(filepath, s);
			return s;
		}
		#endregion
		#region properties
		/// <summary>
		/// マスターボリュームを取得または設定する
		/// </summary>
		public static float MasterVolume 
		{
			get
			{
				return masterVolume;
			}
			set
			{
				// The value is clamped from below only: -0.2 becomes 0, while 1.5 is kept as it
				// is.
				masterVolume = Math.Max(0.0f, value);
			}
		}

		/// <summary>
		/// 非ストリーミングマスターボリュームを取得または設定する
		/// </summary>
		public static float StaticVolume 
		{
			get
			{
				return staticVolume;
			}
			set
			{
				staticVolume = Math.Max(0.0f, value);
			}
		}

		/// <summary>
		/// ストリーミングマスターボリュームを取得または設定する
		/// </summary>
		public static float StreamVolume 
		{
			get
			{
				return streamVolume;
			}
			set
			{
				streamVolume = Math.Max(0.0f, value);
			}
		}
		#endregion properties

		#region internal member
		internal static void Initialize()
		{

		}

		/// <summary>
		/// StaticSound.FinalizeStaticSound runs before any sound is destroyed. ToArray takes a
		/// snapshot of each cache first, so Destroy can change the dictionary without breaking the
		/// loop.
		/// </summary>
		internal static void FinalizeManager()
		{
			StaticSound.FinalizeStaticSound();



			foreach (var s in staticSounds.ToArray())
			{
				s.Value.Destroy();
			}

			foreach (var s in streamSounds.ToArray())
			{
				s.Value.Destroy();
			}

			// Collect, wait for finalizers, then collect again: objects released by finalizers are
			// reclaimed in the second pass, before Collector is cleared.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();

			Collector.Clear();
		}

		/// <summary>
		/// Called once per frame; StaticSound.Update runs before the cache is pruned.
		/// </summary>
		internal static void Update()
		{
			StaticSound.Update();

			Collect();
		}
		#endregion internal member
		#region private member
		/// <summary>
		/// Keyed by the exact filepath string, so two spellings of the same file create two
		/// separate sounds.
		/// </summary>
		static WeakReferenceDictionary<string, StaticSound> staticSounds = new WeakReferenceDictionary<string, StaticSound>();
		static WeakReferenceDictionary<string, StreamSound> streamSounds = new WeakReferenceDictionary<string, StreamSound>();

		/// <summary>
		/// インスタンスを15フレーム毎に監視する。
		/// </summary>
		static void Collect()
		{
			// Pruning runs on the very first call, when the count is 0, and then on every 15th
			// call: 0, 15, 30 and so on.
			if (weakCheckCount % 15 == 0)
			{
				staticSounds.ClearCollected();
				streamSounds.ClearCollected();
			}

			weakCheckCount++;
		}
		#endregion private member

		/// <summary>
		/// 非ストリーミングの出力を取得または設定する
		/// </summary>
		public static bool OutputStatic
		{
			get { return SoundManager.outputStatic; }
			set { SoundManager.outputStatic = value; }
		}

		/// <summary>
		/// ストリーミングを出力するか取得または設定する
		/// </summary>
		public static bool OutputStream
		{
			get { return SoundManager.outputStream; }
			set { SoundManager.outputStream = value; }
		}


	}
}
