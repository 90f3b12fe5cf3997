namespace PelreLin.EvlaRia.Utility.Interface
{
    /// <summary>
    /// Releases the subscriptions and resources an object holds.
    /// </summary>
    public interface ICleanup
    {
        void Clear();
    }
}
