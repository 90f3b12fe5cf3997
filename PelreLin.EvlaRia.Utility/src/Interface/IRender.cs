namespace PelreLin.EvlaRia.Utility.Interface
{
    /// <summary>
    /// A view model that can re-read its data when its view is shown again.
    /// </summary>
    public interface IRender
    {
        void Refresh();
    }
}
