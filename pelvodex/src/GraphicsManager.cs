/*
 * Static front for the native graphics manager, creating textures, fonts, 3D models and scene
 * objects as wrappers over native objects. Path-keyed caches return the existing wrapper for a
 * path already loaded, and textures without a path are stored under an increasing numeric ID.
 * Initialize must run before any creation call, because every one of them passes Native. Update
 * runs Collect, which prunes the texture and model caches periodically, and FinalizeManager
 * destroys cached textures and models, runs garbage collection and clears Collector before the
 * loaders are finalized.
 */
using System;
using pelvodex.swig;
using System.Collections.Generic;

namespace pelvodex
{
    public class GraphicsManager
    {
        /// <summary>
        /// Assigned from Core in Initialize and null before that.
        /// </summary>
        internal static pelvodex.swig.GraphicsManager Native { get; private set; }
        /// <summary>
        /// Counts Update calls so that Collect prunes only on some of them.
        /// </summary>
        private static int weakCheckCount = 0;

        private static WeakReferenceDictionary<string, Texture> textures =
            new WeakReferenceDictionary<string, Texture>();

        private static WeakReferenceDictionary<string, Font> fonts =
            new WeakReferenceDictionary<string, Font>();

        /// <summary>
        /// Holds editable and blank-sized textures, which have no path to key on.
        /// </summary>
        private static WeakReferenceDictionary<int, Texture> texturesNoFileNames =
            new WeakReferenceDictionary<int, Texture>();

        private static WeakReferenceDictionary<string, Model3D> model3ds =
            new WeakReferenceDictionary<string, Model3D>();

        /// <summary>
        /// Incremented after each entry into texturesNoFileNames and never decremented, so each ID
        /// is used once.
        /// </summary>
        private static int nextID = 0;

        public static int GetCachedTextureNoFileNamesCount()
        {
            return texturesNoFileNames.Count;
        }

        internal static void Initialize()
        {
            Native = Core.GraphicsManager;
            FontLoader.Initialize();
            EffectLoader.Initialize();
        }

        internal static void FinalizeManager()
        {
            // Each loop walks a ToArray snapshot, so the dictionary itself is not being enumerated
            // while wrappers are destroyed.
            foreach (KeyValuePair<string, Texture> ptr in textures.ToArray())
            {
                ptr.Value.Destroy();
            }

            foreach (KeyValuePair<int, Texture> ptr in texturesNoFileNames.ToArray())
            {
                ptr.Value.Destroy();
            }

            foreach (KeyValuePair<string, Model3D> ptr in model3ds.ToArray())
            {
                ptr.Value.Destroy();
            }

            // Collect, wait for finalizers, then collect again, so objects released by finalizers
            // get reclaimed before Collector is cleared and the loaders are finalized.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Collector.Clear();

            FontLoader.FinalizeLoader();
            EffectLoader.FinalizeLoader();
        }

        internal static void Update()
        {
            Collect();
        }

        /// <summary>
        /// ファイルからテクスチャを作成する(キャッシュを使用)
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static Texture CreateTexture(string filepath)
        {
            // A cache hit returns before the file is read.
            Texture texture = textures.TryGetValue(filepath);
            if (texture != null) return texture;

            if (FileManager.Exists(filepath))
            {
                return CreateTexture(filepath, FileManager.ReadAllBytes(filepath));
            }

            return null;
        }

        /// <summary>
        /// テクスチャを作成する(キャッシュを使用)
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Texture CreateTexture(string filepath, byte[] data)
        {
            // Empty data returns null before &data[0], which would throw on a zero-length array.
            if (data.Length == 0) return null;

            unsafe
            {
                fixed (byte* p = &data[0])
                {
                    return CreateTexture(filepath, (IntPtr)p, data.Length);
                }
            }
        }

        /// <summary>
        /// テクスチャを作成する(キャッシュを使用)
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Texture CreateTexture(string filepath, IntPtr data, int size)
        {
            // The cache is checked here as well, because this overload can be called directly with
            // a pointer.
            Texture texture = textures.TryGetValue(filepath);
            if (texture != null) return texture;

            var nativeTexture = pelvodex.swig.Texture.Create(Native, filepath, data, size);
            if (nativeTexture == null) return null;

            texture = new Texture(nativeTexture);
            // Only successful creations are cached, so a failed path is retried on its next call.
            textures.Add(filepath, texture);

            return texture;
        }

        /// <summary>
        /// ファイルからテクスチャを作成(キャッシュはしない)
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static Texture CreateEditableTexture(string filepath)
        {
            // Editable textures are never looked up by path: each call creates a new texture and
            // stores it under a fresh ID.
            if (FileManager.Exists(filepath))
            {
                unsafe
                {
                    var data = FileManager.ReadAllBytes(filepath);
                    if (data.Length == 0) return null;

                    fixed (byte* p = &data[0])
                    {
                        var nativeTexture = pelvodex.swig.Texture.CreateEditable(Native, (IntPtr)p, data.Length);
                        if (nativeTexture == null) return null;
                        Texture texture = new Texture(nativeTexture);
                        texturesNoFileNames.Add(nextID, texture);
                        nextID++;

                        return texture;
                    }
                }   
            }

            return null;
        }

        /// <summary>
        /// テクスチャを複製
        /// </summary>
        /// <param name="texture"></param>
        /// <returns></returns>
        public static Texture CreateEditableTexture(Texture texture)
        {
            // Copies the pixels of a lockable texture into a new blank texture of the same size,
            // returning null if the source cannot be locked.
            unsafe
            {
                TextureLockInfo textureInfo = new TextureLockInfo();
                TextureLockInfo newTextureInfo = new TextureLockInfo();

                // 読み込み用にロック
                if (texture.Lock(ref textureInfo) == false)
                {
                    return null;
                }

                // 新しい描画用テクスチャを作成
                Texture newTexture = GraphicsManager.CreateTexture(texture.Size);
                newTexture.Lock(ref newTextureInfo);

                // コピー
                for (int y = 0; y < textureInfo.Size.Y; y++) 
                {
                    for (int x = 0; x < textureInfo.Size.X; x++) 
                    {
                        // Row offsets use each texture's own Pitch, which can exceed width times
                        // 4, and each pixel is 4 bytes. For example, with pitch 1024, x = 3, y = 2
                        // the offset is 2*1024 + 12 = 2060.
                        uint* pSrc = (uint*)((byte*)textureInfo.Pixels + textureInfo.Pitch * y + 4 * x);
                        uint* pTar = (uint*)((byte*)newTextureInfo.Pixels + newTextureInfo.Pitch * y + 4 * x);

                        *pTar = *pSrc;
                    }
                }

                // Both textures stay locked for the whole copy and are unlocked only after it.
                texture.Unlock();
                newTexture.Unlock();

                return newTexture;
            }
        }

        /// <summary>
        /// Creates a blank texture of the given size, registered under the next ID rather than a
        /// path.
        /// </summary>
        public static Texture CreateTexture(Point2D size)
        {
            var nativeTexture = pelvodex.swig.Texture.Create(Native, size.X, size.Y);
            if (nativeTexture == null) return null;

            Texture texture = new Texture(nativeTexture);
            texturesNoFileNames.Add(nextID, texture);
            nextID++;

            return texture;
        }

        public static Font CreateFont(string filepath)
        {
            Font font = fonts.TryGetValue(filepath);
            if (font != null) return font;

            if (FileManager.Exists(filepath))
            {
                return CreateFont(filepath, FileManager.ReadAllBytes(filepath));
            }

            return null;
        }

        public static Font CreateFont(string filepath, byte[] data)
        {
            // The cache is checked again, because this overload is public and can be called
            // without the path-only overload.
            Font font = fonts.TryGetValue(filepath);
            if (font != null) return font;

            if (data.Length == 0) return null;

            unsafe
            {
                fixed(byte* p = &data[0])
                {
                    // Set on FontLoader before the native call, and left set even when creation
                    // fails.
                    FontLoader.LoadingFontPath = filepath;

                    // The native font is named by the file name alone, so "data/title.aff" gives
                    // "title", while the cache key stays the full path.
                    var nativeFont = pelvodex.swig.Font.Create(Native, System.IO.Path.GetFileNameWithoutExtension(filepath),
                        (IntPtr)p, data.Length);
                    if (nativeFont == null) return null;

                    font = new Font(nativeFont);
                    // Fonts are registered with Collector and also cached by path.
                    Collector.RegistWeakObject(font);
                    fonts.Add(filepath, font);
                    return font;
                }
            }
        }

        public static Model3D CreateModel3D(string filepath)
        {
            // The cache is consulted only in the pointer overload, so a cached path still has its
            // file read here.
            if (FileManager.Exists(filepath))
            {
                return CreateModel3D(filepath, FileManager.ReadAllBytes(filepath));
            }

            return null;
        }

        public static Model3D CreateModel3D(string filepath, byte[] data)
        {
            if (data.Length == 0) return null;

            unsafe
            {
                fixed (byte* p = &data[0])
                {
                    return CreateModel3D(filepath, (IntPtr)p, data.Length);
                }
            }
        }

        public static Model3D CreateModel3D(string filepath, IntPtr data, int size)
        {
            Model3D model3d = model3ds.TryGetValue(filepath);
            if (model3d != null) return model3d;

            // Argument order here is data, size and then path, unlike Texture.Create.
            var nativeModel3d = pelvodex.swig.Model3D.Create(Native, data, size, filepath);
            if (nativeModel3d == null) return null;

            model3d = new Model3D(nativeModel3d);
            model3ds.Add(filepath, model3d);

            return model3d;
        }

        public static ModelObject3D CreateModelObject3D(Model3D model)
        {
            // Model objects are not cached: each call makes a new native object over the shared
            // model and registers it with Collector.
            ModelObject3D modelObject = new ModelObject3D(pelvodex.swig.ModelObject3D.Create(Native, model.SwigObject));
            Collector.RegistWeakObject(modelObject);

            return modelObject;
        }

        public static TerrainObject3D CreateTerrainObject3D()
        {
            pelvodex.swig.TerrainObject3D nativeTerrain = pelvodex.swig.TerrainObject3D.Create(Native);
            TerrainObject3D terrain = new TerrainObject3D(nativeTerrain);
            Collector.RegistWeakObject(terrain);

            return terrain;
        }

        public static ShallowFogObject3D CreateShallowFogObject3D()
        {
            pelvodex.swig.ShallowFogObject3D nativeFog = pelvodex.swig.ShallowFogObject3D.Create(Native);
            var fog = new ShallowFogObject3D(nativeFog);
            Collector.RegistWeakObject(fog);

            return fog;
        }

        private static void Collect()
        {
            // Pruning runs on the first call (count 0) and then on every 600th: 600, 1200 and so
            // on. Only textures, editable textures and models are pruned, not fonts.
            if (weakCheckCount % 600 == 0)
            {
                textures.ClearCollected();
                texturesNoFileNames.ClearCollected();
                model3ds.ClearCollected();
            }

            weakCheckCount++;
        }

        public static bool IsSupportVertexShader3()
        {
            return Native.IsSupportVertexShader3();
        }

        public static bool IsSupportPixelShader3()
        {
            return Native.IsSupportPixelShader3();
        }
    }

    /// <summary>
    /// Camera actor that writes its settings into the scene viewpoint chosen by Index.
    /// </summary>
    public class Actor3DCamera : Actor3D
    {
        public int Index;
        public Vector3D Focus;    /// < 注視点
        public Vector3D Position; ///< カメラ座標
        public Vector3D Up;       ///< 上ベクトル
        public RectI Viewpoint;

        public Actor3DCamera()
        {
        }

        /// <summary>
        /// Reapplied before every render, so changes to Position, Focus, Up or Viewpoint take
        /// effect on the next frame.
        /// </summary>
        public override void OnBeforeRendering()
        {
            Scene.SetViewpointEnable(Index, true);

            Scene.SetViewpointCamera(Index, Position, Focus, Up);
            Scene.SetViewpointTarget(Index, Viewpoint);
        }

        public void SetPerspectiveProjection(float ovY, float aspect, float zn, float zf)
        {
            // Projection is sent to the scene at once and not stored on the actor, unlike the
            // camera fields.
            Scene.SetViewpointPerspectiveProjection(Index, ovY, aspect, zn, zf);
        }

        public void SetOrthographicProjection(float width, float height, float zn, float zf)
        {
            Scene.SetViewpointOrthographicProjection(Index, width, height, zn, zf); 
        }
    }
}
