/*
 * Converts incoming QUANOMEX-shaped requests into MMVB objects, the reverse direction of
 * MMVB_QUANOMEX. Map_In reads mmStatus as a message code. For region, item and layout-get
 * messages, it parses mmResult as the matching QUANOMEX type, maps it and stores the result back
 * into mmResult as a compact JSON string. Every other code passes through with the message
 * unchanged. Map_mmRegion calls Map_mmLayout, which calls Map_mmItem for each item, and Map_mmItem
 * builds each playlist entry through Map_mmSource, which merges the item's current root source
 * with its item-level settings.
 */
using Newtonsoft.Json;

namespace ELLEDEX.COMMON
{
    /* Maps QUANOMEX JSON messages to MMVB JSON message */
    public static class QUANOMEX_MMVB
    {
        /// <summary>
        /// Edits the given message in place and returns that same object, so the caller's reference
        /// already holds the converted payload.
        /// </summary>
        public static MM_MESSAGE Map_In(MM_MESSAGE mmMessage)
        { 
            switch ((MM_CODE)mmMessage.mmStatus)
            {
                case MM_CODE.MM_COMPOSITION_MSG_REGION:
                {
                    // Null JSON values are ignored, so fields missing from the request keep the
                    // QUANOMEX constructor defaults, such as a new GUID for the startup layout ID
                    // or a playback cache of 500 on the item source.
                    MM_REGION_QUANOMEX regionQUANOMEX = JsonConvert.DeserializeObject<MM_REGION_QUANOMEX>(mmMessage.mmResult.ToString(), new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Include
                    });
                    MM_REGION region = Map_mmRegion(regionQUANOMEX);
                    // mmResult is replaced by a string, not an object; Formatting.None writes it
                    // without indentation or line breaks.
                    mmMessage.mmResult = JsonConvert.SerializeObject(region, Newtonsoft.Json.Formatting.None);
                }
                break;
                case MM_CODE.MM_LAYOUT_MSG_ITEM:
                {
                    MM_ITEM_QUANOMEX itemQUANOMEX = JsonConvert.DeserializeObject<MM_ITEM_QUANOMEX>(mmMessage.mmResult.ToString(), new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Include
                    });
                    // An item sent with no backup playlist becomes an MMVB item whose playlist
                    // holds one entry, built from its root source.
                    MM_ITEM item = Map_mmItem(itemQUANOMEX);
                    mmMessage.mmResult = JsonConvert.SerializeObject(item, Newtonsoft.Json.Formatting.None);
                }
                break;
                case MM_CODE.MM_COMPOSITION_MSG_LAYOUT_GET:
                {
                    MM_LAYOUT_QUANOMEX layoutQUANOMEX = JsonConvert.DeserializeObject<MM_LAYOUT_QUANOMEX>(mmMessage.mmResult.ToString(), new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Include
                    });
                    MM_LAYOUT layout = Map_mmLayout(layoutQUANOMEX);
                    mmMessage.mmResult = JsonConvert.SerializeObject(layout, Newtonsoft.Json.Formatting.None);
                }
                break;
                // The new, toggle, layout-set and label-set messages need no payload conversion
                // and keep mmResult as received.
                case MM_CODE.MM_COMPOSITION_MSG_NEW:
                {
                }
                break;
                case MM_CODE.MM_COMPOSITION_LEAVE:
                {
                    /*
                     * QUANOMEX SDK has an explicit leave message.  MMVB just terminates the socket.
                     */
                }
                break;
                case MM_CODE.MM_COMPOSITION_MSG_TOGGLE:
                {
                }
                break;
                case MM_CODE.MM_COMPOSITION_MSG_LAYOUT_SET:
                {
                }
                break;
                case MM_CODE.MM_COMPOSITION_MSG_LABEL_SET:
                {
                }
                break;
                // Composition-wide messages pass through unchanged, and any code not listed in
                // this switch passes through the same way.
                case MM_CODE.MM_COMPOSITION_MSG_COMPOSITION:
                case MM_CODE.MM_COMPOSITION_MSG_GET:
                case MM_CODE.MM_COMPOSITION_MSG_SET:
                case MM_CODE.MM_COMPOSITION_MSG_JOIN:
                case MM_CODE.MM_COMPOSITION_MSG_LKG:
                case MM_CODE.MM_COMPOSITION_MSG_LKG_SET:
                break;
            }

            return mmMessage;
        }

        /// <summary>
        /// Takes the whole item rather than a single source, because MMVB keeps audio, dewarp, OSD,
        /// play and zoom on each playlist entry. These settings are read from the item, so every
        /// entry built for one item gets identical copies of them.
        /// </summary>
        static MM_SOURCE Map_mmSource(MM_ITEM_QUANOMEX mmItemQUANOMEX)
        {
            MM_SOURCE mmSource = new MM_SOURCE();

            /* mmSource + mmPlayList[] */
            mmSource.mmArguments = mmItemQUANOMEX.mmSource.mmArguments;
            mmSource.mmFlags = mmItemQUANOMEX.mmSource.mmFlags;
            mmSource.mmPassword = mmItemQUANOMEX.mmSource.mmPassword;
            mmSource.mmPlaybackCache = mmItemQUANOMEX.mmSource.mmPlaybackCache;
            mmSource.mmPreferUDP = mmItemQUANOMEX.mmSource.mmPreferUDP;
            mmSource.mmReserved = mmItemQUANOMEX.mmSource.mmReserved;
            mmSource.mmResource = mmItemQUANOMEX.mmSource.mmResource;
            mmSource.mmSecondary = mmItemQUANOMEX.mmSource.mmSecondary;
            mmSource.mmSourceGroupID = mmItemQUANOMEX.mmSource.mmSourceGroupID;
            mmSource.mmSourceID = mmItemQUANOMEX.mmSource.mmSourceID;
            mmSource.mmSourceLabel = mmItemQUANOMEX.mmSource.mmSourceLabel;
            // mmTag has no QUANOMEX counterpart and is always set to 0.
            mmSource.mmTag = 0;
            mmSource.mmType = mmItemQUANOMEX.mmSource.mmType;
            mmSource.mmUsername = mmItemQUANOMEX.mmSource.mmUsername;
            mmSource.mmAudio.mmEnabled = mmItemQUANOMEX.mmAudio.mmEnabled;
            mmSource.mmAudio.mmSubtitles = mmItemQUANOMEX.mmAudio.mmSubtitles;
            mmSource.mmDewarp.BSessionEnabled = mmItemQUANOMEX.mmDewarp.BSessionEnabled;
            mmSource.mmDewarp.PanoFactor = mmItemQUANOMEX.mmDewarp.PanoFactor;
            mmSource.mmDewarp.BHorViewMode = mmItemQUANOMEX.mmDewarp.BHorViewMode;
            mmSource.mmDewarp.FOV = mmItemQUANOMEX.mmDewarp.FOV;
            mmSource.mmDewarp.XAngle = mmItemQUANOMEX.mmDewarp.XAngle;
            mmSource.mmDewarp.YAngle = mmItemQUANOMEX.mmDewarp.YAngle;
            mmSource.mmDewarp.XAngleB = mmItemQUANOMEX.mmDewarp.XAngleB;
            mmSource.mmDewarp.FOVRot = mmItemQUANOMEX.mmDewarp.FOVRot;
            mmSource.mmDewarp.YCenter = mmItemQUANOMEX.mmDewarp.YCenter;
            mmSource.mmDewarp.XCenter = mmItemQUANOMEX.mmDewarp.XCenter;
            mmSource.mmDewarp.Radius = mmItemQUANOMEX.mmDewarp.Radius;
            mmSource.mmDewarp.HStretch = mmItemQUANOMEX.mmDewarp.HStretch;
            mmSource.mmOSD.mmEnabled = mmItemQUANOMEX.mmOSD.mmEnabled;
            mmSource.mmOSD.mmLabel = mmItemQUANOMEX.mmOSD.mmLabel;
            mmSource.mmPlay.mmStartTime = mmItemQUANOMEX.mmPlay.mmStartTime;
            mmSource.mmPlay.mmEndTime = mmItemQUANOMEX.mmPlay.mmEndTime;
            mmSource.mmPlay.mmPaused = mmItemQUANOMEX.mmPlay.mmPaused;
            mmSource.mmPlay.mmReverse = mmItemQUANOMEX.mmPlay.mmReverse;
            mmSource.mmPlay.mmSpeed = mmItemQUANOMEX.mmPlay.mmSpeed;
            mmSource.mmZoom.mmTop = mmItemQUANOMEX.mmZoom.mmTop;
            mmSource.mmZoom.mmLeft = mmItemQUANOMEX.mmZoom.mmLeft;
            mmSource.mmZoom.mmRight = mmItemQUANOMEX.mmZoom.mmRight;
            mmSource.mmZoom.mmBottom = mmItemQUANOMEX.mmZoom.mmBottom;

            return mmSource;
        }
        /// <summary>
        /// Warning: this overwrites mmItemQUANOMEX.mmSource with each playlist entry in turn. After it
        /// returns, the caller's item holds mmPlayList[0] as its source whenever the list is
        /// non-empty.
        /// </summary>
        static MM_ITEM Map_mmItem(MM_ITEM_QUANOMEX mmItemQUANOMEX)
        {
            MM_ITEM mmItem = new MM_ITEM();

            mmItem.mmItemID = mmItemQUANOMEX.mmItemID;
            mmItem.mmAlarm.mmRGB = mmItemQUANOMEX.mmAlarm.mmRGB;
            mmItem.mmAlarm.mmTimer = mmItemQUANOMEX.mmAlarm.mmTimer;
            mmItem.mmPosition.mmTop = mmItemQUANOMEX.mmPosition.mmTop;
            mmItem.mmPosition.mmLeft = mmItemQUANOMEX.mmPosition.mmLeft;
            mmItem.mmPosition.mmBottom = mmItemQUANOMEX.mmPosition.mmBottom;
            mmItem.mmPosition.mmRight = mmItemQUANOMEX.mmPosition.mmRight;
            mmItem.mmRaised = mmItemQUANOMEX.mmRaised;

            // The region ID is read from the root source's group ID before the loop below
            // reassigns mmSource, so it comes from the source the caller originally sent.
            mmItem.mmRegionID = mmItemQUANOMEX.mmSource.mmSourceGroupID;
            mmItem.mmReserved = mmItemQUANOMEX.mmReserved;
            // MM_ITEM_QUANOMEX has no item-level flags field, so mmFlags is always set to 0.
            mmItem.mmFlags = 0;

            /* Copy mmItemQUANOMEX to mmPlayList[0] and mmPlayList[] */
            mmItem.mmPlayList.Add(Map_mmSource(mmItemQUANOMEX));

            // A null playlist means the item has only its root source, which gives an MMVB
            // playlist of one entry.
            if (mmItemQUANOMEX.mmPlayList != null)
            {
                // Walking from the end restores the order that MMVB_QUANOMEX reversed: root source
                // A with backup list [C, B] gives the MMVB playlist [A, B, C].
                for (int i = mmItemQUANOMEX.mmPlayList.Count - 1; i >= 0; i--)
                {
                    /* mmSource + mmPlayList[] */
                    mmItemQUANOMEX.mmSource = mmItemQUANOMEX.mmPlayList[i];
                    mmItem.mmPlayList.Add(Map_mmSource(mmItemQUANOMEX));
                }
            }

            return mmItem;
        }
        /// <summary>
        /// Unlike the reverse mapper, this skips no items: every QUANOMEX item yields one MMVB
        /// item, in list order.
        /// </summary>
        public static MM_LAYOUT Map_mmLayout(MM_LAYOUT_QUANOMEX mmLayoutQUANOMEX)
        {
            MM_LAYOUT mmLayout = new MM_LAYOUT();

            mmLayout.mmLayoutID = mmLayoutQUANOMEX.mmLayoutID;
            mmLayout.mmLayoutLabel = mmLayoutQUANOMEX.mmLayoutLabel;
            mmLayout.mmMinGridSizeX = mmLayoutQUANOMEX.mmMinGridSizeX;
            mmLayout.mmMinGridSizeY = mmLayoutQUANOMEX.mmMinGridSizeY;

            foreach (MM_ITEM_QUANOMEX mmItemQUANOMEX in mmLayoutQUANOMEX.mmItemList)
            {
                MM_ITEM mmItem = Map_mmItem(mmItemQUANOMEX);

                mmLayout.mmItemList.Add(mmItem);
            }

            return mmLayout;
        }
        static MM_REGION Map_mmRegion(MM_REGION_QUANOMEX mmRegionQUANOMEX)
        {
            MM_REGION mmRegion = new MM_REGION();

            mmRegion.mmRegionID = mmRegionQUANOMEX.mmRegionID;
            mmRegion.mmRegionLabel = mmRegionQUANOMEX.mmRegionLabel;
            // The region's startup layout is converted with the same Map_mmLayout used for
            // layout-get messages.
            mmRegion.mmLayout = Map_mmLayout(mmRegionQUANOMEX.mmLayout);
            mmRegion.mmArea.mmTop = mmRegionQUANOMEX.mmArea.mmTop;
            mmRegion.mmArea.mmLeft = mmRegionQUANOMEX.mmArea.mmLeft;
            mmRegion.mmArea.mmWidth = mmRegionQUANOMEX.mmArea.mmWidth;
            mmRegion.mmArea.mmHeight = mmRegionQUANOMEX.mmArea.mmHeight;

            return mmRegion;
        }
    }
}
