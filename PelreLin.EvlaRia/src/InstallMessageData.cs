/*
 * XML envelope pairing a message type with its data; XmlInclude lets Data deserialize as
 * InstallProgressMessage.
 */
using System;

namespace PelreLin.EvlaRia
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(InstallProgressMessage))]
    public class InstallMessageData
    {
        public InstallMessageType Type { get; set; }

        public InstallMessage Data { get; set; }
    }
}
