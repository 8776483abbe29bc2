/*
 * Two context values, internal 1 and external 2; the default 0 has no name.
 */
using ELLEDEX.COMMON;
using ELLEDEX.SDK;

namespace ELLEDEX.SDK
{
	public enum CONTEXT
	{
		INTERNAL = 1,
		EXTERNAL = 2
	}
}
