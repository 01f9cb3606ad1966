namespace BrinoVio.Logic
{
    /// <summary>
    /// An attribute row of the attribute editor (MainViewModel.Items); the rows' templates bind to the row classes' own members.
    /// </summary>
    public interface IBaseItem
    {
    }
}
