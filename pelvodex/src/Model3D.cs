/*
 * Wraps a native SWIG model object, forwarding material-count queries and emission-color changes
 * to it, and hands it to Collector when destroyed, either explicitly or from the finalizer.
 */
using System;

namespace pelvodex {
    public class Model3D {
        // swigに依存したコード
        internal pelvodex.swig.Model3D SwigObject { get; private set; }

        // swigに依存したコード
        internal Model3D(pelvodex.swig.Model3D model) {
            this.SwigObject = model;
        }
        /// <summary>
        /// 所持しているデータを解放する。デストラクト無しでも動作する
        /// </summary>
        internal void Destroy() {
            // 既に解放済みの場合は何もできない。
            if (SwigObject == null) throw new Exception();
            // マルチスレッド的な排他処理
            lock (this) {
                // Nulling the handle makes a second Destroy throw, and later MaterialCount or
                // SetEmissionColor calls fail with NullReferenceException; suppressing
                // finalization stops the finalizer from reaching that throw.
                Collector.Push(SwigObject);
                SwigObject = null;
                GC.SuppressFinalize(this);
            }
        }
        /// <summary>
        /// オブジェクトが持つマテリアル数を返す
        /// </summary>
        public int MaterialCount {
            get {
                return this.SwigObject.GetMaterialCount();
            }
        }
        public void SetEmissionColor(int materialIndex, Color color) {
            this.SwigObject.SetEmissionColor(materialIndex, ref color);
        }
        
        // デストラクタ
        // インスタンス解放時に行う処理。
        ~Model3D() {
            // デストラクタで安全に所持しているデータを解放進める。
            Destroy();
        }
    }
}
