using System;
using System.Diagnostics;
using System.IO;
using GarmetroDocAttachServiceProxy.GarmetroDocAttachService;
using Xunit;

namespace GARMETRO.DocAth.Helper.Tests
{
    /// <summary>
    /// Runs the configuration service stand-in at the address of this assembly's App.config, with
    /// a data file written here, for all tests of the "DocAttachService" collection. The share
    /// that the data names, \\tmp\NAME\in with NAME the last part of Root, is Root/in on this
    /// machine (MONO_IOMAP=all).
    /// </summary>
    public class DocAttachServiceFixture : IDisposable
    {
        public readonly string Root = Path.Combine("/tmp", "docattach-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Process service;

        public DocAttachServiceFixture()
        {
            Directory.CreateDirectory(Path.Combine(Root, "in", "sub"));
            Directory.CreateDirectory(Path.Combine(Root, "other"));
            Directory.CreateDirectory(Path.Combine(Root, "src"));
            string share = "\\" + Path.GetFileName(Root) + "\\in";
            string dataFile = Path.Combine(Root, "config.txt");
            File.WriteAllLines(dataFile, new[]
            {
                "AP|http|tmp|" + share + "|/sub|ap|LOCAL\\root|pwd",
                "US|http|tmp|" + share + "||US|LOCAL\\root|pwd",
                "NOOPTION|http|tmp|" + share + "|||LOCAL\\root|pwd",
                "NOSERVER|http||" + share + "||ov|LOCAL\\root|pwd",
                "NOBODY|http|tmp|" + share + "||ov|LOCAL\\nobody|pwd",
                "NOACCOUNT|http|tmp|" + share + "||ov|LOCAL\\no-such-account|pwd",
                "NOUSER|http|tmp|" + share + "||ov||pwd",
                "NODOMAIN|http|tmp|" + share + "||ov|root|pwd"
            });
            string address = new Docattach_latestSrvClient().Endpoint.Address.ToString();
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
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("DocAttachService")]
    public class DocAttachServiceCollection : ICollectionFixture<DocAttachServiceFixture>
    {
    }
}
