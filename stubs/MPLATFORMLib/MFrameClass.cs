// Stand-in for the video frames (MFrame) of the Medialooks MPlatform SDK (MPLATFORMLib).
// There is no video, so a frame is black (opaque, 32 bits a pixel) in the format of the object it comes from,
// with the time of the position it shows and silent audio.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace MPLATFORMLib
{
    internal sealed class MFrameClass : MFrame
    {
        /// <summary>One black picture per size, shared by all frames of that size (callers only read it).</summary>
        private static readonly Dictionary<long, IntPtr> BlackPictures = new Dictionary<long, IntPtr>();

        private readonly M_VID_PROPS _video;
        private readonly M_AUD_PROPS _audio;
        private readonly double _position;
        private readonly M_TIME _time;

        internal MFrameClass(M_VID_PROPS video, M_AUD_PROPS audio, double position)
        {
            _video = video;
            _audio = audio;
            _position = position;
            int framesPerSecond = Math.Max(1, (int)Math.Round(video.dblRate));
            long frame = (long)Math.Round(Math.Max(0.0, position) * video.dblRate);
            _time = new M_TIME
            {
                tcFrame = new M_TIMECODE
                {
                    nHours = (int)(frame / framesPerSecond / 3600),
                    nMinutes = (int)(frame / framesPerSecond / 60 % 60),
                    nSeconds = (int)(frame / framesPerSecond % 60),
                    nFrames = (int)(frame % framesPerSecond)
                }
            };
        }

        private int Size => _video.nRowBytes * Math.Abs(_video.nHeight);

        /// <summary>Video and audio format, and the levels of the output audio: silence.</summary>
        public void FrameAVPropsGet(out M_AV_PROPS pProps)
        {
            pProps = new M_AV_PROPS
            {
                vidProps = _video,
                audProps = _audio,
                ancData = new M_ANC_DATA { audOutput = new M_AUDIO_LOUDNESS { arrVUMeter = new float[32], arrVUPeaks = new float[32] } }
            };
        }

        public void FrameTimeGet(out M_TIME pTime)
        {
            pTime = _time;
        }

        /// <summary>Size and address of the picture (rows of nRowBytes, top row first).</summary>
        public void FrameVideoGetBytes(out int pnSize, out long ppBits)
        {
            pnSize = Size;
            lock (BlackPictures)
            {
                if (!BlackPictures.TryGetValue(pnSize, out IntPtr bits))
                {
                    bits = Marshal.AllocHGlobal(pnSize);
                    var row = new int[_video.nRowBytes / 4];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = unchecked((int)0xFF000000);
                    }
                    for (int y = 0; y < Math.Abs(_video.nHeight); y++)
                    {
                        Marshal.Copy(row, 0, bits + y * _video.nRowBytes, row.Length);
                    }
                    BlackPictures[pnSize] = bits;
                }
                ppBits = bits.ToInt64();
            }
        }

        public void FrameClone(out MFrame ppFrame, eMFrameClone eClone, eMFCC fccType)
        {
            ppFrame = new MFrameClass(_video, _audio, _position);
        }

        /// <summary>Saves the picture as an image file (PNG, JPEG, BMP or TIFF by the extension; else PNG).</summary>
        public void FrameVideoSaveToFile(string bsPath)
        {
            FrameVideoGetBytes(out int _, out long bits);
            using (var picture = new Bitmap(_video.nWidth, Math.Abs(_video.nHeight), _video.nRowBytes, PixelFormat.Format32bppArgb, new IntPtr(bits)))
            {
                picture.Save(bsPath, ImageFormatOf(bsPath));
            }
        }

        private static ImageFormat ImageFormatOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return ImageFormat.Jpeg;
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".tiff":
                    return ImageFormat.Tiff;
                default:
                    return ImageFormat.Png;
            }
        }
    }
}
