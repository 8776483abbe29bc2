/*
 * Holds the appliance hive configuration, loaded once at construction from svr/devconfigex.json
 * under Program.DIR_CORE, and forwards appliance requests to MMComposer. When the file is absent,
 * the hive and both multicast lists stay null. When loading or deserialising throws, the error is
 * logged and the hive is set to null, so callers must check _mmApplianceHive before using it.
 */
using LantaTec;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Microsoft.AspNetCore.Http;

namespace LantaTec
{
    public class MMHive
    {
        private const string wallconfigex = "svr/devconfigex.json";
        public ELLEDEX.COMMON.APPLIANCE_HIVE _mmApplianceHive;

        public List<MultiCastID> _mmMultiCastID;
        public List<MultiCastID> _mmMultiCastIDTmp;
        public MMHive()
        {
            try
            {
                string config_file_path_ex = Path.Combine(Program.DIR_CORE, wallconfigex);
                if (File.Exists(config_file_path_ex))
                {
                    using (FileStream fs = new FileStream(config_file_path_ex, FileMode.Open))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            string wall_json = sr.ReadToEnd();

                            _mmApplianceHive = JsonConvert.DeserializeObject<APPLIANCE_HIVE>(wall_json);
                            foreach (MM_REGION mmregion in _mmApplianceHive.mmApplianceHive.mmRegionList)
                            {
                                // Every deserialised region gets a fresh empty layout, replacing
                                // whatever layout the JSON held; the multicast lists are created
                                // only when there is at least one region.
                                mmregion.mmLayout = new MM_LAYOUT();
                                _mmMultiCastID = new List<MultiCastID>();
                                _mmMultiCastIDTmp = new List<MultiCastID>();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(DebugType.Error, ConsoleColor.Black, String.Format("MMHive() exception {0}", e.ToString()));
                _mmApplianceHive = null;
            }
        }
        public string SeviceRealAppliances(HttpContext httpContext, ELLEDEX.COMMON.MM_MESSAGE mmMessage)
        {
            // Delegates entirely to MMComposer.LayoutModelBridgeEx; none of this instance's loaded
            // state is passed along.
            return MMComposer.LayoutModelBridgeEx(httpContext, mmMessage);
        }
    }
}
