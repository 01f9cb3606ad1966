namespace BrinoVio.Logic
{
    /// <summary>
    /// An attribute row of the attribute editor (MainViewModel.Items): its attribute name.
    /// </summary>
    public interface IBaseItem
    {
        string Name { get; }
    }
}
