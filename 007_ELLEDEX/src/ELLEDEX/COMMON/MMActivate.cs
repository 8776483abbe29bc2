/*
 * Activates or requests a licence key with a remote service, identifying the machine by the MAC
 * address of the first PCI network adapter. Each public method sends its values as a query string
 * through MMWebReq.Post and wraps the outcome in MMJsonHelper.WebResponse, with code 0 for success
 * and -1 for failure. A reply that contains "Error" in any case counts as a failure and becomes
 * the message. A successful activation reply is stored through MMRegistry before success is
 * reported.
 */
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Management;
using System.Net;

namespace ELLEDEX.COMMON
{
  public static class MMActivate
  {
    /// <summary>
    /// Enumerates Win32_NetworkAdapter through WMI. Returns the MACAddress of the first adapter
    /// whose PNPDeviceID contains "pci", ignoring case, and whose MAC string is 17 characters long,
    /// the length of six colon-separated hex pairs such as 00:11:22:33:44:55. Returns null when no
    /// adapter matches or when WMI throws.
    /// </summary>
    public static string GetFirstPCIMACAddrress()
    {
      string result = null;

      // only query physical adapters 
      try
      {
        ManagementClass ObjMC = new ManagementClass("Win32_NetworkAdapter");
        ManagementObjectCollection groupInterface = ObjMC.GetInstances();
        foreach (ManagementObject groupObject in groupInterface)
        {
          Object property = groupObject.Properties["PNPDeviceID"].Value;
          if (property != null && property.ToString().Contains("pci", StringComparison.OrdinalIgnoreCase))
          {
            property = groupObject.Properties["MACAddress"].Value;
            if (property != null && property.ToString().Length == 17)
            {
              result = property.ToString();
              break;
            }
          }
        }
      }
      catch (Exception) { }
      return result;
    }

    public static string ActivateLicenceKey(string key, string mac = null)
    {
      // A mac supplied by the caller overrides the hardware lookup; a null or empty mac falls back
      // to it.
      if (String.IsNullOrEmpty(mac)) mac = GetFirstPCIMACAddrress();

      if (!String.IsNullOrEmpty(mac) && !String.IsNullOrEmpty(key))
      {
        // With mac 00:11:22:33:44:55 and key K1, the query is ?mac=00:11:22:33:44:55&key=K1,
        // appended directly to the service address.
        String message = String.Format("?mac={0}&key={1}", mac, key);
        return ActivateLicenceKeyEx(message, key);
      }
      return ELLEDEX.COMMON.MMJsonHelper.WebResponse(-1, "Error: unable to determine hardware hash or key");
    }

    private static string ActivateLicenceKeyEx(String message, string key)
    {
      string result;
      try
      {
        string url = @"https://downloads.vendor.example/cgi-bin/452activate.pl" + message;
        string responseString = ELLEDEX.COMMON.MMWebReq.Post(null, "text/html; charset=utf-8", url);
        if (String.IsNullOrEmpty(responseString))
        {
          return ELLEDEX.COMMON.MMJsonHelper.WebResponse(-1, "Error: network communication");
        }

        string r = responseString;
        // Any "Error" in the reply, in any case, marks failure; otherwise the whole reply is the
        // activation data, stored together with the key.
        if (!r.Contains("Error", StringComparison.OrdinalIgnoreCase))
        {
          bool success = MMRegistry.UdpateMMAPIRegistrVolume(r, key);
          if (success)
          {
            result = ELLEDEX.COMMON.MMJsonHelper.WebResponse(0, "Success: software activated");
          }
          else
          {
            result = ELLEDEX.COMMON.MMJsonHelper.WebResponse(-1, "Error: storing activation result");
          }
        }
        else
        {
          result = ELLEDEX.COMMON.MMJsonHelper.WebResponse(-1, responseString);
        }
      }
      catch (Exception ex)
      {
        result = ELLEDEX.COMMON.MMJsonHelper.WebResponse(-1, String.Format("Error: {0}", ex.Message));
      }
      return result;
    }

    public static string RequestLicenceKey(APPLIANCE_ACTIVATE activate)
    {
      try
      {
        string mac = GetFirstPCIMACAddrress();

        if (!String.IsNullOrEmpty(mac))
        {
          // A fresh GUID is sent as the key, so each request carries a different key value.
          Guid g = Guid.NewGuid();
          String message = String.Format("?mac={0}&key={1}&oem={2}&product={3}&email={4}&count={5}",
            mac, g, activate.OEM, activate.Product, activate.Email, activate.Count);

          String url = @"https://downloads.vendor.example/cgi-bin/452invoice.pl" + message;
          string responseString = ELLEDEX.COMMON.MMWebReq.Post(null, "text/html; charset=utf-8", url);
          if (String.IsNullOrEmpty(responseString))
          {
            return ELLEDEX.COMMON.MMJsonHelper.WebResponse(-1, "Error: network communication");
          }
          if (responseString.Contains("Error", StringComparison.OrdinalIgnoreCase))
          {
            return ELLEDEX.COMMON.MMJsonHelper.WebResponse(-1, responseString);
          }
          // On success the service's reply itself becomes the message.
          return ELLEDEX.COMMON.MMJsonHelper.WebResponse(0, responseString);
        }
        return ELLEDEX.COMMON.MMJsonHelper.WebResponse(-1, "Error: unable to determine hardware hash");
      }
      catch (Exception ex)
      {
        return ELLEDEX.COMMON.MMJsonHelper.WebResponse(-1, String.Format("Error: {0}", ex.Message));
      }
    }
  }
}
