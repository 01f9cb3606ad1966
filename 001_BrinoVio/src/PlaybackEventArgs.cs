using System.Windows;

namespace BrinoVio
{
    /// <summary>
    /// Routed event data raised by PlaybackControl and PlaylistSettings (UpdateDurations, UpdatePreview).
    /// </summary>
    public class PlaybackEventArgs : RoutedEventArgs
    {
        public PlaybackEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}
