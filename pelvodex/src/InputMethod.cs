/*
 * Exposes one static native input-method object through static members that forward each read and
 * write to it. Initialize must run before any member is used. FinalizeInputMethod destroys the
 * object and clears the field, so the members cannot be used again until Initialize runs.
 */
using System.Text;

namespace pelvodex
{
	public class InputMethod
	{
		static pelvodex.swig.InputMethod inputMethod = null;

		internal static void Initialize(pelvodex.swig.Core core)
		{
			inputMethod = pelvodex.swig.InputMethod.Create(core);
		}

		/// <summary>
		/// Needs a prior Initialize, since it calls Destroy on the field before clearing it.
		/// </summary>
		internal static void FinalizeInputMethod()
		{
			inputMethod.Destroy ();
			inputMethod = null;
		}

		public static bool Enable
		{
			get { return inputMethod.GetEnable(); }
			set { inputMethod.SetEnable(value); }
		}

		public static string Text
		{
			get { return inputMethod.GetString(); }
			set { inputMethod.SetString(value); }
		}

		public static int CursorPosition
		{
			get { return inputMethod.GetCursorPosition(); }
			set { inputMethod.SetCursorPosition(value); }
		}

		public static bool IsComposing
		{
			get { return inputMethod.IsComposing(); }
		}

		public static string CompositionText
		{
			get { return inputMethod.GetCompositionString(); }
		}

		public static InputMethodCursorAttribute[] CompositionAttributes
		{
			get
			{
				// Builds a new array sized by the native attribute count and casts each native
				// attribute to InputMethodCursorAttribute in index order. A count of zero gives an
				// empty array.
				var ret = new InputMethodCursorAttribute[inputMethod.GetCompositionAttributeCount()];
				for (int i = 0; i < ret.Length; i++ )
				{
					ret[i] = (InputMethodCursorAttribute)inputMethod.GetCompositionAttribute(i);
				}
				return ret;
			}
		}

		public static bool IsOpenedCandidate()
		{
			return inputMethod.IsOpenedCandidate();
		}

		public static string GetCandidate(int ind)
		{
			return inputMethod.GetCandidate(ind);
		}

		public static int GetSelectedCandidateIndex()
		{
			return inputMethod.GetSelectedCandidateIndex();
		}

		public static int GetCandidateCount()
		{
			return inputMethod.GetCandidateCount();
		}

		public static bool SetIMEStatus(bool value)
		{
			return inputMethod.SetIMEStatus(value);
		}
	}
}
