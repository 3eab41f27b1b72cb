/*
 * Supplies the format strings for stopping a project and cleaning an IEC 61499 runtime. Each one
 * is read from the application configuration and falls back to its DefaultSettingValue when none
 * is configured. Every property is application scoped, so it is read-only at run time, and its
 * placeholders fix how many arguments a caller must format in.
 */
using System.Configuration;

namespace BrivoVia.RuntimeComm.Messages.ForteMessages
{
    /// <summary>
    /// Settings class of the output and status-bar texts of a stop and of an IEC 61499 clean.
    /// </summary>
    internal sealed class ForteCleanMessages : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, wrapped by Synchronized so that access from several threads goes
        /// through a synchronized wrapper instead of the bare settings object.
        /// </summary>
        public static ForteCleanMessages Default { get; } = (ForteCleanMessages)Synchronized(new ForteCleanMessages());

        /// <summary>
        /// Each key is the property's own name through nameof, so renaming a property also renames
        /// the setting it looks up in the configuration.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Stopping project {0} on run environment {1}.")]
        public string clean_level1_info => (string)this[nameof(clean_level1_info)];

        [ApplicationScopedSetting, DefaultSettingValue("Sending {0} failed: {1}")]
        public string clean_send_fail => (string)this[nameof(clean_send_fail)];

        [ApplicationScopedSetting, DefaultSettingValue("Sent {0} to {1}")]
        public string clean_send_success => (string)this[nameof(clean_send_success)];

        [ApplicationScopedSetting, DefaultSettingValue("Received {0}")]
        public string clean_read => (string)this[nameof(clean_read)];

        [ApplicationScopedSetting, DefaultSettingValue("The runtime did not accept {0}")]
        public string clean_parsed_read_fail => (string)this[nameof(clean_parsed_read_fail)];

        [ApplicationScopedSetting, DefaultSettingValue("The runtime accepted {0}")]
        public string clean_parsed_read_success => (string)this[nameof(clean_parsed_read_success)];

        /// <summary>
        /// Takes four arguments in order: the values A, B, C and "timeout" format to "A B C failed:
        /// timeout". download_mode_success below takes only the first three.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("{0} {1} {2} failed: {3}")]
        public string download_mode_fail => (string)this[nameof(download_mode_fail)];

        [ApplicationScopedSetting, DefaultSettingValue("{0} {1} {2}")]
        public string download_mode_success => (string)this[nameof(download_mode_success)];

        [ApplicationScopedSetting, DefaultSettingValue("Stop aborted: {0}")]
        public string stop_abort_message => (string)this[nameof(stop_abort_message)];

        [ApplicationScopedSetting, DefaultSettingValue("Stop aborted.")]
        public string stop_aborted => (string)this[nameof(stop_aborted)];

        [ApplicationScopedSetting, DefaultSettingValue("Stop complete.")]
        public string stop_complete => (string)this[nameof(stop_complete)];

        [ApplicationScopedSetting, DefaultSettingValue("Stop completed with errors.")]
        public string stop_error_complete => (string)this[nameof(stop_error_complete)];

        [ApplicationScopedSetting, DefaultSettingValue("No running application to stop.")]
        public string stop_no_running_app => (string)this[nameof(stop_no_running_app)];

        [ApplicationScopedSetting, DefaultSettingValue("Stopping {0} is not supported on this runtime.")]
        public string stop_not_supported => (string)this[nameof(stop_not_supported)];

        [ApplicationScopedSetting, DefaultSettingValue("Stop cancelled.")]
        public string stop_terminated => (string)this[nameof(stop_terminated)];
    }
}
