// Stand-in for MPLATFORMLib.MRendererClass, the output (renderer) object of the Medialooks MPlatform SDK.
// There is no output hardware: it offers no renderer, keying or line-in/out devices.
namespace MPLATFORMLib
{
    public class MRendererClass : MObjectBase, IMDevice
    {
    }
}
