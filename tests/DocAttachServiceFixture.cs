using System;
using System.Diagnostics;
using System.IO;
using GarmetroDocAttachServiceProxy.GarmetroDocAttachService;
using Xunit;

namespace GARMETRO.DocAth.Helper.Tests
{
    /// <summary>
    /// Runs the configuration service stand-in at the address of this assembly's App.config, with
    /// a data file written here, for all tests of the "DocAttachService" collection.
    /// </summary>
    public class DocAttachServiceFixture : IDisposable
    {
        private readonly Process service;

        public DocAttachServiceFixture()
        {
            string address = new Docattach_latestSrvClient().Endpoint.Address.ToString();
            string dataFile = Path.GetTempFileName();
            File.WriteAllLines(dataFile, new[]
            {
                "AP|http|tmp|\\docattach\\in|/sub|ap|LOCAL\\root|pwd",
                "US|http|tmp|\\docattach\\in||US|LOCAL\\root|pwd",
                "NOOPTION|http|tmp|\\docattach\\in|||LOCAL\\root|pwd"
            });
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DocAttachService.exe");
            service = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + address + " \"" + dataFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // The stand-in writes its first line once it listens.
            service.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            service.StandardInput.WriteLine();
            service.WaitForExit();
        }
    }

    [CollectionDefinition("DocAttachService")]
    public class DocAttachServiceCollection : ICollectionFixture<DocAttachServiceFixture>
    {
    }
}
