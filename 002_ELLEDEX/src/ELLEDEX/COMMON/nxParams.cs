/*
 * Aggregates whole collections of resources in one object: cameras and their attributes, layouts,
 * servers, users, rules, storages, licenses, resource types, video walls, web pages and more, plus
 * a single MMDatabase reference. Some members are List<T>, which can grow, and the others are
 * fixed-size arrays. Without initializers, each collection is null until it is set.
 */
using System.Collections.Generic;

namespace ELLEDEX.COMMON
{
    public class nxParams
    {
        /// <summary>
        /// Typed as object[], so the elements carry no typed fields and need casting or inspection
        /// before use.
        /// </summary>
        public object[] accessRights { get; set; }
        public List<nxAllproperty> allProperties { get; set; }
        public nxAnalyticsengine[] analyticsEngines { get; set; }
        public nxAnalyticsplugin[] analyticsPlugins { get; set; }
        public nxCamerahistory[] cameraHistory { get; set; }
        public List<nxCamerauserAttribute> cameraUserAttributesList { get; set; }
        public List<nxCamera> cameras { get; set; }
        public object[] discoveryData { get; set; }
        public object[] layoutTours { get; set; }
        public List<nxLayout> layouts { get; set; }
        public nxLicense[] licenses { get; set; }
        public nxResstatuslist[] resStatusList { get; set; }
        public nxResourcetype[] resourceTypes { get; set; }
        public nxRule[] rules { get; set; }
        public nxServer[] servers { get; set; }
        public object[] serversUserAttributesList { get; set; }
        public nxStorage[] storages { get; set; }
        public object[] userRoles { get; set; }
        public nxUser[] users { get; set; }
        public nxVideowall[] videowalls { get; set; }
        public List<nxWebpage> webPages { get; set; }

        /// <summary>
        /// A single reference rather than a collection, unlike every other member here.
        /// </summary>
        public MMDatabase db { get; set; }
    }

}
