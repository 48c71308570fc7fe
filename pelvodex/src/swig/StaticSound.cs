/*
 * Wraps a native sound object held by pointer. Create passes the core, a name and an in-memory
 * buffer to the native side, and returns null if it gets a zero pointer back. Play, Stop, Pause,
 * IsPlay and SetVolume forward that pointer with a layer index. Destroy frees the native object.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig
{
	internal class StaticSound : IDisposable {
		/// <summary>
		/// A HandleRef keeps this wrapper reachable until each native call that is given the
		/// pointer returns.
		/// </summary>
		private HandleRef swigCPtr;
		protected bool swigCMemOwn;

		internal StaticSound(IntPtr cPtr, bool cMemoryOwn) {
			swigCMemOwn = cMemoryOwn;
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(StaticSound obj) {
			// A null wrapper becomes a zero handle, so callers can pass null through without a
			// dereference.
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}

		public virtual void Dispose() {
			lock(this) {
				GC.SuppressFinalize(this);
			}
		}

		public static StaticSound Create(Core core, string filename, IntPtr data, int size, int layerCount, bool is3DSound) {
			IntPtr cPtr = pelvodexUnmanagedPINVOKE.StaticSound_Create(Core.getCPtr(core), filename, data, size, layerCount, is3DSound);
			StaticSound ret = (cPtr == IntPtr.Zero) ? null : new StaticSound(cPtr, true);
			return ret;
		}

		public void Destroy() {
			lock(this) {
			pelvodexUnmanagedPINVOKE.StaticSound_Destroy(swigCPtr);
			// Clearing ownership and the pointer makes later calls pass a zero pointer, not the
			// freed address.
			swigCMemOwn = false;
			swigCPtr = new HandleRef(null, IntPtr.Zero);
			GC.SuppressFinalize(this);
			}
		}

		public void Play(int layer, bool isLoop) {
		  pelvodexUnmanagedPINVOKE.StaticSound_Play(swigCPtr, layer, isLoop);
		}

		public void Stop(int layer) {
		  pelvodexUnmanagedPINVOKE.StaticSound_Stop(swigCPtr, layer);
		}

		public void Pause(int layer) {
		  pelvodexUnmanagedPINVOKE.StaticSound_Pause(swigCPtr, layer);
		}

		public bool IsPlay(int layer) {
		  bool ret = pelvodexUnmanagedPINVOKE.StaticSound_IsPlay(swigCPtr, layer);
		  return ret;
		}

		public void SetVolume(int layer, float fVolume) {
		  pelvodexUnmanagedPINVOKE.StaticSound_SetVolume(swigCPtr, layer, fVolume);
		}

	}
}
