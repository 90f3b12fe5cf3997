namespace PelreLin.EvlaRia.Utility.Interface
{
    /// <summary>
    /// Envelope of a web service answer: a result code, a message and the payload.
    /// </summary>
    public interface IWebResult
    {
        int Code { get; set; }

        string Message { get; set; }

        object Data { get; set; }

        bool IsSuccess();

        /// <summary>
        /// Reads the payload as T.
        /// </summary>
        T Deserialize<T>();
    }
}
