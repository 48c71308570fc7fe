/*
 * Wraps a native texture that is built under a graphics manager in one of three ways. It can come
 * from a file name plus a data buffer, start empty at a given width and height, or be made
 * editable from a data buffer. Each factory returns null on a zero native pointer and marks the
 * wrapper as owner until Destroy. Pixel access follows Lock then Unlock, with Lock filling a
 * caller-supplied info struct.
 */
namespace pelvodex.swig {

class Texture : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Texture(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Texture obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      global::System.GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The file name, data pointer and size are all forwarded unchanged. A null manager becomes a
  /// zero pointer through GraphicsManager.getCPtr.
  /// </summary>
  public static Texture Create(GraphicsManager manager, string filename, global::System.IntPtr data, int size) {
    global::System.IntPtr cPtr = pelvodexUnmanagedPINVOKE.Texture_Create__SWIG_0(GraphicsManager.getCPtr(manager), filename, data, size);
    Texture ret = (cPtr == global::System.IntPtr.Zero) ? null : new Texture(cPtr, true);
    return ret;
  }

  /// <summary>
  /// Takes dimensions instead of a buffer; no range check on w or h is made on this side.
  /// </summary>
  public static Texture Create(GraphicsManager manager, int w, int h) {
    global::System.IntPtr cPtr = pelvodexUnmanagedPINVOKE.Texture_Create__SWIG_1(GraphicsManager.getCPtr(manager), w, h);
    Texture ret = (cPtr == global::System.IntPtr.Zero) ? null : new Texture(cPtr, true);
    return ret;
  }

  public static Texture CreateEditable(GraphicsManager manager, global::System.IntPtr data, int size) {
    global::System.IntPtr cPtr = pelvodexUnmanagedPINVOKE.Texture_CreateEditable(GraphicsManager.getCPtr(manager), data, size);
    Texture ret = (cPtr == global::System.IntPtr.Zero) ? null : new Texture(cPtr, true);
    return ret;
  }

  /// <summary>
  /// Native destroy runs first, then the handle is zeroed and ownership cleared inside the lock, so
  /// GetWidth, GetHeight and Lock called afterwards pass a zero pointer.
  /// </summary>
  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.Texture_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      global::System.GC.SuppressFinalize(this);
    }
  }

  public int GetWidth() {
    int ret = pelvodexUnmanagedPINVOKE.Texture_GetWidth(swigCPtr);
    return ret;
  }

  public int GetHeight() {
    int ret = pelvodexUnmanagedPINVOKE.Texture_GetHeight(swigCPtr);
    return ret;
  }

  /// <summary>
  /// info is passed by reference so native code can fill the caller's struct in place. The bool
  /// result comes straight from the native call.
  /// </summary>
  public bool Lock(ref TextureLockInfo info) {
    bool ret = pelvodexUnmanagedPINVOKE.Texture_Lock(swigCPtr, ref info);
    return ret;
  }

  /// <summary>
  /// Pairs with a preceding Lock on the same texture.
  /// </summary>
  public void Unlock() {
    pelvodexUnmanagedPINVOKE.Texture_Unlock(swigCPtr);
  }

  public global::System.IntPtr GetPointer() {
    global::System.IntPtr ret = pelvodexUnmanagedPINVOKE.Texture_GetPointer(swigCPtr);
    return ret;
  }
}

}
