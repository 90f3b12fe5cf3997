/*
 * Carries the moment all product updates were recorded, as an event argument set by its
 * constructor and read-only to outside code.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public class AllProductUpdatesEventArgs : EventArgs
    {
        public AllProductUpdatesEventArgs(DateTime dateTime)
        {
            AllProductUpdatesDateTime = dateTime;
        }

        public DateTime AllProductUpdatesDateTime { get; private set; }
    }
}
