// Stand-in for MPLATFORMLib.MSyncClass, the plugin of the Medialooks MPlatform SDK that keeps several
// writers in step. With no video there are no frames to hold back or skip, so its settings have no effect.
namespace MPLATFORMLib
{
    public class MSyncClass
    {
        public void EnableBreaksControl(int bEnable)
        {
        }

        public void SkipFrames(int bSkip)
        {
        }

        /// <summary>How many objects are to be kept in step.</summary>
        public void SyncSetCount(int nCount)
        {
        }
    }
}
