// Stand-in for MPLATFORMLib.MSyncClass, the plugin of the Medialooks MPlatform SDK that keeps several
// writers in step. It keeps its settings; with no video there are no frames to hold back or skip.
namespace MPLATFORMLib
{
    public class MSyncClass
    {
        private bool _breaksControl;
        private bool _skipFrames;
        private int _count;

        public void EnableBreaksControl(int bEnable)
        {
            _breaksControl = bEnable != 0;
        }

        public void SkipFrames(int bSkip)
        {
            _skipFrames = bSkip != 0;
        }

        /// <summary>How many objects are to be kept in step.</summary>
        public void SyncSetCount(int nCount)
        {
            _count = nCount;
        }
    }
}
