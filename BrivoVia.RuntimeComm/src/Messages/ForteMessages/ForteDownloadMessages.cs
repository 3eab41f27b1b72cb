/*
 * Supplies the format strings for starting a project and downloading an IEC 61499 application.
 * They are read from the application configuration, with each DefaultSettingValue as the fallback.
 * download_mode_fail and download_mode_success here are looked up on this settings class, not on
 * the class that holds the stop texts of the same name.
 */
using System.Configuration;

namespace BrivoVia.RuntimeComm.Messages.ForteMessages
{
    /// <summary>
    /// Settings class of the output texts of a start and of an IEC 61499 download.
    /// </summary>
    internal sealed class ForteDownloadMessages : ApplicationSettingsBase
    {
        public static ForteDownloadMessages Default { get; } = (ForteDownloadMessages)Synchronized(new ForteDownloadMessages());

        [ApplicationScopedSetting, DefaultSettingValue("Starting project {0} on run environment {1}.")]
        public string download_level1_info => (string)this[nameof(download_level1_info)];

        /// <summary>
        /// Three arguments: the item, then the device, then the runtime, as in "Downloading X to
        /// device D, runtime R."
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Downloading {0} to device {1}, runtime {2}.")]
        public string download_level2_info => (string)this[nameof(download_level2_info)];

        [ApplicationScopedSetting, DefaultSettingValue("Downloading {0}...")]
        public string download_downloading_message => (string)this[nameof(download_downloading_message)];

        [ApplicationScopedSetting, DefaultSettingValue("{0} {1} {2} failed: {3}")]
        public string download_mode_fail => (string)this[nameof(download_mode_fail)];

        [ApplicationScopedSetting, DefaultSettingValue("{0} {1} {2}")]
        public string download_mode_success => (string)this[nameof(download_mode_success)];

        [ApplicationScopedSetting, DefaultSettingValue("Sending {0} failed: {1}")]
        public string download_send_fail => (string)this[nameof(download_send_fail)];

        [ApplicationScopedSetting, DefaultSettingValue("Sent {0} to {1}")]
        public string download_send_success => (string)this[nameof(download_send_success)];

        /// <summary>
        /// The placeholders are numbered out of text order. The first argument is the error and the
        /// second the message, so ("timeout", "CREATE") formats to "Reading the reply to CREATE
        /// failed: timeout".
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Reading the reply to {1} failed: {0}")]
        public string download_read_fail => (string)this[nameof(download_read_fail)];

        [ApplicationScopedSetting, DefaultSettingValue("Received {0}")]
        public string download_read_success => (string)this[nameof(download_read_success)];

        [ApplicationScopedSetting, DefaultSettingValue("The runtime did not accept {0}")]
        public string download_parsed_read_fail => (string)this[nameof(download_parsed_read_fail)];

        [ApplicationScopedSetting, DefaultSettingValue("The runtime accepted {0}")]
        public string download_parsed_read_success => (string)this[nameof(download_parsed_read_success)];
    }
}
