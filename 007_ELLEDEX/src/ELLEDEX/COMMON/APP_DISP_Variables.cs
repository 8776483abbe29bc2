/*
 * Declares shared enums for raise targets, playback state, input source types, appliance models,
 * display rates, grid layout codes and event identifiers.
 */
using System;
using ELLEDEX.COMMON;

namespace ELLEDEX.COMMON
{
	public enum MM_RAISE_ITEM
	{
		MM_NONE   = 0,
		MM_REGION = 1,
		MM_DESKTOP = 2,
		MM_HIDE = 3,
	}

	public enum STATE
	{
		UNKNOWN = 0,
		STOPPED = 1,
		PLAYING = 2,
		PAUSED	= 3,
	}

	public enum MM_INPUT_TYPE
	{ 
		MM_UNKNOWN = 0,
		/// <summary>
		/// MM_TYPE_UNKNOWN is an alias of MM_UNKNOWN at 0, and MM_IMAGE below shares 4 with
		/// MM_LOCAL, so neither pair can be told apart by value.
		/// </summary>
		MM_TYPE_UNKNOWN = MM_UNKNOWN,
		MM_STREAM = 1,
		MM_WEBPAGE,
		MM_SERVER,
		MM_LOCAL,
		MM_CAPTURE,
		MM_APPLICATION,
		MM_ONVIF ,
		MM_GROUP = 7,
		MM_VNCCLIENT,
		MM_IMAGE = MM_LOCAL
	}

	public enum APPLIANCE_MODEL
	{
		MM_EIGHT_1080 = 1,
		MM_NINE_1080 = 2,
		MM_SIX_4k = 3,
		MM_NANO_4k = 4,
		MM_UNKNOWN = Int32.MaxValue,
	}

	public enum APP_DISP_RATE
	{
		_60 = 60,
		_50 = 50,
		_30 = 30,
		_OTHER = Int32.MaxValue,
	}

	public enum APP_DISP_MATRIX_CODE
	{
		/// <summary>
		/// Each code is the first number times ten plus the second, so _2X3 is 23 and _10X1 is 100
		/// + 1 = 101.
		/// </summary>
		_1X1 = 11,
		_1X2 = 12,
		_1X3 = 13,
		_1X4 = 14,
		_1X5 = 15,
		_1X6 = 16,
		_1X7 = 17,
		_1X8 = 18,
		_1X9 = 19,
		_2X1 = 21,
		_2X2 = 22,
		_2X3 = 23,
		_2X4 = 24,
		_2X5 = 25,
		_2X6 = 26,
		_3X1 = 31,
		_3X2 = 32,
		_3X3 = 33,
		_3X4 = 34,
		_4X1 = 41,
		_4X2 = 42,
		_4X3 = 43,
		_5X1 = 51,
		_5X2 = 52,
		_6X1 = 61,
		_6X2 = 62,
		_7X1 = 71,
		_8X1 = 81,
		_9X1 = 91,
		_10X1 = 101,
		_OTHER = Int32.MaxValue,
	}

	public enum MM_EVENT_ID
	{
		/// <summary>
		/// Values count up from 0, so MM_SCHEDULE_REM is 18, and inserting a member shifts every
		/// later ID.
		/// </summary>
		MM_BLANK_1,
		MM_COMPOSITION_LIST,
		MM_APPLIANCE_RENAME,
		MM_BLANK_2,

		MM_APPLIANCE_IDENTIFY,
		MM_LAYOUT_ADD,
		MM_LAYOUT_REM,
		MM_LAYOUT_OPEN,

		MM_REGION_UPDATE,
		MM_REGION_CLEAR,
		MM_SOURCE_MEDIA_ADD,
		MM_SOURCE_MEDIA_REM,

		MM_ITEM_OPEN,
		MM_APPLIANCE_LOAD_INFO,
		MM_INPUT_SERVER_GROUP_ADD,
		MM_INPUT_SERVER_GROUP_REM,

		MM_APPLIANCE_VERSION,
		MM_SCHEDULE_ADD,
		MM_SCHEDULE_REM,
	}
}
