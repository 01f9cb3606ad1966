using System.Windows.Controls;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// The Misc tab of a channel: keying of the playlist's output on its renderer.
    /// </summary>
    public partial class MiscellaneousControl : UserControl
    {
        public MiscellaneousControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both objects go straight to the Keying control; this control keeps no reference of its
        /// own.
        /// </summary>
        public void SetControlledObject(MRendererClass renderer, MPlaylistClass playlist)
        {
            Keying.SetControlledObject(renderer, playlist);
        }
    }
}
