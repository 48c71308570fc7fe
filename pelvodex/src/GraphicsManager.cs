using System;
using pelvodex.swig;
using System.Collections.Generic;

namespace pelvodex
{
    public class GraphicsManager
    {
        internal static pelvodex.swig.GraphicsManager Native { get; private set; }
        private static int weakCheckCount = 0;

        private static WeakReferenceDictionary<string, Texture> textures =
            new WeakReferenceDictionary<string, Texture>();

        private static WeakReferenceDictionary<string, Font> fonts =
            new WeakReferenceDictionary<string, Font>();

        private static WeakReferenceDictionary<int, Texture> texturesNoFileNames =
            new WeakReferenceDictionary<int, Texture>();

        private static WeakReferenceDictionary<string, Model3D> model3ds =
            new WeakReferenceDictionary<string, Model3D>();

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
            Texture texture = textures.TryGetValue(filepath);
            if (texture != null) return texture;

            var texture_ = pelvodex.swig.Texture.Create(Native, filepath, data, size);
            if (texture_ == null) return null;

            Texture texture__ = new Texture(texture_);
            textures.Add(filepath, texture__);

            return texture__;
        }

        /// <summary>
        /// ファイルからテクスチャを作成(キャッシュはしない)
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static Texture CreateEditableTexture(string filepath)
        {
            if (FileManager.Exists(filepath))
            {
                unsafe
                {
                    var data = FileManager.ReadAllBytes(filepath);
                    if (data.Length == 0) return null;

                    fixed (byte* p = &data[0])
                    {
                        var texture_ = pelvodex.swig.Texture.CreateEditable(Native, (IntPtr)p, data.Length);
                        if (texture_ == null) return null;
                        Texture texture = new Texture(texture_);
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
            unsafe
            {
                TextureLockInfo textureInfo = new TextureLockInfo();
                TextureLockInfo textureInfo2 = new TextureLockInfo();

                // 読み込み用にロック
                if (texture.Lock(ref textureInfo) == false)
                {
                    return null;
                }

                // 新しい描画用テクスチャを作成
                Texture new_texture = GraphicsManager.CreateTexture(texture.Size);
                new_texture.Lock(ref textureInfo2);

                // コピー
                for (int y = 0; y < textureInfo.Size.Y; y++) 
                {
                    for (int x = 0; x < textureInfo.Size.X; x++) 
                    {
                        uint* pSrc = (uint*)((byte*)textureInfo.Pixels + textureInfo.Pitch * y + 4 * x);
                        uint* pTar = (uint*)((byte*)textureInfo2.Pixels + textureInfo2.Pitch * y + 4 * x);

                        *(int*)pTar = (int)*pSrc;
                    }
                }

                texture.Unlock();
                new_texture.Unlock();

                return new_texture;
            }
        }

        public static Texture CreateTexture(Point2D size)
        {
            var texture_ = pelvodex.swig.Texture.Create(Native, size.X, size.Y);
            if (texture_ == null) return null;

            Texture texture = new Texture(texture_);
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
            Font font = fonts.TryGetValue(filepath);
            if (font != null) return font;

            if (data.Length == 0) return null;

            unsafe
            {
                fixed(byte* p = &data[0])
                {
                    FontLoader.LoadingFontPath = filepath;

                    var font_ = pelvodex.swig.Font.Create(Native, System.IO.Path.GetFileNameWithoutExtension(filepath),
                        (IntPtr)p, data.Length);
                    if (font_ == null) return null;

                    Font font__ = new Font(font_);
                    Collector.RegistWeakObject(font__);
                    fonts.Add(filepath, font__);
                    return font__;
                }
            }
        }

        public static Model3D CreateModel3D(string filepath)
        {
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

            var model3d_ = pelvodex.swig.Model3D.Create(Native, data, size, filepath);
            if (model3d_ == null) return null;

            Model3D model3d__ = new Model3D(model3d_);
            model3ds.Add(filepath, model3d__);

            return model3d__;
        }

        public static ModelObject3D CreateModelObject3D(Model3D model)
        {
            ModelObject3D obj = new ModelObject3D(pelvodex.swig.ModelObject3D.Create(Native, model.SwigObject));
            Collector.RegistWeakObject(obj);

            return obj;
        }

        public static TerrainObject3D CreateTerrainObject3D()
        {
            pelvodex.swig.TerrainObject3D obj = pelvodex.swig.TerrainObject3D.Create(Native);
            TerrainObject3D obj2 = new TerrainObject3D(obj);
            Collector.RegistWeakObject(obj2);

            return obj2;
        }

        public static ShallowFogObject3D CreateShallowFogObject3D()
        {
            pelvodex.swig.ShallowFogObject3D obj = pelvodex.swig.ShallowFogObject3D.Create(Native);
            var obj2 = new ShallowFogObject3D(obj);
            Collector.RegistWeakObject(obj2);

            return obj2;
        }

        private static void Collect()
        {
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

        public override void OnBeforeRendering()
        {
            Scene.SetViewpointEnable(Index, true);

            Scene.SetViewpointCamera(Index, Position, Focus, Up);
            Scene.SetViewpointTarget(Index, Viewpoint);
        }

        public void SetPerspectiveProjection(float ovY, float aspect, float zn, float zf)
        {
            Scene.SetViewpointPerspectiveProjection(Index, ovY, aspect, zn, zf);
        }

        public void SetOrthographicProjection(float width, float height, float zn, float zf)
        {
            Scene.SetViewpointOrthographicProjection(Index, width, height, zn, zf); 
        }
    }
}
