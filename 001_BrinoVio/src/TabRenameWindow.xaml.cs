/*
 * A modal rename dialog. The caller puts the current name in RenameResult and the offsets from the
 * owner in leftPos and topPos, then reads RenameResult after the window closes. OK, or Enter in
 * the text box, validates the trimmed name and only then stores it and closes; a rejected name
 * shows a message and keeps the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using BrinoVio.Properties;

namespace BrinoVio
{
    public partial class TabRenameWindow
    {
        public string RenameResult;
        public double leftPos;
        public double topPos;

        public TabRenameWindow()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // The checks run in order: blank after trimming, longer than 256 characters counted
            // before trimming, and equal to the reserved PlaylistOnlyMode resource string.
            if (string.IsNullOrEmpty(TemplateNameBox.Text.Trim()))
            {
                CustomMessage.Display(Properties.Resources.EmptyName, GetWindow(this));
                return;
            }

            if (TemplateNameBox.Text.Length > 256)
            {
                CustomMessage.Display(Properties.Resources.TooLongName, GetWindow(this));
                return;
            }

            if (TemplateNameBox.Text.Trim() == Properties.Resources.PlaylistOnlyMode)
            {
                CustomMessage.Display(Properties.Resources.ReservedName, GetWindow(this));
                return;
            }

            RenameResult = TemplateNameBox.Text.Trim();
            Close();
        }

        private void TabRenameWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Left = Owner.Left + leftPos;
            Top = Owner.Top + topPos;

            // Pulls the window back when it would lie wholly off the left or top of the virtual
            // screen, or past its right edge or the bottom at VirtualScreenHeight.
            if (Left <= SystemParameters.VirtualScreenLeft - Width)
            {
                Left = 0;
            }

            if (Top <= SystemParameters.VirtualScreenTop - Height)
            {
                Top = 0;
            }

            if (Left + Width >= SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
            {
                Left = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - Width;
            }

            if (Top + Height >= SystemParameters.VirtualScreenHeight)
            {
                Top = SystemParameters.VirtualScreenHeight - Height;
            }

            // RenameResult doubles as input here, so the box opens with the current name fully
            // selected for overwriting.
            TemplateNameBox.Text = RenameResult;
            TemplateNameBox.SelectAll();
            TemplateNameBox.Focus();
        }

        private void TemplateNameBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // OkClick does not use its arguments, so null is passed.
                OkClick(null, null);
            }
        }
    }
}
