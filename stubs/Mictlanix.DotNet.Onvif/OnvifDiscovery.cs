// Stand-in for the ONVIF discovery package: only imported by ONVIFDevice.cs, nothing of it is used.
namespace OnvifDiscovery
{
}
