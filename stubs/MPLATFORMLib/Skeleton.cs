// Stand-in for the Medialooks MPlatform SDK (MPLATFORMLib), its plugins (MLCHARGENLib, MCOLORSLib, MCCDisplayLib)
// and licence modules: first the bare types; members follow.
namespace MPLATFORMLib
{
    public interface IMObject { }
    public interface IMProps { }
    public interface IMFormat { }
    public interface IMAttributes { }
    public interface IMDevice { }
    public interface IMSource { }
    public interface IMFile { }
    public interface IMPlaylist { }
    public interface IMItem { }
    public interface IMPreview { }
    public interface IMFrame { }
    public interface IMElements { }
    public interface MItem : IMItem, IMObject, IMProps, IMFormat, IMAttributes, IMDevice, IMFile { }
    public interface MFile : IMFile, IMObject, IMProps, IMFormat, IMAttributes, IMSource { }
    public interface MFrame : IMFrame { }
    public interface MElement : IMElements, IMProps { }
    public class MObjectBase : IMObject, IMProps, IMFormat, IMAttributes { }
    public class MPlaylistClass : MObjectBase, IMPlaylist, IMSource, IMFile, IMDevice { }
    public class MLiveClass : MObjectBase, IMSource, IMDevice { }
    public class MRendererClass : MObjectBase, IMDevice { }
    public class MWriterClass : MObjectBase, IMDevice { }
    public class MPreviewClass : MObjectBase, IMPreview { }
    public class MFileClass : MObjectBase, MFile { }
    public class MMixerClass : MObjectBase, IMSource, IMElements { }
    public class MSyncClass : MObjectBase { }
    public static class DirectTakeLic { }
    public static class DecoderlibLic { }
    public static class EncoderlibLic { }
    public static class DirectTakeProtectionClass { }
}
namespace MLCHARGENLib { public class CoMLCharGenClass { } }
namespace MCOLORSLib { public class CoMColorsClass { } }
namespace MCCDisplayLib { public class MCCDisplayClass { } }
