// Stand-in for MPLATFORMLib.MLiveClass, the live source object of the Medialooks MPlatform SDK.
// There is no capture hardware: the only video input is "<None>" (playlist-only mode).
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
