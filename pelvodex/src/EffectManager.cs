/*
 * Wraps a native effect manager built from a native graphics manager. CreateEffect reads an effect
 * file and wraps the native result in Effect, and PlayEffect starts one as an EffectHandle.
 * Projection, camera, stop and Update calls are forwarded to the native object. Destroy hands that
 * object to Collector and clears Manager, and the other members do not check it for null
 * afterwards.
 */
using System;
using pelvodex.swig;

namespace pelvodex
{
    public class EffectManager
    {
        /// <summary>
        /// Holds the native manager, which is null after Destroy.
        /// </summary>
        internal swig.EffectManager Manager { get; private set; }

        internal EffectManager(pelvodex.swig.GraphicsManager gm)
        {
            Manager = pelvodex.swig.EffectManager.Create(gm);

            Collector.RegistWeakObject(this);
        }

        internal void Destroy()
        {
            // The lock makes a concurrent second Destroy wait, so the native manager is pushed to
            // Collector only once; later calls return at the null check.
            lock (this)
            {
                if (Manager == null) return;
 
                Collector.Push(Manager);
                Manager = null;
            }
        }

        public Effect CreateEffect(string filepath)
        {
            if (FileManager.Exists(filepath))
            {
                unsafe
                {
                    var data = FileManager.ReadAllBytes(filepath);
                    // An empty file returns null here, because taking &data[0] of a zero-length
                    // array would throw.
                    if (data.Length == 0) return null;

                    // Pinning keeps the array from moving while native Create reads through the
                    // pointer, which is valid only inside this block.
                    fixed (byte* p = &data[0])
                    {
                        var nativeEffect = pelvodex.swig.Effect.Create(Manager, filepath, (IntPtr)p, data.Length);
                        if (nativeEffect != null)
                        {
                            return new Effect(nativeEffect);
                        }
                    }
                }
            }

            return null;
        }

        public EffectHandle PlayEffect(Effect effect, float x, float y, float z)
        {
            // Each handle keeps a reference to this manager alongside the native play result.
            return new EffectHandle(this, Manager.Play(effect.Native, x, y, z));
        }

        public void Set2DProjection(ref Vector2D screen, ref Vector2D magnification, float zn, float zf)
        {
            Manager.Set2DProjection(screen.X, screen.Y, magnification.X, magnification.Y, zn, zf);
        }

        public void Set2DCamera(float px, float py, float pz, float fx, float fy, float fz)
        {
            Manager.Set2DCamera(px, py, pz, fx, fy, fz);
        }

        public void StopAllEffects()
        {
            Manager.StopAllEffects();
        }

        internal void Update()
        {
            Manager.Update();
        }
    }
}
