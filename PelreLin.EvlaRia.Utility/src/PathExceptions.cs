using System;
using System.IO;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// The path is relative; a fully qualified path is required.
    /// </summary>
    public class NotSupportRelativePathException : ArgumentException
    {
        public NotSupportRelativePathException(string path)
            : base($"The path '{path}' is not of a legal form.")
        {
        }
    }

    /// <summary>
    /// A part of the path is a reserved device name such as CON, NUL or COM1.
    /// </summary>
    public class PathIncludeReservedNameException : ArgumentException
    {
        public PathIncludeReservedNameException(string name, string path)
            : base($"The path fragment '{name}' represents a device on path '{path}'.")
        {
        }
    }

    /// <summary>
    /// The drive of the path does not exist; InnerException carries the path.
    /// </summary>
    public class PathWithInvalidDriveException : IOException
    {
        public PathWithInvalidDriveException(string path)
            : base($"The drive of '{path}' does not exist.", new DriveNotFoundException(path))
        {
        }
    }

    /// <summary>
    /// The user may not write to the path.
    /// </summary>
    public class PathUnauthorizedException : UnauthorizedAccessException
    {
        public PathUnauthorizedException(string message)
            : base(message)
        {
        }
    }
}
