/*
 * Turns the exception held by a path validation result into tooltip text. Known path errors get
 * localized resource messages and any other exception gets its own message, while a null result or
 * null exception gives an empty string.
 */
using PelreLin.EvlaRia.Utility;
using System;
using System.IO;
using System.Security;
using PelreLin.EvlaRia.Hub.Assets;

namespace PelreLin.EvlaRia.Hub
{
    public static class StringTooltip
    {
        public static string StringTooltipValue(ValidateResult result, IFormatProvider culture)
        {
            if (result == null || result.Exception == null)
            {
                return string.Empty;
            }

            // The checks run in this order and the first matching type wins, so an exception whose
            // type derives from more than one listed type gets the earlier message.
            string tooltip;
            if (result.Exception is NotSupportRelativePathException)
            {
                tooltip = Resource.ExceptionMsg_PathIsRelative;
            }
            else if (result.Exception is PathIncludeReservedNameException)
            {
                tooltip = Resource.ExceptionMsg_PathIncludeReservedName;
            }
            else if (result.Exception is ArgumentException)
            {
                tooltip = Resource.ExceptionMsg_PathArgument;
            }
            else if (result.Exception is SecurityException)
            {
                tooltip = Resource.ExceptionMsg_PathWithoutPermissions;
            }
            else if (result.Exception is NotSupportedException)
            {
                tooltip = Resource.ExceptionMsg_PathNotSupported;
            }
            else if (result.Exception is PathTooLongException)
            {
                tooltip = Resource.ExceptionMsg_PathToolLong;
            }
            else if (result.Exception is PathWithInvalidDriveException)
            {
                // When there is an inner exception, its message is formatted into the named-drive
                // template with the given culture, the only place that culture is used.
                tooltip = result.Exception.InnerException == null
                    ? Resource.ExceptionMsg_PathWithInvalidDrive
                    : string.Format(culture, Resource.ExceptionMsg_PathWithInvalidDriveName, result.Exception.InnerException.Message);
            }
            else
            {
                tooltip = result.Exception.Message;
            }
            
            return tooltip;
        }
    }
}
