/*
 * Holder for one discovered ONVIF device: its address, maker and model, each defaulting to empty.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Mictlanix.DotNet.Onvif;
using Mictlanix.DotNet.Onvif.Common;
using Microsoft.IdentityModel.Tokens;

namespace AltaTec
{
    public class ONVIFDevice
    {
        public string 
            Address = "", 
            Mfr = "", 
            Model = "";
    };
}
