using System;
using System.Runtime.InteropServices;

using ELLEDEX.COMMON;

namespace MultiMedia
{
	/// <summary>
	/// Status of every playout call. Callers use five families of names for the same results and
	/// compare across them, so every success name is 0 (an external tool's exit code is cast to it).
	/// Errors reach TCP clients as hex.
	/// </summary>
	public enum mmStatus
	{
		SUCCESS = 0,
		MM_STATUS_SUCCESS = 0,
		MMSTATUS_SUCCESS = 0,
		MM_STS_NO_ERROR = 0,
		MM_STATUS_OK = 0,

		MM_STS_WARN_NO_CHANGE = 0x00000001,

		MM_STS_ERR_INTERNAL = 0x10000001,
		MM_STATUS_ERROR = MM_STS_ERR_INTERNAL,
		MM_STATUS_UNKNOWN_ERROR = MM_STS_ERR_INTERNAL,
		MM_STS_ERR_PARM = 0x10000002,
		MM_STS_ERR_NOT_SUPPORTED = 0x10000003,
		MM_STATUS_ERROR_UNSUPPORTED = MM_STS_ERR_NOT_SUPPORTED,
		MM_STS_ERR_INIT = 0x10000004,
		MM_STS_ERR_CLIENT_ID = 0x10000005,
		MMSTATUS_ERROR_FAILURE = 0x10000006,
		MM_STATUS_ERROR_FAILURE = MMSTATUS_ERROR_FAILURE,
		MMSTATUS_ERROR_UNEXPECTED = 0x10000007,
		MM_STATUS_NOT_CONNECTED = 0x10000008,

		ERROR_CANT_CREATE_WINDOW_HOST = 0x10000101,
		ERROR_COMMS_INSTANCE_INVALID = 0x10000102,
		ERROR_COMMS_EXTERNAL_UPDATE_NOT_SUPPORTED = 0x10000103,
		ERROR_COMMS_APPLICATION_PLAY_NOT_SUPPORTED = 0x10000111,
		ERROR_COMMS_APPLICATION_PAUSE_NOT_SUPPORTED = 0x10000112,
		ERROR_COMMS_APPLICATION_UPDATE_NOT_SUPPORTED = 0x10000113,
		ERROR_COMMS_APPLICATION_DEWARP_NOT_SUPPORTED = 0x10000114,
		ERROR_COMMS_BROWSER_PLAY_NOT_SUPPORTED = 0x10000121,
		ERROR_COMMS_BROWSER_PAUSE_NOT_SUPPORTED = 0x10000122,
		ERROR_COMMS_BROWSER_UPDATE_NOT_SUPPORTED = 0x10000123,
		ERROR_COMMS_BROWSER_DEWARP_NOT_SUPPORTED = 0x10000124,
	}

	/// <summary>
	/// Status flags the decoder passes to the status callback: a class bit (info, warning, error;
	/// pending or ready) plus a code in the low bits.
	/// </summary>
	public enum MMError : uint
	{
		MM_STATUSINFO_PENDING = 0x00100000,
		MM_STATUSINFO_READY = 0x00200000,
		MM_STATUSWARNING_PENDING = 0x00400000,
		MM_STATUSWARNING_READY = 0x00800000,
		MM_STATUSERROR_PENDING = 0x01000000,
		MM_STATUSERROR_READY = 0x02000000,

		MM_STATUSINFO_ENDOFMEDIA = MM_STATUSINFO_READY | 0x01,
		MM_STATUSINFO_RETRYING = MM_STATUSINFO_PENDING | 0x02,
		MM_STATUSERROR_SERVERLICENSE = MM_STATUSERROR_READY | 0x03,
	}

	public enum DEBUG_LEVEL
	{
		DEBUG_LEVEL_ERROR = 1,
		DEBUG_LEVEL_WARNING = 2,
		DEBUG_LEVEL_TRACE = 3,
	}

	/// <summary>
	/// Message ids of a decoder window in this process: the same numbers MMInterop names for a
	/// decoder process (MM_OPEN 0x401 ... MM_ZOOM 0x408).
	/// </summary>
	public enum MM_PLAY_COMM : uint
	{
		MM_PLAY = 0x0402,
		MM_PAUSE = 0x0403,
	}

	public enum MM_WIN_COMM : uint
	{
		MM_UPDATE_WINDOWFIRST = 0x0405,
		MM_UPDATE_WINDOWOTHERS = 0x0404,
	}

	public enum MM_STREAM_COMM : uint
	{
		MM_UPDATE_OPEN = 0x0401,
		MM_UPDATE_DEWARP = 0x0406,
		MM_UPDATE_SOURCE = 0x0407,
		MM_UPDATE_ZOOM = 0x0408,
	}

	/// <summary>
	/// Which source parameters an update asks the decoder to apply. Two pairs of names are used
	/// for the same two flags.
	/// </summary>
	[Flags]
	public enum MM_CLIENT_SOURCE_REQUEST : uint
	{
		MM_CS_REQUEST_NONE = 0,
		MM_CS_REQUEST_PARM_AR = 0x01,
		MM_CS_REQUEST_PARM_RENDER = 0x02,
		MM_SOURCE_CHANGE_STATE = MM_CS_REQUEST_PARM_AR,
		MM_SOURCE_CHANGE_RENDER = MM_CS_REQUEST_PARM_RENDER,
	}

	/// <summary>
	/// Status callback of a decoder session: session handle, status (MMError), message, user data.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void MM_STATUS_CBKFN(IntPtr hSession, uint status, IntPtr pMessage, IntPtr pUserData);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void MM_DATA_CBKFN(IntPtr hSession, IntPtr pData, uint size, IntPtr pUserData);

	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MM_CLIENT_OPEN
	{
		public uint BRepeat;
		public uint BNetTCP;
		public uint CacheVideo;
		public IntPtr HWnd;
		public MM_STATUS_CBKFN PStatusCBKFN;
		public IntPtr PStatusUserData;
		public MM_DATA_CBKFN PDataCBKFN;
		public IntPtr PDataUserData;
		public IntPtr PURL;
		public IntPtr PReserved;
	}

	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MM_CLIENT_PLAY
	{
		public uint BReverse;
		public MM_SPEED Speed;
		public IntPtr PStartTime;
		public IntPtr PEndTime;
	}

	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MM_CLIENT_SOURCE
	{
		public MM_CLIENT_SOURCE_REQUEST Flags;
		public uint BEnforceAR;
		public uint BRender;
	}

	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MM_CLIENT_DEWARP
	{
		public uint BSessionEnabled;
		public uint PanoFactor;
		public uint BHorViewMode;
		public float FOV;
		public float XAngle;
		public float XAngleB;
		public float YAngle;
		public float FOVRot;
		public float XCenter;
		public float YCenter;
		public float Radius;
		public float HStretch;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MM_VERSION
	{
		public uint Major;
		public uint Minor;
		public uint Micro;
	}

	/// <summary>
	/// In and out parameters of loading the native decoder API (MMHelper.MMLoadEx).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MM_LOAD
	{
		public uint TimeoutMS;
		public IntPtr PLogPath;
		public IntPtr HInterface;
		public MM_VERSION Version;
		public int OutFlags;
		public uint ActivationCount;
	}

	/// <summary>
	/// Overlay settings a stream server draws into its output.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MM_SERVER_OVERLAY
	{
	}
}
