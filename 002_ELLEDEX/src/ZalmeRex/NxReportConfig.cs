/*
 * Builds the wall description for one appliance from its list of display regions, logs it as
 * indented JSON and returns it. The wall id is the appliance id in braces. A shared pc id and each
 * tile id are made from the appliance id with its last three characters replaced. Each region
 * yields one screen and one item named after the region. The screen holds the region's desktop
 * rectangle and a grid position scaled by the smallest region size.
 */
using System;
using ELLEDEX.COMMON;
using Newtonsoft.Json;

namespace ZalmeRex {
	public class NxReportConfig {

		public static nxVideowall GetNxWallConfig(MM_APPLIANCE mmAppliance) {
			nxVideowall cfg = new nxVideowall();
			string uuid_wall = "{" + mmAppliance.mmApplianceID + "}";

			// The appliance id must have at least three characters, or Remove throws.
			string uuid_wo_last3 = mmAppliance.mmApplianceID.Remove(mmAppliance.mmApplianceID.Length - 3, 3);
			string uuid_pc = "{" + uuid_wo_last3 + "000}";

			// Starting at Int32.MaxValue lets the first region always set both minimums; with no
			// regions they keep this value, but the second loop then never runs, so nothing
			// divides by them.
			int MinW = Int32.MaxValue;
			int MinH = Int32.MaxValue;

			cfg.parentId = "{00000000-0000-0000-0000-000000000000}";
			cfg.name = mmAppliance.mmApplianceLabel;
			cfg.typeId = "{a9f73993-6e3a-fe06-ccc5-fe323d70d67d}";
			cfg.autorun = true;
			cfg.id = uuid_wall;
			cfg.url = "";
			cfg.items = new System.Collections.Generic.List<nxSnap>();
			cfg.screens = new System.Collections.Generic.List<nxScreen>();

			//  determine the smallest region size of the GDI desktop
			for (int i = 0; i < mmAppliance.mmRegionList.Count; i++) {
				if (mmAppliance.mmRegionList[i].mmArea.mmWidth < MinW) {
					MinW = mmAppliance.mmRegionList[i].mmArea.mmWidth;
				}
				if (mmAppliance.mmRegionList[i].mmArea.mmHeight < MinH) {
					MinH = mmAppliance.mmRegionList[i].mmArea.mmHeight;
				}
			}

			for (int i = 0; i < mmAppliance.mmRegionList.Count; i++) {
				nxScreen screen = new nxScreen();
				nxSnap snap = new nxSnap();

				// Tile ids end in 101, 102, ... by region index; for an id ending "ABC", region 0
				// gets the same prefix followed by "101".
				snap.guid = "{" + uuid_wo_last3 + (101 + i).ToString() + "}";
				snap.pcGuid = uuid_pc;
				snap.layoutGuid = "{00000000-0000-0000-0000-000000000000}";
				snap.name = mmAppliance.mmRegionList[i].mmRegionLabel;
				snap.snapBottom = i * 256;
				snap.snapLeft = i * 256;
				snap.snapRight = i * 256;
				snap.snapTop = i * 256;

				screen.pcGuid = uuid_pc;
				screen.pcIndex = i;
				screen.desktopTop = mmAppliance.mmRegionList[i].mmArea.mmTop;
				screen.desktopLeft = mmAppliance.mmRegionList[i].mmArea.mmLeft;
				screen.desktopHeight = mmAppliance.mmRegionList[i].mmArea.mmHeight;
				screen.desktopWidth = mmAppliance.mmRegionList[i].mmArea.mmWidth;
				// Layout values are integer multiples of the smallest region: with MinW 1920,
				// desktopLeft 3840 and width 1920, layoutLeft is 2 and layoutWidth is 1; any
				// remainder is truncated.
				screen.layoutTop = screen.desktopTop / MinH;
				screen.layoutLeft = screen.desktopLeft / MinW;
				screen.layoutWidth = screen.desktopWidth / MinW;
				screen.layoutHeight = screen.desktopHeight / MinH;

				cfg.screens.Add(screen);
				cfg.items.Add(snap);
			}
			// The JSON here only feeds the console log; Main serializes the returned object again
			// for the post.
			string _postData = JsonConvert.SerializeObject(cfg, Newtonsoft.Json.Formatting.Indented);
			ELLEDEX.COMMON.MMDebug.ConsoleWriteLine("POST WALL CONFIG: \n" + _postData);
			return cfg;
		}
	}
}
