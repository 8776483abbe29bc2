/*
 * Declares enums whose values match Win32 display constants (EnumDisplaySettings mode indices,
 * SetDisplayConfig topology and apply flags, DISPLAY_DEVICE state bits and DEVMODE field bits),
 * alongside brand and resolution codes.
 */
using System;

namespace BrabeMex.MMWinSettings
{
    public enum APP_DISP_BRAND
    {
        /// <summary>
        /// MM_AMD and MM_NVIDIA follow as 2 and 3, while MM_UNKNOWN sits at Int32.MaxValue, far
        /// from any listed brand.
        /// </summary>
        MM_INTEL = 1,
        MM_AMD,
        MM_NVIDIA,
        MM_UNKNOWN = Int32.MaxValue,
    }

    public enum APP_DISP_RESOLUTION
    {
        /// <summary>
        /// Each value is the vertical pixel count, so 2160 stands for 3840x2160.
        /// </summary>
        _1280x720 = 720,
        _1920x1080 = 1080,
        _1920x1200 = 1200,
        _3840x2160 = 2160,
        _OTHER = Int32.MaxValue,
    }

    [Flags]
    public enum EnumSettingsFlags
    {
        ENUM_CURRENT_SETTINGS = -1,
        ENUM_REGISTRY_SETTINGS = -2,
    }

    [Flags]
    public enum ChangeDisplayConfigFlags : uint
    {
        SDC_TOPOLOGY_INTERNAL = 0x00000001,
        SDC_TOPOLOGY_CLONE = 0x00000002,
        SDC_TOPOLOGY_EXTEND = 0x00000004,
        SDC_TOPOLOGY_EXTERNAL = 0x00000008,
        /// <summary>
        /// SDC_APPLY can be ORed with one topology bit; for example, EXTEND | APPLY gives 0x84.
        /// </summary>
        SDC_APPLY = 0x00000080,
    }

    [Flags]
    public enum DisplayDeviceStateFlags : int
    {
        DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x1,
        DISPLAY_DEVICE_MULTI_DRIVER = 0x2,
        DISPLAY_DEVICE_PRIMARY_DEVICE = 0x4,
        DISPLAY_DEVICE_MIRRORING_DRIVER = 0x8,
        DISPLAY_DEVICE_VGA_COMPATIBLE = 0x10,
        DISPLAY_DEVICE_REMOVABLE = 0x20,
        DISPLAY_DEVICE_ACC_DRIVER = 0x40,
        DISPLAY_DEVICE_MODESPRUNED = 0x8000000,
        DISPLAY_DEVICE_REMOTE = 0x4000000,
        DISPLAY_DEVICE_DISCONNECT = 0x2000000,
        DISPLAY_DEVICE_TS_COMPATIBLE = 0x00200000,
        DISPLAY_DEVICE_UNSAFE_MODES_ON = 0x00080000,
    }

    [Flags]
    public enum DEVMODE_Flags : int
    {
        DM_POSITION = 0x00000020,
        /// <summary>
        /// These DEVMODE bits mark which fields are filled in; PELSWIDTH | PELSHEIGHT gives
        /// 0x180000.
        /// </summary>
        DM_PELSWIDTH = 0x00080000,
        DM_PELSHEIGHT = 0x00100000, // 1048576
        DM_DISPLAYFLAGS = 0x00200000,
        DM_BITSPERPEL = 0x00040000,
        DM_DISPLAYFREQUENCY = 0x00400000, // 4194304
    }
}
