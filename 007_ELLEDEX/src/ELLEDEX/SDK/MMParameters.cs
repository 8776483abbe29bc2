using System;

using MultiMedia;

namespace ELLEDEX.SDK
{
	/// <summary>
	/// Everything one playout session is opened and updated with. It is saved to and read from a
	/// layout file as JSON and deep-copied for child windows. The parts start null (a layout file
	/// that leaves one out gets MMHelper.InitClientParms defaults); their *Parms are fields, so
	/// callers can pass them by ref.
	/// </summary>
	[Serializable]
	public class MMParameters
	{
		public MMOpen Open { get; set; }
		public MMPlay Play { get; set; }
		public MMWindow Window { get; set; }
		public MMZoom Zoom { get; set; }
		public MMDewarp Dewarp { get; set; }
		public MMSource Source { get; set; }

		public uint uintID { get; set; }
		public string stringID { get; set; }
		/// <summary>
		/// 0 for a parent window; children of one decoder count 1, 2, ...; 100 and up marks a
		/// capture input.
		/// </summary>
		public uint ChildMarker { get; set; }
		public CONTEXT Context { get; set; }
		public int ARGBTheme { get; set; }
		public int TimeoutMS { get; set; }
		public string Logpath { get; set; }
		public string OSD { get; set; }
		public bool AudioEnabled { get; set; }
	}

	[Serializable]
	public class MMOpen
	{
		public string URL;
		public string URLSecondary;
		public string UserName;
		public string PassWord;
		public string Arguments;
		/// <summary>
		/// 1 is the decoder's default.
		/// </summary>
		public uint Reserved;
		public uint PlayListCount;
		public MM_CLIENT_OPEN OpenParms;
	}

	[Serializable]
	public class MMPlay
	{
		public string StartTime;
		public string EndTime;
		public MM_CLIENT_PLAY PlayParms;
	}

	[Serializable]
	public class MMWindow
	{
		public MM_WINDOW WindowParms;
	}

	[Serializable]
	public class MMZoom
	{
		public MM_RECT ZoomParms;
	}

	[Serializable]
	public class MMDewarp
	{
		public MM_CLIENT_DEWARP DewarpParms;
	}

	[Serializable]
	public class MMSource
	{
		public string SourceID;
		public MM_CLIENT_SOURCE SourceParms;
	}
}
