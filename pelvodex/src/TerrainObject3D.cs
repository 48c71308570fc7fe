/*
 * Wraps a native terrain grid of tips. It is created empty, sized by Initialize or Load, and
 * edited per cell through the layer, ramp, texture and brush calls; Generate, BakeHeight and
 * OptimizeToRendering then work on the whole terrain. The wrapper keeps its own copy of the grid's
 * width and height counts, refreshed after Initialize and Load, and uses them to read the native
 * layer and collision arrays. Until one of those calls sets them, both counts are 0 and those
 * reads return empty arrays. Byte arrays are pinned with fixed while their address is passed to
 * native code. Destroy, called directly or from the finalizer, hands the native object to
 * Collector once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelvodex
{
    /// <summary>
    /// 地面のクラスです。
    /// </summary>
    public class TerrainObject3D
    {
        /// <summary>
        /// Size of one grid cell, used to turn a cell index into a position in
        /// GetCollisionPositions.
        /// </summary>
        public const float TipSize = 32;

        pelvodex.swig.TerrainObject3D swigObject;
        internal pelvodex.swig.TerrainObject3D SwigObject
        {
            get { return swigObject; }
            private set { swigObject = value; }
        }

        /// <summary>
        /// These are cached from the native object after Initialize or Load, and they bound the
        /// reads in GetLayerHeights and GetCollisionPositions.
        /// </summary>
        int widthCount = 0;
        int heightCount = 0;

        internal TerrainObject3D(pelvodex.swig.TerrainObject3D terrain)
        {
            SwigObject = terrain;
        }

        internal void Destroy()
        {
            lock (this)
            {
                // A null SwigObject means Destroy already ran, so a second call or the finalizer
                // returns without pushing again.
                if (SwigObject == null) return;
                Collector.Push(SwigObject);
                SwigObject = null;
                GC.SuppressFinalize(this);
            }
        }

        ~TerrainObject3D()
        {
            Destroy();
        }

        /// <summary>
        /// 地面情報を出力します。
        /// </summary>
        public unsafe byte[] Save()
        {
            var buf = SwigObject.Save();

            // Copies the native buffer byte by byte into a managed array of the reported size.
            var size = buf.GetSize();
            byte[] result = new byte[size];

            // fixed pins result so the raw pointer stays valid during the copy.
            fixed (byte* p_output = &(result[0]))
            {
                byte* p = (byte*)buf.GetData();
                for (int i = 0; i < result.Length; i++)
                {
                    p_output[i] = p[i];
                }
            }

            return result;
        }

        /// <summary>
        /// 地面情報を読込を行います。
        /// </summary>
        public unsafe void Load(byte[] buf)
        {
            // The array stays pinned until the native Load returns. The cached counts are re-read
            // afterwards so later array reads match the loaded grid.
            fixed (byte* p = &(buf[0]))
            {
                SwigObject.Load((IntPtr)p, buf.Length);

                widthCount = SwigObject.GetWidthCount();
                heightCount = SwigObject.GetHeightCount();
            }
        }
        
        /// <summary>
        /// 地面情報を初期化します。
        /// </summary>
        /// <param name="widthCount">横大きさ</param>
        /// <param name="heightCount">縦大きさ</param>
        public bool Initialize(int widthCount, int heightCount)
        {
            // The counts are taken from the native object, not from the arguments.
            if (SwigObject.Initialize(widthCount, heightCount))
            {
                this.widthCount = SwigObject.GetWidthCount();
                this.heightCount = SwigObject.GetHeightCount();
                return true;
            }

            // On failure the counts are cleared, so GetLayerHeights and GetCollisionPositions
            // return empty arrays instead of reading with stale sizes.
            this.widthCount = 0;
            this.heightCount = 0;
            return false;
        }
        
        /// <summary>
        /// 指定した地面パーツをロードして追加します(存在しないファイルは追加されない)
        /// </summary>
        /// <param name="target">追加先レイヤー</param>
        /// <param name="filepath">ファイルの絶対パス</param>
        public unsafe bool AddTipParts(int target, string filepath)
        {
            // A missing file returns false before any read or native call.
            if (!FileManager.Exists(filepath)) return false;

            var data = FileManager.ReadAllBytes(filepath);
            fixed (byte* p = &(data[0]))
            {
                return SwigObject.AddParts(target, (IntPtr)p, data.Length);
            }
        }

        /// <summary>
        /// 指定した座標のレイヤー数を引き上げます。
        /// </summary>
        /// <param name="partsIndex">埋め込み先テクスチャ</param>
        public bool IncreaseLayer(int x, int y, int partsIndex)
        {
            // This and the other per-cell edit calls below forward their arguments unchanged and
            // return the native success flag.
            return SwigObject.IncreaseLayer(x, y, partsIndex);
        }

        /// <summary>
        /// 指定した座標のレイヤー数を引き下げます。
        /// </summary>
        /// <param name="partsIndex">埋め込み先テクスチャ</param>
        public bool DecreaseLayer(int x, int y, int partsIndex)
        {
            return SwigObject.DecreaseLayer(x, y, partsIndex);
        }

        /// <summary>
        /// 指定した座標のレイヤー数を取得します。
        /// </summary>
        public int GetLayer(int x, int y)
        {
            return SwigObject.GetLayer(x, y);
        }

        /// <summary>
        /// 指定した座標のレイヤー数を設定します。
        /// </summary>
        /// <param name="partsIndex">埋め込み先テクスチャ</param>
        public bool SetLayer(int x, int y, int value, int partsIndex)
        {
            return SwigObject.SetLayer(x, y, value, partsIndex);
        }

        /// <summary>
        /// 指定した座標をスロープにします。
        /// </summary>
        public bool SetRamp(int x, int y)
        {
            return SwigObject.SetRamp(x, y);
        }

        /// <summary>
        /// 指定した座標をスロープを取り除きます。
        /// </summary>
        public bool RemoveRamp(int x, int y)
        {
            return SwigObject.RemoveRamp(x, y);
        }

        /// <summary>
        /// 視界計算を行うパーツに対する変更を禁止し計算に用います。
        /// </summary>
        public bool LockVision()
        {
            return SwigObject.LockVision();
        }

        /// <summary>
        /// 視界計算を行うパーツに対する変更を解除し計算に用いないようにします。
        /// </summary>
        public void UnlockVision()
        {
            SwigObject.UnlockVision();
        }

        /// <summary>
        /// 特殊パーツに対する変更を禁止し計算に用います。
        /// </summary>
        public bool LockSpecialMaterial(ref TextureLockInfo info)
        {
            return SwigObject.LockSpecial(ref info);
        }

        /// <summary>
        /// 特殊パーツに対する変更を解除し計算に用いないようにします。
        /// </summary>
        public void UnlockSpecialMaterial()
        {
            SwigObject.UnlockSpecial();
        }

        /// <summary>
        /// 地面の画像を生成します。
        /// </summary>
        public void Generate(bool glue = false)
        {
            SwigObject.Generate(glue);
        }

        /// <summary>
        /// 深度のベークを行います。
        /// </summary>
        public void BakeHeight()
        {
            SwigObject.BakeHeight();
        }

        /// <summary>
        /// テクスチャを設定します。
        /// </summary>
        public void SetTextureToTop(int index, Texture color, Texture normal, Texture specular)
        {
            // Valid top slots are 0 to 7. A null texture is passed to native code as null.
            if (!(index < 8)) throw new Exception();
            if (index < 0) throw new Exception();

            SwigObject.SetTextureToTop(index, color != null ? color.SwigObject : null, normal != null ? normal.SwigObject : null, specular != null ? specular.SwigObject : null);
        }

        /// <summary>
        /// テクスチャを設定します。
        /// </summary>
        public void SetTextureToSide(int index, Texture color, Texture normal, Texture specular)
        {
            // Only slots 0 and 1 exist for sides.
            if (!(index < 2)) throw new Exception();
            if (index < 0) throw new Exception();

            SwigObject.SetTextureToSide(index, color != null ? color.SwigObject : null, normal != null ? normal.SwigObject : null, specular != null ? specular.SwigObject : null);
        }

        /// <summary>
        /// テクスチャを設定します。
        /// </summary>
        public void SetTextureToSpecial(Texture color, Texture normal, Texture specular)
        {
            SwigObject.SetTextureToSpecial(color != null ? color.SwigObject : null, normal != null ? normal.SwigObject : null, specular != null ? specular.SwigObject : null);
        }


        public float GetHeightOnPoint(float x, float y)
        {
            return SwigObject.GetHeightOnPoint(x, y);
        }

        /// <summary>
        /// レイキャストを行います。
        /// </summary>
        /// <param name="result">交点</param>
        /// <returns>交点が存在した場合はtrue</returns>
        public bool RayCast(ref Vector3D from, ref Vector3D to, out Vector3D result)
        {
            // result starts as the default vector and is filled by the native call; per the return
            // value, it holds an intersection only when true is returned.
            result = default(Vector3D);
            return SwigObject.RayCast(ref from, ref to, ref result);
        }

        /// <summary>
        /// レイヤー座標をすべて返します。
        /// </summary>
        public unsafe int[] GetLayerHeights()
        {
            List<int> result = new List<int>();
            int* p = SwigObject.GetLayerHeights();

            // Reads exactly widthCount × heightCount ints, one per cell; a 10 × 8 grid yields 80
            // values.
            for (int i = 0; i < widthCount * heightCount; i++)
            {
                result.Add(p[i]);
            }

            return result.ToArray();
        }

        /// <summary>
        /// 衝突可能な位置を返します。
        /// </summary>
        /// <returns>始点としての位置</returns>
        public unsafe Vector2D[] GetCollisionPositions()
        {
            List<Vector2D> result = new List<Vector2D>();
            byte* p = SwigObject.GetCollisions();

            for (int i = 0; i < widthCount * heightCount; i++)
            {
                // Each cell with a nonzero collision byte is reported as the centre of its tip.
                if (p[i] > 0)
                {
                    // The index is row-major. With widthCount 4, i = 6 gives x = 2 and y = 1, so
                    // the point is (2 × 32 + 16, 1 × 32 + 16) = (80, 48).
                    int x = i % widthCount;
                    int y = i / widthCount;

                    Vector2D position = new Vector2D(x * TipSize + TipSize / 2, y * TipSize + TipSize / 2);

                    result.Add(position);
                }
            }

            return result.ToArray();
        }


        /// <summary>
        /// Forwards the brush settings to the native terrain. AddBlendUsingBrush takes no size of
        /// its own, only a parts index and a point.
        /// </summary>
        public void GenerateBrush(float size, float falloff, int value)
        {
            SwigObject.GenerateBrush(size, falloff, value);
        }

        public void AddBlendUsingBrush(int index, float x, float y)
        {
            SwigObject.AddBlendUsingBrush(index, x, y);
        }

        public void OptimizeToRendering()
        {
            SwigObject.OptimizeToRendering();
        }
    }
}
