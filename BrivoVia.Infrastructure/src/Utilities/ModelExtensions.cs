using System;
using System.Windows;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.Infrastructure.Utilities
{
    /// <summary>
    /// Reads the typed values that device and app files keep as text.
    /// </summary>
    public static class ModelExtensions
    {
        /// <summary>
        /// The app's Target parsed as an AppTarget, ignoring case; an unknown target throws
        /// ArgumentException.
        /// </summary>
        public static AppTarget GetAppTarget(this App app)
        {
            return (AppTarget)Enum.Parse(typeof(AppTarget), app.Target, true);
        }

        /// <summary>
        /// The device's Platform parsed as a BrivoViaDevicePlatform, ignoring case; an unknown
        /// platform throws ArgumentException.
        /// </summary>
        public static BrivoViaDevicePlatform GetPlatformType(this BrivoViaDevice device)
        {
            return (BrivoViaDevicePlatform)Enum.Parse(typeof(BrivoViaDevicePlatform), device.Platform, true);
        }

        /// <summary>
        /// A device is active unless its Active text says False.
        /// </summary>
        public static bool ParseDeviceActive(this BrivoViaDevice device)
        {
            return ParseFlag(device.Active, true);
        }

        /// <summary>
        /// An app is enabled unless its Enabled text says False.
        /// </summary>
        public static bool ParseAppEnabled(this App app)
        {
            return ParseFlag(app.Enabled, true);
        }

        /// <summary>
        /// An app starts with the device only when its BootUpEnabled text says True.
        /// </summary>
        public static bool ParseAppBootupEnabled(this App app)
        {
            return ParseFlag(app.BootUpEnabled, false);
        }

        /// <summary>
        /// An app's runtime window is shown only when its ShowWindow text says True.
        /// </summary>
        public static bool ParseAppShowWindow(this App app)
        {
            return ParseFlag(app.ShowWindow, false);
        }

        /// <summary>
        /// An app writes its runtime log to a file only when its LogToFile text says True.
        /// </summary>
        public static bool ParseLogToFile(this App app)
        {
            return ParseFlag(app.LogToFile, false);
        }

        /// <summary>
        /// The app composer canvas size kept in DesignSize as "width,height" (invariant culture);
        /// missing or unreadable text gives an empty size.
        /// </summary>
        public static Size ParseCanvasSize(this App app)
        {
            try
            {
                return string.IsNullOrEmpty(app.DesignSize) ? new Size() : Size.Parse(app.DesignSize);
            }
            catch (FormatException)
            {
                return new Size();
            }
        }

        private static bool ParseFlag(string text, bool valueWhenUnset)
        {
            return bool.TryParse(text, out var value) ? value : valueWhenUnset;
        }
    }
}
