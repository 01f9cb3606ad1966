// Stand-in for MPLATFORMLib.MPlaylistClass, the playlist object of the Medialooks MPlatform SDK:
// its items, current item, play/pause/stop and the OnEvent events "switch" "to" and "stop" (channel "MPlaylist").
namespace MPLATFORMLib
{
    public class MPlaylistClass : MPlaylistBase, IMSource
    {
        public override void FilePlayStop(double dblTime)
        {
            base.FilePlayStop(dblTime);
            RaiseEvent("MPlaylist", "stop", string.Empty, null);
        }
    }
}
