// Stand-in for DirectShowLib (DirectShow capture-device access; not served here). Only the members
// BrabeMex and the display layer call. DirectShow is a Windows COM service: on this machine there is
// none, so no capture device is found and no filter has pins.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
    }

    /// <summary>
    /// A device of a DirectShow category: its friendly name and the moniker that binds to its filter.
    /// </summary>
    public class DsDevice
    {
        public string Name { get; private set; }
        public IMoniker Mon { get; private set; }

        public DsDevice(IMoniker mon, string name)
        {
            Mon = mon;
            Name = name;
        }

        /// <summary>
        /// The devices registered under a category; none without DirectShow.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            return new DsDevice[0];
        }
    }

    [Guid("56a86895-0ad4-11ce-b03a-0020af0ba770")]
    public interface IBaseFilter
    {
    }

    [Guid("56a86891-0ad4-11ce-b03a-0020af0ba770")]
    public interface IPin
    {
    }

    [Guid("C6E13340-30AC-11d0-A18C-00A0C9118956")]
    public interface IAMStreamConfig
    {
        int GetNumberOfCapabilities(out int piCount, out int piSize);
        int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC);
    }

    public static class DsFindPin
    {
        /// <summary>
        /// The filter's pin of that name; a filter without DirectShow has none.
        /// </summary>
        public static IPin ByName(IBaseFilter filter, string name)
        {
            return null;
        }

        public static IPin ByCategory(IBaseFilter filter, Guid category, int index)
        {
            return null;
        }
    }

    public class AMMediaType
    {
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    /// <summary>
    /// VIDEOINFOHEADER: source and target rectangles, bit rates, frame time (100 ns), bitmap header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public int SrcLeft, SrcTop, SrcRight, SrcBottom;
        public int TargetLeft, TargetTop, TargetRight, TargetBottom;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }
}
