// Stand-in for the interfaces of the Medialooks MPlatform SDK (MPLATFORMLib) that BrinoVio calls.
// Only the members the program calls, with the signatures its callers use.
namespace MPLATFORMLib
{
    /// <summary>Event of an MPlatform object: channel, event name, event parameter and an event object.</summary>
    public delegate void IMEvents_OnEventEventHandler(string bsChannelID, string bsEventName, string bsEventParam, object pEventObject);

    public interface IMObject
    {
        void ObjectNameGet(out string pbsName);
        void ObjectStateGet(out eMState peState);
        void ObjectStart(object pSource);
        void ObjectClose();
    }

    public interface IMProps
    {
        void PropsSet(string bsName, string bsValue);
        void PropsGet(string bsName, out string pbsValue);
        void PropsGetCount(string bsNodeName, out int pnCount);
        void PropsGetByIndex(string bsNodeName, int nIndex, out string pbsName, out string pbsValue, out int pnChildCount);
    }

    public interface IMFormat
    {
        void FormatVideoGet(eMFormatType eType, out M_VID_PROPS pProps, out int pnIndex, out string pbsName);
        void FormatVideoSet(eMFormatType eType, ref M_VID_PROPS pProps);
        void FormatVideoGetCount(eMFormatType eType, out int pnCount);
        void FormatVideoGetByIndex(eMFormatType eType, int nIndex, out M_VID_PROPS pProps, out string pbsName);
        void FormatAudioGet(eMFormatType eType, out M_AUD_PROPS pProps, out int pnIndex, out string pbsName);
        void FormatAudioSet(eMFormatType eType, ref M_AUD_PROPS pProps);
        void FormatAudioGetCount(eMFormatType eType, out int pnCount);
        void FormatAudioGetByIndex(eMFormatType eType, int nIndex, out M_AUD_PROPS pProps, out string pbsName);
    }

    public interface IMAttributes
    {
        void AttributesStringGet(string bsName, out string pbsValue);
        void AttributesStringSet(string bsName, string bsValue);
        void AttributesBoolGet(string bsName, ref int pbValue);
        void AttributesHave(string bsName, out int pbHave, out string pbsValue);
        void AttributesInfoGetCount(out int pnCount);
        void AttributesInfoGetByIndex(int nIndex, out string pbsName);
        void AttributesInfoGet(string bsName, eMInfoType eInfo, out string pbsInfo);
    }

    public interface IMDevice
    {
        void DeviceGetCount(int nReserved, string bsDevType, out int pnCount);
        void DeviceGetByIndex(int nReserved, string bsDevType, int nIndex, out string pbsName, out string pbsParam);
        void DeviceSet(string bsDevType, string bsName, string bsParam);
        void DeviceGet(string bsDevType, out string pbsName, out string pbsParam, out int pnIndex);
    }

    public interface IMSource
    {
        void SourceFrameGetEx(ref long pnCookie, int nTimeoutMs, ref MFrame ppFrame, int nFlags);
    }

    public interface IMFile
    {
        void FilePlayStart();
        void FilePlayPause(double dblTime);
        void FilePlayStop(double dblTime);
        void FileRateSet(double dblRate);
    }

    public interface IMPlaylist
    {
        void PlaylistAdd(object pSource, string bsPath, string bsProps, ref int pnIndex, out MItem ppItem);
        void PlaylistGetCount(out int pnCount, out double pdblDuration);
        void PlaylistGetByIndex(int nIndex, out double pdblPos, out string pbsName, out MItem ppItem);
        void PlaylistPosGet(out int pnIndex, out int pnNextIndex, out double pdblItemPos, out double pdblPlaylistPos);
        void PlaylistPosSet(int nIndex, double dblPos, double dblTime);
        void PlaylistRemove(MItem pItem);
        void PlaylistReorder(int nIndex, int nOffset);
        void PlaylistBackgroundSet(object pSource, string bsPath, string bsProps, out MItem ppItem);
        void PlaylistBackgroundGet(out string pbsPath, out MItem ppItem);
    }

    public interface IMItem
    {
        void ItemTypeGet(out eMItemType peType);
        void FileInOutGet(out double pdblIn, out double pdblOut, out double pdblDuration);
    }

    /// <summary>A preview; the program only holds one by this type and calls its members on MPreviewClass.</summary>
    public interface IMPreview
    {
    }

    public interface IMFrame
    {
        void FrameVideoSaveToFile(string bsPath);
    }

    public interface IMElements
    {
        void ElementsGetCount(out int pnCount);
        void ElementsGetByIndex(int nIndex, out MElement ppElement);
    }

    /// <summary>A file object: its name, in/out points and props.</summary>
    public interface MFile : IMFile, IMObject, IMProps, IMFormat
    {
        void FileNameGet(out string pbsPath);
        void FileInOutGet(out double pdblIn, out double pdblOut, out double pdblDuration);
        void FileInOutSet(double dblIn, double dblOut);
        void FilePosGet(out double pdblPos);
        void FilePosSet(double dblPos, double dblTime);
        void FileFrameGet(double dblPos, double dblTime, out MFrame ppFrame);
    }

    /// <summary>An item of a playlist (a file, a live source, a sub-playlist or a command).</summary>
    public interface MItem : IMItem, MFile, IMDevice
    {
        new void FileInOutGet(out double pdblIn, out double pdblOut, out double pdblDuration);
        void ItemPosGet(out double pdblPos, out int pnIndex);
        void ItemPlayTimeGet(out double pdblPlayTime);
        void ItemTimesGet(out M_DATETIME pdtOffset, out M_DATETIME pdtDuration, out eMStartType peStartType);
        void ItemCommandGet(out string pbsCommand, out string pbsParam, out object ppValue);
        void ItemCommandSet(string bsCommand, string bsParam, object pValue);
    }

    /// <summary>A video frame.</summary>
    public interface MFrame : IMFrame
    {
        void FrameAVPropsGet(out M_AV_PROPS pProps);
        void FrameTimeGet(out M_TIME pTime);
        void FrameVideoGetBytes(out int pnSize, out long ppBits);
        void FrameClone(out MFrame ppFrame, eMFrameClone eClone, eMFCC fccType);
    }

    /// <summary>An element of a mixer scene: its attributes, position and child elements.</summary>
    public interface MElement : IMElements, IMAttributes
    {
        void ElementsAdd(string bsID, string bsType, string bsAttributes, out MElement ppElement, double dblTime);
        void ElementAbsolutePosGet(out double pdblX, out double pdblY, out double pdblWidth, out double pdblHeight);
        void ElementAbsolutePosSet(double dblX, double dblY, double dblWidth, double dblHeight);
        void ElementReorder(int nOffset);
        void ElementInvoke(string bsAction, string bsParam, double dblTime);
    }
}
