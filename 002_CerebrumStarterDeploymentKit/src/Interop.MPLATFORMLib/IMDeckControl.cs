/*
 * Declares the managed side of a native COM deck-control object. The interface keeps no state of
 * its own: each call goes straight to the native implementation through the object's vtable. Most
 * deck operations report a deck-level status through an out error value. A failing HRESULT from
 * any method is raised as a COMException instead, because no member preserves the native
 * signature. A caller therefore has to handle both channels.
 */
namespace MPLATFORMLib
{
    using System;
    using System.Runtime.InteropServices;


    /// <summary>
    /// The Guid is the interface identifier that COM queries for. Because the interface derives
    /// from IUnknown only, each member maps to a vtable slot in declaration order. Inserting,
    /// removing or reordering members shifts every later slot, and calls then reach the wrong
    /// native method.
    /// </summary>
    [Guid("7F366131-473F-4AD5-A5C2-428FE0C8E03E")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComConversionLoss]
    public interface IMDeckControl
    {
        /// <summary>
        /// The out error value is separate from the HRESULT. The call can succeed at the COM level
        /// and still report a deck-level error here, so callers should check it after each call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckOpen([In] int _bTimecodeIsDropFrame, out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckClose([In] int _bStandbyOn);
        /// <summary>
        /// Mode, control state and flags all come back from one native call, so they describe the
        /// same moment rather than three separate reads.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckGetCurrentState(out eMBMDDeckControlMode _pMode, out eMBMDDeckControlVTRControlState _pVtrControlState, out int _pFlags);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckSetStandby([In] int _bStandbyOn);
        /// <summary>
        /// Both buffers are passed as raw 64-bit address values. The caller must supply native
        /// memory that stays valid for the whole call, and outBufferSize must state the real
        /// capacity behind the output address.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckSendCommand([In] int _lInBufferSize, [In] long _pInBuffer, out int _pOutDataSize, [In] long _ppOutBuffer, [In] int outBufferSize, out eMBMDDeckControlError _pError);
        /// <summary>
        /// This is a separate native method in its own vtable slot, not an overload of the one
        /// above. Passing the first element of a byte array by reference lets the marshaler pin the
        /// array for the call. _lInBufferSize must not exceed the bytes that remain from that
        /// element.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckSendCommand_I([In] int _lInBufferSize, [In] ref byte _pInBuffer, out int _pOutDataSize, [Out] IntPtr _ppOutBuffer, [In] int outBufferSize, out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckPlay(out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckStop(out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckTogglePlayStop(out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckEject(out eMBMDDeckControlError _pError);
        /// <summary>
        /// The timecode struct is copied to the native side. The export and capture calls below
        /// take their in and out points as plain ints instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckGoToTimecode([In] M_TIMECODE _timecode, out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckFastForward([In] int _bViewTape, out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckRewind([In] int _bViewTape, out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckStepForward(out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckStepBack(out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckJog([In] double _dblRate, out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckShuttle([In] double _dblRate, out eMBMDDeckControlError _pError);
        /// <summary>
        /// The native BSTR is converted to a managed string, and the marshaler frees the native
        /// copy.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckGetTimecodeString([MarshalAs(UnmanagedType.BStr)] out string _pCurrentTimeCode, out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckGetTimecode(out M_TIMECODE _pCurrentTimeCode, out eMBMDDeckControlError _pError);
        /// <summary>
        /// Preroll and the capture and export offsets are plain integer values with matching
        /// getters. These members report no deck-level error, so a failure can only surface as an
        /// exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckSetPreroll([In] int _lPrerollSeconds);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckGetPreroll(out int _pPrerollSeconds);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckSetCaptureOffset([In] int _lCaptureOffsetFields);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckGetCaptureOffset(out int _pCaptureOffsetFields);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckSetExportOffset([In] int _lExportOffsetFields);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckGetExportOffset(out int _pExportOffsetFields);
        /// <summary>
        /// Unlike the export offset above, this value has no setter on the interface.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckGetManualExportOffset(out int _pDeckManualExportOffsetFields);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckStartExport([In] int _lInTimecode, [In] int _lOutTimecode, [In] int _lExportModeOps, out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckStartCapture([In] int _bUseVITC, [In] int _lInTimecode, [In] int _lOutTimecode, out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckGetDeviceID(out int _pDeviceId, out eMBMDDeckControlError _pError);
        /// <summary>
        /// DeckAbort has no out error value either, so a caller learns of a failure only through an
        /// exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckAbort();
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckCrashRecordStart(out eMBMDDeckControlError _pError);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeckCrashRecordStop(out eMBMDDeckControlError _pError);
    }
}
