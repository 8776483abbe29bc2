using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ELLEDEX.COMMON
{
    /*
     * Object to mimic QUANOMEX SDK messages.
     */
    public class MM_COMPOSITION_QUANOMEX
    {
        /// <summary>
        /// Deserializing with NullValueHandling.Ignore leaves these constructor-created lists in
        /// place when the JSON omits or nulls them, so loops over them never see null.
        /// </summary>
        public List<MM_APPLIANCE_QUANOMEX> mmApplianceList;			    // Composition appliance list. Cannot be empty.
        public List<MM_INPUT_QUANOMEX> altaTecList;					    // Composition input list. Cannot be empty.
        public List<MM_LAYOUT_QUANOMEX> mmLayoutList;					// Composition layout list. Cannot be empty.
        public List<MM_SCHEDULE> mmScheduleList;					// Schedule list. Can be empty.

        /// <summary>
        /// Every list starts empty rather than null, so mapping code can call Add without checking
        /// first.
        /// </summary>
        public MM_COMPOSITION_QUANOMEX()
        {
            mmApplianceList = new List<MM_APPLIANCE_QUANOMEX>();
            altaTecList = new List<MM_INPUT_QUANOMEX>();
            mmLayoutList = new List<MM_LAYOUT_QUANOMEX>();
            mmScheduleList = new List<MM_SCHEDULE>();
        }
    };

    /// <summary>
    /// This is the older client's appliance shape. Its regions each carry a startup layout, built
    /// by Map_mmRegion from the server region.
    /// </summary>
    public class MM_APPLIANCE_QUANOMEX
    {
        public string mmApplianceID;						    // Appliance ID
        public string mmApplianceLabel;						    // Appliance label
        public string mmApplianceSerial;					    // Appliance serial
        public MM_AREA_QUANOMEX mmArea;							    // Appliance area
        public List<MM_REGION_QUANOMEX> mmRegionList;			    // Appliance regions.  Cannot be empty.

        /// <summary>
        /// mmArea is created here because the mappers assign its fields one by one instead of
        /// replacing the object.
        /// </summary>
        public MM_APPLIANCE_QUANOMEX()
        {
            mmArea = new MM_AREA_QUANOMEX();
            mmRegionList = new List<MM_REGION_QUANOMEX>();
        }
    };

    public class MM_REGION_QUANOMEX
    {
        public string mmRegionID;							    // Unique region ID
        public string mmRegionLabel;						    // Unique description for a region ID
        public MM_AREA_QUANOMEX mmArea;							    // Rectangular area of multi region
        public MM_LAYOUT_QUANOMEX mmLayout;						    // Startup layout

        /// <summary>
        /// Both members are pre-built because the mappers write into mmArea field by field.
        /// Deserialization with null-ignore keeps them when the JSON leaves them out.
        /// </summary>
        public MM_REGION_QUANOMEX()
        {
            mmArea = new MM_AREA_QUANOMEX();
            mmLayout = new MM_LAYOUT_QUANOMEX();
        }
    };

    public class MM_LAYOUT_QUANOMEX
    {
        public string mmLayoutID;							    // Unique layout ID
        public string mmLayoutLabel;						    // Unique description for a layout ID
        public uint mmMinGridSizeX;							    // Size of an X grid item
        public uint mmMinGridSizeY;							    // Size of a Y grid item
        public List<MM_ITEM_QUANOMEX> mmItemList;				    // Composition layout item list

        /// <summary>
        /// A new layout gets a fresh GUID and grid sizes of 1. The mappers overwrite all four
        /// scalar fields with the source layout's values.
        /// </summary>
        public MM_LAYOUT_QUANOMEX()
        {
            mmLayoutID = System.Guid.NewGuid().ToString();
            mmItemList = new List<MM_ITEM_QUANOMEX>();
            mmLayoutLabel = "Untitled";
            mmMinGridSizeX = 1;
            mmMinGridSizeY = 1;
        }
    };

    public class MM_INPUT_QUANOMEX
    {
        public string altaTecID;							    // Input ID
        public string altaTecLabel;							    // Input label
        public MM_INPUT_TYPE mmType;						    // Source type
        public List<MM_SOURCE_QUANOMEX> mmSourceList;			    // List of input sources to assign changes to

        /// <summary>
        /// The defaults apply only when a field is absent. Map_altaTec copies ID, label and type
        /// over them.
        /// </summary>
        public MM_INPUT_QUANOMEX()
        {
            altaTecID = System.Guid.NewGuid().ToString();
            altaTecLabel = "Untitled";
            mmType = MM_INPUT_TYPE.MM_UNKNOWN;
            mmSourceList = new List<MM_SOURCE_QUANOMEX>();
        }
    };

    public class MM_SOURCE_QUANOMEX
    {
        public MM_INPUT_TYPE mmType;						    // Source type
        public string mmSourceGroupID;						    // Source group ID mmApplianceID for single or mmRegionID for multi
        public string mmSourceID;							    // Source	 ID used internally by the pipeline
        public string mmSourceLabel;						    // Source labels
        public string mmResource;							    // Source data depending on type
        public string mmArguments;							    // Additional source info depending on the type
        public string mmSecondary;							    // Additional source info depending on the type
        public string mmUsername;							    // Username used to authenticate against the source
        public string mmPassword;							    // Password used to authenticate against the source
        public uint mmPreferUDP;					 		    // Prefer UDP over TCP
        public uint mmPlaybackCache;						    // Delay in milliseconds for playback
        public uint mmFlags;								    // Flags
        public uint mmReserved;						            // Reserved.  QUANOMEX 1 = local file input, 2 = Chromium

        /// <summary>
        /// mmSourceID gets a fresh GUID on every construction. Map_mmSource overwrites it, so a
        /// mapped source keeps the server's ID. The 500 ms cache default survives only when the
        /// incoming JSON lacks the field.
        /// </summary>
        public MM_SOURCE_QUANOMEX()
        {
            mmResource = "";
            mmSourceLabel = "";
            mmType = MM_INPUT_TYPE.MM_UNKNOWN;
            mmPlaybackCache = 500;
            mmSourceID = System.Guid.NewGuid().ToString();
        }
    };

    /// <summary>
    /// There is no constructor, so every value defaults to zero, including PanoFactor, which the
    /// comment below ranges as 1 .. 4. The mappers copy only this single view's fields in each
    /// direction.
    /// </summary>
    public class MM_DEWARP_QUANOMEX
    {
        /*
         * mm_dewarp_session_settings_t
         */
        public uint BSessionEnabled;						    // Enable or disable session

        /* Anchors can take up to 4 different dewarped  views at the same time
         * The PanoFactor variable controls how many of these views will be used
         * Setting the pano_factor to 1 will cause MMPlayer or MMAnalyze client to use anchor0 only 
         *
         * Note: Currently the Digital PTZ controls are only available ties to Anchor 0
         * Using Anchor values <> 0 in 'Pano' views is supported however via the PTZ controls.
         */
        public uint PanoFactor;								    // Set number of Anchor view used for this multiview 1 .. 4

        /*
         * VIEWx is an array of one or four views.  The MMVC client allows the user to switch between 1, 2 and 4 view by way of appropriate
         * clicks.  If a user tries to enter HV mode where the mmViewMode is set in BViewMode for the given anchor is not horizontal then
         * the mmViewMode for this view will be set to Horizontal.  Similarly if A user tries to enter VV mode where the BViewMode for the
         * given anchor is not vertical then the mmViewMode for this view will be set to Vertical
         */

        /*
         * mm_dewarp_view_settings_t [4]
         */
        public uint BHorViewMode;							    // View mode (true if horizontal, false if vertical) of dewarped view
        public float FOV;									    // Angle of view (degrees) of dewarped view
        public float XAngle;								    // X axis angle (degrees) of dewarped view
        public float YAngle;								    // Y axis angle (degrees) of dewarped view
        public float XAngleB;								    // X axis angle 2 (degrees) of dewarped view
        public float FOVRot;								    // FOV rotate (degrees) of dewarped view
        public float YCenter;								    // Y axis center offset of dewarped view
        public float XCenter;								    // X axis center offset of dewarped view
        public float Radius;								    // Radius of dewarped view
        public float HStretch;								    // Horizontal stretch of dewarped view
    };

    public class MM_PLAY_QUANOMEX
    {
        public string mmStartTime;							    // Start time in nanoseconds or local midnight time in seconds
        public string mmEndTime;							    // End time in nanoseconds or local midnight time in seconds
        public bool mmReverse;								    // Reverse playback
        public MM_SPEED mmSpeed;							    // Playback speed
        public bool mmPaused;								    // Set playback paused or resumed

        /// <summary>
        /// Null times are left null, not empty strings. Paused and reverse start false, and speed
        /// starts at MM_CLIENT_SPEED_ONE.
        /// </summary>
        public MM_PLAY_QUANOMEX()
        {
            mmStartTime = null;
            mmEndTime = null;
            mmReverse = false;
            mmSpeed = MM_SPEED.MM_CLIENT_SPEED_ONE;
            mmPaused = false;
        }
    };

    public class MM_AUDIO_QUANOMEX
    {
        public bool mmEnabled;								    // States whether or not audio is to be played
        public bool mmSubtitles;							    // States whether or not subtitles are to be shown//
    };

    public class MM_OSD_QUANOMEX
    {
        public bool mmEnabled;								    // States whether or not a label is to be shown
        public string mmLabel;								    // Label on item

        /// <summary>
        /// The label is shown by default, so a client that omits mmEnabled still gets an OSD.
        /// </summary>
        public MM_OSD_QUANOMEX()
        {
            mmEnabled = true;
        }
    };

    public class MM_ALARM_QUANOMEX
    {
        public uint mmTimer;								    // Alarm time in seconds
        public uint mmRGB;									    // Alarm color in RGB

        /// <summary>
        /// The default alarm colour is pure red when read as 0xRRGGBB.
        /// </summary>
        public MM_ALARM_QUANOMEX()
        {
            mmRGB = 0xFF0000;
        }
    };

    /// <summary>
    /// The older client keeps the first playlist entry's source, audio, dewarp, OSD, play and zoom
    /// at the item's root. Only later entries go in mmPlayList, which is source data only.
    /// </summary>
    public class MM_ITEM_QUANOMEX
    {
        public string mmItemID;								    // Layout item ID
        public MM_SOURCE_QUANOMEX mmSource;						    // Current Input information (duplicate of mmPlayList[0])
        public List<MM_SOURCE_QUANOMEX> mmPlayList;				    // Input list for current item playing (optional list 1 .. N)
        public MM_PLAY_QUANOMEX mmPlay;							    // Input play attributes
        public MM_POSITION_QUANOMEX mmPosition;					    // Position of item within a layout
        public MM_POSITION_QUANOMEX mmZoom;						    // Source position of input item
        public MM_DEWARP_QUANOMEX mmDewarp;						    // Fisheye dewarp parameters
        public MM_AUDIO_QUANOMEX mmAudio;						    // Audio
        public MM_ALARM_QUANOMEX mmAlarm;						    // Alarm
        public MM_OSD_QUANOMEX mmOSD;							    // On Screen Display
        public MM_RAISE_ITEM mmRaised;						    // Item Weighting
        public uint mmReserved;								    // Reserved

        /// <summary>
        /// mmPlayList starts null, not empty. The mappers treat null as "no entries beyond the root
        /// source" and create the list only when there is something to add.
        /// </summary>
        public MM_ITEM_QUANOMEX()
        {
            mmItemID = System.Guid.NewGuid().ToString();
            mmSource = new MM_SOURCE_QUANOMEX();
            mmPlay = new MM_PLAY_QUANOMEX();
            mmPosition = new MM_POSITION_QUANOMEX();
            mmZoom = new MM_POSITION_QUANOMEX();
            mmDewarp = new MM_DEWARP_QUANOMEX();
            mmAudio = new MM_AUDIO_QUANOMEX();
            mmAlarm = new MM_ALARM_QUANOMEX();
            mmOSD = new MM_OSD_QUANOMEX();
            mmPlayList = null;
        }
    };

    public class MM_POSITION_QUANOMEX
    {
        public int mmLeft;									    // Left side
        public int mmTop;									    // Top
        public int mmRight;									    // Right
        public int mmBottom;								    // Bottom
    };

    public class MM_AREA_QUANOMEX
    {
        public int mmLeft;									    // Left
        public int mmTop;									    // Top
        public int mmWidth;									    // Width
        public int mmHeight;								    // Height
    };

    public class MM_LABEL_QUANOMEX
    {
        public string mmApplianceLabel;						    // Appliance label
        public string mmRegionLabel;						    // Region label
        public string mmLayoutLabel;						    // Layout label
    };

    public class MM_SERVER_GROUP_QUANOMEX
    {
        public string mmServerGroupID;						    // A user defined string for grouping
        public string mmServerGroupLabel;					    // A user defined string for label display
        public string mmUsername;							    // Username used to authenticate against the group of source
        public string mmPassword;							    // Password used to authenticate against the group of source
        public List<MM_SOURCE_QUANOMEX> mmSourceList;			    // Source list for server group

        public MM_SERVER_GROUP_QUANOMEX()
        {
            mmServerGroupID = System.Guid.NewGuid().ToString();
            mmServerGroupLabel = "Untitled";
            mmSourceList = new List<MM_SOURCE_QUANOMEX>();
        }
    };
}
