/*
 * Wraps a native object handle: the parameterless constructor creates the object through the
 * P/Invoke layer, each method forwards the stored handle, and Dispose or the finalizer deletes it
 * at most once when owned.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig {
  internal class BufferExporter : IDisposable {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal BufferExporter(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// A null wrapper maps to a zero handle, so native calls get a null pointer instead of a
    /// NullReferenceException.
    /// </summary>
    internal static HandleRef getCPtr(BufferExporter obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~BufferExporter() {
      Dispose();
    }

    public virtual void Dispose() {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            // Clearing the flag first means a later Dispose, including the finalizer's, never
            // deletes the object twice.
            swigCMemOwn = false;
            pelvodexUnmanagedPINVOKE.delete_BufferExporter(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        // Runs even when the handle was already zero, so repeated Dispose calls stay harmless.
        GC.SuppressFinalize(this);
      }
    }

    public BufferExporter() : this(pelvodexUnmanagedPINVOKE.new_BufferExporter(), true) {
    }

    public IntPtr GetData() {
      return pelvodexUnmanagedPINVOKE.BufferExporter_GetData(swigCPtr);
    }

    public int GetSize() {
      int ret = pelvodexUnmanagedPINVOKE.BufferExporter_GetSize(swigCPtr);
      return ret;
    }

    public void Push(int value) {
      pelvodexUnmanagedPINVOKE.BufferExporter_Push__SWIG_0(swigCPtr, value);
    }

    public void Push(IntPtr values, int count) {
      pelvodexUnmanagedPINVOKE.BufferExporter_Push__SWIG_1(swigCPtr, values, count);
    }
  }
}
