using System.Collections.Generic;
using System.IO;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Exceptions;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Services;
using BrivoVia.Infrastructure.Types.Runtime;
using Xunit;

namespace BrivoVia.Tests.Infrastructure
{
    public class InfrastructureTests
    {
        /// <summary>
        /// Deploy, launch, kill and clean each build their own RuntimeDetail for a device's app
        /// (the cleaner with another runtime type); stored logins must be found by all of them.
        /// </summary>
        [Fact]
        public void LoginsStoredForARuntimeAreFoundByADetailBuiltElsewhere()
        {
            var logins = new Dictionary<RuntimeDetail, UserNameAndPasswordInfo>
            {
                [new RuntimeDetail { Ip = "127.0.0.1", Port = 61499, DeviceName = "Dev", RuntimeName = "App", RuntimeType = AppTarget.BrivoVia, Platform = BrivoViaDevicePlatform.raspbian }]
                    = new UserNameAndPasswordInfo { UserName = "pi" }
            };

            var sameRuntime = new RuntimeDetail { Ip = "127.0.0.1", Port = 61499, DeviceName = "Dev", RuntimeName = "App", RuntimeType = AppTarget.UserInterface };
            var otherPort = new RuntimeDetail { Ip = "127.0.0.1", Port = 61502, DeviceName = "Dev", RuntimeName = "App", RuntimeType = AppTarget.BrivoVia };

            Assert.Equal("pi", logins.GetValue(sameRuntime).UserName);
            Assert.Null(logins.GetValue(otherPort));
        }

        /// <summary>
        /// A folder that cannot be created is reported with its path and the system's reason.
        /// </summary>
        [Fact]
        public void AFailedDirectoryCreationNamesThePathAndTheReason()
        {
            var file = Path.GetTempFileName();
            try
            {
                var path = Path.Combine(file, "sub");
                var ex = Assert.Throws<DirectoryCreateException>(() => new FileSystem().CreateDirectory(path));
                Assert.Contains(path, ex.Message);
                Assert.Contains(ex.InnerException.Message, ex.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
