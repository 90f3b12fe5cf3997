namespace PelreLin.EvlaRia.Utility.Interface
{
    /// <summary>
    /// Envelope of a web service answer (Web's WebResult: a result code, a message and the payload).
    /// </summary>
    public interface IWebResult
    {
    }
}
