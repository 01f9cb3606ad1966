// Stand-in for MPLATFORMLib.MLiveClass, the live source object of the Medialooks MPlatform SDK.
// There is no capture hardware: its video inputs are "<None>" (playlist-only mode) and one stand-in input giving black frames.
namespace MPLATFORMLib
{
    public class MLiveClass : MObjectBase, IMSource, IMDevice
    {
        protected override string[] DeviceList(string bsDevType)
        {
            return LiveDevices(bsDevType);
        }
    }
}
