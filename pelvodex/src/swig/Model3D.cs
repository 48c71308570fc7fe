/*
 * Wraps a native 3D model behind a HandleRef. Create builds the model from a data pointer, its
 * size and a path, and returns null on a zero pointer. The other methods pass the stored handle to
 * the matching native call, and Destroy releases the model and clears the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig {

internal class Model3D : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Model3D(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Model3D obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      GC.SuppressFinalize(this);
    }
  }

  public static Model3D Create(GraphicsManager manager, System.IntPtr data, int size, string filepath) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.Model3D_Create(GraphicsManager.getCPtr(manager), data, size, filepath);
    // A zero pointer from the native side yields null, not a wrapper.
    Model3D ret = (cPtr == IntPtr.Zero) ? null : new Model3D(cPtr, true);
    return ret;
  }

  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.Model3D_Destroy(swigCPtr);
      swigCMemOwn = false;
      // Later calls on this wrapper pass a zero pointer.
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  public int GetMaterialCount() {
    int ret = pelvodexUnmanagedPINVOKE.Model3D_GetMaterialCount(swigCPtr);
    return ret;
  }

  public void SetEmissionColor(int ind, ref Color color) {
    pelvodexUnmanagedPINVOKE.Model3D_SetEmissionColor(swigCPtr, ind, ref color);
  }

}

}
