/*
 * Enum of four raise choices, fixed explicitly at the values 0 to 3.
 */
namespace ELLEDEX.COMMON
{
    public enum MM_RAISE_ITEM { MM_NONE = 0, MM_REGION = 1, MM_DESKTOP = 2, MM_HIDE = 3 };
}
