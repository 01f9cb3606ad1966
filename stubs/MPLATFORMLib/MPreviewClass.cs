// Stand-in for MPLATFORMLib.MPreviewClass, the preview object of the Medialooks MPlatform SDK.
// It draws nothing and plays no sound, so what it is told (audio/video on or off, the window, volumes) has no effect;
// its frames are those of any object (ObjectFrameGet).
namespace MPLATFORMLib
{
    public class MPreviewClass : MObjectBase, IMPreview
    {
        public void PreviewEnable(string bsChannel, int bAudio, int bVideo)
        {
        }

        public void PreviewWindowSet(string bsChannel, long hWnd)
        {
        }

        /// <summary>Volume in dB of an audio track (-1: all tracks) of the preview.</summary>
        public void PreviewAudioVolumeSet(string bsChannel, int nTrack, double dblVolumeDB)
        {
        }
    }
}
