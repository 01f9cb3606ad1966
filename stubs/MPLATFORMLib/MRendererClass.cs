// Stand-in for MPLATFORMLib.MRendererClass, the output (renderer) object of the Medialooks MPlatform SDK.
// There is no output hardware: it offers one stand-in output, with its keying modes and its line-in/line-out,
// which show nothing.
namespace MPLATFORMLib
{
    public class MRendererClass : MObjectBase, IMDevice
    {
        /// <summary>The stand-in output and what KeyingControl chooses on it: keying "Off" (the first, no keying) or
        /// "Internal", line-in and line-out "SDI". No dev_class param, so the program shows it with its DirectShow icon.</summary>
        protected override string[] DeviceList(string bsDevType)
        {
            switch (bsDevType)
            {
                case "renderer":
                    return new[] { "Stand-in output" };
                case "renderer::keying":
                    return new[] { "Off", "Internal" };
                case "renderer::line-in":
                case "renderer::line-out":
                    return new[] { "SDI" };
                default:
                    return new string[0];
            }
        }
    }
}
