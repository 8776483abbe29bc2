using System.Linq;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ELLEDEX.Tests
{
    public class QuanomexMapperTests
    {
        static MM_SOURCE Source(string id, string url) =>
            new MM_SOURCE { mmSourceID = id, mmResource = url, mmSourceLabel = "cam " + id, mmSourceGroupID = "input-1", mmType = MM_INPUT_TYPE.MM_STREAM };

        static MM_COMPOSITION Composition()
        {
            MM_ITEM item = new MM_ITEM { mmItemID = "item-1", mmPosition = new MM_POSITION { mmLeft = 1, mmTop = 2, mmRight = 3, mmBottom = 4 } };
            item.mmPlayList.Add(Source("A", "rtsp://127.0.0.1/a"));
            item.mmPlayList.Add(Source("B", "rtsp://127.0.0.1/b"));
            item.mmPlayList.Add(Source("C", "rtsp://127.0.0.1/c"));
            // Only source A is paused and has an OSD, so the checks show these stay with A through
            // both mappings.
            item.mmPlayList[0].mmPlay.mmPaused = true;
            item.mmPlayList[0].mmOSD.mmLabel = "osd A";
            MM_LAYOUT layout = new MM_LAYOUT { mmLayoutID = "layout-1", mmLayoutLabel = "wall" };
            layout.mmItemList.Add(item);
            // An item with no playlist. It is not mapped out, hence Single below.
            layout.mmItemList.Add(new MM_ITEM { mmItemID = "empty" });
            MM_REGION region = new MM_REGION { mmRegionID = "region-1", mmRegionLabel = "left", mmLayout = layout, mmArea = new MM_AREA { mmWidth = 1920, mmHeight = 1080 } };
            MM_APPLIANCE appliance = new MM_APPLIANCE { mmApplianceID = "app-1", mmApplianceLabel = "appliance" };
            appliance.mmRegionList.Add(region);
            MM_COMPOSITION composition = new MM_COMPOSITION();
            composition.mmApplianceList.Add(appliance);
            composition.mmLayoutList.Add(layout);
            return composition;
        }

        [Fact]
        public void Composition_maps_out_to_the_old_shape_and_its_region_maps_back_in()
        {
            // Map_Out takes a whole reply envelope, not a bare composition.
            string outJson = MMVB_QUANOMEX.Map_Out(MMJsonHelper.WebResponse(0, null, Composition()));

            MM_MESSAGE outMsg = JsonConvert.DeserializeObject<MM_MESSAGE>(outJson);
            Assert.Equal((int)MM_CODE.MM_ERROR_NONE, outMsg.mmStatus);
            JObject old = (JObject)outMsg.mmResult;
            JObject oldItem = (JObject)old["mmApplianceList"][0]["mmRegionList"][0]["mmLayout"]["mmItemList"].Single();
            Assert.Equal("A", (string)oldItem["mmSource"]["mmSourceID"]);
            Assert.Equal("osd A", (string)oldItem["mmOSD"]["mmLabel"]);
            // In the old shape the first source becomes mmSource and mmOSD, and the rest go to
            // mmPlayList in reverse order: C, B.
            Assert.Equal(new[] { "C", "B" }, oldItem["mmPlayList"].Select(s => (string)s["mmSourceID"]));

            // The old client sends the region back as a region update (8).
            MM_MESSAGE inMsg = new MM_MESSAGE
            {
                mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_REGION_UPDATE,
                mmMessage = "app-1",
                mmResult = old["mmApplianceList"][0]["mmRegionList"][0].ToString()
            };
            // Map_In hands the region back as JSON text in mmResult.
            MM_REGION region = JsonConvert.DeserializeObject<MM_REGION>((string)QUANOMEX_MMVB.Map_In(inMsg).mmResult);

            Assert.Equal("region-1", region.mmRegionID);
            Assert.Equal(1920, region.mmArea.mmWidth);
            MM_ITEM item = region.mmLayout.mmItemList.Single();
            Assert.Equal(3, item.mmPosition.mmRight);
            // Mapping back restores the order A, B, C and keeps the paused flag on A.
            Assert.Equal(new[] { "A", "B", "C" }, item.mmPlayList.Select(s => s.mmSourceID));
            Assert.Equal("rtsp://127.0.0.1/c", item.mmPlayList[2].mmResource);
            Assert.True(item.mmPlayList[0].mmPlay.mmPaused);
        }

        [Fact]
        public void Map_Out_passes_an_error_reply_through()
        {
            string error = MMJsonHelper.WebResponse(-1, "appliance not found");
            // An error reply passes through unchanged.
            Assert.Equal(error, MMVB_QUANOMEX.Map_Out(error));
        }
    }
}
