using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELLEDEX.COMMON;
using Newtonsoft.Json;

namespace BrabeMex
{
    /// <summary>
    /// The appliance desktop: one BBRegionHandler per region of this appliance. Takes the region
    /// messages of the core (and the playlist ends the handlers post) and leaves every other
    /// message to MMSettings.
    /// </summary>
    public class MMDesktop
    {
        List<BBRegionHandler> _regionHandlers = new List<BBRegionHandler>();
        List<MM_REGION> _regionList;        // last update of each region, same index as the handlers
        object _desktopLock = new object();

        public MMDesktop(List<MM_REGION> mmRegionList)
        {
            _regionList = new List<MM_REGION>();
            for (int i = 0; i < mmRegionList.Count; i++)
            {
                _regionHandlers.Add(new BBRegionHandler(i, mmRegionList[i].mmRegionID));
                _regionList.Add(new MM_REGION { mmRegionID = mmRegionList[i].mmRegionID, mmRegionLabel = mmRegionList[i].mmRegionLabel, mmArea = mmRegionList[i].mmArea });
            }
        }

        /// <summary>
        /// Returns true when the message was one for the desktop, false to let MMSettings have it.
        /// </summary>
        public bool PostMessage(string json)
        {
            MM_MESSAGE mmMessage = JsonConvert.DeserializeObject<MM_MESSAGE>(json);
            lock (_desktopLock)
            {
                switch (mmMessage.mmMessage)
                {
                    case "MM_REGION_UPDATE":
                        MM_REGION mmRegion = JsonConvert.DeserializeObject<MM_REGION>(mmMessage.mmResult.ToString());
                        int index = _regionList.FindIndex(r => r.mmRegionID == mmRegion.mmRegionID);
                        if (index < 0)
                        {
                            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "MMDesktop: region {0} not on this appliance", mmRegion.mmRegionID);
                            return true;
                        }
                        UpdateRegion(index, mmRegion);
                        return true;

                    case "MM_APPLIANCE_CLEAR":
                        for (int i = 0; i < _regionList.Count; i++)
                        {
                            _regionList[i].mmLayout = new MM_LAYOUT();
                            _regionHandlers[i].HandleHTTPCommand(_regionList[i]);
                        }
                        RaiseItems();
                        return true;

                    case "MM_PLAYLIST":
                        // The core's heartbeat: each region is shown again as last updated, so
                        // sessions that ended or crashed are opened again.
                        for (int i = 0; i < _regionList.Count; i++)
                        {
                            UpdateRegion(i, _regionList[i]);
                        }
                        return true;

                    case "MM_PLAYLIST_EOF":
                        // "regionID:itemID": that item moves on to the next source of its playlist
                        // and the end is passed on to the core.
                        string[] ids = mmMessage.mmResult.ToString().Split(new char[] { ':' }, 2);
                        int regionIndex = _regionList.FindIndex(r => r.mmRegionID == ids[0]);
                        if (regionIndex >= 0 && ids.Length == 2)
                        {
                            MM_ITEM mmItem = _regionList[regionIndex].mmLayout.mmItemList.Find(it => it.mmItemID == ids[1]);
                            if (mmItem != null && mmItem.mmPlayList.Count > 1)
                            {
                                mmItem.mmPlayList.Add(mmItem.mmPlayList[0]);
                                mmItem.mmPlayList.RemoveAt(0);
                                UpdateRegion(regionIndex, _regionList[regionIndex]);
                            }
                        }
                        PostCore(mmMessage);
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Shows the region's items, then sets the raised-item state of every region.
        /// </summary>
        void UpdateRegion(int index, MM_REGION mmRegion)
        {
            // A created mark from an earlier pass would keep an item whose session is gone from
            // being opened again.
            foreach (MM_ITEM mmItem in mmRegion.mmLayout.mmItemList)
            {
                mmItem.mmFlags &= ~(uint)MM_ITEM.BBItemFlags.MMITEM_F_CREATED;
            }
            _regionList[index] = mmRegion;
            _regionHandlers[index].HandleHTTPCommand(mmRegion);
            RaiseItems();
        }

        /// <summary>
        /// An item raised to the desktop covers every region; one raised to its region covers that
        /// region. Covered regions render only their top-most windows.
        /// </summary>
        void RaiseItems()
        {
            bool desktopRaised = _regionHandlers.Exists(h => h.GetRaisedCondition() == MM_RAISE_ITEM.MM_DESKTOP);
            foreach (BBRegionHandler handler in _regionHandlers)
            {
                handler.SetRaiseCondition(desktopRaised || handler.GetRaisedCondition() == MM_RAISE_ITEM.MM_REGION);
            }
        }

        /// <summary>
        /// Passes a playlist end on to the local core as a playlist heartbeat.
        /// </summary>
        void PostCore(MM_MESSAGE mmMessage)
        {
            MM_MESSAGE mmHeartbeat = new MM_MESSAGE();
            mmHeartbeat.mmStatus = (int)MM_STATUS.PLAYLIST_HEARTBEAT;
            mmHeartbeat.mmMessage = Program.mmApplianceReal.mmAppliance.mmApplianceID;
            mmHeartbeat.mmResult = mmMessage.mmResult;
            string coreURL = "http://127.0.0.1:" + Program.mmApplianceReal.RalvaRioPort + "/Json/playlistHeartbeat";
            Task.Run(() => MMWebReq.Post(JsonConvert.SerializeObject(mmHeartbeat), "application/json; charset=utf-8", coreURL, null, null));
        }
    }
}
