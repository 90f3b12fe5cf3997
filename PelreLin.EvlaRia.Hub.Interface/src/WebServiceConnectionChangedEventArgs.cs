/*
 * Carries whether the web service is connected, the argument of
 * IHubEnvironment.WebServiceConnectionChanged.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public class WebServiceConnectionChangedEventArgs : EventArgs
    {
        public WebServiceConnectionChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }
}
