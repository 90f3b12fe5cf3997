/*
 * Models the API's response envelope: Code 1 means success. Data holds the payload, which
 * Deserialize converts back to JSON text and then reads into the requested type.
 */
using PelreLin.EvlaRia.Utility.Interface;
using Newtonsoft.Json;

namespace PelreLin.EvlaRia.Web
{
    public class WebResult: IWebResult
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }

        public bool IsSuccess()
        {
            return Code == (int)WebResultCode.Success;
        }

        public T Deserialize<T>()
        {
            return JsonConvert.DeserializeObject<T>(Data.ToString());
        }
    }

    public enum WebResultCode
    {
        Success = 1,
        Failure = 2
    }
}
