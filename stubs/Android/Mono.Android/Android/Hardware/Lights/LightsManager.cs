// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Android.Hardware.Lights is only imported by the app (DeviceInfoAdapter); this one type keeps the namespace.
namespace Android.Hardware.Lights
{
    public abstract class LightsManager : Java.Lang.Object
    {
    }
}
