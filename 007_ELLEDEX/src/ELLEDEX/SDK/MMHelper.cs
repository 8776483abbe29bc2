using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

using ELLEDEX.COMMON;
using MultiMedia;

namespace ELLEDEX.SDK
{
	/// <summary>
	/// Loads the native decoder API (mmAPI) and fills session parameters with their defaults.
	/// Where the native API is absent every session runs in an external decoder process.
	/// </summary>
	public static class MMHelper
	{
		const string MM_API = "mmAPI";

		[DllImport(MM_API, EntryPoint = "MMLoadEx", CallingConvention = CallingConvention.Cdecl)]
		static extern mmStatus NativeLoadEx(ref MM_LOAD load);

		[DllImport(MM_API, EntryPoint = "MMRelease", CallingConvention = CallingConvention.Cdecl)]
		static extern mmStatus NativeRelease(IntPtr hInterface);

		/// <summary>
		/// Loads the native API from path; false when it is absent or refuses to load.
		/// </summary>
		public static bool MMLoadEx(ref MM_LOAD load, string path)
		{
			try
			{
				string lib = Environment.OSVersion.Platform == PlatformID.Win32NT ? MM_API + ".dll" : "lib" + MM_API + ".so";
				if (!File.Exists(Path.Combine(path, lib)))
				{
					return false;
				}
				return NativeLoadEx(ref load) == mmStatus.MM_STS_NO_ERROR;
			}
			catch (Exception e)
			{
				MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "MMLoadEx: {0}", e.Message);
				return false;
			}
		}

		public static void MMRelease(IntPtr hInterface)
		{
			if (hInterface == IntPtr.Zero)
			{
				return;
			}
			try
			{
				NativeRelease(hInterface);
			}
			catch (Exception e)
			{
				MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "MMRelease: {0}", e.Message);
			}
		}

		/// <summary>
		/// The folder holding the native API and the decoder programs: the program's own folder.
		/// </summary>
		public static string GetMultiMediaPath(string baseDir)
		{
			return baseDir;
		}

		/// <summary>
		/// Fresh parts for every session: an external decoder, aspect ratio enforced when ar is 1,
		/// rendering on, normal speed, shown.
		/// </summary>
		public static void InitClientParms(uint ar, MMParameters parms)
		{
			parms.Open = new MMOpen { URL = "", URLSecondary = "", UserName = "", PassWord = "", Arguments = "", Reserved = 1 };
			parms.Play = new MMPlay { StartTime = "", EndTime = "" };
			parms.Play.PlayParms.Speed = MM_SPEED.MM_CLIENT_SPEED_ONE;
			parms.Window = new MMWindow();
			parms.Window.WindowParms.Size = (uint)Marshal.SizeOf(typeof(MM_WINDOW));
			parms.Window.WindowParms.ShowState = SHOWSTATE.SHOW;
			parms.Zoom = new MMZoom();
			parms.Dewarp = new MMDewarp();
			parms.Source = new MMSource();
			parms.Source.SourceParms.BEnforceAR = ar;
			parms.Source.SourceParms.BRender = 1;
			parms.Context = CONTEXT.EXTERNAL;
			parms.OSD = "";
		}

		/// <summary>
		/// Lets every user read and write a file the service wrote (Windows ACLs; elsewhere the
		/// file keeps its mode).
		/// </summary>
		public static void GrantAccessFile(string file)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return;
			}
			try
			{
				FileSecurity security = File.GetAccessControl(file);
				security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow));
				File.SetAccessControl(file, security);
			}
			catch (Exception e)
			{
				MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "GrantAccessFile {0}: {1}", file, e.Message);
			}
		}
	}
}
