using System;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The state text an executor reports while it runs or when it completes.
    /// </summary>
    public class InstallStateChangeEventArgs : EventArgs
    {
        public InstallStateChangeEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// A progress value, e.g. the percent an executor has reached.
    /// </summary>
    public class ProgressEventArgs<T> : EventArgs
    {
        public ProgressEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
