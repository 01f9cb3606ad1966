// Stand-in for MPLATFORMLib.MFileClass, the file player object of the Medialooks MPlatform SDK
// (name, in/out, position, rate, play/pause/stop; no media is decoded).
namespace MPLATFORMLib
{
    public class MFileClass : MFileBase, MFile, IMSource
    {
    }
}
