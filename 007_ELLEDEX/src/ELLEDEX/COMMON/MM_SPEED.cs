namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Play speed, sent as a number in the JSON (MM_PLAY.mmSpeed) and handed on to the decoder's
    /// play speed. The numbers are those of the TCP command -speed: 1 = 0.25, 2 = 0.5, 3 = x1,
    /// 4 = x2, 5 = x4, 6 = x16, 7 = x32.
    /// </summary>
    public enum MM_SPEED
    {
        MM_CLIENT_SPEED_ONE = 3,
    }
}
