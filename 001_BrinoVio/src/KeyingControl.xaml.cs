/*
 * Lets the user choose a keying device and its line-in and line-out devices on an MPLATFORMLib
 * renderer. While keying is on, the playlist's output video format is switched to ARGB32.
 * SetControlledObject must be called first: it stores the renderer and playlist, saves the current
 * output format and fills the keying list. Choosing entry 0 restores the saved fccType, any other
 * entry sets ARGB32, and both then apply the device and refill the line lists. Selection handlers
 * are detached while lists are rebuilt and attached again only when a list has entries.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for KeyingControl.xaml
    /// </summary>
    public partial class KeyingControl : UserControl
    {
        private MRendererClass MainRenderer;
        private MPlaylistClass MainPlaylist;
        /// <summary>
        /// Output format taken when the control is attached; its fccType is what SetKeying restores
        /// when keying is turned off.
        /// </summary>
        private M_VID_PROPS savedProps;
        public KeyingControl()
        {
            InitializeComponent();
        }

        public void SetControlledObject(MRendererClass renderer, MPlaylistClass playlist)
        {
            MainRenderer = renderer;
            MainPlaylist = playlist;
            string description;
            int formatNumber;
            // Read before the renderer null check, so the playlist must be non-null even when no
            // renderer is given.
            MainPlaylist.FormatVideoGet(eMFormatType.eMFT_Output, out savedProps, out formatNumber, out description);

            if (MainRenderer == null)
            {
                return;
            }
            FillKeying();
        }

        /// <summary>
        /// Refreshes savedProps from the current output but keeps the earlier fccType. Setting
        /// index 0 then raises SelectionChanged, so SetKeying restores that fccType and reapplies
        /// the devices.
        /// </summary>
        public void DisableKeying()
        {
            string description;
            int formatNumber;
            if (KeyingBox.SelectedIndex > 0)
            {
                eMFCC savedFcc = savedProps.fccType;
                MainPlaylist.FormatVideoGet(eMFormatType.eMFT_Output, out savedProps, out formatNumber, out description);     
                savedProps.fccType = savedFcc;
                    KeyingBox.SelectedIndex = 0;
            }
        }

        private void FillKeying()
        {
            // Detached so that clearing and refilling the list does not call SetKeying; it is
            // attached again before index 0 is set, so the first selection runs SetKeying once.
            KeyingBox.SelectionChanged -= SetKeying;
            KeyingBox.Items.Clear();
            int devicesCount;
            MainRenderer.DeviceGetCount(0, "renderer::keying", out devicesCount);
            for (int i = 0; i < devicesCount; i++)
            {
                string keyingName, keyngDesc;
                MainRenderer.DeviceGetByIndex(0,"renderer::keying",i,out keyingName,out keyngDesc);
                KeyingBox.Items.Add(keyingName);
            }
            if (devicesCount > 0)
            {
                KeyingBox.SelectionChanged += SetKeying;
                this.KeyingBox.IsEnabled = true;
                KeyingBox.SelectedIndex = 0;
            }
            else
            {
                // With no keying devices the handler stays detached and the list is disabled.
                this.KeyingBox.IsEnabled = false;
            }
        }

        private void SetKeying(object sender, SelectionChangedEventArgs e)
        {
            // Detached before the line lists are cleared so that no stale selection reaches the
            // renderer.
            LineOutBox.SelectionChanged -= SetLineOut;
            LineInBox.SelectionChanged -= SetLineIn;
            LineInBox.Items.Clear();
            LineOutBox.Items.Clear();

            //Disable keying
            if (KeyingBox.SelectedIndex == 0)
            {
                // Index 0 means keying off: the current output format is kept but gets the saved
                // fccType back.
                M_VID_PROPS nonkeyprops;
                MainPlaylist.FormatVideoGet(eMFormatType.eMFT_Output, out nonkeyprops, out _, out _);
                nonkeyprops.fccType = savedProps.fccType;
                MainPlaylist.FormatVideoSet(eMFormatType.eMFT_Output, ref nonkeyprops);
            }

            //Enablee keying
            if (KeyingBox.SelectedIndex > 0)
            {
                M_VID_PROPS keypr;
                MainPlaylist.FormatVideoGet(eMFormatType.eMFT_Output, out keypr, out _, out _);
                // While keying is on, the output uses ARGB32, which carries an alpha channel.
                keypr.fccType = eMFCC.eMFCC_ARGB32;
                MainPlaylist.FormatVideoSet(eMFormatType.eMFT_Output, ref keypr);
            }

            // Runs after the format change for every entry, including entry 0.
            MainRenderer.DeviceSet("renderer::keying", KeyingBox.SelectedItem.ToString(), null);

            int devicesCount;
            MainRenderer.DeviceGetCount(0, "renderer::line-in", out devicesCount);
            for (int i = 0; i < devicesCount; i++)
            {
                string outname, outdesc;

                MainRenderer.DeviceGetByIndex(0, "renderer::line-in", i, out outname, out outdesc);
                LineInBox.Items.Add(outname);
            }
            if (devicesCount > 0)
            {
                // Attached before selecting the first entry so that the first line-in device is
                // applied right away.
                LineInBox.SelectionChanged += SetLineIn;
                this.LineInBox.SelectedIndex = 0;
            }

            
            // devicesCount is reused for the line-out query.
            MainRenderer.DeviceGetCount(0, "renderer::line-out", out devicesCount);
            for (int i = 0; i < devicesCount; i++)
            {

                string outname, outdesc;

                MainRenderer.DeviceGetByIndex(0, "renderer::line-out", i, out outname, out outdesc);
                LineOutBox.Items.Add(outname);
            }
            if (devicesCount > 0)
            {
                // As with line-in, this applies the first line-out device right away.
                LineOutBox.SelectionChanged += SetLineOut;
                this.LineOutBox.SelectedIndex = 0;

            }          
        }

        private void SetLineIn(object sender, SelectionChangedEventArgs e)
        {

            // A failing DeviceSet is shown as a message and not passed on.
            try
            {
                MainRenderer.DeviceSet("renderer::line-in", LineInBox.SelectedItem.ToString(), "");
            }
            catch (Exception)
            {
                CustomMessage.Display(Properties.Resources.DeviceSetError, Window.GetWindow(this));
            }
        }

        private void SetLineOut(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MainRenderer.DeviceSet("renderer::line-out", LineOutBox.SelectedItem.ToString(), "");
            }
            catch (Exception)
            {
                CustomMessage.Display(Properties.Resources.DeviceSetError, Window.GetWindow(this));
            }
        }

    }
}
