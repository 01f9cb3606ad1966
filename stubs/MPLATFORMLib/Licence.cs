// Stand-ins for the licence modules of the Medialooks SDK (DirectTakeLic, DecoderlibLic, EncoderlibLic)
// and for DirectTakeProtectionClass. With the real SDK they register a licence with it; the stand-in SDK
// has nothing to register with, so they unlock nothing and decide nothing. The program's own licence
// logic (MainWindow.ImplementLicense) is not affected by them.
namespace MPLATFORMLib
{
    public static class DirectTakeLic
    {
        public static void IntializeProtection()
        {
        }
    }

    public static class DecoderlibLic
    {
        public static void IntializeProtection()
        {
        }
    }

    public static class EncoderlibLic
    {
        public static void IntializeProtection()
        {
        }
    }

    public static class DirectTakeProtectionClass
    {
        /// <summary>Receives the licence text and its keys; the stand-in keeps nothing of them.</summary>
        public static void ReceiveParameters(string licText, long firstKey, long secondKey, long thirdKey, long fourthKey)
        {
        }

        public static void IntializeProtection()
        {
        }
    }
}
