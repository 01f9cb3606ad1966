// Stand-in for MPLATFORMLib.MPreviewClass, the preview object of the Medialooks MPlatform SDK.
// It keeps what it is told (audio/video preview on or off, the window, audio volumes); it draws nothing.
using System.Collections.Generic;

namespace MPLATFORMLib
{
    public class MPreviewClass : MObjectBase, IMPreview
    {
        private readonly Dictionary<string, double> _volumes = new Dictionary<string, double>();
        private bool _audio;
        private bool _video;
        private long _window;

        public void PreviewEnable(string bsChannel, int bAudio, int bVideo)
        {
            _audio = bAudio != 0;
            _video = bVideo != 0;
        }

        public void PreviewWindowSet(string bsChannel, long hWnd)
        {
            _window = hWnd;
        }

        /// <summary>Volume in dB of an audio track (-1: all tracks) of the preview.</summary>
        public void PreviewAudioVolumeSet(string bsChannel, int nTrack, double dblVolumeDB)
        {
            lock (Sync)
            {
                _volumes[bsChannel + "::" + nTrack] = dblVolumeDB;
            }
        }
    }
}
