/*
 * Converts an MMVB composition reply into the QUANOMEX-shaped objects declared alongside it and
 * serializes the result again. Map_Out parses the message envelope, then the composition inside
 * mmResult, and walks appliances, inputs, layouts and schedules. Appliance regions go through
 * Map_mmRegion, which reuses Map_mmLayout, which calls Map_mmItem for each non-empty item, which
 * in turn calls Map_mmSource for each playlist entry. Every mapper first builds a fresh QUANOMEX
 * object, whose constructor supplies defaults, and then copies the MMVB fields over those
 * defaults. A QUANOMEX item keeps playlist entry 0 as its root source, along with that entry's
 * audio, dewarp, OSD, play and zoom settings, while later entries are kept only as plain sources.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ELLEDEX.COMMON
{
    public static class MMVB_QUANOMEX
    {
        public static string Map_Out(string strMessage)
        {
            // Null JSON values are skipped rather than assigned, so a field that is null or absent
            // in the message keeps its constructed value.
            MM_MESSAGE response = JsonConvert.DeserializeObject<MM_MESSAGE>(strMessage, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Include
            });

            // A reply with any non-success status is returned as the original string, so error
            // replies are never reshaped and mmResult is parsed only on success.
            if (response.mmStatus != (int)MM_CODE.MM_ERROR_NONE)
                return strMessage;

            /* Create the composition object to mimic QUANOMEX */
            MM_COMPOSITION mmCompositionMMVB = JsonConvert.DeserializeObject<MM_COMPOSITION>(response.mmResult.ToString(), new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Include
            });
            // The constructor starts with empty lists, which are filled below; appliance, input
            // and layout order follows the MMVB lists.
            MM_COMPOSITION_QUANOMEX responseQUANOMEX = new MM_COMPOSITION_QUANOMEX();

            /* mmApplianceList */
            foreach (MM_APPLIANCE mmApplianceMMVB in mmCompositionMMVB.mmApplianceList)
            {
                MM_APPLIANCE_QUANOMEX mmApplianceQUANOMEX = new MM_APPLIANCE_QUANOMEX();

                mmApplianceQUANOMEX.mmApplianceID = mmApplianceMMVB.mmApplianceID;
                mmApplianceQUANOMEX.mmApplianceLabel = mmApplianceMMVB.mmApplianceLabel;
                mmApplianceQUANOMEX.mmApplianceSerial = mmApplianceMMVB.mmApplianceSerial;

                // The area is copied field by field into the MM_AREA_QUANOMEX the constructor
                // already created, so the two objects share no reference.
                mmApplianceQUANOMEX.mmArea.mmTop = mmApplianceMMVB.mmArea.mmTop;
                mmApplianceQUANOMEX.mmArea.mmLeft = mmApplianceMMVB.mmArea.mmLeft;
                mmApplianceQUANOMEX.mmArea.mmWidth = mmApplianceMMVB.mmArea.mmWidth;
                mmApplianceQUANOMEX.mmArea.mmHeight = mmApplianceMMVB.mmArea.mmHeight;

                // Each region carries its own startup layout, which is mapped by the same
                // Map_mmLayout used for top-level layouts, so empty items are dropped there too.
                foreach (MM_REGION mmRegionMMVB in mmApplianceMMVB.mmRegionList)
                    mmApplianceQUANOMEX.mmRegionList.Add(Map_mmRegion(mmRegionMMVB));

                responseQUANOMEX.mmApplianceList.Add(mmApplianceQUANOMEX);
            }

            /* altaTecList */
            foreach (MM_INPUT altaTecMMVB in mmCompositionMMVB.altaTecList)
                responseQUANOMEX.altaTecList.Add(Map_altaTec(altaTecMMVB));

            /* mmLayoutList */
            foreach (MM_LAYOUT mmLayoutMMVB in mmCompositionMMVB.mmLayoutList)
                responseQUANOMEX.mmLayoutList.Add(Map_mmLayout(mmLayoutMMVB));

            /* mmScheduleList */
            foreach (MM_SCHEDULE mmSchedule in mmCompositionMMVB.mmScheduleList)
                responseQUANOMEX.mmScheduleList.Add(mmSchedule);

            // Schedule entries were added as the same MM_SCHEDULE objects without conversion. The
            // reply is rebuilt through MMJsonHelper.WebResponse with a success code and the mapped
            // composition.
            return MMJsonHelper.WebResponse((int)MM_CODE.MM_ERROR_NONE, null, responseQUANOMEX);
        }

        /// <summary>
        /// Copies only the identity, connection and credential fields of one source. MMVB
        /// per-source audio, dewarp, OSD, play and zoom settings are not carried here; Map_mmItem
        /// takes them from entry 0 only.
        /// </summary>
        static MM_SOURCE_QUANOMEX Map_mmSource(MM_SOURCE mmSourceMMVB)
        {
            MM_SOURCE_QUANOMEX mmSourceQUANOMEX = new MM_SOURCE_QUANOMEX();

            mmSourceQUANOMEX.mmArguments = mmSourceMMVB.mmArguments;
            mmSourceQUANOMEX.mmFlags = mmSourceMMVB.mmFlags;
            mmSourceQUANOMEX.mmPassword = mmSourceMMVB.mmPassword;
            mmSourceQUANOMEX.mmPlaybackCache = mmSourceMMVB.mmPlaybackCache;
            mmSourceQUANOMEX.mmPreferUDP = mmSourceMMVB.mmPreferUDP;
            mmSourceQUANOMEX.mmReserved = mmSourceMMVB.mmReserved;
            mmSourceQUANOMEX.mmResource = mmSourceMMVB.mmResource;
            mmSourceQUANOMEX.mmSecondary = mmSourceMMVB.mmSecondary;
            mmSourceQUANOMEX.mmSourceGroupID = mmSourceMMVB.mmSourceGroupID;
            mmSourceQUANOMEX.mmSourceID = mmSourceMMVB.mmSourceID;
            mmSourceQUANOMEX.mmSourceLabel = mmSourceMMVB.mmSourceLabel;
            mmSourceQUANOMEX.mmType = mmSourceMMVB.mmType;
            mmSourceQUANOMEX.mmUsername = mmSourceMMVB.mmUsername;

            return mmSourceQUANOMEX;
        }
        /// <summary>
        /// Expects at least one playlist entry, because entry 0 supplies the root source;
        /// Map_mmLayout calls it only for items with a non-empty playlist.
        /// </summary>
        static MM_ITEM_QUANOMEX Map_mmItem(MM_ITEM mmItemMMVB)
        {
            MM_ITEM_QUANOMEX mmItemQUANOMEX = new MM_ITEM_QUANOMEX();

            mmItemQUANOMEX.mmItemID = mmItemMMVB.mmItemID;
            mmItemQUANOMEX.mmAlarm.mmRGB = mmItemMMVB.mmAlarm.mmRGB;
            mmItemQUANOMEX.mmAlarm.mmTimer = mmItemMMVB.mmAlarm.mmTimer;
            mmItemQUANOMEX.mmPosition.mmTop = mmItemMMVB.mmPosition.mmTop;
            mmItemQUANOMEX.mmPosition.mmLeft = mmItemMMVB.mmPosition.mmLeft;
            mmItemQUANOMEX.mmPosition.mmBottom = mmItemMMVB.mmPosition.mmBottom;
            mmItemQUANOMEX.mmPosition.mmRight = mmItemMMVB.mmPosition.mmRight;
            mmItemQUANOMEX.mmRaised = mmItemMMVB.mmRaised;
            mmItemQUANOMEX.mmReserved = mmItemMMVB.mmReserved;

            /* Copy mmPlayList[0] and mmAudio to root mmsource */
            mmItemQUANOMEX.mmSource = Map_mmSource(mmItemMMVB.mmPlayList[0]);
            // QUANOMEX keeps audio, dewarp, OSD, play and zoom on the item rather than on each
            // source, so they are taken from the first playlist entry.
            mmItemQUANOMEX.mmAudio.mmEnabled = mmItemMMVB.mmPlayList[0].mmAudio.mmEnabled;
            mmItemQUANOMEX.mmAudio.mmSubtitles = mmItemMMVB.mmPlayList[0].mmAudio.mmSubtitles;
            mmItemQUANOMEX.mmDewarp.BSessionEnabled = mmItemMMVB.mmPlayList[0].mmDewarp.BSessionEnabled;
            mmItemQUANOMEX.mmDewarp.PanoFactor = mmItemMMVB.mmPlayList[0].mmDewarp.PanoFactor;
            mmItemQUANOMEX.mmDewarp.BHorViewMode = mmItemMMVB.mmPlayList[0].mmDewarp.BHorViewMode;
            mmItemQUANOMEX.mmDewarp.FOV = mmItemMMVB.mmPlayList[0].mmDewarp.FOV;
            mmItemQUANOMEX.mmDewarp.XAngle = mmItemMMVB.mmPlayList[0].mmDewarp.XAngle;
            mmItemQUANOMEX.mmDewarp.YAngle = mmItemMMVB.mmPlayList[0].mmDewarp.YAngle;
            mmItemQUANOMEX.mmDewarp.XAngleB = mmItemMMVB.mmPlayList[0].mmDewarp.XAngleB;
            mmItemQUANOMEX.mmDewarp.FOVRot = mmItemMMVB.mmPlayList[0].mmDewarp.FOVRot;
            mmItemQUANOMEX.mmDewarp.YCenter = mmItemMMVB.mmPlayList[0].mmDewarp.YCenter;
            mmItemQUANOMEX.mmDewarp.XCenter = mmItemMMVB.mmPlayList[0].mmDewarp.XCenter;
            mmItemQUANOMEX.mmDewarp.Radius = mmItemMMVB.mmPlayList[0].mmDewarp.Radius;
            mmItemQUANOMEX.mmDewarp.HStretch = mmItemMMVB.mmPlayList[0].mmDewarp.HStretch;
            mmItemQUANOMEX.mmOSD.mmEnabled = mmItemMMVB.mmPlayList[0].mmOSD.mmEnabled;
            mmItemQUANOMEX.mmOSD.mmLabel = mmItemMMVB.mmPlayList[0].mmOSD.mmLabel;
            mmItemQUANOMEX.mmPlay.mmStartTime = mmItemMMVB.mmPlayList[0].mmPlay.mmStartTime;
            mmItemQUANOMEX.mmPlay.mmEndTime = mmItemMMVB.mmPlayList[0].mmPlay.mmEndTime;
            mmItemQUANOMEX.mmPlay.mmPaused = mmItemMMVB.mmPlayList[0].mmPlay.mmPaused;
            mmItemQUANOMEX.mmPlay.mmReverse = mmItemMMVB.mmPlayList[0].mmPlay.mmReverse;
            mmItemQUANOMEX.mmPlay.mmSpeed = mmItemMMVB.mmPlayList[0].mmPlay.mmSpeed;
            mmItemQUANOMEX.mmZoom.mmTop = mmItemMMVB.mmPlayList[0].mmZoom.mmTop;
            mmItemQUANOMEX.mmZoom.mmLeft = mmItemMMVB.mmPlayList[0].mmZoom.mmLeft;
            mmItemQUANOMEX.mmZoom.mmRight = mmItemMMVB.mmPlayList[0].mmZoom.mmRight;
            mmItemQUANOMEX.mmZoom.mmBottom = mmItemMMVB.mmPlayList[0].mmZoom.mmBottom;

            /* Map additional playlist items as a backup */
            for (int i = mmItemMMVB.mmPlayList.Count - 1; i >= 1; i--)
            {
                // The backup list is created only when needed. With a single-entry playlist the
                // loop never runs, so mmPlayList stays null, as the constructor set it, rather
                // than empty.
                if (mmItemQUANOMEX.mmPlayList == null)
                    mmItemQUANOMEX.mmPlayList = new List<MM_SOURCE_QUANOMEX>();

                // Entries are added from the last one down to index 1, so their order is reversed:
                // an MMVB playlist [A, B, C] gives mmSource A and mmPlayList [C, B]. QUANOMEX_MMVB
                // walks the list backwards and restores the original order.
                mmItemQUANOMEX.mmPlayList.Add(Map_mmSource(mmItemMMVB.mmPlayList[i]));
            }

            return mmItemQUANOMEX;
        }
        public static MM_LAYOUT_QUANOMEX Map_mmLayout(MM_LAYOUT mmLayoutMMVB)
        {
            MM_LAYOUT_QUANOMEX mmLayoutQUANOMEX = new MM_LAYOUT_QUANOMEX();

            mmLayoutQUANOMEX.mmLayoutID = mmLayoutMMVB.mmLayoutID;
            mmLayoutQUANOMEX.mmLayoutLabel = mmLayoutMMVB.mmLayoutLabel;
            mmLayoutQUANOMEX.mmMinGridSizeX = mmLayoutMMVB.mmMinGridSizeX;
            mmLayoutQUANOMEX.mmMinGridSizeY = mmLayoutMMVB.mmMinGridSizeY;

            // Items with an empty playlist are dropped, so the QUANOMEX layout can hold fewer
            // items than the MMVB one; the remaining items keep their source order.
            foreach (MM_ITEM mmItemMMVB in mmLayoutMMVB.mmItemList)
            {
                /* Skip empty items */
                if (mmItemMMVB.mmPlayList.Count > 0)
                {
                    MM_ITEM_QUANOMEX mmItemQUANOMEX = Map_mmItem(mmItemMMVB);
                    mmLayoutQUANOMEX.mmItemList.Add(mmItemQUANOMEX);
                }
            }
            return mmLayoutQUANOMEX;
        }
        static MM_REGION_QUANOMEX Map_mmRegion(MM_REGION mmRegionMMVB)
        {
            MM_REGION_QUANOMEX mmRegionQUANOMEX = new MM_REGION_QUANOMEX();

            mmRegionQUANOMEX.mmRegionID = mmRegionMMVB.mmRegionID;
            mmRegionQUANOMEX.mmRegionLabel = mmRegionMMVB.mmRegionLabel;
            // The region's startup layout goes through the same item filtering and playlist
            // reordering as any other layout.
            mmRegionQUANOMEX.mmLayout = Map_mmLayout(mmRegionMMVB.mmLayout);
            mmRegionQUANOMEX.mmArea.mmTop = mmRegionMMVB.mmArea.mmTop;
            mmRegionQUANOMEX.mmArea.mmLeft = mmRegionMMVB.mmArea.mmLeft;
            mmRegionQUANOMEX.mmArea.mmWidth = mmRegionMMVB.mmArea.mmWidth;
            mmRegionQUANOMEX.mmArea.mmHeight = mmRegionMMVB.mmArea.mmHeight;

            return mmRegionQUANOMEX;
        }
        static MM_INPUT_QUANOMEX Map_altaTec(MM_INPUT altaTecMMVB)
        {
            MM_INPUT_QUANOMEX altaTecQUANOMEX = new MM_INPUT_QUANOMEX();

            altaTecQUANOMEX.altaTecID = altaTecMMVB.altaTecID;
            altaTecQUANOMEX.altaTecLabel = altaTecMMVB.altaTecLabel;
            altaTecQUANOMEX.mmType = altaTecMMVB.mmType;
            // Each source is converted with Map_mmSource, so input sources carry only identity,
            // connection and credential fields.
            foreach (MM_SOURCE mmSourceMMVB in altaTecMMVB.mmSourceList)
                altaTecQUANOMEX.mmSourceList.Add(Map_mmSource(mmSourceMMVB));

            return altaTecQUANOMEX;
        }
    }
}
