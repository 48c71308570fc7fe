/*
 * Wraps a native streamed sound behind a HandleRef. Create asks the native side for an instance
 * and returns null when it gets back a zero pointer. The playback, volume, fade and loop methods
 * pass the stored handle to the matching native call. Destroy releases the native object and
 * clears the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig {

internal class StreamSound : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal StreamSound(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(StreamSound obj) {
    // A null wrapper maps to a zero handle, so callers can pass null straight to native calls.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      GC.SuppressFinalize(this);
    }
  }

  public static StreamSound Create(Core core, string filename, System.IntPtr data, int size, string pluginName) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.StreamSound_Create(Core.getCPtr(core), filename, data, size, pluginName);
    // The wrapper made here owns the native memory (cMemoryOwn is true).
    StreamSound ret = (cPtr == IntPtr.Zero) ? null : new StreamSound(cPtr, true);
    return ret;
  }

  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.StreamSound_Destroy(swigCPtr);
      swigCMemOwn = false;
      // After Destroy, every later call on this wrapper passes a zero pointer to the native side.
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  public void Play(int loopCount) {
    pelvodexUnmanagedPINVOKE.StreamSound_Play(swigCPtr, loopCount);
  }

  public void Stop() {
    pelvodexUnmanagedPINVOKE.StreamSound_Stop(swigCPtr);
  }

  public void Pause() {
    pelvodexUnmanagedPINVOKE.StreamSound_Pause(swigCPtr);
  }

  public bool IsPlay() {
    bool ret = pelvodexUnmanagedPINVOKE.StreamSound_IsPlay(swigCPtr);
    return ret;
  }

  public void SetVolume(float fVolume) {
    pelvodexUnmanagedPINVOKE.StreamSound_SetVolume(swigCPtr, fVolume);
  }

  public void FadeIn(float fSecond, float volume) {
    pelvodexUnmanagedPINVOKE.StreamSound_FadeIn(swigCPtr, fSecond, volume);
  }

  public void FadeOut(float fSecond) {
    pelvodexUnmanagedPINVOKE.StreamSound_FadeOut(swigCPtr, fSecond);
  }

  public void SetLoop(float fSecondStart, float fSecondEnd) {
    pelvodexUnmanagedPINVOKE.StreamSound_SetLoop(swigCPtr, fSecondStart, fSecondEnd);
  }

}

}
