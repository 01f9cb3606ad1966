/*
 * Declares the value types exchanged with native code: sequential structs whose field order, types
 * and packing fix the byte layout that native callers read and write, and integer enums whose
 * values must match native constants exactly. The structs nest. M_AV_PROPS holds M_VID_PROPS,
 * M_AUD_PROPS and M_ANC_DATA, and M_ANC_DATA holds two M_AUDIO_LOUDNESS blocks. M_TIME holds an
 * M_TIMECODE. Several enums are bit sets whose named members are unions of smaller ones, so
 * callers mask and compare rather than switch on single values. Nothing here runs code, but
 * reordering a field or changing a value shifts what native code sees.
 */
namespace MPLATFORMLib
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// M_ANC_DATA structure
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=4)]
    public struct M_ANC_DATA
    {
        
        /// <summary>
        /// Read eFlags as a bit set and test eMAF_AL_Valid with a mask such as (eFlags &amp;
        /// eMAF_AL_Valid) != 0. An equality test would fail whenever any other bit is also set.
        /// </summary>
        public eMANCFlags eFlags;
        
        /// <summary>
        /// Each M_AUDIO_LOUDNESS is 1036 bytes inline: eight 32-float arrays (8 × 32 × 4 = 1024
        /// bytes) plus three ints. So audOriginal spans offsets 4 to 1039, and audOutput starts at
        /// 1040.
        /// </summary>
        public M_AUDIO_LOUDNESS audOriginal;
        
        /// <summary>
        /// Same layout as audOriginal. The struct totals 4 + 1036 + 1036 = 2076 bytes, a multiple
        /// of 4, so Pack=4 adds no tail padding.
        /// </summary>
        public M_AUDIO_LOUDNESS audOutput;
    }

    /// <summary>
    /// M_AUDIO_LOUDNESS structure
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    public struct M_AUDIO_LOUDNESS
    {
        /// <summary>
        /// float[32] VU Meter values
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrVUMeter;

        /// <summary>
        /// float[] VU Meter Peaks
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrVUPeaks;
        /// <summary>
        /// float[] RMS Values        
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrRMS;

        /// <summary>
        /// float[] LUFS Momentary values        
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrEBUMode_M;
        /// <summary>
        /// float[] LUFS Short Term Values
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrEBUMode_S;
        /// <summary>
        /// float[] LUFS Integrated Values
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrEBUMode_I;

        /// <summary>
        /// float[] QPPM Peaks
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrPeaks_QPPM;
        /// <summary>
        /// float[] TPL Peaks
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrPeaks_TPL;

        /// <summary>
        /// Number of valid channels actually measured
        /// </summary>
        public int nValidChannels;

        /// <summary>
        /// Number of valid tracks actually measured        
        /// </summary>
        public int nValidTracks;
        /// <summary>
        /// Track splitting applied e.g. (1 &lt;&lt; 3) | (1 &lt;&lt; 4) = 24 = 8 + 16
        /// </summary>
        public int nTracksSplitBit;
    }

    /// <summary>
    /// M_AUDIO_TRACK_LOUDNESS structure
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    public struct M_AUDIO_TRACK_LOUDNESS
    {

        /// <summary>
        /// float[32] VU Meter values
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrVUMeter;
        /// <summary>
        /// float[32] VU Meter Peaks
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrVUPeaks;
        /// <summary>
        /// float[32] RMS Values
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.R4)]
        public float[] arrRMS;

        /// <summary>
        /// float EBU Momentary value
        /// </summary>
        public float arrEBUMode_M;
        /// <summary>
        /// float EBU Short Term Value
        /// </summary>
        public float arrEBUMode_S;
        /// <summary>
        /// float EBU Integrated Value
        /// </summary>
        public float arrEBUMode_I;

        /// <summary>
        /// float Peaks - QPPM
        /// </summary>
        public float arrPeaks_QPPM;
        /// <summary>
        /// float TPL Peaks
        /// </summary>
        public float arrPeaks_TPL;

        /// <summary>
        /// Number of valid channels actually measured
        /// </summary>
        public int nValidChannels;
    }
    /// <summary>
    /// M_AUD_PROPS structure
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    public struct M_AUD_PROPS
    {
        
        /// <summary>
        /// Four 4-byte ints make this struct 16 bytes with no padding. Inside M_AV_PROPS it sits at
        /// offset 48, right after the 48-byte M_VID_PROPS.
        /// </summary>
        public int nChannels;
        
        public int nSamplesPerSec;
        
        public int nBitsPerSample;
        
        public int nTrackSplitBits;
    }
    
    /// <summary>
    /// M_AV_PROPS structure
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct M_AV_PROPS
    {
        
        /// <summary>
        /// Pack=8 lets the double inside M_VID_PROPS align to 8 bytes. That gives vidProps 48 bytes
        /// at offset 0, with audProps following at 48 and ancData at 64.
        /// </summary>
        public M_VID_PROPS vidProps;
        
        public M_AUD_PROPS audProps;
        
        /// <summary>
        /// ancData occupies offsets 64 to 2139, so bLocked lands at 2140. The whole struct is 2144
        /// bytes, already a multiple of 8, so no tail padding is added.
        /// </summary>
        public M_ANC_DATA ancData;

        /// <summary>
        /// int bLocked
        /// </summary>
        public int bLocked;
    }
    
    /// <summary>
    /// M_DATETIME structure
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    public struct M_DATETIME
    {
        
        /// <summary>
        /// int nYear
        /// </summary>
        public int nYear;
        
        /// <summary>
        /// int nMonth
        /// </summary>
        public int nMonth;
        
        /// <summary>
        /// int nDay
        /// </summary>
        public int nDay;
        
        /// <summary>
        /// int nHour
        /// </summary>
        public int nHour;
        
        /// <summary>
        /// int nMinute
        /// </summary>
        public int nMinute;
        
        /// <summary>
        /// int nSecond
        /// </summary>
        public int nSecond;

        /// <summary>
        /// int nMilliseconds
        /// </summary>
        public int nMilliseconds;
    }
    
    /// <summary>
    /// M_TIME structure
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=8)]
    public struct M_TIME
    {

        /// <summary>
        /// long rtStartTime
        /// </summary>
        public long rtStartTime;

        /// <summary>
        /// long rtEndTime
        /// </summary>
        public long rtEndTime;
        
        /// <summary>
        /// M_TIMECODE is six 4-byte fields (24 bytes) placed right after the two 8-byte longs, at
        /// offsets 16 to 39.
        /// </summary>
        public M_TIMECODE tcFrame;
        
        /// <summary>
        /// eFFlags at offset 40 brings the data to 44 bytes. The long fields make the struct
        /// 8-aligned under Pack=8, so four padding bytes round it to 48.
        /// </summary>
        public eMFrameFlags eFFlags;
    }
    
    /// <summary>
    /// M_TIMECODE structure
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=4)]
    public struct M_TIMECODE
    {
        
        /// <summary>
        /// int nHours
        /// </summary>
        public int nHours;
        
        /// <summary>
        /// int nMinutes
        /// </summary>
        public int nMinutes;
        
        /// <summary>
        /// int nSeconds
        /// </summary>
        public int nSeconds;
        
        /// <summary>
        /// int nFrames
        /// </summary>
        public int nFrames;
        
        /// <summary>
        /// The timecode flags sit between nFrames and nExtraCounter at offset 16, so moving this
        /// field would misplace both for native readers. See eMTimecodeFlags for how the rate and
        /// drop-frame bits combine.
        /// </summary>
        public eMTimecodeFlags eTCFlags;

        /// <summary>
        /// int nExtraCounter
        /// </summary>
        public int nExtraCounter;
    }

    /// <summary>
    /// M_VID_PROPS structure
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct M_VID_PROPS
    {
        
        /// <summary>
        /// The fields up to nAspectY take 28 bytes (six 4-byte fields plus two shorts). Under
        /// Pack=8, dblRate then needs 8-byte alignment, so 4 padding bytes sit before it.
        /// </summary>
        public eMVideoFormat eVideoFormat;
        
        /// <summary>
        /// A four-character code packed into an int, built as shown in eMFCC.
        /// </summary>
        public eMFCC fccType;
        
        public int nWidth;
        
        public int nHeight;
        
        public int nRowBytes;
        
        public eMInterlace eInterlace;
        
        /// <summary>
        /// The two 16-bit aspect fields share one 4-byte slot at offsets 24 and 26. Widening either
        /// to int would shift every later field.
        /// </summary>
        public System.Int16 nAspectX;
        
        public System.Int16 nAspectY;
        
        /// <summary>
        /// The frame rate is a double at offset 32, after the alignment padding. The two enums that
        /// follow sit at 40 and 44, making the struct 48 bytes.
        /// </summary>
        public double dblRate;
        
        public eMScaleType eScaleType;
        
        /// <summary>
        /// Holds eM3DFormat, whose 0x200, 0x400 and 0x1000 bits are the same bits that mark the 3D
        /// members of eMVideoFormat.
        /// </summary>
        public eM3DFormat e3DFormat;
    }

    /// <summary>
    /// eM3DFormat enumeration
    /// </summary>
    public enum eM3DFormat
    {
        /// <summary>
        /// The layout members are single bits: 0x200 side by side, 0x400 top and bottom, 0x800
        /// tile. 0x1000 is a modifier, and zero and 0x1 are plain values.
        /// </summary>
        eM3D_None = 0x00000000,
        eM3D_Auto = 0x00000001,
        eM3D_SideBySide = 0x00000200,
        eM3D_TopAndBottom = 0x00000400,
        eM3D_Tile = 0x00000800,
        eM3D_FullFlag = 0x00001000,
        /// <summary>
        /// The Full members OR the modifier in, so eM3D_FullSideBySide = 0x1000 | 0x200 = 0x1200. A
        /// mask test (fmt &amp; eM3D_SideBySide) != 0 matches both this member and eM3D_SideBySide,
        /// while an equality test matches only one.
        /// </summary>
        eM3D_FullSideBySide = eM3D_FullFlag | eM3D_SideBySide,
        eM3D_FullTopAndBottom = eM3D_FullFlag | eM3D_TopAndBottom,
    }

    /// <summary>
    /// eMANCFlags enumeration
    /// </summary>
    public enum eMANCFlags
    {
        eMAF_None = 0x00000000,
        /// <summary>
        /// The only non-zero member, bit 0x2, so test it with a mask rather than by equality.
        /// </summary>
        eMAF_AL_Valid = 0x00000002,
    }

    /// <summary>
    /// eMAudioTrackMode enumeration
    /// </summary>
    public enum eMAudioTrackMode
    {
        /// <summary>
        /// Plain codes 0 to 5, not flags. eMAT_Mix_Exclusive is 3, which numerically equals Enabled
        /// | Exclusive, and 5 equals 1 | 4. Never decompose these values with bitwise tests.
        /// </summary>
        eMAT_Disabled = 0,
        eMAT_Enabled = 1,
        eMAT_Exclusive = 2,
        eMAT_Mix_Exclusive = 3,
        eMAT_Enabled_AddTo = 4,
        eMAT_Disabled_AddTo = 5,
    }

    /// <summary>
    /// eMBMDDeckControlError enumeration
    /// </summary>
    public enum eMBMDDeckControlError
    {
        /// <summary>
        /// These are opaque, non-sequential ints that must match the native codes exactly. Compare
        /// them only by equality, because neither ranges nor bit tests mean anything here.
        /// </summary>
        eMDCE_NoError = 1852794226,
        eMDCE_pModeError = 1836017010,
        eMDCE_MissedInPointError = 1835623794,
        eMDCE_DeckTimeoutError = 1685349746,
        eMDCE_CommandFailedError = 1667655026,
        eMDCE_DeviceAlreadyOpenedError = 1684106351,
        eMDCE_FailedToOpenDeviceError = 1717855602,
        eMDCE_InLocalModeError = 1819108722,
        eMDCE_EndOfTapeError = 1702126962,
        eMDCE_UserAbortError = 1969317234,
        eMDCE_NoTapeInDeckError = 1853121906,
        eMDCE_NoVideoFromCardError = 1853253219,
        eMDCE_NoCommunicationError = 1852010349,
        eMDCE_BufferTooSmallError = 1651798893,
        eMDCE_BadChecksumError = 1667787635,
        eMDCE_UnknownError = 1970169202,
    }

    /// <summary>
    /// eMBMDDeckControlMode enumeration
    /// </summary>
    public enum eMBMDDeckControlMode
    {
        /// <summary>
        /// Opaque ints like the deck control errors; compare them by equality only.
        /// </summary>
        eMDCM_NotOpened = 1853124464,
        eMDCM_VTRControlMode = 1987342947,
        eMDCM_ExportMode = 1702391917,
        eMDCM_CaptureMode = 1667330157,
    }

    /// <summary>
    /// eMBMDDeckControlVTRControlState enumeration
    /// </summary>
    public enum eMBMDDeckControlVTRControlState
    {
        /// <summary>
        /// Opaque, non-sequential state codes; match them by equality.
        /// </summary>
        eMDCS_pMode = 1853252461,
        eMDCS_Playing = 1987342960,
        eMDCS_Recording = 1987342962,
        eMDCS_Still = 1987342945,
        eMDCS_ShuttleForward = 1987343206,
        eMDCS_ShuttleReverse = 1987343218,
        eMDCS_JogForward = 1987340902,
        eMDCS_JogReverse = 1987340914,
        eMDCS_Stopped = 1987342959,
    }

    /// <summary>
    /// eMCursorType enumeration
    /// </summary>
    public enum eMCursorType
    {
        /// <summary>
        /// Cursor identifiers are passed as plain numbers. They run from 32512 with gaps (no member
        /// has 32517 to 32639 or 32647), so do not iterate them as a dense range.
        /// </summary>
        eMCT_ARROW = 32512,
        eMCT_IBEAM = 32513,
        eMCT_WAIT = 32514,
        eMCT_CROSS = 32515,
        eMCT_UPARROW = 32516,
        eMCT_SIZE = 32640,
        eMCT_ICON = 32641,
        eMCT_SIZENWSE = 32642,
        eMCT_SIZENESW = 32643,
        eMCT_SIZEWE = 32644,
        eMCT_SIZENS = 32645,
        eMCT_SIZEALL = 32646,
        eMCT_NO = 32648,
        eMCT_HAND = 32649,
        eMCT_APPSTARTING = 32650,
    }

    /// <summary>
    /// eMFCC enumeration
    /// </summary>
    public enum eMFCC
    {
        /// <summary>
        /// Zero is the only member with no character packing, and it is the value a zeroed
        /// M_VID_PROPS holds.
        /// </summary>
        eMFCC_Default = 0x00000000,
        /// <summary>
        /// Each character is cast to byte and shifted left by 8 bits per position, with the first
        /// character in the low byte. For r210: 'r' 0x72 | '2' 0x32 &lt;&lt; 8 | '1' 0x31 &lt;&lt;
        /// 16 | '0' 0x30 &lt;&lt; 24 = 0x30313272. The int's little-endian bytes therefore spell
        /// the code in order.
        /// </summary>
        eMFCC_r210 = ((int)((byte)('r')) | ((int)((byte)('2')) << 8)) | ((int)((byte)('1')) << 16) | ((int)((byte)('0')) << 24),
        eMFCC_v210 = ((int)((byte)('v')) | ((int)((byte)('2')) << 8)) | ((int)((byte)('1')) << 16) | ((int)((byte)('0')) << 24),
        eMFCC_I420 = ((int)((byte)('I')) | ((int)((byte)('4')) << 8)) | ((int)((byte)('2')) << 16) | ((int)((byte)('0')) << 24),
        eMFCC_YV12 = ((int)((byte)('Y')) | ((int)((byte)('V')) << 8)) | ((int)((byte)('1')) << 16) | ((int)((byte)('2')) << 24),
        eMFCC_NV12 = ((int)((byte)('N')) | ((int)((byte)('V')) << 8)) | ((int)((byte)('1')) << 16) | ((int)((byte)('2')) << 24),
        /// <summary>
        /// The same packing gives 'Y' 0x59, 'U' 0x55, 'Y' 0x59, '2' 0x32, which is 0x32595559. The
        /// repeated 'Y' simply fills two byte positions.
        /// </summary>
        eMFCC_YUY2 = ((int)((byte)('Y')) | ((int)((byte)('U')) << 8)) | ((int)((byte)('Y')) << 16) | ((int)((byte)('2')) << 24),
        eMFCC_HDYC = ((int)((byte)('H')) | ((int)((byte)('D')) << 8)) | ((int)((byte)('Y')) << 16) | ((int)((byte)('C')) << 24),
        eMFCC_YVYU = ((int)((byte)('Y')) | ((int)((byte)('V')) << 8)) | ((int)((byte)('Y')) << 16) | ((int)((byte)('U')) << 24),
        /// <summary>
        /// Every packed character here is below 0x80, so bit 31 stays clear and all packed members
        /// are positive ints.
        /// </summary>
        eMFCC_UYVY = ((int)((byte)('U')) | ((int)((byte)('Y')) << 8)) | ((int)((byte)('V')) << 16) | ((int)((byte)('Y')) << 24),
        /// <summary>
        /// From here on the members are plain literals rather than packed characters. Three of them
        /// are negative, so treat the field as a signed int and compare by equality.
        /// </summary>
        eMFCC_RGB24 = -466162819,
        eMFCC_RGB32 = -466162818,
        eMFCC_ARGB32 = 2000460480,
        eMFCC_RGB8 = -466162822,
        eMFCC_GPU_YUV422 = 1711255417,
        eMFCC_GPU_RGB444 = 1711255424,
    }

    /// <summary>
    /// eMFormatType enumeration
    /// </summary>
    public enum eMFormatType
    {
        /// <summary>
        /// Sequential selectors 0 to 3, not flags.
        /// </summary>
        eMFT_Input = 0,
        eMFT_Convert = 1,
        eMFT_Override = 2,
        eMFT_Output = 3,
    }

    /// <summary>
    /// eMFrameClone enumeration
    /// </summary>
    public enum eMFrameClone
    {
        /// <summary>
        /// The low bits pick video handling (0x1 or 0x2), 0x10 is audio, 0x100 is data and 0x200 is
        /// object. eMFC_Props is zero, so no bit test can detect it; compare it by equality.
        /// </summary>
        eMFC_Props = 0x00000000,
        eMFC_Video = 0x00000001,
        eMFC_VideoRef = 0x00000002,
        eMFC_Audio = 0x00000010,
        eMFC_VideoRef_Audio = (eMFC_VideoRef | eMFC_Audio),
        eMFC_Data = 0x00000100,
        eMFC_Obj = 0x00000200,
        eMFC_Data_Audio = (eMFC_Data | eMFC_Audio),
        eMFC_ObjData_Audio = ((eMFC_Obj | eMFC_Data) 
                    | eMFC_Audio),
        /// <summary>
        /// Written as decimals, but these are bit unions. 786 = 0x312 = Obj | Data | Audio |
        /// VideoRef, and eMFC_Full 785 = 0x311 uses eMFC_Video in place of VideoRef.
        /// </summary>
        eMFC_Reference = 786,
        eMFC_Full = 785,
    }

    /// <summary>
    /// eMFrameFlags enumeration
    /// </summary>
    public enum eMFrameFlags
    {
        eMFF_None = 0x00000000,
        eMFF_Break = 0x00000001,
        eMFF_Last = 0x00000002,
        /// <summary>
        /// eMFF_Dup (0x11) and eMFF_Pause (0x21) both include the eMFF_Break bit 0x1, so (flags
        /// &amp; eMFF_Break) != 0 is also true for them. Masking with 0x31 gives 0x01, 0x11 or 0x21
        /// and tells the three apart.
        /// </summary>
        eMFF_Dup = 0x00000011,
        eMFF_Pause = 0x00000021,
        /// <summary>
        /// Last_Dup is 0x02 | 0x11 = 0x13, and Last_Pause is 0x02 | 0x21 = 0x23.
        /// </summary>
        eMFF_Last_Dup = (eMFF_Last | eMFF_Dup),
        eMFF_Last_Pause = (eMFF_Last | eMFF_Pause),
        eMFF_Live = 0x00000100,
        eMFF_Net = 0x00000200,
        eMFF_Reverse = 0x00001000,
        /// <summary>
        /// Main_Mask keeps the low 16 bits (break, last, dup, pause, live, net, reverse) separate
        /// from the picture-type field above them.
        /// </summary>
        eMFF_Main_Mask = 0x0000FFFF,
        /// <summary>
        /// Types Intra to BI are the numbers 1 to 7 in the 0xF0000 nibble, not independent bits.
        /// For example, Bidir_Predicted 0x30000 contains both the Intra and Predicted bits. Compare
        /// (flags &amp; eMFF_Type_Mask) against a type instead of testing bits.
        /// </summary>
        eMFF_Intra = 0x00010000,
        eMFF_Predicted = 0x00020000,
        eMFF_Bidir_Predicted = 0x00030000,
        eMFF_S_GMC_VOP_MPEG4 = 0x00040000,
        eMFF_Switching_Intra = 0x00050000,
        eMFF_Switching_Predicted = 0x00060000,
        eMFF_BI = 0x00070000,
        eMFF_Type_Mask = 0x000F0000,
        /// <summary>
        /// Combined members OR main-mask flags together; for example, eMFF_Live_Break_Last = 0x100
        /// | 0x1 | 0x2 = 0x103.
        /// </summary>
        eMFF_Break_Last = (eMFF_Break | eMFF_Last),
        eMFF_Live_Break = (eMFF_Live | eMFF_Break),
        eMFF_Live_Last = (eMFF_Live | eMFF_Last),
        eMFF_Live_Break_Last = ((eMFF_Live | eMFF_Break) 
                    | eMFF_Last),
        eMFF_Net_Break = (eMFF_Net | eMFF_Break),
        eMFF_Net_Last = (eMFF_Net | eMFF_Last),
        eMFF_Net_Break_Last = ((eMFF_Net | eMFF_Break) 
                    | eMFF_Last),
        /// <summary>
        /// These add Break to a picture type, e.g. eMFF_Break_Predicted = 0x1 | 0x20000 = 0x20001.
        /// Masking it with eMFF_Main_Mask gives 0x1, and masking with eMFF_Type_Mask gives 0x20000.
        /// </summary>
        eMFF_Break_Intra = (eMFF_Break | eMFF_Intra),
        eMFF_Break_Predicted = (eMFF_Break 
                    | eMFF_Predicted),
        eMFF_Break_Bidir_Predicted = (eMFF_Break 
                    | eMFF_Bidir_Predicted),
        eMFF_Break_S_GMC_VOP_MPEG4 = (eMFF_Break 
                    | eMFF_S_GMC_VOP_MPEG4),
        eMFF_Break_Switching_Intra = (eMFF_Break 
                    | eMFF_Switching_Intra),
        eMFF_Break_Switching_Predicted = (eMFF_Break 
                    | eMFF_Switching_Predicted),
        eMFF_Break_BI = (eMFF_Break | eMFF_BI),
        /// <summary>
        /// The Net variants put 0x200 in the main mask; for example, eMFF_Net_BI = 0x200 | 0x70000
        /// = 0x70200.
        /// </summary>
        eMFF_Net_Intra = (eMFF_Net | eMFF_Intra),
        eMFF_Net_Predicted = (eMFF_Net 
                    | eMFF_Predicted),
        eMFF_Net_Bidir_Predicted = (eMFF_Net 
                    | eMFF_Bidir_Predicted),
        eMFF_Net_S_GMC_VOP_MPEG4 = (eMFF_Net 
                    | eMFF_S_GMC_VOP_MPEG4),
        eMFF_Net_Switching_Intra = (eMFF_Net 
                    | eMFF_Switching_Intra),
        eMFF_Net_Switching_Predicted = (eMFF_Net 
                    | eMFF_Switching_Predicted),
        eMFF_Net_BI = (eMFF_Net | eMFF_BI),
        eMFF_Net_Break_Intra = ((eMFF_Net | eMFF_Break) 
                    | eMFF_Intra),
        eMFF_Net_Break_Predicted = ((eMFF_Net | eMFF_Break) 
                    | eMFF_Predicted),
        eMFF_Net_Break_Bidir_Predicted = ((eMFF_Net 
                    | eMFF_Break) 
                    | eMFF_Bidir_Predicted),
        eMFF_Net_Break_S_GMC_VOP_MPEG4 = ((eMFF_Net 
                    | eMFF_Break) 
                    | eMFF_S_GMC_VOP_MPEG4),
        eMFF_Net_Break_Switching_Intra = ((eMFF_Net 
                    | eMFF_Break) 
                    | eMFF_Switching_Intra),
        eMFF_Net_Break_Switching_Predicted = ((eMFF_Net 
                    | eMFF_Break) 
                    | eMFF_Switching_Predicted),
        /// <summary>
        /// eMFF_Net_Break_BI = 0x200 | 0x1 | 0x70000 = 0x70201, the largest combination listed.
        /// </summary>
        eMFF_Net_Break_BI = ((eMFF_Net | eMFF_Break) 
                    | eMFF_BI),
    }

    /// <summary>
    /// eMInfoType enumeration
    /// </summary>
    public enum eMInfoType
    {
        /// <summary>
        /// Sequential values 0 to 6, used as distinct codes rather than flags.
        /// </summary>
        eMIT_Help = 0,
        eMIT_Type = 1,
        eMIT_Default = 2,
        eMIT_Values = 3,
        eMIT_Min = 4,
        eMIT_Max = 5,
        eMIT_Node = 6,
    }

    /// <summary>
    /// eMInterlace enumeration
    /// </summary>
    public enum eMInterlace
    {
        /// <summary>
        /// eMI_Default is 0, so a zero-initialised M_VID_PROPS carries this value.
        /// </summary>
        eMI_Default = 0,
        eMI_Field1First = 1,
        eMI_Field2First = 2,
        eMI_Progressive = 3,
        eMI_Inverse = 4,
        eMI_OneField = 5,
    }

    /// <summary>
    /// eMItemType enumeration
    /// </summary>
    public enum eMItemType
    {
        /// <summary>
        /// Sequential codes 0 to 3. eMPIT_File is 0, so it is the value of a default eMItemType.
        /// </summary>
        eMPIT_File = 0,
        eMPIT_Live = 1,
        eMPIT_Playlist = 2,
        eMPIT_Command = 3,
    }

    /// <summary>
    /// eMScaleType enumeration
    /// </summary>
    public enum eMScaleType
    {
        /// <summary>
        /// Shares the eMST_ prefix with eMStartType, but the two are separate types, so qualify
        /// each member with its enum name. A zeroed M_VID_PROPS holds eMST_Default.
        /// </summary>
        eMST_Default = 0,
        eMST_None = 1,
        eMST_LetterBox = 2,
        eMST_Crop = 3,
        eMST_NoScale = 4,
    }

    /// <summary>
    /// eMStartType enumeration
    /// </summary>
    public enum eMStartType
    {
        /// <summary>
        /// eMST_Off is 0, the value of an uninitialised eMStartType.
        /// </summary>
        eMST_Off = 0,
        eMST_Auto = 1,
        eMST_Specified = 2,
    }

    /// <summary>
    /// eMState enumeration
    /// </summary>
    public enum eMState
    {
        /// <summary>
        /// eMS_Error is -1, so ordering tests must allow a negative value. The rest rise from
        /// Closed (0) to Running (3), but eMS_Break is 4, so a check such as state &gt;=
        /// eMS_Running also accepts Break.
        /// </summary>
        eMS_Error = -1,
        eMS_Closed = 0,
        eMS_Stopped = 1,
        eMS_Paused = 2,
        eMS_Running = 3,
        eMS_Break = 4,
    }

    /// <summary>
    /// eMTimecodeFlags enumeration
    /// </summary>
    public enum eMTimecodeFlags
    {
        /// <summary>
        /// Bit 0x1 marks drop frame, and eMTCF_NonDropFrame is its absence. Detect it by masking
        /// with eMTCF_DropFrame and comparing to zero.
        /// </summary>
        eMTCF_NonDropFrame = 0,
        eMTCF_DropFrame = 1,
        /// <summary>
        /// The rate bits 0x10, 0x20 and 0x40 combine with the drop-frame bit; for example,
        /// eMTCF_Rate_30_DF = 0x40 | 0x1 = 0x41.
        /// </summary>
        eMTCF_Rate_24 = 0x000000010,
        eMTCF_Rate_25 = 0x000000020,
        eMTCF_Rate_30_DF = 0x000000041,
        eMTCF_Rate_30 = 0x000000040,
        /// <summary>
        /// eMTCF_Rate masks 0xFF0, which also covers the 0x100 and 0x200 bits. So (flags &amp;
        /// eMTCF_Rate) yields 0x120 for eMTCF_Rate_50 but 0x20 for eMTCF_Rate_25, keeping the two
        /// apart.
        /// </summary>
        eMTCF_Rate = 0x000000FF0,
        eMTCF_Progressive_Even_Frame = 0x000000100,
        eMTCF_Progressive_Odd_Frame = 0x000000200,
        /// <summary>
        /// The higher rates reuse a base rate bit plus bit 0x100. For example, eMTCF_Rate_50 =
        /// 0x100 | 0x20, and eMTCF_Rate_60_DF = 0x100 | 0x40 | 0x1 = 0x141.
        /// </summary>
        eMTCF_Rate_50 = 0x000000120,
        eMTCF_Rate_60_DF = 0x000000141,
        eMTCF_Rate_60 = 0x000000140,
        /// <summary>
        /// eMTCF_Rate_50_Even = 0x200 | 0x20 = 0x220, which differs from eMTCF_Rate_50 (0x120) only
        /// in its 0x200 and 0x100 bits.
        /// </summary>
        eMTCF_Rate_50_Even = 0x000000220,
        eMTCF_Rate_60_DF_Even = 0x000000241,
        eMTCF_Rate_60_Even = 0x000000240,
        /// <summary>
        /// eMTCF_SrcTC (0x1000) is ORed onto the same rate patterns; for example,
        /// eMTCF_SrcTC_Rate_60_DF = 0x1000 | 0x141 = 0x1141. Masking with eMTCF_Rate still returns
        /// 0x140, because 0x1000 lies outside 0xFF0.
        /// </summary>
        eMTCF_SrcTC = 0x000001000,
        eMTCF_SrcTC_DropFrame = 0x000001001,
        eMTCF_SrcTC_Rate_24 = 0x000001010,
        eMTCF_SrcTC_Rate_25 = 0x000001020,
        eMTCF_SrcTC_Rate_30_DF = 0x000001041,
        eMTCF_SrcTC_Rate_30 = 0x000001040,
        eMTCF_SrcTC_Progressive_Even_Frame = 0x000001100,
        eMTCF_SrcTC_Progressive_Odd_Frame = 0x000001200,
        eMTCF_SrcTC_Rate_50 = 0x000001120,
        eMTCF_SrcTC_Rate_60_DF = 0x000001141,
        eMTCF_SrcTC_Rate_60 = 0x000001140,
        eMTCF_SrcTC_Rate_50_Even = 0x000001220,
        eMTCF_SrcTC_Rate_60_DF_Even = 0x000001241,
        eMTCF_SrcTC_Rate_60_Even = 0x000001240,
        /// <summary>
        /// eMTCF_UserTC uses bit 0x2000 in the same way; for example, eMTCF_UserTC_Rate_25 = 0x2000
        /// | 0x20 = 0x2020.
        /// </summary>
        eMTCF_UserTC = 0x000002000,
        eMTCF_UserTC_DropFrame = 0x000002001,
        eMTCF_UserTC_Rate_24 = 0x000002010,
        eMTCF_UserTC_Rate_25 = 0x000002020,
        eMTCF_UserTC_Rate_30_DF = 0x000002041,
        eMTCF_UserTC_Rate_30 = 0x000002040,
        eMTCF_UserTC_Progressive_Even_Frame = 0x000002100,
        eMTCF_UserTC_Progressive_Odd_Frame = 0x000002200,
        eMTCF_UserTC_Rate_50 = 0x000002120,
        eMTCF_UserTC_Rate_60_DF = 0x000002141,
        eMTCF_UserTC_Rate_60 = 0x000002140,
        eMTCF_UserTC_Rate_50_Even = 0x000002220,
        eMTCF_UserTC_Rate_60_DF_Even = 0x000002241,
        eMTCF_UserTC_Rate_60_Even = 0x000002240,
        /// <summary>
        /// Only the sign bit is set (int.MinValue, 0x80000000), and no other member uses that bit.
        /// An equality or sign test picks it out.
        /// </summary>
        eMTCF_Invalid = -2147483648,
    }

    /// <summary>
    /// eMUpdateType enumeration
    /// </summary>
    public enum eMUpdateType { eMUT_AddNew, eMUT_Update, eMUT_ClearDest }

    /// <summary>
    /// eMVideoFormat enumeration
    /// </summary>
    public enum eMVideoFormat
    {
        /// <summary>
        /// The plain 2D formats run from 0 to 33, with eMVF_Disabled at 34. eMVF_Custom is 0, the
        /// value a zeroed M_VID_PROPS holds.
        /// </summary>
        eMVF_Custom = 0,
        eMVF_NTSC = 1,
        eMVF_NTSC_2398 = 2,
        eMVF_NTSC_16x9 = 3,
        eMVF_PAL = 4,
        eMVF_PAL_16x9 = 5,
        eMVF_HD720_50p = 6,
        eMVF_HD720_5994p = 7,
        eMVF_HD720_60p = 8,
        eMVF_HD1080_2398p = 9,
        eMVF_HD1080_24p = 10,
        eMVF_HD1080_25p = 11,
        eMVF_HD1080_2997p = 12,
        eMVF_HD1080_30p = 13,
        eMVF_HD1080_50i = 14,
        eMVF_HD1080_5994i = 15,
        eMVF_HD1080_60i = 16,
        eMVF_HD1080_50p = 17,
        eMVF_HD1080_5994p = 18,
        eMVF_HD1080_60p = 19,
        eMVF_2K_2398p = 20,
        eMVF_2K_24p = 21,
        eMVF_2K_25p = 22,
        eMVF_4K_UHD_50i = 23,
        eMVF_4K_UHD_5994i = 24,
        eMVF_4K_UHD_60i = 25,
        eMVF_4K_UHD_2398p = 26,
        eMVF_4K_UHD_24p = 27,
        eMVF_4K_UHD_25p = 28,
        eMVF_4K_UHD_2997p = 29,
        eMVF_4K_UHD_30p = 30,
        eMVF_4K_DCI_2398p = 31,
        eMVF_4K_DCI_24p = 32,
        eMVF_4K_DCI_25p = 33,
        eMVF_Disabled = 34,
        /// <summary>
        /// Side-by-side codes are 0x200 ORed with the matching 2D code. For example, 0x206 = 0x200
        /// | 6 (eMVF_HD720_50p) and 0x213 = 0x200 | 19 (eMVF_HD1080_60p). (v &amp; 0xFF) recovers
        /// the 2D format, and the 0x200 bit equals eM3D_SideBySide.
        /// </summary>
        eMVF_3D_SbS_720_50p = 0x00000206,
        eMVF_3D_SbS_720_5994p = 0x00000207,
        eMVF_3D_SbS_720_60p = 0x00000208,
        eMVF_3D_SbS_1080_2398p = 0x00000209,
        eMVF_3D_SbS_1080_24p = 0x0000020A,
        eMVF_3D_SbS_1080_25p = 0x0000020B,
        eMVF_3D_SbS_1080_2997p = 0x0000020C,
        eMVF_3D_SbS_1080_30p = 0x0000020D,
        eMVF_3D_SbS_1080_50i = 0x0000020E,
        eMVF_3D_SbS_1080_5994i = 0x0000020F,
        eMVF_3D_SbS_1080_60i = 0x00000210,
        eMVF_3D_SbS_1080_50p = 0x00000211,
        eMVF_3D_SbS_1080_5994p = 0x00000212,
        eMVF_3D_SbS_1080_60p = 0x00000213,
        /// <summary>
        /// Top-and-bottom codes put 0x400, the eM3D_TopAndBottom bit, on the same base; for
        /// example, 0x40A = 0x400 | 10 (eMVF_HD1080_24p).
        /// </summary>
        eMVF_3D_TnB_720_50p = 0x00000406,
        eMVF_3D_TnB_720_5994p = 0x00000407,
        eMVF_3D_TnB_720_60p = 0x00000408,
        eMVF_3D_TnB_1080_2398p = 0x00000409,
        eMVF_3D_TnB_1080_24p = 0x0000040A,
        eMVF_3D_TnB_1080_25p = 0x0000040B,
        eMVF_3D_TnB_1080_2997p = 0x0000040C,
        eMVF_3D_TnB_1080_30p = 0x0000040D,
        eMVF_3D_TnB_1080_50p = 0x00000411,
        eMVF_3D_TnB_1080_5994p = 0x00000412,
        eMVF_3D_TnB_1080_60p = 0x00000413,
        /// <summary>
        /// The Full variants add 0x1000, the eM3D_FullFlag bit, so eMVF_3D_Full_SbS_1080_2398p =
        /// 0x1000 | 0x209 = 0x1209.
        /// </summary>
        eMVF_3D_Full_SbS_1080_2398p = (0x00001000 
                    | eMVF_3D_SbS_1080_2398p),
        eMVF_3D_Full_SbS_1080_24p = (0x00001000 
                    | eMVF_3D_SbS_1080_24p),
        eMVF_3D_Full_SbS_1080_25p = (0x00001000 
                    | eMVF_3D_SbS_1080_25p),
        eMVF_3D_Full_SbS_1080_2997p = (0x00001000 
                    | eMVF_3D_SbS_1080_2997p),
        eMVF_3D_Full_SbS_1080_30p = (0x00001000 | eMVF_3D_SbS_1080_30p),
        eMVF_3D_Full_SbS_1080_50i = (0x00001000 | eMVF_3D_SbS_1080_50i),
        eMVF_3D_Full_SbS_1080_5994i = (0x00001000 | eMVF_3D_SbS_1080_5994i
                    ),
        eMVF_3D_Full_SbS_1080_60i = (0x00001000 | eMVF_3D_SbS_1080_60i),
        eMVF_3D_Full_SbS_720_50p = (0x00001000 | eMVF_3D_SbS_720_50p),
        eMVF_3D_Full_SbS_720_5994p = (0x00001000 | eMVF_3D_SbS_720_5994p),
        eMVF_3D_Full_SbS_720_60p = (0x00001000 | eMVF_3D_SbS_720_60p),
        eMVF_3D_Full_TnB_1080_2398p = (0x00001000 | eMVF_3D_TnB_1080_2398p
                    ),
        eMVF_3D_Full_TnB_1080_24p = (0x00001000 | eMVF_3D_TnB_1080_24p),
        eMVF_3D_Full_TnB_1080_25p = (0x00001000 | eMVF_3D_TnB_1080_25p),
        eMVF_3D_Full_TnB_1080_2997p = (0x00001000 | eMVF_3D_TnB_1080_2997p
                    ),
        eMVF_3D_Full_TnB_1080_30p = (0x00001000 | eMVF_3D_TnB_1080_30p),
        /// <summary>
        /// Written as literals, but built the same way: 0x140E = 0x1000 | 0x400 | 14
        /// (eMVF_HD1080_50i). 0x140F and 0x1410 follow with 15 and 16.
        /// </summary>
        eMVF_3D_Full_TnB_1080_50i = 0x0000140E,
        eMVF_3D_Full_TnB_1080_5994i = 0x0000140F,
        eMVF_3D_Full_TnB_1080_60i = 0x00001410,
        eMVF_3D_Full_TnB_720_50p = (0x00001000 | eMVF_3D_TnB_720_50p),
        eMVF_3D_Full_TnB_720_5994p = (0x00001000 | eMVF_3D_TnB_720_5994p),
        eMVF_3D_Full_TnB_720_60p = (0x00001000 | eMVF_3D_TnB_720_60p),
    }
    
    /// <summary>
    /// tagRECT structure
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=4)]
    public struct tagRECT
    {
        
        /// <summary>
        /// int left
        /// </summary>
        public int left;
        
        /// <summary>
        /// int top
        /// </summary>
        public int top;
        
        /// <summary>
        /// int right
        /// </summary>
        public int right;
        
        /// <summary>
        /// int bottom
        /// </summary>
        public int bottom;
    }
}
