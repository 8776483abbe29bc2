/*
 * Turns a power request into a delayed shutdown or restart by running the shutdown command through
 * a hidden MMProcess, and reports the result as a web response from MMJsonHelper.WebResponse: 0
 * with "Success" once the command has started, -1 with "Error" otherwise.
 */
using System.Diagnostics;

namespace ELLEDEX.COMMON
{
    public class MMPower
    {
        public enum MM_POWER
        {
            PWR_ACTIVE = 0,
            PWR_RESTART = 1,
            PWR_SHUTDOWN = 2,
        }
        /// <summary>
        /// PWR_ACTIVE, like any value other than the two handled ones, falls through to the error
        /// response. The arguments are passed without escaping. Success depends only on the process
        /// starting; the 7000 ms wait does not change the result.
        /// </summary>
        public static string PowerCMD(MM_POWER cmd)
        {
            string app;
            string args;
            MMProcess hProcess = new MMProcess(true, ProcessWindowStyle.Hidden);
            if (cmd == MM_POWER.PWR_SHUTDOWN)
            {
                app = @"shutdown";
                args = "/s /t 10";
                if (!hProcess.Load(args, app, false))
                {
                    return MMJsonHelper.WebResponse(-1, "Error", null);
                }
                hProcess.WaitForExit(7000);
                return MMJsonHelper.WebResponse(0, "Success", null);
            }
            else if (cmd == MM_POWER.PWR_RESTART)
            {
                app = @"shutdown";
                args = "/r /t 10";
                if (!hProcess.Load(args, app, false))
                {
                    return MMJsonHelper.WebResponse(-1, "Error", null);
                }
                hProcess.WaitForExit(7000);
                return MMJsonHelper.WebResponse(0, "Success", null);
            }
            return MMJsonHelper.WebResponse(-1, "Error", null);
        }
    }
}
