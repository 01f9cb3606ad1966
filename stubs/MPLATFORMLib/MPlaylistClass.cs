// Stand-in for MPLATFORMLib.MPlaylistClass, the playlist object of the Medialooks MPlatform SDK:
// its items, current item, play/pause/stop and the OnEvent events "switch" "to" and "stop" (channel: its name, "MPlaylist1" and so on).
namespace MPLATFORMLib
{
    public class MPlaylistClass : MPlaylistBase, IMSource
    {
        public override void FilePlayStop(double dblTime)
        {
            base.FilePlayStop(dblTime);
            RaiseEvent("stop", string.Empty, null);
        }
    }
}
