/*
 * Builds in-memory run environments for tests, one for each TestCase value. Most variants start
 * from the baseline GetFakeRunEnv1 and then change it: they add a block or an app, move an app to
 * a second device, retarget an app or null its blocks. Every call constructs new objects, so a
 * test can change its result without affecting later calls. Only variants 1, 2 and 10 set Name to
 * their own case. Variants 3, 4, 5, 6 and 9 keep the baseline's name, and 7 and 8 keep whatever
 * RunEnvironment assigns by default.
 */
using System;
using System.Collections.ObjectModel;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.Infrastructure.Tests
{
    public class FakeRunEnvProvider
    {
        public RunEnvironment GetFakeRunEnv(TestCase testCase)
        {
            // An unlisted enum value throws ArgumentOutOfRangeException, so each new TestCase
            // member needs its own case here.
            switch (testCase)
            {
                case TestCase.OneAppBlockOneMelrevioAppOneDevice:
                    return GetFakeRunEnv1();
                case TestCase.TwoAppBlocksOneMelrevioAppOneDevice:
                    return GetFakeRunEnv2();
                case TestCase.OneAppBlockEachOneMelrevioOneFbrtAppsOneDevice:
                    return GetFakeRunEnv3();
                case TestCase.TwoAppBlocksTwoMelrevioAppsOneDevice:
                    return GetFakeRunEnv4();
                case TestCase.TwoMelrevioBlocksTwoMelrevioAppsTwoDevices:
                    return GetFakeRunEnv5();
                case TestCase.OneBlockEachOneFbrtOneMelrevioAppsTwoDevices:
                    return GetFakeRunEnv6();
                case TestCase.NoBlockNoAppNoDevice:
                    return GetFakeRunEnv7();
                case TestCase.NoBlockNoAppOneDevice:
                    return GetFakeRunEnv8();
                case TestCase.NoBlockOneFbrtAppOneDevice:
                    return GetFakeRunEnv9();
                case TestCase.NoBlockOneMelrevioAppOneDevice:
                    return GetFakeRunEnv10();
                default:
                    throw new ArgumentOutOfRangeException(nameof(testCase), testCase, null);
            }
        }

        /// <summary>
        /// Baseline: one win32 device on localhost with one BrivoVia-target app on port 61499 that
        /// holds one block.
        /// </summary>
        private RunEnvironment GetFakeRunEnv1()
        {
            var block = new Block { TypeName = "TestBlock1" };
            var app = new App
            {
                Blocks = new ObservableCollection<Block> { block },
                Target = AppTarget.BrivoVia.ToString(),
                Name = "TestApp1",
                ManagementPort = "61499",
            };

            var device = new BrivoViaDevice
            {
                Apps = new ObservableCollection<App> { app },
                Name = "TestDevice1",
                IP = "localhost",
                Platform = BrivoViaDevicePlatform.win32.ToString()
            };

            var runEnv = new RunEnvironment
            {
                BrivoViaDevice = new ObservableCollection<BrivoViaDevice> { device },
                Name = TestCase.OneAppBlockOneMelrevioAppOneDevice.ToString()
            };
            return runEnv;
        }

        /// <summary>
        /// Appends TestBlock2 to the baseline app, which leaves one device with one app that holds
        /// two blocks.
        /// </summary>
        private RunEnvironment GetFakeRunEnv2()
        {
            var addBlock = new Block { TypeName = "TestBlock2" };

            var runEnv = GetFakeRunEnv1();
            runEnv.Name = TestCase.TwoAppBlocksOneMelrevioAppOneDevice.ToString();
            runEnv.BrivoViaDevice[0].Apps[0].Blocks.Add(addBlock);

            return runEnv;
        }

        /// <summary>
        /// Places a UserInterface-target app on port 61503 beside the baseline BrivoVia app on the
        /// same device. Name is not reset, so it keeps the baseline's case name.
        /// </summary>
        private RunEnvironment GetFakeRunEnv3()
        {
            var block = new Block { TypeName = "TestBlock3" };
            var app = new App
            {
                Blocks = new ObservableCollection<Block> { block },
                Name = "TestApp2",
                ManagementPort = "61503",
                Target = AppTarget.UserInterface.ToString(),
            };

            var runEnv = GetFakeRunEnv1();
            runEnv.BrivoViaDevice[0].Apps.Add(app);

            return runEnv;
        }

        /// <summary>
        /// Adds a second BrivoVia-target app. Its port, 61500, differs from the first app's 61499.
        /// </summary>
        private RunEnvironment GetFakeRunEnv4()
        {
            var block = new Block { TypeName = "TestBlock4" };
            var app = new App
            {
                Blocks = new ObservableCollection<Block> { block },
                Name = "TestApp3",
                ManagementPort = "61500",
                Target = AppTarget.BrivoVia.ToString(),
            };

            var runEnv = GetFakeRunEnv1();
            runEnv.BrivoViaDevice[0].Apps.Add(app);

            return runEnv;
        }

        /// <summary>
        /// Splits the two BrivoVia apps across two devices. The new TestDevice2 is given Apps[1]
        /// before RemoveAt(1) detaches that app from TestDevice1. Removing it first would leave
        /// nothing at index 1 to move.
        /// </summary>
        private RunEnvironment GetFakeRunEnv5()
        {
            var runEnv = GetFakeRunEnv4();

            var device = new BrivoViaDevice
            {
                Apps = new ObservableCollection<App> { runEnv.BrivoViaDevice[0].Apps[1] },
                Name = "TestDevice2",
                IP = "localhost",
                Platform = BrivoViaDevicePlatform.win32.ToString()
            };

            runEnv.BrivoViaDevice[0].Apps.RemoveAt(1);
            runEnv.BrivoViaDevice.Add(device);

            return runEnv;
        }

        /// <summary>
        /// TestDevice2 receives the UserInterface app taken from a separate GetFakeRunEnv3 result.
        /// That App object is therefore not shared with anything in runEnv.
        /// </summary>
        private RunEnvironment GetFakeRunEnv6()
        {
            var runEnv = GetFakeRunEnv4();

            var fakeEnv3 = GetFakeRunEnv3();
            var device = new BrivoViaDevice
            {
                Apps = new ObservableCollection<App> { fakeEnv3.BrivoViaDevice[0].Apps[1] },
                Name = "TestDevice2",
                IP = "localhost",
                Platform = BrivoViaDevicePlatform.win32.ToString()
            };

            // Drops the second BrivoVia app that GetFakeRunEnv4 added, leaving one app on each
            // device.
            runEnv.BrivoViaDevice[0].Apps.RemoveAt(1);
            runEnv.BrivoViaDevice.Add(device);

            return runEnv;
        }

        /// <summary>
        /// Returns a RunEnvironment with only its default property values, because no device
        /// collection is assigned here.
        /// </summary>
        private RunEnvironment GetFakeRunEnv7()
        {
            return new RunEnvironment();
        }

        /// <summary>
        /// Produces one device with no Apps assigned, and replaces the device collection that the
        /// default RunEnvironment holds.
        /// </summary>
        private RunEnvironment GetFakeRunEnv8()
        {
            var device = new BrivoViaDevice
            {
                Name = "TestDevice1",
                IP = "localhost",
                Platform = BrivoViaDevicePlatform.win32.ToString()
            };

            var runEnv = GetFakeRunEnv7();
            runEnv.BrivoViaDevice = new ObservableCollection<BrivoViaDevice> { device };

            return runEnv;
        }

        /// <summary>
        /// Retargets the baseline app to UserInterface and sets Blocks to null rather than emptying
        /// it. Code that reads Blocks will then see null instead of an empty collection.
        /// </summary>
        private RunEnvironment GetFakeRunEnv9()
        {
            var runEnv = GetFakeRunEnv1();
            runEnv.BrivoViaDevice[0].Apps[0].Target = AppTarget.UserInterface.ToString();
            runEnv.BrivoViaDevice[0].Apps[0].Blocks = null;

            return runEnv;
        }

        private RunEnvironment GetFakeRunEnv10()
        {
            var runEnv = GetFakeRunEnv1();
            // Null as in GetFakeRunEnv9, but with the baseline BrivoVia target kept.
            runEnv.BrivoViaDevice[0].Apps[0].Blocks = null;
            runEnv.Name = TestCase.NoBlockOneMelrevioAppOneDevice.ToString();
            
            return runEnv;
        }
    }
}
