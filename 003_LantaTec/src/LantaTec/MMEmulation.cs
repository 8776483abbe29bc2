/*
 * Supplies emulated data so the program can run without real servers. It builds emulated input
 * groups with sample grid layouts. It also runs an optional background loop that asks the local
 * appliance bridge for the current composition and plays it on each appliance region with random
 * layouts. The static _doDemo flag controls that loop: Demo sets it, and the loop checks it before
 * each cycle.
 */
using System;
using ELLEDEX.COMMON;
using AltaTec;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LantaTec
{
    public static class MMEmulation
    {
        /// <summary>
        /// For each of groupCount passes, creates one emulated instance of each of the four server
        /// classes, registers it with MMComposer and, when layoutList is given, appends its sample
        /// layouts. An exception stops the remaining passes and is only logged; groups registered
        /// before it stay registered.
        /// </summary>
        public static void AddEmulatedInputsAndLayouts(int groupCount, List<MM_LAYOUT> layoutList)
        {
            try
            {
                for (int iii = 0; iii < groupCount; iii++)
                {
                    MMWavestore wavestore1 = new MMWavestore(null, AltaTecHelper.MM_MODE.MM_NONE, true /*doEmulate*/);
                    MMComposer.InputGroupUpdate(wavestore1);
                    if (layoutList != null)
                    {
                        Layout(wavestore1, layoutList);
                    }

                    MMNxWitness nxWitness = new MMNxWitness(null, AltaTecHelper.MM_MODE.MM_NONE, true /*doEmulate*/);
                    MMComposer.InputGroupUpdate(nxWitness);
                    if (layoutList != null)
                    {
                        Layout(nxWitness, layoutList);
                    }

                    MMDigifort digifort = new MMDigifort(null, AltaTecHelper.MM_MODE.MM_NONE, true /*doEmulate*/);
                    MMComposer.InputGroupUpdate(digifort);
                    if (layoutList != null)
                    {
                        Layout(digifort, layoutList);
                    }

                    MMGenetec genetec = new MMGenetec(null, AltaTecHelper.MM_MODE.MM_NONE, true /*doEmulate*/);
                    MMComposer.InputGroupUpdate(genetec);
                    if (layoutList != null)
                    {
                        Layout(genetec, layoutList);
                    }

                }
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, string.Format("AddEmulatedInputsAndLayouts exception {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Adds square layouts of 1x1, 2x2 and so on for the server, each cell playing the next
        /// source of its emulated input in order. Generation stops at the first grid whose cell
        /// count reaches _EMULATE_STREAM_COUNT, and at most five sizes are tried. Example: with a
        /// stream count of 10, the 1x1, 2x2 and 3x3 (9 cells) grids are added, and 4x4 (16 cells)
        /// stops the loop.
        /// </summary>
        private static void Layout(AltaTecBase server, List<MM_LAYOUT> layoutList)
        {
            int groupCount = 5;
            for (int i = 0; i < groupCount; i++)
            {
                int hCnt = i + 1;
                int vCnt = i + 1;
                int count = hCnt * vCnt;

                // add a regions
                int total = (hCnt * vCnt);
                MM_LAYOUT layout = new MM_LAYOUT();
                // The label is the credential's friendly name plus the grid size, for example
                // name_2x2.
                layout.mmLayoutLabel = server._cred.MM_CRD_FRIENDLY_NAME + "_" + hCnt + "x" + vCnt;
                layout.mmMinGridSizeX = (uint)hCnt;
                layout.mmMinGridSizeY = (uint)vCnt;
                // The check runs before any item is added or the layout is stored, so the layout
                // that reaches the limit is discarded.
                if (total >= AltaTecBase._EMULATE_STREAM_COUNT)
                {
                    break;
                }

                int rr = 0;
                for (int h = 0; h < hCnt; h++)
                {
                    for (int v = 0; v < vCnt; v++)
                    {
                        MM_ITEM item = new MM_ITEM();
                        item.mmPlayList.Add(server._input.mmSourceList[rr]);

                        // Each cell spans one grid unit, at column h and row v, with right and
                        // bottom one past left and top.
                        item.mmPosition.mmLeft = h;
                        item.mmPosition.mmTop = v;
                        item.mmPosition.mmRight = h + 1;
                        item.mmPosition.mmBottom = v + 1;
                        layout.mmItemList.Add(item);

                        rr++;
                    }
                }

                layoutList.Add(layout);
            }
        }

        static bool _doDemo = false;
        /// <summary>
        /// A value of false clears the flag, and the running loop exits once its current cycle
        /// ends. A value of true starts a background task only when the flag was clear.
        /// </summary>
        public static void Demo(bool doDemo)
        {
            if (doDemo == false)
            {
                _doDemo = false;
                return;
            }

            // Emulation can be kicked off by the web call as well on the admin page
            if (!_doDemo)
            {
                _doDemo = true;

                Task.Run(() => { loopDemo(); });
            }
        }

        /// <summary>
        /// Each cycle posts MM_COMPOSITION_IS_UPDATED to the local applianceBridge endpoint. If the
        /// reply is MM_SUCCESS and carries a composition with layouts, it posts a playing message
        /// for every region of every appliance, waits 20 seconds, then posts a stopping message for
        /// the same regions. Every cycle, including failed ones, ends with a 7 second pause, so a
        /// full cycle takes about 27 seconds plus request time.
        /// </summary>
        static void loopDemo()
        {
            while(_doDemo)
            {
                try
                {
                    Random rnd = new Random();

                    MM_MESSAGE status = new MM_MESSAGE();
                    status.mmStatus = (int)MMConst.MM_STATUS.MM_COMPOSITION_IS_UPDATED;
                    string url = Program.HTTP_S + "127.0.0.1:" + Program._awpPort + "/quanomex/applianceBridge";

                    string response = MMWebReq.Post( JsonConvert.SerializeObject(status,Formatting.None), "application/json; charset=utf-8", url);
                    if (!string.IsNullOrEmpty(response))
                    {
                        status = JsonConvert.DeserializeObject<MM_MESSAGE>(response);
                        if (status != null)
                        {
                            if (status.mmStatus == (int)MMConst.MM_STATUS.MM_SUCCESS)
                            {
                                // The reply's mmResult is turned back into text and parsed as the
                                // composition.
                                MM_COMPOSITION com = JsonConvert.DeserializeObject<MM_COMPOSITION>(status.mmResult.ToString());
                                if ((com != null) && (com.mmLayoutList != null) && (com.mmLayoutList.Count > 0))
                                {
                                    status.mmStatus = (int)MMConst.MM_STATUS.MM_COMPOSITION_IS_PLAYING;
                                    // Only the layout list is checked, so a null appliance list
                                    // throws here and ends this cycle in the catch below.
                                    foreach (MM_APPLIANCE app in com.mmApplianceList)
                                    {
                                        // set it up
                                        status.mmMessage = app.mmApplianceID;
                                        foreach (MM_REGION region in app.mmRegionList)
                                        {
                                            // The upper bound of rnd.Next is exclusive, so the
                                            // index always falls inside the non-empty layout list.
                                            region.mmLayout = com.mmLayoutList[rnd.Next(0, com.mmLayoutList.Count)];
                                            status.mmResult = JsonConvert.SerializeObject(region, Formatting.None);
                                            // send over the message
                                            response = MMWebReq.Post(JsonConvert.SerializeObject(status, Formatting.None), "application/json; charset=utf-8", url);
                                        }
                                    }

                                    System.Threading.Thread.Sleep(20000);

                                    // The same status object is reused: mmMessage and mmResult are
                                    // overwritten for each region, so only mmStatus changes for
                                    // the stop pass.
                                    status.mmStatus = (int)MMConst.MM_STATUS.MM_COMPOSITION_IS_STOPPING;
                                    foreach (MM_APPLIANCE app in com.mmApplianceList)
                                    {
                                        // set it up
                                        status.mmMessage = app.mmApplianceID;
                                        foreach (MM_REGION region in app.mmRegionList)
                                        {
                                            status.mmResult = JsonConvert.SerializeObject(region, Formatting.None);
                                            // send over the message
                                            response = MMWebReq.Post(JsonConvert.SerializeObject(status, Formatting.None), "application/json; charset=utf-8", url);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: " + ex.Message);
                }

                // The pause also runs after an exception, so a failing endpoint is retried every 7
                // seconds, not in a tight loop.
                Thread.Sleep(7000);
            }
        }
    }
}
