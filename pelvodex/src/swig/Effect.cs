/*
 * Thin wrapper around a native effect pointer. Create returns null when the native call yields a
 * zero pointer. Destroy frees the native effect, then swaps in a zero handle so later getCPtr
 * calls pass a null pointer. Dispose only suppresses finalization; the native object is released
 * through Destroy.
 */
namespace pelvodex.swig {

class Effect : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Effect(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Effect obj) {
    // A null wrapper maps to a zero pointer for native calls.
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      global::System.GC.SuppressFinalize(this);
    }
  }

  public static Effect Create(EffectManager manager, string path, global::System.IntPtr data, int size) {
    global::System.IntPtr cPtr = pelvodexUnmanagedPINVOKE.Effect_Create(EffectManager.getCPtr(manager), path, data, size);
    Effect ret = (cPtr == global::System.IntPtr.Zero) ? null : new Effect(cPtr, true);
    return ret;
  }

  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.Effect_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      global::System.GC.SuppressFinalize(this);
    }
  }

}

}
