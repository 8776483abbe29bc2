/*
 * Plain data classes for a layout model that is serialized as JSON: an item places a playlist of
 * sources at a position, server groups collect sources, and schedules record when something runs
 * and last ran. They hold no logic. Field initializers create the nested objects and lists, so
 * these start non-null, and the ID fields get a fresh GUID for each instance.
 */
using System;
using System.Collections.Generic;

namespace ELLEDEX.COMMON
{
    public class MM_AUDIO
    {
        public bool mmEnabled;
        public bool mmSubtitles;
    }

    public class MM_OSD
    {
        public bool mmEnabled = true;
        public string mmLabel;
    }

    public class MM_ALARM
    {
        public uint mmTimer;
        public uint mmRGB = (uint)0x00FF0000;
    }

    public class MM_SOURCE
    {
        /// <summary>
        /// Json.NET runs field initializers before filling fields, so a source whose JSON lacks
        /// mmSourceID keeps a newly generated ID, while one that has it keeps the stored ID.
        /// </summary>
        public string mmSourceID = Guid.NewGuid().ToString();
        public MM_INPUT_TYPE mmType;
        public string mmSourceGroupID;
        public string mmSourceLabel;
        public string mmResource;
        public string mmArguments;
        public string mmSecondary;
        public string mmUsername;
        public string mmPassword;
        public uint mmPreferUDP;
        public uint mmTag;
        public uint mmPlaybackCache = 500;
        public MM_PLAY mmPlay = new MM_PLAY();
        public MM_POSITION mmZoom = new MM_POSITION();
        public MM_DEWARP mmDewarp = new MM_DEWARP();
        public MM_AUDIO mmAudio = new MM_AUDIO();
        public MM_OSD mmOSD = new MM_OSD();
        public uint mmFlags;
        public uint mmReserved;
    }

    public class MM_ITEM
    {
        public string mmItemID = Guid.NewGuid().ToString();
        /// <summary>
        /// Starts empty, not null, so sources can be added without a check.
        /// </summary>
        public List<MM_SOURCE> mmPlayList = new List<MM_SOURCE>();
        public MM_RAISE_ITEM mmRaised;
        public string mmRegionID;
        public MM_POSITION mmPosition = new MM_POSITION();
        public MM_ALARM mmAlarm = new MM_ALARM();
        public uint mmFlags;
        public uint mmReserved;
    }

    /// <summary>
    /// Stores four edge coordinates, unlike MM_AREA, which stores an origin plus width and height;
    /// mixing the two changes the meaning of the numbers.
    /// </summary>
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
        public string mmServerGroupID = Guid.NewGuid().ToString();
        public string mmServerGroupLabel = "Untitled";
        public List<MM_SOURCE> mmSourceList = new List<MM_SOURCE>();
        public string mmUsername;
        public string mmPassword;
    }


    public class MM_SCHEDULE
    {
        /// <summary>
        /// Unlike the other ID fields, this one has no generated default and is null until
        /// assigned.
        /// </summary>
        public string mmScheduleID;
        public string mmScheduleLabel;
        public string mmUserData;
        public MM_LABEL mmLabel = new MM_LABEL();
        public int mmScheduleDayOfWeek;
        public int mmScheduleHour;
        public int mmScheduleMinute;
        public int mmLastRunDay;
        public int mmLastRunMonth;
        public int mmLastRunYear;
        public int mmFlags;
    }
}
