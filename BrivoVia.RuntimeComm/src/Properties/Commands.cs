/*
 * Supplies format strings through one shared Default instance. Each property looks up its setting
 * by its own name and falls back on the attribute's default text. Callers fill the placeholders
 * with string.Format: the request id first, then the block's name and type or a connection's two
 * ends.
 */
using System.Configuration;

namespace BrivoVia.RuntimeComm.Properties
{
    /// <summary>
    /// Settings class of the IEC 61499 management requests sent to a FORTE/FBRT runtime, written
    /// after the IEC 61499-1 management XML; {0} is the request id. The Error_ texts are the
    /// replies the socket provider returns in place of a runtime answer.
    /// </summary>
    internal sealed class Commands : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks the settings object as synchronized, so reads of its values are
        /// locked against concurrent access.
        /// </summary>
        public static Commands Default { get; } = (Commands)Synchronized(new Commands());

        [ApplicationScopedSetting, DefaultSettingValue("<Request ID=\"{0}\" Action=\"CREATE\"><FB Name=\"{1}\" Type=\"{2}\" /></Request>")]
        public string Command_CreateFBInstance => (string)this[nameof(Command_CreateFBInstance)];

        [ApplicationScopedSetting, DefaultSettingValue("<Request ID=\"{0}\" Action=\"CREATE\"><Connection Source=\"{1}\" Destination=\"{2}\" /></Request>")]
        public string Command_CreateConnection => (string)this[nameof(Command_CreateConnection)];

        [ApplicationScopedSetting, DefaultSettingValue("<Request ID=\"{0}\" Action=\"WRITE\"><Connection Source=\"{1}\" Destination=\"{2}\" /></Request>")]
        public string Command_WriteParameter => (string)this[nameof(Command_WriteParameter)];

        /// <summary>
        /// For example, id 7 gives &lt;Request ID="7" Action="START" /&gt;, so this request uses
        /// only one argument.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("<Request ID=\"{0}\" Action=\"START\" />")]
        public string Command_Start => (string)this[nameof(Command_Start)];

        /// <summary>
        /// The type is fixed as "*", so only the id and the block name are filled in; the DELETE
        /// request below works the same way.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("<Request ID=\"{0}\" Action=\"KILL\"><FB Name=\"{1}\" Type=\"*\" /></Request>")]
        public string Command_KillFB => (string)this[nameof(Command_KillFB)];

        [ApplicationScopedSetting, DefaultSettingValue("<Request ID=\"{0}\" Action=\"DELETE\"><FB Name=\"{1}\" Type=\"*\" /></Request>")]
        public string Command_DeleteFB => (string)this[nameof(Command_DeleteFB)];

        /// <summary>
        /// Takes two arguments, in the same form as the other two error texts.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Connection failed: {0}: {1}")]
        public string Error_ConnectionFailed => (string)this[nameof(Error_ConnectionFailed)];

        [ApplicationScopedSetting, DefaultSettingValue("Request sending failed: {0}: {1}")]
        public string Error_RequestSendingFailed => (string)this[nameof(Error_RequestSendingFailed)];

        [ApplicationScopedSetting, DefaultSettingValue("Response reading failed: {0}: {1}")]
        public string Error_ResponseReadingFailed => (string)this[nameof(Error_ResponseReadingFailed)];
    }
}
