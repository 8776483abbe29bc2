/*
 * Sends a network adapter configuration to the core server, built from query values: DHCP or
 * static IPv4 addresses, and automatic or listed DNS servers. On success the request blocks for a
 * fixed pause before returning the core's reply. An invalid ns_id or any exception yields a -1
 * response in ViewData.
 */
using System;
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;

namespace LantaTec
{
    public class UpdateNICModel : PageModel
    {
        public void OnGet()
        {
            string potential_error;
            string req_ns_id = HttpContext.Request.Query["ns_id"];
            string adapter = HttpContext.Request.Query["realID"];
            string dhcp_server = HttpContext.Request.Query["dhcp_server"];
            string ipv4 = HttpContext.Request.Query["ipv4"];
            string subnet = HttpContext.Request.Query["subnet"];
            string gateway = HttpContext.Request.Query["gateway"];
            string dns_mode = HttpContext.Request.Query["dns_server"];
            string dns_primary = HttpContext.Request.Query["dns_primary"];
            string dns_alternate = HttpContext.Request.Query["dns_alternate"];

            try
            {
                int ns_id = -1;
                // ns_id must parse as a non-negative integer, so '-1' or 'eth0' is rejected.
                if (int.TryParse(req_ns_id, out ns_id) == false || ns_id < 0)
                {
                    potential_error = MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_UNKNOWN);
                }
                else
                {
                    var msg = new MM_MESSAGE();

                    var request = new APPLIANCE_NIC();
                    request.ID = adapter;
                    // Only the exact value '1' enables DHCP.
                    request.DHCPEnabled = (dhcp_server == "1") ? true : false;

                    // With DHCP on, address, subnet and gateway are left unset.
                    if (!request.DHCPEnabled)
                    {
                        request.IPAddress = ipv4;
                        request.IPSubnet = subnet;
                        request.IPGateway = gateway;
                    }

                    // Any value but 'dns_automatic' means the two listed servers are used.
                    bool dnsAutomatic = (dns_mode == "dns_automatic") ? true : false;
                    if(dnsAutomatic)
                    {
                        // Null is what this code sends for automatic DNS.
                        request.DNSServers = null;
                    }
                    else
                    {
                        // Both entries are sent even when the alternate is empty or missing.
                        request.DNSServers = new string[] { dns_primary, dns_alternate };
                    }

                    msg.mmResult = request;
                    msg.mmMessage = "MM_SET_NIC_CONFIG";
                    potential_error = MMComposer.SendMessage(msg);
                    if (MMJsonHelper.WebResponseSuccess(potential_error))
                    {
                        // The pause runs only after a successful send; a failed reply returns at
                        // once.
                        Thread.Sleep(10 * MMConst.MM_VALUE_1_SEC); /* Assume success after 10 seconds */
                    }
                }
            }
            catch (Exception exception)
            {
                potential_error = MMJsonHelper.WebResponse(-1, string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, exception.Message), null);
            }

            ViewData["message"] = potential_error;
        }
    }
}
