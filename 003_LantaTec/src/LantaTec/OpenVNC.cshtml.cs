/*
 * Starts or reuses a VNC server session for a five-number id and writes a JSON result holding the
 * websocket port into ViewData. A server tracked in Program._bbvnc_exec is reused when its
 * recorded ports, the id and the debug mode match its command line. Otherwise it is ended, free
 * ports are found, stale processes are killed and a new server is launched, with its ports saved
 * as user data for the next request. Each failure is reported as a -1 response rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec
{
    public class OpenVNCModel : PageModel
    {
        public void OnGet()
        {
            string msg;

            try
            {
                string mux;
                string pid = (string)HttpContext.Request.Query["id"];
                // The id must be exactly five integers separated by single spaces, such as '1 2 3
                // 4 5'; a double space yields an empty token that fails to parse.
                if (string.IsNullOrEmpty(pid) || pid.Split(' ').Length != 5 || !pid.Split(' ').All(n => int.TryParse(n, out _)))
                {
                    throw new ArgumentException("VNC " + LantaTec.Properties.strings.MM_INVALID + " " + LantaTec.Properties.strings.MM_ARGUMENTS);
                }

                // A disabled setting also kills running server instances, so existing sessions end
                // too.
                if (Program._bbvnc_allow == false)
                {
                    MMProcess.KillImageInstances("BBVNCServer.exe", Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
                    throw new ArgumentException("VNC " + LantaTec.Properties.strings.MM_DISABLED);
                }

                if (Program._bbvnc_exec != null)
                {
                    /* As long as a viewer isn't connected, we can support multiple sessions */
                    mux = string.Format("{0} {1} {2}", Program._bbvnc_exec.GetUsrData(), pid, Program._debug_mode_last_update);
                    // User data holds 'vncport wsport'. With ports 5990 and 5880, id '1 2 3 4 5'
                    // and debug mode 0, the rebuilt string is '5990 5880 1 2 3 4 5 0', which
                    // matches only an unchanged launch.
                    if (string.Compare(mux, Program._bbvnc_exec.GetCMDLine()) == 0)
                    {
                        // Token 1 is the websocket port, returned so the caller joins the running
                        // server.
                        string[] x = Program._bbvnc_exec.GetCMDLine().Split(' ');
                        ViewData["message"] = MMJsonHelper.WebResponse(0, LantaTec.Properties.strings.MM_SUCCESS, x[1]);
                        return;
                    }

                    // Any mismatch ends the old server before a new one starts.
                    Program._bbvnc_exec.ProcessEnd();
                    Program._bbvnc_exec = null;
                    MMDebug.ConsoleWriteLineDbg(0, ConsoleColor.Black, "BBVNCServer - Program._bbvnc_exec = null " + mux);
                }

                // The port search starts at 5880, and the variable holds the port to use
                // afterwards.
                int web_socket_port = 5880;
                if (MMIPHelper.GetFreeTCPPort(web_socket_port, ref web_socket_port) == false)
                {
                    /* No free TCP Port */
                    throw new ArgumentException("VNC ws(s) " + LantaTec.Properties.strings.MM_PORT + " " + LantaTec.Properties.strings.MM_UNAVAILABLE);
                }

                int vnc_port = 5990;
                if (MMIPHelper.GetFreeTCPPort(vnc_port, ref vnc_port) == false)
                {
                    /* No free TCP Port */
                    throw new ArgumentException("VNC " + LantaTec.Properties.strings.MM_PORT + " " + LantaTec.Properties.strings.MM_UNAVAILABLE);
                }

                // Untracked leftover server and websocket processes are killed too, so the new
                // ones can take their ports.
                MMProcess.KillImageInstances("BBVNCServer.exe", Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
                MMProcess.KillImageInstances("websockify.exe", Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);

                /* Launch VNC Server with its port and the web socket port */
                mux = string.Format("{0} {1} {2} {3}", vnc_port, web_socket_port, pid, Program._debug_mode_last_update);
                MMDebug.ConsoleWriteLineDbg(0, ConsoleColor.Black, "Launching BBVNCServer " + mux);
                // The window is hidden only when _debug_mode_last_update is 1, and the .exe suffix
                // is added only on Windows.
                Program._bbvnc_exec = new MMBBExec(mux, Program.DIR_CORE + "/vnc/BBVNCServer" + (Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS ? ".exe" : ""), true, (Program._debug_mode_last_update == 1) ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal, true, Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
                /* Save port assignments to reuse in case of concurrent sessions */
                Program._bbvnc_exec.SetUsrData(string.Format("{0} {1}", vnc_port, web_socket_port));

                ViewData["message"] = MMJsonHelper.WebResponse(0, LantaTec.Properties.strings.MM_SUCCESS, web_socket_port);
            }
            catch (Exception exception)
            {
                msg = MMJsonHelper.WebResponse(-1, string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, exception.Message), null);
                ViewData["message"] = msg;
            }
        }
    }
}
