using System.Diagnostics;
using ELLEDEX.COMMON;

namespace LantaTec
{
    /// <summary>
    /// Sets the system time zone, date and time from the global settings page (needs the rights to
    /// do so). Windows: tzutil and the date/time commands; Linux: timedatectl and date.
    /// </summary>
    public static class MMDateTime
    {
        public static void SetSystemZone(bool isWindows, string zone)
        {
            if (isWindows)
                Run("tzutil", "/s", zone);
            else
                Run("timedatectl", "set-timezone", zone);
        }

        public static void SetSystemDate(bool isWindows, string date)
        {
            if (isWindows)
                Run("cmd.exe", "/c", "date " + date);
            else
                Run("date", "-s", date + " " + System.DateTime.Now.ToString("HH:mm:ss"));
        }

        public static void SetSystemTime(bool isWindows, string time)
        {
            if (isWindows)
                Run("cmd.exe", "/c", "time " + time);
            else
                Run("date", "-s", System.DateTime.Now.ToString("yyyy-MM-dd") + " " + time);
        }

        static void Run(string file, params string[] args)
        {
            try
            {
                // Each argument is passed separately, so a zone or date containing spaces stays
                // one argument.
                ProcessStartInfo psi = new ProcessStartInfo(file, args);
                psi.UseShellExecute = false;
                using (Process p = Process.Start(psi))
                {
                    // A process still running after 10 s makes ExitCode throw, and that is caught
                    // and logged below.
                    p.WaitForExit(10000);
                    if (p.ExitCode != 0)
                        MMDebug.ConsoleWriteLine("MMDateTime: " + file + " " + string.Join(" ", args) + " exit " + p.ExitCode);
                }
            }
            catch (System.Exception e)
            {
                MMDebug.ConsoleWriteLine("MMDateTime: " + e.Message);
            }
        }
    }
}
