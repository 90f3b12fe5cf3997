namespace PelreLin.EvlaRia.Utility.Interface
{
    /// <summary>
    /// Outcome of an installer or plug-in step; Message tells the user why it failed.
    /// </summary>
    public interface IResult
    {
        bool Success { get; set; }

        string Message { get; set; }
    }
}
