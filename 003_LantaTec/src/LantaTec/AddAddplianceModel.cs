/*
 * Manages which remote appliances the composition connects to. With auto=1 it clears the
 * manual-add flag, calls RemAppliance, broadcasts the local public IP and AWP port on the LAN,
 * blocks for ten seconds, then reports how many appliances are connected. Otherwise, addr=Null
 * with action=add sets manual mode and calls RemAppliance. An addr of host:port saves the remote
 * server when action is add, and removes it for any other action. Every exception thrown inside
 * the try becomes a -1 response in ViewData["message"].
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Hosting;
using System.Threading;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec {
    public class AddAddplianceModel : PageModel {
        /// <summary>
        /// Milliseconds the auto path blocks the request thread while waiting for appliances to
        /// answer the broadcast.
        /// </summary>
        static readonly int _svrWaitResponseTime = 10 * 1000;   //( 10 * 1000 = 10 seconds )

        public void OnGet() {
            String response;

            try {
                string auto = (string)HttpContext.Request.Query["auto"];
                string address, port, action;

                if (auto == "1") {
                    // The flag change and RemAppliance(null, true) both happen before the
                    // broadcast, so any effect they have on the list precedes the discovery wait.
                    bool manual = MMComposer.SetStartupFlag(MMConst.MM_STARTUP_FLAGS.MM_MANUALLYADD, false);
                    MMComposer.RemAppliance(null, true);

                    //Send MM_ADD_VIDEOWALL{local_publicip:awpport}
                    MMComposer.NorraVan localAppliance = (MMComposer.NorraVan)MMComposer.ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MMComposer.MM_IDENTIFIER.MM_APPLIANCE);
                    // Without a public IP the broadcast has neither a source address nor a
                    // payload, so the request ends in the catch with MM_ERROR_PUBLIC_IP.
                    if (localAppliance != null && !String.IsNullOrEmpty(localAppliance.mmApplianceReal.BrabeMexPublicIPAddr)) {
                        //Send Broadcast for all NodeServer in our LAN asking them and provide our credentials to send to connect back to use
                        MMBroadcast.SvrBroadcast(new IPEndPoint(IPAddress.Parse(localAppliance.mmApplianceReal.BrabeMexPublicIPAddr), 0), new IPEndPoint(Program._broadcastAddr, Program._broadcastPort), MMBroadcast.MM_BROADCAST_ID.MM_ADD_VIDEOWALL, localAppliance.mmApplianceReal.BrabeMexPublicIPAddr + ":" + Program._awpPort.ToString(), localAppliance.mmApplianceReal.mmAppliance.mmApplianceID);
                        Thread.Sleep(_svrWaitResponseTime);     //Wait for l.s to connect together and update themselves
                        // The count is read after the sleep, so it covers only appliances
                        // connected by then; if nobody answers, the reply still has code 0 and
                        // reports 0 discovered.
                        response = MMJsonHelper.WebResponse(0, string.Format("{0}: {1} {2}(s) {3}", strings.MM_SUCCESS, MMComposer.ConnectedApplianceCount(), strings.MM_APPLIANCE, strings.MM_DISCOVERED), null);
                    } else {
                        throw new ArgumentException(strings.MM_ERROR_PUBLIC_IP);
                    }
                } else {
                    address = (string)HttpContext.Request.Query["addr"];
                    action = (string)HttpContext.Request.Query["action"];

                    // The literal string "Null" together with add selects manual mode with the
                    // list reset, instead of adding a server.
                    if ((address == "Null") && (action == "add")) {
                        MMComposer.SetStartupFlag(MMConst.MM_STARTUP_FLAGS.MM_MANUALLYADD, true);
                        MMComposer.RemAppliance(null, true);
                        response = MMJsonHelper.WebResponse(0, strings.MM_SUCCESS + ": " + strings.MM_APPLIANCE + " " + strings.MM_LIST + " " + strings.MM_UPDATED, null);
                    } else {
                        string[] parts = address.Split(':', StringSplitOptions.None);
                        if (parts.Length != 2)
                            throw new ArgumentException(strings.MM_ERROR_ADDRESS);

                        address = parts[0];
                        port = parts[1];

                        // RemAppliance(null, true) runs only when SetStartupFlag returns true.
                        bool manual = MMComposer.SetStartupFlag(MMConst.MM_STARTUP_FLAGS.MM_MANUALLYADD, true);
                        if (manual) {
                            MMComposer.RemAppliance(null, true);
                        }

                        // CheckIPValid takes the address by ref and can rewrite it before the
                        // local-address test. Addresses that IsLocalIpAddress reports as local are
                        // refused.
                        if (String.IsNullOrEmpty(address) || String.IsNullOrEmpty(port) || String.IsNullOrEmpty(action) || MMIPHelper.CheckIPValid(ref address) == false || MMIPHelper.IsLocalIpAddress(address))
                            throw new ArgumentException(strings.MM_INVALID + " IP " + strings.MM_ADDRESS);

                        if (action == "add") {
                            // The database entry is added only after the remote save reports
                            // success, so a failed save leaves the database untouched by this
                            // call.
                            response = MMComposer.CallToRemote_saveVideowall("manual", address + ":" + port);
                            if (MMJsonHelper.WebResponseSuccess(response)) {
                                //Add to the database
                                MMComposer.AddRemDBCoreServer(address, port, true);
                            }
                        } else {
                            //Remove the remote server and all its displays unless it's listed in local database
                            MMComposer.AddRemDBCoreServer(address, port, false);
                            // The appliance id is looked up from the address label, and removal
                            // passes false as the second argument, unlike the list-wide calls
                            // above.
                            MMComposer.RemAppliance((string)MMComposer.ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_IPADDRESS_LABEL, address, MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID), false);
                            response = MMJsonHelper.WebResponse(0, strings.MM_SUCCESS + ": " + strings.MM_APPLIANCE + " " + strings.MM_LIST + " " + strings.MM_UPDATED, null);
                        }
                    }
                }

            } catch (Exception ex) {
                response = MMJsonHelper.WebResponse(-1, string.Format(strings.MM_EXCEPTION_CAUGHT, ex.Message), null);
            }
            ViewData["message"] = response;
        }
    }
}
