namespace BrivoVia.Infrastructure.Tests
{
    /// <summary>
    /// Scenarios that cover block, application and device combinations in deployment tests.
    /// </summary>
    public enum TestCase
    {
        /// <summary>
        /// No blocks, no apps and no devices.
        /// </summary>
        NoBlockNoAppNoDevice,

        /// <summary>
        /// No blocks, no apps, one device.
        /// </summary>
        NoBlockNoAppOneDevice,

        /// <summary>
        /// No blocks, one FBRT app, one device.
        /// </summary>
        NoBlockOneFbrtAppOneDevice,

        /// <summary>
        /// No blocks, one MELREVIO app, one device.
        /// </summary>
        NoBlockOneMelrevioAppOneDevice,

        /// <summary>
        /// One MELREVIO app block, one device.
        /// </summary>
        OneAppBlockOneMelrevioAppOneDevice,

        /// <summary>
        /// Two MELREVIO app blocks deployed to different run environments, one device.
        /// </summary>
        TwoAppBlocksOneMelrevioAppOneDevice,

        /// <summary>
        /// One MELREVIO app block, one FBRT app block, one device.
        /// </summary>
        OneAppBlockEachOneMelrevioOneFbrtAppsOneDevice,

        /// <summary>
        /// Two MELREVIO app blocks deployed on different run environments, one device.
        /// </summary>
        TwoAppBlocksTwoMelrevioAppsOneDevice,

        /// <summary>
        /// Two MELREVIO app blocks each deployed to different devices.
        /// </summary>
        TwoMelrevioBlocksTwoMelrevioAppsTwoDevices,

        /// <summary>
        /// One Fbrt and one Melrevio block deployed respectively on two different devices.
        /// </summary>
        OneBlockEachOneFbrtOneMelrevioAppsTwoDevices,
    }
}
