/*
 * Switches each display adapter between an emulated, locked EDID and its normal state by running
 * vendor batch scripts, then records the lock state in the registry and builds a JSON web
 * response. The display list is first reduced to one entry per adapter. Each remaining entry is
 * then dispatched by GPU brand to Intel, AMD or NVIDIA scripts, with a per-brand adapter counter
 * passed as an argument. Each script's WaitForExit result is added to a shared error total. That
 * total decides whether the lock flag is set to 1 or cleared.
 */
using ELLEDEX.COMMON;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace BrabeMex.MMWinSettings
{
    public class MMEDIDEmulation
    {
        public static string ForceCurrentEDID(bool add)
        {
            int displayCount_Intel = 0;
            int displayCount_AMD = 0;
            int displayCount_NVidia = 1;
            int errors = 0;

            Display mmd = new Display();
            List<DISPLAY_DEVICE> dispL = mmd.GetDisplayList(false, false);

            // Keeps one entry per adapter, keyed by the text between the first '{' and the first
            // '}' of DeviceKey. The first entry is always kept. A later entry is kept only if no
            // kept key contains its identifier, so two outputs of one adapter with keys like
            // "...{ABC}\0000" and "...{ABC}\0001" collapse to the first.
            List<DISPLAY_DEVICE> dispL2 = new List<DISPLAY_DEVICE>();
            for (int d = 0; d < dispL.Count; d++)
            {
                if (dispL2.Count == 0)
                {
                    dispL2.Add(dispL[d]);
                }
                else
                {
                    var host1 = dispL[d].DeviceKey.IndexOf(@"{") + 1;
                    var host2 = dispL[d].DeviceKey.IndexOf(@"}");

                    // An entry after the first whose key has no '}' after the opening brace is
                    // never added, so it runs no script.
                    if (host1 != -1 && host2 != -1 && host2 > host1)
                    {
                        var uuid1 = dispL[d].DeviceKey.Substring(host1, host2 - host1);
                        var dupeDevice = false;

                        for (int e = 0; e < dispL2.Count; e++)
                        {
                            if (dispL2[e].DeviceKey.Contains(uuid1))
                            {
                                dupeDevice = true;
                                break;
                            }
                        }

                        if (!dupeDevice)
                        {
                            dispL2.Add(dispL[d]);
                        }
                    }
                }
            }

            // Each distinct adapter gets one brand lookup, and a brand with no matching case below
            // runs no script.
            foreach (DISPLAY_DEVICE mmcur in dispL2)
            {
                APP_DISP_BRAND brandDisp = MMDisplay.GetDeviceFromId(mmcur.DeviceID);
                MMDebug.ConsoleWriteLine($"ForceCurrentEDID {add} to {brandDisp} of {dispL2.Count} adaptors");

                MMProcess mmp = null;
                switch (brandDisp)
                {
                    case APP_DISP_BRAND.MM_INTEL:
                        mmp = new MMProcess(true, ProcessWindowStyle.Hidden, true);
                        if (add)
                        {
                            // Intel takes one script per adapter, with no display index or adapter
                            // argument.
                            mmp.Load(null, $@"{Program.DIR_CORE}\edid\Intel\BBEnableLDC.bat", false);
                        }
                        else
                        {
                            mmp.Load(null, $@"{Program.DIR_CORE}\edid\Intel\BBDisableLDC.bat", false);
                        }

                        // The error total sums every WaitForExit result across all adapters and
                        // scripts, and the lock is set only if the sum is exactly zero.
                        errors += mmp.WaitForExit(30000);
                        displayCount_Intel++;
                        break;

                    case APP_DISP_BRAND.MM_AMD:
                        // AMD runs the script six times, for display slots 5 down to 0. Each run
                        // gets the adapter index, which starts at 0 and rises per AMD adapter, and
                        // the slot.
                        for (int f = 5; f >= 0; f--)
                        {
                            mmp = new MMProcess(true, ProcessWindowStyle.Hidden, true);
                            if (add)
                            {
                                string szFile = $@"{Program.DIR_CORE}\edid\AMD\Display{f}EDID.bin";
                                // Before each set, the slot's dump file is deleted so a file from
                                // an earlier run is never reused.
                                if (File.Exists(szFile)) File.Delete(szFile);
                                mmp.Load($"{displayCount_AMD} {f} \"{szFile}\"", $@"{Program.DIR_CORE}\edid\AMD\AMDSetEdid.bat", false);
                            }
                            else
                            {
                                mmp.Load($"{displayCount_AMD} {f}", $@"{Program.DIR_CORE}\edid\AMD\AMDRemEdid.bat", false);
                            }

                            errors += mmp.WaitForExit(20000);
                        }
                        displayCount_AMD++;
                        break;

                    case APP_DISP_BRAND.MM_NVIDIA:
                        // NVIDIA covers slots 6 down to 1, and its adapter number starts at 1. For
                        // example, the second NVIDIA adapter's first run gets "2 6" followed by
                        // the quoted Display6EDID.bin path.
                        for (int f = 6; f >= 1; f--)
                        {
                            mmp = new MMProcess(true, ProcessWindowStyle.Hidden, true);
                            if (add)
                            {
                                string szFile = $@"{Program.DIR_CORE}\edid\NVIDIA\Display{f}EDID.bin";
                                if (File.Exists(szFile)) File.Delete(szFile);
                                mmp.Load($"{displayCount_NVidia} {f} \"{szFile}\"", $@"{Program.DIR_CORE}\edid\NVIDIA\NVIDIASetEdid.bat", false);
                            }
                            else
                            {
                                mmp.Load($"{displayCount_NVidia} {f}", $@"{Program.DIR_CORE}\edid\NVIDIA\NVIDIARemEdid.bat", false);
                            }

                            errors += mmp.WaitForExit(20000);
                        }
                        displayCount_NVidia++;
                        break;
                }
            }

            // Outcomes: add with no errors sets the lock, remove always clears it, and add with
            // errors clears it and reports "lock failed". Every branch returns code 0.
            if (add && errors == 0)
            {
                MMRegistry.SetLockDisplays(1);

                // If any Intel adapter was handled, the message asks for a restart before the lock
                // takes effect.
                if (displayCount_Intel > 0)
                {
                    return MMJsonHelper.WebResponse(0, "Success: display format changed, please restart the appliance to force display lock");
                }

                return MMJsonHelper.WebResponse(0, "Success: display format changed and locked");
            }
            else
            {
                if (!add)
                {
                    MMRegistry.SetLockDisplays(0);
                    return MMJsonHelper.WebResponse(0, "Success: display format changed");
                }

                MMRegistry.SetLockDisplays(0);
                return MMJsonHelper.WebResponse(0, "Success: display format changed, lock failed");
            }
        }
    }
}
