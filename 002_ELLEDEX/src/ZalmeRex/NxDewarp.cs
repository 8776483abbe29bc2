/*
 * Fills an MM_DEWARP structure from defaults or from server dewarping data. ParseItemBlock and
 * ParseItemString copy per-item angles, field of view and pano factor, from an
 * already-deserialized object or from JSON text. ParseMediaString copies camera-level view mode,
 * rotation, center, radius and stretch. The two groups share only the enabled flag, so both can be
 * applied to one structure, and whichever runs last decides whether the session is on.
 */
using Newtonsoft.Json;
using ELLEDEX.COMMON;
using System;

namespace ZalmeRex
{
    public static class NXDewarp
    {
        /// <summary>
        /// The session starts disabled, with centers and radius at 0.5 and stretch and pano factor
        /// at 1, so later parses only overwrite what the server sends.
        /// </summary>
        public static void InitStruct(ref MM_DEWARP dewarp)
        {
            dewarp.BSessionEnabled = 0;
            dewarp.PanoFactor = 1;
            dewarp.FOV = (float)1.221730415791017901645412240276;
            dewarp.YAngle = 0;
            dewarp.XAngle = 0;
            dewarp.XAngleB = 0;
            dewarp.BHorViewMode = 1;
            dewarp.FOVRot = 0;
            dewarp.YCenter = (float)0.5;
            dewarp.XCenter = (float)0.5;
            dewarp.Radius = (float)0.5;
            dewarp.HStretch = (float)1.0;
        }
        /// <summary>
        /// A null block leaves the structure untouched. Unlike ParseItemString, this does not set
        /// XAngleB.
        /// </summary>
        public static void ParseItemBlock(nxItemDewarp dewarpingParams, ref MM_DEWARP dewarp)
        {
            if (dewarpingParams != null)
            {
                if (dewarpingParams.enabled)
                    dewarp.BSessionEnabled = 1;
                else
                    dewarp.BSessionEnabled = 0;
                dewarp.PanoFactor = (uint)dewarpingParams.panoFactor;
                dewarp.FOV = dewarpingParams.fov;
                dewarp.XAngle = dewarpingParams.xAngle;
                dewarp.YAngle = dewarpingParams.yAngle;
            }
        }
        public static void ParseItemString(string dewarpingParams, ref MM_DEWARP dewarp)
        {
            if (dewarpingParams != null && dewarpingParams.Length > 0)
            {
                try
                {
                    // A JSON null literal deserializes to null, and the next line then throws.
                    // Like malformed JSON, that is logged, and the structure keeps whatever was
                    // assigned before the failure.
                    nxItemDewarp items = JsonConvert.DeserializeObject<nxItemDewarp>(dewarpingParams);
                    if (items.enabled)
                        dewarp.BSessionEnabled = 1;
                    else
                        dewarp.BSessionEnabled = 0;
                    dewarp.PanoFactor = (uint)items.panoFactor;
                    dewarp.FOV = items.fov;
                    dewarp.XAngle = items.xAngle;
                    dewarp.XAngleB = items.xAngleB;
                    dewarp.YAngle = items.yAngle;
                }
                catch (Exception ex)
                {
                    MMDebug.ConsoleWriteLineDbg(1,ConsoleColor.Black, "{0} NxDewarp ParseItemString() Exception caught.", ex);
                }
            }
        }
        public static void ParseMediaString(string dewarpingParams, ref MM_DEWARP dewarp)
        {
            if (dewarpingParams != null && dewarpingParams.Length > 0)
            {
                try
                {
                    nxMediaDewarp media = JsonConvert.DeserializeObject<nxMediaDewarp>(dewarpingParams);
                    if (media.enabled)
                        dewarp.BSessionEnabled = 1;
                    else
                        dewarp.BSessionEnabled = 0;
                    // viewMode arrives as text. If it is not a whole number, Int32.Parse throws
                    // after BSessionEnabled was already set, and the remaining fields keep their
                    // earlier values.
                    dewarp.BHorViewMode = (uint)Int32.Parse(media.viewMode);
                    dewarp.FOVRot = media.fovRot;
                    dewarp.YCenter = media.yCenter;
                    dewarp.XCenter = media.xCenter;
                    dewarp.Radius = media.radius;
                    dewarp.HStretch = media.hStretch;

                }
                catch (Exception ex)
                {
                    MMDebug.ConsoleWriteLineDbg(1,ConsoleColor.Black, "{0} NxDewarp ParseMediaString() Exception caught.", ex);
                }
            }
        }
    }
}
