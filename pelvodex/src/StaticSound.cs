/*
 * Plays a native sound on a fixed pool of layers. Each Play takes a free layer index from the
 * queue and records it under a new id in a shared static table. The static Update sweeps on every
 * hundredth call, starting with the first: it returns layers whose playback has ended to their
 * sound's queue and drops their ids. Stop only halts playback; the layer comes back on the next
 * sweep.
 */
using pelvodex.swig;
using System;
using System.Collections.Generic;

namespace pelvodex
{
    /// <summary>
    /// 静的なサウンドのオブジェクトクラスです。
    /// </summary>
    public class StaticSound
    {
        pelvodex.swig.StaticSound sound = null;
        float baseVolume = 1;

        float[] volumes = null;
        Queue<int> layers = new Queue<int>();

        internal StaticSound(pelvodex.swig.StaticSound sound, int layer, float baseVolume)
        {
            this.sound = sound;
            this.baseVolume = baseVolume;

            // Each layer gets one volume slot and one queued free index, so at most layer
            // instances of this sound play at once.
            volumes = new float[layer];
            for (int i = 0; i < layer; i++)
            {
                layers.Enqueue(i);
                volumes[i] = 1.0f;
            }
        }

        internal void Destroy()
        {
            if (this.sound == null) throw new Exception();

            lock (this)
            {
                Collector.Push(sound);
                GC.SuppressFinalize(this);
            }
        }

        ~StaticSound()
        {
            Destroy();
        }

        class StaticSoundInstance
        {
            public StaticSound Sound = null;
            public int Layer = 0;
        }

        static int checkCount = 0;
        internal static void Update()
        {
            if (checkCount % 100 == 0)
            {
                List<long> stopped = new List<long>();
                foreach (var v in instances)
                {
                    if (!v.Value.Sound.sound.IsPlay(v.Value.Layer))
                    {
                        stopped.Add(v.Key);
                        v.Value.Sound.layers.Enqueue(v.Value.Layer);
                    }
                }

                // Removal is kept out of the first loop because changing a Dictionary while
                // enumerating it throws.
                foreach (var v in stopped)
                {
                    instances.Remove(v);
                }
            }

            checkCount += 1;

        }

        internal static void FinalizeStaticSound()
        {
            // Resetting the counter makes the following Update sweep, wherever the cycle was.
            checkCount = 0;
            Update();
            instances.Clear();
        }

        public long Play(bool isLoop)
        {
            if (SoundManager.OutputStatic && layers.Count > 0)
            {
                long id = nextID;

                nextID += 1;

                StaticSoundInstance si = new StaticSoundInstance();
                si.Sound = this;
                si.Layer = layers.Dequeue();

                instances.Add(id, si);

                volumes[si.Layer] = 1;
                // Example: baseVolume 0.5, MasterVolume 1 and StaticVolume 0.8 give 100 × 1 × 0.5
                // × 1 × 0.8 = 40.
                sound.SetVolume(si.Layer, 100.0f * volumes[si.Layer] * baseVolume * SoundManager.MasterVolume * SoundManager.StaticVolume);

                sound.Play(si.Layer, isLoop);

                return id;
            }

            // A return of -1 means nothing played: either static output is off or every layer is
            // in use.
            return -1;
        }

        public static void Stop(long id)
        {

            if (instances.ContainsKey(id))
            {
                var instance = instances[id];
                instance.Sound.sound.Stop(instance.Layer);
            }
        }

        static long nextID = 0;
        static Dictionary<long, StaticSoundInstance> instances = new Dictionary<long, StaticSoundInstance>();
    }
}
