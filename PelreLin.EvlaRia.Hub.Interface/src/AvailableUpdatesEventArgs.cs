/*
 * Carries a count of available updates, as an event argument set by its constructor and read-only
 * to outside code.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public class AvailableUpdatesEventArgs : EventArgs
    {
        public AvailableUpdatesEventArgs(int availableUpdatesCount)
        {
            AvailableUpdatesCount = availableUpdatesCount;
        }

        public int AvailableUpdatesCount { get; private set; }
    }
}
