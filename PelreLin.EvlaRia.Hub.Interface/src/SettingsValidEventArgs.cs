/*
 * Event argument carrying whether the settings are valid, set by its constructor and read-only to
 * outside code.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public class SettingsValidEventArgs : EventArgs
    {
        public SettingsValidEventArgs(bool isValid)
        {
            IsSettingsValid = isValid;
        }

        public bool IsSettingsValid { get; private set; }
    }
}
