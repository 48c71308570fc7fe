/*
 * Native core and graphics manager objects shared by every part of Core.
 */
namespace pelvodex
{
	public partial class Core
	{
        internal static pelvodex.swig.Core InternalCore { get; private set; } = null;
        internal static pelvodex.swig.GraphicsManager GraphicsManager { get; private set; } = null;
    }
}
