// Stand-ins for the licence modules of the Medialooks SDK (DirectTakeLic, DecoderlibLic, EncoderlibLic)
// and for DirectTakeProtectionClass, the SDK's licence check. With the real SDK they register a licence with it;
// the stand-in SDK has nothing to register with, so they unlock nothing, and its licence check refuses every
// licence (MainWindow.ImplementLicense and licenseTimer_Tick then take their own catch path: no Premium).
using System;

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
        /// <summary>Checks the licence text with its keys: the stand-in can check no licence, so it refuses every one.</summary>
        public static void ReceiveParameters(string licText, long firstKey, long secondKey, long thirdKey, long fourthKey)
        {
            throw new UnauthorizedAccessException("The stand-in SDK accepts no licence.");
        }

        public static void IntializeProtection()
        {
        }
    }
}
