/*
 * Wraps a native effect object: each wrapper registers with Collector when built, and Destroy or
 * the finalizer hands its native object to Collector.Push.
 */
using System;

namespace pelvodex
{
	// エフェクトを再生するためのクラス
	public class Effect
	{
		swig.Effect native;

        internal pelvodex.swig.Effect Native
        {
            get { return native; }
            private set { native = value; }
        }

		internal Effect(swig.Effect effect)
		{
			Native = effect;
            Collector.RegistWeakObject(this);
		}

		/// <summary>
		/// 消去
		/// </summary>
		internal void Destroy()
		{
			lock (this)
			{
				// A repeat call returns here, so the native object is pushed only once.
				if (Native == null) return;

				Collector.Push(Native);
				Native = null;

				GC.SuppressFinalize(this);
			}
		}

        ~Effect()
        {
            Destroy();
        }
	}
}
