/*
 * Declares the JSON-serialized data model plus small helpers, all using Newtonsoft.Json. A
 * composition nests appliances, regions, layouts and items, and an item's playlist holds sources.
 * MMJsonHelper builds and reads the MM_MESSAGE envelope that wraps status, message and result. It
 * also parses numbers through ref outputs that are changed only on success. Many ID fields default
 * to a new GUID per instance. Newtonsoft runs the constructor and then overwrites fields present
 * in the JSON, so a deserialized object keeps its stored ID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ELLEDEX.COMMON
{
    public class MM_MESSAGE
    {
        /// <summary>
        /// WebResponseSuccess treats a status whose text is "0" as success. WebResponse(string)
        /// fills this field with the exception's HResult when parsing fails.
        /// </summary>
        public int mmStatus;
        public string mmMessage;
        public object mmResult; /* string or JsonObject */
    }

    public class MM_COMPOSITION
    {
        public List<MM_APPLIANCE> mmApplianceList = new List<MM_APPLIANCE>();
        public List<MM_INPUT> altaTecList = new List<MM_INPUT>();
        public List<MM_LAYOUT> mmLayoutList = new List<MM_LAYOUT>();
        public List<MM_SCHEDULE> mmScheduleList = new List<MM_SCHEDULE>();
    }
    public class MM_APPLIANCE
    {
        public string mmApplianceID;
        public string mmApplianceLabel;
        public string mmApplianceSerial;
        public MM_AREA mmArea = new MM_AREA();
        public List<MM_REGION> mmRegionList = new List<MM_REGION>();
    }
    public class MM_REGION
    {
        public string mmRegionID;
        public string mmRegionLabel;
        public MM_AREA mmArea = new MM_AREA();
        /// <summary>
        /// Each region is created with its own layout instance, so mmLayout is non-null unless JSON
        /// sets it to null.
        /// </summary>
        public MM_LAYOUT mmLayout = new MM_LAYOUT();
    }
    public class MM_LAYOUT
    {
        public string mmLayoutID = Guid.NewGuid().ToString();
        public string mmLayoutLabel = "Untitled";
        /// <summary>
        /// A new layout starts with a 1 by 1 minimum grid.
        /// </summary>
        public uint mmMinGridSizeX = 1;
        public uint mmMinGridSizeY = 1;
        public List<MM_ITEM> mmItemList = new List<MM_ITEM>();
    }
    public class MM_INPUT
    {
        public string altaTecID = Guid.NewGuid().ToString();
        public string altaTecLabel = "Untitled";
        public List<MM_SOURCE> mmSourceList = new List<MM_SOURCE>();
        public MM_INPUT_TYPE mmType;
    }
    public class MM_DEWARP
    {
        public uint BSessionEnabled;
        public uint PanoFactor;
        public uint BHorViewMode;
        public float FOV;
        public float XAngle;
        public float YAngle;
        public float XAngleB;
        public float FOVRot;
        public float YCenter;
        public float XCenter;
        public float Radius;
        public float HStretch;
    };
    public class MM_PLAY
    {
        public string mmStartTime;
        public string mmEndTime;
        public bool mmReverse;
        public bool mmPaused;
        public MM_SPEED mmSpeed = MM_SPEED.MM_CLIENT_SPEED_ONE;
    };
    public class MM_AUDIO
    {
        public bool mmEnabled;
        public bool mmSubtitles;
    };
    public class MM_OSD
    {
        public string mmLabel;
        public bool mmEnabled = true;
    }
    public class MM_ALARM
    {
        public uint mmTimer;
        public uint mmRGB = 0x00FF0000;
    }
    public class MM_SOURCE
    {
        /// <summary>
        /// GetLocalInputs replaces this GUID with the resource string.
        /// </summary>
        public string mmSourceID = Guid.NewGuid().ToString();
        public string mmSourceGroupID;
        public string mmSourceLabel;
        public string mmResource;
        public string mmArguments;
        public string mmSecondary;
        public string mmUsername;
        public string mmPassword;
        /// <summary>
        /// GetLocalInputs assigns this same 500 explicitly for entries read from the bb=N.txt
        /// files.
        /// </summary>
        public uint mmPlaybackCache = 500;
        public uint mmPreferUDP;
        public uint mmTag;
        public uint mmFlags;
        public uint mmReserved;
        public MM_PLAY mmPlay = new MM_PLAY();
        public MM_POSITION mmZoom = new MM_POSITION();
        public MM_DEWARP mmDewarp = new MM_DEWARP();
        public MM_AUDIO mmAudio = new MM_AUDIO();
        public MM_OSD mmOSD = new MM_OSD();
        public MM_INPUT_TYPE mmType;
    }
    public class MM_ITEM
    {
        public string mmItemID = Guid.NewGuid().ToString();
        public string mmRegionID;
        public List<MM_SOURCE> mmPlayList = new List<MM_SOURCE>();
        public MM_POSITION mmPosition = new MM_POSITION();
        public MM_ALARM mmAlarm = new MM_ALARM();
        public MM_RAISE_ITEM mmRaised;
        public uint mmFlags;
        public uint mmReserved;
        // LantaTec sets bits 1, 2 and 4 of mmFlags; the display host marks served items on its own bit.
        public enum BBItemFlags : uint { MMITEM_F_CREATED = 0x100 }

        /// <summary>Deep copy (through JSON), so a changed copy leaves this item as it is.</summary>
        public MM_ITEM Copy() { return JsonConvert.DeserializeObject<MM_ITEM>(JsonConvert.SerializeObject(this)); }
    }
    public class MM_POSITION
    {
        public int mmLeft;
        public int mmTop;
        public int mmRight;
        public int mmBottom;
    }
    public class MM_AREA
    {
        public int mmLeft;
        public int mmTop;
        public int mmWidth;
        public int mmHeight;
    }
    public class MM_LABEL
    {
        public string mmApplianceLabel;
        public string mmRegionLabel;
        public string mmLayoutLabel;
    }
    public class MM_SERVER_GROUP
    {
        public string mmUsername;
        public string mmPassword;
        public string mmServerGroupID = Guid.NewGuid().ToString();
        public string mmServerGroupLabel = "Untitled";
        public List<MM_SOURCE> mmSourceList = new List<MM_SOURCE>();
    }
    public class MM_SCHEDULE
    {
        public string mmScheduleID;
        public string mmScheduleLabel;
        public string mmUserData;
        public int mmScheduleDayOfWeek;
        public int mmScheduleHour;
        public int mmScheduleMinute;
        public int mmLastRunDay;
        public int mmLastRunMonth;
        public int mmLastRunYear;
        public MM_LABEL mmLabel = new MM_LABEL();
        public int mmFlags;
    }
    public static class MMJsonHelper
    {
        /// <summary>
        /// The envelope is serialized without indentation. A null result is written as a JSON null.
        /// </summary>
        public static string WebResponse(int sts, string message, object result = null)
        {
            MM_MESSAGE msg = new MM_MESSAGE();
            msg.mmStatus = sts;
            msg.mmMessage = message;
            msg.mmResult = result;

            return JsonConvert.SerializeObject(msg, Formatting.None);
        }
        /// <summary>
        /// This overload never throws. For malformed text it returns an envelope whose status is
        /// the exception's HResult, whose message is the exception's text, and whose result is
        /// null.
        /// </summary>
        public static MM_MESSAGE WebResponse(string responseText)
        {
            try
            {
                return JsonConvert.DeserializeObject<MM_MESSAGE>(responseText);
            }
            catch (Exception e)
            {
                MM_MESSAGE msg = new MM_MESSAGE();
                msg.mmStatus = e.HResult;
                msg.mmMessage = e.Message;
                msg.mmResult = null;
                return msg;
            }
        }
        public static bool WebResponseSuccess(string response)
        {
            try
            {
                // A missing mmStatus key makes the indexer return null, so ToString throws and the
                // catch returns false. A numeric 0 and a string "0" both stringify to "0" and
                // count as success.
                var mmResp = JObject.Parse(response);
                if (mmResp["mmStatus"].ToString() == "0")
                    return true;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// TryParse here uses the current culture. _out is assigned only when parsing succeeds, so
        /// the caller's value acts as a default.
        /// </summary>
        public static bool ParseInt(string _in, ref int _out)
        {
            try
            {
                int _in_out_;
                if (Int32.TryParse(_in, out _in_out_))
                {
                    _out = _in_out_;
                    return true;
                }
            }
            catch {}
            return false;
        }
        public static bool ParseUInt(string _in, ref uint _out)
        {
            try
            {
                uint _in_out_;
                if (UInt32.TryParse(_in, out _in_out_))
                {
                    _out = _in_out_;
                    return true;
                }
            }
            catch {}
            return false;
        }
        public static bool ParseIntAsHex(string _in, ref int _out)
        {
            try
            {
                // Only a lowercase "0x" prefix is stripped. HexNumber allows no prefix, so "0X1A"
                // fails, while "1A" and "0x1A" both give 26. Eight digits above 7FFFFFFF wrap to
                // negative Int32 values, so "FFFFFFFF" gives -1. Null input throws at StartsWith
                // and returns false.
                if (_in.StartsWith("0x"))
                    _out = Int32.Parse(_in.Substring(2), System.Globalization.NumberStyles.HexNumber);
                else
                    _out = Int32.Parse(_in, System.Globalization.NumberStyles.HexNumber);
                return true;
            }
            catch { }
            return false;
        }
        public static bool ParseUIntAsHex(string _in, ref uint _out)
        {
            try
            {
                if (_in.StartsWith("0x"))
                    _out = UInt32.Parse(_in.Substring(2), System.Globalization.NumberStyles.HexNumber);
                else
                    _out = UInt32.Parse(_in, System.Globalization.NumberStyles.HexNumber);
                return true;
            }
            catch { }
            return false;
        }
        public static bool ParseDecimal(string _in, ref decimal _out)
        {
            try
            {
                decimal _in_out_;
                // The invariant culture makes "1.5" parse the same on every locale.
                // NumberStyles.Number also accepts a sign and thousands separators.
                if (Decimal.TryParse(_in, NumberStyles.Number, CultureInfo.InvariantCulture, out _in_out_))
                {
                    _out = _in_out_;
                    return true;
                }
            }
            catch { }
            return false;
        }
        public static Int32 PlayTimeDurationMS(String mmStartTime, string mmEndTime)
        {
            Decimal startTime = 0, endTime = 0;
            // The times are decimal seconds. For example, start "1.5" and end "4" give 2.5 * 1000
            // = 2500 ms. The result is 0 when either string fails to parse or when end is not
            // after start.
            if (ParseDecimal(mmStartTime, ref startTime) && ParseDecimal(mmEndTime, ref endTime))
            {
                if (endTime > startTime)
                    return (Int32)((endTime - startTime) * (Decimal)(1000));
            }
            return 0;
        }
    }
    public class APPLIANCE_REAL
    {
        public bool bFirstRun;
        public MM_APPLIANCE mmAppliance;
        public Int32 BrabeMexPort;
        public string RalvaRioPort;
        public string BrabeMexLocalIPAddr;
        public bool bLocalConnection;
        public bool bAuthenticated;
        public string BrabeMexPublicIPAddr;
        public string BrabeMexPublicIPAddrID;
        public List<MM_SOURCE> mmSourceListLocal;
        public List<MM_SOURCE> mmSourceListDShow;
        public APPLIANCE_LOAD_INFO mmLoadInfo;
        /// <summary>
        /// Only the two source lists are created here. mmAppliance and mmLoadInfo start null.
        /// </summary>
        public APPLIANCE_REAL()
        {
            mmSourceListLocal = new List<MM_SOURCE>();
            mmSourceListDShow = new List<MM_SOURCE>();
        }
    }
    public class APPLIANCE_VIRTUAL
    {
        public int MM_CFG_RGB_THEME;
        public int MM_CFG_AR_ENFORCE_OFF;
        public int MM_CFG_TIMEOUT_MS;
        public int MM_CFG_DEBUG;
        public int MM_CFG_LOG_TO_DIR;
        public int MM_CFG_SINGLE_PROCESS;
        public int MM_CFG_ENABLE_OLED;
        public MM_APPLIANCE mmAppliance;
    }
    public class APPLIANCE_ACTIVATE
    {
        public string OEM;
        public string Product;
        public string Email;
        public string Count;
    }
    public class APPLIANCE_DISPLAY_OUTPUT
    {
        public int X; public int Y;
        public int Width; public int Height;
        public int PercentScaleFactor;
        public string DeviceName;
    };
    public class APPLIANCE_LOAD_INFO
    {
        public APPLIANCE_MODEL NorraVanModel;
        public string VersionMMAPI;
        public string VersionCORE;
        public uint LoadFlags;
        public uint ActivationCount;
        public uint DisplayCount;
        public uint DisplayFHDCount;
        public List<APPLIANCE_DISPLAY_OUTPUT> DisplayListScaled;
        public List<APPLIANCE_DISPLAY_OUTPUT> DisplayListRaw;
        /// <summary>
        /// Both display lists start empty rather than null.
        /// </summary>
        public APPLIANCE_LOAD_INFO()
        {
            DisplayListScaled = new List<APPLIANCE_DISPLAY_OUTPUT>();
            DisplayListRaw = new List<APPLIANCE_DISPLAY_OUTPUT>();
        }
    };

    public class APPLIANCE_NIC // NIC
    {
        public string Description { get; set; }
        public string ID { get; set; }
        public bool DHCPEnabled { get; set; }
        public string DHCPServer { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
        public string IPSubnet { get; set; }
        public string IPGateway { get; set; }
        public string[] DNSServers { get; set; }
    }
    public class APP_DISP_FORMAT
    {
        public int Width;
        public int Height;
        public APP_DISP_MATRIX_CODE MatrixCode { get; set; }
        public APP_DISP_RATE FrameRate { get; set; }
        public string[] DeviceLabel;
    }
    public class APPLIANCE_DISPLAY
    {
        public APPLIANCE_MODEL mmName;
        public string mmInfo { get; set; }
        public bool mmLockDisplays;
        public APP_DISP_FORMAT mmDisplayFormat;
    }
    public class APPLIANCE_SHARE_DATA
    {
        public string mmVersionMMAPI;
        public string mmApplianceID;
        public List<MM_CREDENTIALS> MM_CREDENTIALS;
        public List<MM_LAYOUT> mmLayoutList;
        public List<MM_INPUT> altaTecList;
        public List<MM_USER> mmUserList;
        public int MM_CFG_AR_ENFORCE_OFF;
        public int MM_CFG_TIMEOUT_MS;
        public int MM_CFG_RGB_THEME;
        public int MM_CFG_ENABLE_LOGIN;
        /// <summary>
        /// No list is created here, so every list field stays null until assigned or deserialized.
        /// </summary>
        public APPLIANCE_SHARE_DATA()
        {
        }
    }
    public class MM_SCRIPT_INSTANCE
    {
        public string mmScriptName;
        public string mmScriptID;
        public string mmScriptArgs;
        public string mmScriptExtension;
        public int mmScriptHash;
        public bool mmExecute;
    }
    public class APPLIANCE_WORKER
    {
        public string mmApplianceID;
        public string mmRegionID;
        public MM_POSITION mmPosition;
        public string IPAddr;
    }
    public class APPLIANCE_HIVE
    {
        public MM_APPLIANCE mmApplianceHive;
        public List<APPLIANCE_WORKER> mmApplianceWorkerList;
    }
    public static class MMJsonPrivate
    {
        // input type, is it a stream device
        public static bool IsStreamSource(MM_INPUT_TYPE mmType)
        {
            // Exactly these four input types count as stream sources; every other value returns
            // false.
            if (mmType == MM_INPUT_TYPE.MM_STREAM ||
                mmType == MM_INPUT_TYPE.MM_LOCAL ||
                mmType == MM_INPUT_TYPE.MM_SERVER ||
                mmType == MM_INPUT_TYPE.MM_ONVIF)
                return (true);
            return (false);
        }
    }
}
