namespace BrivoVia.Infrastructure.Types.Runtime
{
    /// <summary>
    /// Every combination of three flags: developer licence, key valid and expired. Inserting a
    /// member shifts the numbers of all later members.
    /// </summary>
    public enum ResponseForLicense
    {
        /// <summary>
        /// Status to inform Developer License is invalid, license key is invalid, license is not expired
        /// </summary>
        DevInvLiceKeyInvLiceNotExpired,

        /// <summary>
        /// Status to inform Developer License is invalid, license key is invalid, license is expired
        /// </summary>
        DevInvLiceKeyInvLiceExpired,

        /// <summary>
        /// Status to inform Developer License is invalid, license key is valid, license is not expired
        /// </summary>
        DevInvLiceKeyValidLiceNotExpired,

        /// <summary>
        /// Status to inform Developer License is invalid, license key is valid, license is expired
        /// </summary>
        DevInvLiceKeyValidLiceExpired,

        /// <summary>
        /// Status to inform Developer License is valid, license key is invalid, license is not expired
        /// </summary>
        DevValidLiceKeyInvLiceNotExpired,

        /// <summary>
        /// Status to inform Developer License is valid, license key is invalid, license is expired
        /// </summary>
        DevValidLiceKeyInvLiceExpired,

        /// <summary>
        /// Status to inform Developer License is valid, license key is valid, license is not expired
        /// </summary>
        DevValidLiceKeyValidLiceNotExpired,

        /// <summary>
        /// Status to inform Developer License is valid, license key is valid, license is expired
        /// </summary>
        DevValidLiceKeyValidLiceExpired
    }
}
