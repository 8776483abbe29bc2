// VmsStandIn (stand-in server, see README): Digifort's camera list (HTTP, XML). The camera's Name is its id.
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace VmsStandIn
{
    public sealed partial class StandIn
    {
        void MapDigifort(WebApplication app)
        {
            // The response format may come as a query or as a path segment.
            Func<HttpContext, IResult> getCameras = ctx =>
            {
                if (!BasicAuth(ctx))
                    return Results.Empty;
                XElement xml = new XElement("Response",
                    new XElement("Code", 0),
                    new XElement("Message", "OK"),
                    new XElement("Data", new XElement("Cameras",
                        List.cameras.Select(c => new XElement("Camera",
                            new XElement("Name", c.id),
                            new XElement("Description", c.name),
                            new XElement("Active", "TRUE"))))));
                return Results.Text(xml.ToString(), "text/xml; charset=utf-8");
            };
            app.MapGet("/Interface/Cameras/GetCameras", getCameras);
            app.MapGet("/Interface/Cameras/GetCameras/{**format}", getCameras);
        }
    }
}
