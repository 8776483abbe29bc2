using System;
using System.Collections.Generic;
using ELLEDEX.COMMON;
using Newtonsoft.Json;

namespace ZalmeRex
{
    /// <summary>
    /// The wall on this appliance as the server describes it. It keeps the server's layouts, web
    /// pages and servers, maps each snap of the wall to its region and to the layout shown there,
    /// and turns that layout's items into the region's MM_ITEMs, sent to the core as region
    /// updates. Callers hold the shared client lock, and edit the layout GetActiveLayout returns
    /// in place before they call DCReviewRegion.
    /// </summary>
    public class NxDesktop
    {
        private const int DEBUG_NX_API = 1;
        /// <summary>
        /// Cells of a layout are 16:9 unless the layout gives its own ratio.
        /// </summary>
        private const float NX_CELL_ASPECT_RATIO = 16.0f / 9.0f;

        private string _startTimeDefault;
        private string _applianceID;
        /// <summary>
        /// One region per snap of the wall, in the order of the wall's snaps and screens.
        /// </summary>
        private List<Region> _regions = new List<Region>();
        private Dictionary<string, nxLayout> _layouts = new Dictionary<string, nxLayout>();
        private Dictionary<string, nxWebpage> _webpages = new Dictionary<string, nxWebpage>();
        /// <summary>
        /// Server ids: an item showing a server rather than a camera becomes the resource monitor.
        /// </summary>
        private List<string> _servers = new List<string>();

        /// <summary>
        /// The wall is the one NxReportConfig builds: snap i is shown on screen i, whose desktop
        /// rectangle is the region's area.
        /// </summary>
        public NxDesktop(int desktopIndex, string startTimeDefault, nxVideowall nxWall)
        {
            _startTimeDefault = startTimeDefault;
            _applianceID = TrimID(nxWall.id);

            for (int i = 0; i < nxWall.items.Count; i++)
            {
                nxSnap snap = nxWall.items[i];
                nxScreen screen = nxWall.screens[i];
                Region region = new Region();
                region.regionGuid = snap.guid;
                region.layoutGuid = snap.layoutGuid;
                region.vleft = screen.desktopLeft;
                region.vtop = screen.desktopTop;
                region.vright = screen.desktopLeft + screen.desktopWidth;
                region.vbottom = screen.desktopTop + screen.desktopHeight;
                region.itemNX = new CurrentNX[0];
                region.background = new Background();
                region.mmRegion = new MM_REGION();
                region.mmRegion.mmRegionID = TrimID(snap.guid);
                region.mmRegion.mmRegionLabel = snap.name;
                region.mmRegion.mmArea.mmLeft = screen.desktopLeft;
                region.mmRegion.mmArea.mmTop = screen.desktopTop;
                region.mmRegion.mmArea.mmWidth = screen.desktopWidth;
                region.mmRegion.mmArea.mmHeight = screen.desktopHeight;
                _regions.Add(region);
            }
        }

        private static string TrimID(string id)
        {
            return id == null ? "" : id.TrimStart('{').TrimEnd('}');
        }

        /// <summary>
        /// Dictionary key of a server id: braces stripped, case ignored.
        /// </summary>
        private static string Key(string id)
        {
            return TrimID(id).ToLowerInvariant();
        }

        /// <summary>
        /// Takes the layout each snap of the wall shows and the snap names; snaps of other
        /// appliances are ignored.
        /// </summary>
        public void OpenLayout(nxVideowall nxWall)
        {
            if (nxWall.items == null)
                return;
            foreach (nxSnap snap in nxWall.items)
            {
                foreach (Region region in _regions)
                {
                    if (Key(snap.guid) == Key(region.regionGuid))
                    {
                        region.layoutGuid = snap.layoutGuid;
                        region.mmRegion.mmRegionLabel = snap.name;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reviews every region; force sends each one even when its items did not change, as when
        /// a camera's stream or dewarping changed under the same items.
        /// </summary>
        public void ReviewAllRegions(bool force)
        {
            foreach (Region region in _regions)
            {
                ReviewRegion(region, force);
            }
        }

        /// <summary>
        /// Keeps the layout as the server saved it; a layout without items gets an empty list so
        /// items can be added to it.
        /// </summary>
        public void UpdateLayout(nxLayout layout)
        {
            if (layout.items == null)
                layout.items = new List<nxItem>();
            _layouts[Key(layout.id)] = layout;
        }

        /// <summary>
        /// Reviews the regions that show this layout.
        /// </summary>
        public void DCReviewRegion(nxLayout layout)
        {
            foreach (Region region in _regions)
            {
                if (Key(region.layoutGuid) == Key(layout.id))
                {
                    ReviewRegion(region, false);
                }
            }
        }

        /// <summary>
        /// Regions that showed the layout are cleared.
        /// </summary>
        public void RemoveLayout(string id)
        {
            _layouts.Remove(Key(id));
            foreach (Region region in _regions)
            {
                if (Key(region.layoutGuid) == Key(id))
                {
                    ReviewRegion(region, false);
                }
            }
        }

        /// <summary>
        /// The server's whole state, sent when a bus connects: cameras, layouts, web pages,
        /// servers and this wall's snaps. Every region is sent again.
        /// </summary>
        public void UpdateFullInfo(nxParams fullInfo)
        {
            NxCamera.FullInfoUpdate(fullInfo);
            if (fullInfo.layouts != null)
            {
                _layouts.Clear();
                foreach (nxLayout layout in fullInfo.layouts)
                {
                    UpdateLayout(layout);
                }
            }
            if (fullInfo.webPages != null)
            {
                _webpages.Clear();
                foreach (nxWebpage webpage in fullInfo.webPages)
                {
                    _webpages[Key(webpage.id)] = webpage;
                }
            }
            if (fullInfo.servers != null)
            {
                _servers.Clear();
                foreach (nxServer server in fullInfo.servers)
                {
                    _servers.Add(TrimID(server.id));
                }
            }
            if (fullInfo.videowalls != null)
            {
                foreach (nxVideowall nxWall in fullInfo.videowalls)
                {
                    if (Key(nxWall.id) == Key(_applianceID))
                    {
                        OpenLayout(nxWall);
                    }
                }
            }
            ReviewAllRegions(true);
        }

        public void UpdateWebpage(nxWebpage webpage)
        {
            _webpages[Key(webpage.id)] = webpage;
            ReviewRegionsShowing(webpage.id);
        }

        public void RemoveWebpage(nxID webid)
        {
            _webpages.Remove(Key(webid.id));
            ReviewRegionsShowing(webid.id);
        }

        /// <summary>
        /// Sends again the regions whose layout holds an item of this resource.
        /// </summary>
        private void ReviewRegionsShowing(string resourceId)
        {
            foreach (Region region in _regions)
            {
                nxLayout layout;
                if (_layouts.TryGetValue(Key(region.layoutGuid), out layout))
                {
                    foreach (nxItem item in layout.items)
                    {
                        if (Key(item.resourceId) == Key(resourceId))
                        {
                            ReviewRegion(region, true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the live layout shown on the region (id in braces), so videowallControl
        /// commands edit it in place; false and null when the region shows no known layout.
        /// </summary>
        public bool GetActiveLayout(string regionGuid, ref nxLayout layout)
        {
            foreach (Region region in _regions)
            {
                if (Key(region.regionGuid) == Key(regionGuid))
                {
                    if (_layouts.TryGetValue(Key(region.layoutGuid), out layout))
                        return true;
                    break;
                }
            }
            layout = null;
            return false;
        }

        /// <summary>
        /// Builds the region's items from its layout and sends them when they differ from those
        /// last sent (or when forced). A region without a known layout is cleared.
        /// </summary>
        private void ReviewRegion(Region region, bool force)
        {
            nxLayout layout;
            _layouts.TryGetValue(Key(region.layoutGuid), out layout);

            int width = region.vright - region.vleft;
            int height = region.vbottom - region.vtop;
            MM_LAYOUT mmLayout = new MM_LAYOUT();
            // One grid cell per pixel: item positions are pixels inside the region.
            mmLayout.mmMinGridSizeX = (uint)width;
            mmLayout.mmMinGridSizeY = (uint)height;
            // A cleared region keeps one id, so it is cleared once.
            mmLayout.mmLayoutID = "";
            List<CurrentNX> current = new List<CurrentNX>();
            if (layout != null)
            {
                mmLayout.mmLayoutID = TrimID(layout.id);
                mmLayout.mmLayoutLabel = layout.name;
                mmLayout.mmItemList = BuildItems(region, layout, current);
            }

            if (force || region.mmRegion.mmLayout.mmLayoutID != mmLayout.mmLayoutID ||
                JsonConvert.SerializeObject(region.itemNX) != JsonConvert.SerializeObject(current))
            {
                region.itemNX = current.ToArray();
                region.itemCount = region.itemNX.Length;
                region.mmRegion.mmLayout = mmLayout;

                MM_MESSAGE mm_message = new MM_MESSAGE();
                mm_message.mmStatus = (int)(layout != null ? MM_EVENT_ID.MM_REGION_UPDATE : MM_EVENT_ID.MM_REGION_CLEAR);
                mm_message.mmMessage = _applianceID;
                mm_message.mmResult = JsonConvert.SerializeObject(region.mmRegion);
                MM_MESSAGE response = MMmvx.ApplianceBridgeBlocking(mm_message, Program._coreAddress, Program._cred.MM_CRD_INT_1);
                MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.DarkGreen, "\t>> Region {0} layout {1} items {2}: {3} {4}",
                    region.mmRegion.mmRegionID, mmLayout.mmLayoutLabel, region.itemCount, response.mmStatus, response.mmMessage);
            }

            UpdateBackground(region, layout);
        }

        /// <summary>
        /// Nx items sit on a grid of cells (fractions and negative cells allowed). The bounding box
        /// of the items, with cells of the layout's aspect ratio, is fitted to the region and
        /// centred. An item zoomed to full screen (2) fills the region and hides the others; a
        /// raised item (1) fills the region over the others.
        /// </summary>
        private List<MM_ITEM> BuildItems(Region region, nxLayout layout, List<CurrentNX> current)
        {
            List<MM_ITEM> mmItems = new List<MM_ITEM>();
            int width = region.vright - region.vleft;
            int height = region.vbottom - region.vtop;
            if (layout.items.Count == 0)
                return mmItems;

            float minLeft = float.MaxValue, minTop = float.MaxValue, maxRight = float.MinValue, maxBottom = float.MinValue;
            bool fullScreen = false;
            foreach (nxItem item in layout.items)
            {
                minLeft = Math.Min(minLeft, item.left);
                minTop = Math.Min(minTop, item.top);
                maxRight = Math.Max(maxRight, item.right);
                maxBottom = Math.Max(maxBottom, item.bottom);
                if (item.zoomed == 2)
                    fullScreen = true;
            }
            float cellAspect = layout.cellAspectRatio > 0 ? layout.cellAspectRatio : NX_CELL_ASPECT_RATIO;
            float boxWidth = (maxRight - minLeft) * cellAspect;
            float boxHeight = maxBottom - minTop;
            float scale = (boxWidth > 0 && boxHeight > 0) ? Math.Min(width / boxWidth, height / boxHeight) : 0;
            float offsetX = (width - boxWidth * scale) / 2;
            float offsetY = (height - boxHeight * scale) / 2;

            foreach (nxItem item in layout.items)
            {
                CurrentNX nx = new CurrentNX();
                nx.id = item.id;
                nx.resourceId = item.resourceId;
                nx.dewarpItemParms = item.dewarpItemParams;
                nx.dewarpingParams = item.dewarpingParams;
                nx.startTime = item.startTime;
                nx.speed = item.speed;
                nx.playing = item.playing;
                nx.zoomTop = item.zoomTop;
                nx.zoomLeft = item.zoomLeft;
                nx.zoomBottom = item.zoomBottom;
                nx.zoomRight = item.zoomRight;
                if (item.zoomed == 2 || item.zoomed == 1)
                {
                    nx.raised = MM_RAISE_ITEM.MM_REGION;
                    nx.left = 0;
                    nx.top = 0;
                    nx.right = width;
                    nx.bottom = height;
                }
                else
                {
                    nx.raised = fullScreen ? MM_RAISE_ITEM.MM_HIDE : MM_RAISE_ITEM.MM_NONE;
                    nx.left = (int)Math.Round(offsetX + (item.left - minLeft) * cellAspect * scale);
                    nx.top = (int)Math.Round(offsetY + (item.top - minTop) * scale);
                    nx.right = (int)Math.Round(offsetX + (item.right - minLeft) * cellAspect * scale);
                    nx.bottom = (int)Math.Round(offsetY + (item.bottom - minTop) * scale);
                }

                MM_ITEM mmItem = BuildItem(region, item, nx);
                if (mmItem != null)
                {
                    current.Add(nx);
                    mmItems.Add(mmItem);
                }
            }
            return mmItems;
        }

        /// <summary>
        /// One MM_ITEM for one layout item: a web page shows its address; anything else is a
        /// camera (or server) of this input, whose stream address NxCamera builds. An item of an
        /// unknown web page is left out.
        /// </summary>
        private MM_ITEM BuildItem(Region region, nxItem item, CurrentNX nx)
        {
            MM_ITEM mmItem = new MM_ITEM();
            mmItem.mmItemID = TrimID(item.id);
            mmItem.mmRegionID = region.mmRegion.mmRegionID;
            mmItem.mmRaised = nx.raised;
            mmItem.mmPosition.mmLeft = nx.left;
            mmItem.mmPosition.mmTop = nx.top;
            mmItem.mmPosition.mmRight = nx.right;
            mmItem.mmPosition.mmBottom = nx.bottom;

            MM_SOURCE mmSource = new MM_SOURCE();
            mmSource.mmResource = item.resourceId;
            mmSource.mmPlay.mmStartTime = string.IsNullOrEmpty(item.startTime) ? _startTimeDefault : item.startTime;
            mmSource.mmPlay.mmPaused = !item.playing;
            // Nx zoom rectangles are fractions of the source; the player takes percent.
            if (item.zoomRight > item.zoomLeft && item.zoomBottom > item.zoomTop)
            {
                mmSource.mmZoom.mmLeft = (int)Math.Round(item.zoomLeft * 100);
                mmSource.mmZoom.mmTop = (int)Math.Round(item.zoomTop * 100);
                mmSource.mmZoom.mmRight = (int)Math.Round(item.zoomRight * 100);
                mmSource.mmZoom.mmBottom = (int)Math.Round(item.zoomBottom * 100);
            }
            // The item's own view (block from the layout, string from a videowallControl update)
            // comes first; NxCamera adds the camera's lens parameters when dewarping is on.
            NXDewarp.InitStruct(ref mmSource.mmDewarp);
            NXDewarp.ParseItemBlock(item.dewarpingParams, ref mmSource.mmDewarp);
            NXDewarp.ParseItemString(item.dewarpItemParams, ref mmSource.mmDewarp);
            mmItem.mmPlayList.Add(mmSource);

            nxWebpage webpage;
            if (_webpages.TryGetValue(Key(item.resourceId), out webpage))
            {
                mmSource.mmType = MM_INPUT_TYPE.MM_WEBPAGE;
                mmSource.mmResource = webpage.url;
                mmSource.mmSourceLabel = webpage.name;
            }
            else if (item.webPage)
            {
                return null;
            }
            else
            {
                NxCamera.GetSourceDetails(mmItem, _servers);
            }
            return mmItem;
        }

        /// <summary>
        /// Shows the layout's background image, fetched from the server, behind the region's
        /// windows; it is closed when the layout has none.
        /// </summary>
        private void UpdateBackground(Region region, nxLayout layout)
        {
            string fileName = layout != null ? layout.backgroundImageFilename : null;
            if (region.background.backgroundImageFilename == fileName)
                return;
            if (region.background.backgroundImageForm != null)
            {
                region.background.backgroundImageForm.Stop();
                region.background.backgroundImageForm = null;
            }
            region.background.backgroundImageFilename = fileName;
            if (!string.IsNullOrEmpty(fileName))
            {
                region.background.backgroundWidth = layout.backgroundWidth;
                region.background.backgroundHeight = layout.backgroundHeight;
                string path = _NXAPI.GetBackgroundImagePath(fileName);
                if (path != null)
                {
                    region.background.backgroundImageForm = new ImageForm(region.mmRegion.mmArea, path);
                    region.background.backgroundImageForm.Update(path);
                }
            }
        }
    }
}
