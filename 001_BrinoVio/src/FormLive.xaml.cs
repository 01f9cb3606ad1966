/*
 * Opens a live-source window offset from its owner, pulled back onto the virtual screen, and binds
 * the embedded live control to either a live object or a device. The caller must set Owner and one
 * of the two public fields before the window loads. Closing the window turns off the control's
 * audio.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MPLATFORMLib;

namespace BrinoVio
{
    public partial class FormLive
    {
        public MItem m_pDevice;
        public MLiveClass SourceLive;

        public FormLive()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Opens 45 right and 60 below the owner's corner: an owner at (100, 50) gives (145,
            // 110). The checks below then pull it back onto the virtual screen.
            Left = Owner.Left + 45;
            Top = Owner.Top + 60;
            if (Left <= SystemParameters.VirtualScreenLeft - Width)
                Left = 00;
            if (Top <= SystemParameters.VirtualScreenTop - Height)
                Top = 00;
            if (Left + Width >= SystemParameters.VirtualScreenWidth)
                Left = SystemParameters.VirtualScreenWidth - Width;
            if (Top + Height >= SystemParameters.VirtualScreenHeight)
                Top = SystemParameters.VirtualScreenHeight - Height;
            
            // SourceLive takes precedence; m_pDevice is used only when SourceLive is null.
            if (SourceLive != null)
                mLiveControl1.SetLiveObject(SourceLive);
            else
                mLiveControl1.SetControlledObject(m_pDevice);
        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
	        mLiveControl1.DisableAudio();
        }

        private void FrameCatch(object sender, ExecutedRoutedEventArgs e)
        {
            mLiveControl1.FrameCatch(null, null);
        }
    }
}
