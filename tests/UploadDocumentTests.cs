/*
 * Runs UploadDocument end to end against the collection's configuration service and the fixture's
 * directories under Root, where the share named by the service rows maps to Root/in. A private
 * factory writes a source file holding "new" under Root/src and builds a helper for one component.
 * Each test then adjusts protocol, option or destination and checks the return value, the
 * exception message, or the files under Root/in and Root/other. The AP row supplies subfolder
 * /sub, NOSERVER lacks a server name, and NODOMAIN, NOACCOUNT, NOUSER and NOBODY vary the upload
 * account.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;
using GARMETRO.DocAth.Helper;
using Xunit;

namespace GARMETRO.DocAth.Helper.Tests
{
    [Collection("DocAttachService")]
    public class UploadDocumentTests
    {
        /// <summary>
        /// The fixture is shared across the collection, so each test uses its own file names.
        /// </summary>
        private readonly DocAttachServiceFixture service;

        public UploadDocumentTests(DocAttachServiceFixture service)
        {
            this.service = service;
        }

        // A helper set up as a caller sets it, for a source file that holds "new".
        private GarmetroDocAthHelper Helper(string component, string fileName)
        {
            // Any earlier source file of the same name is overwritten, so each helper built for
            // exists.txt copies "new".
            File.WriteAllText(Path.Combine(service.Root, "src", fileName), "new");
            return new GarmetroDocAthHelper
            {
                User = "user",
                Ouid = "1",
                ComponentId = component,
                Protocol = "file",
                SourcePath = Path.Combine(service.Root, "src"),
                FileName = fileName
            };
        }

        [Fact]
        public void UploadDocument_CopiesIntoServerPathSubfolder()
        {
            // AP's row gives subfolder /sub, so the copy lands in Root/in/sub rather than Root/in.
            GarmetroDocAthHelper helper = Helper("AP", "report.txt");

            Assert.True(helper.UploadDocument());
            Assert.Equal("new", File.ReadAllText(Path.Combine(service.Root, "in", "sub", "report.txt")));
        }

        [Fact]
        public void UploadDocument_ExistingTarget_FollowsOverwriteOption()
        {
            string target = Path.Combine(service.Root, "in", "exists.txt");
            // An existing target holding "old" lets the effect of each option be told apart.
            File.WriteAllText(target, "old");

            GarmetroDocAthHelper refuse = Helper("US", "exists.txt");
            refuse.ActionIfFileExists = "re";
            // With re the upload is refused and the target keeps "old".
            Exception ex = Assert.Throws<Exception>(() => refuse.UploadDocument());
            Assert.Equal("File is already exists in the Destination folder.", ex.Message);
            Assert.Equal("old", File.ReadAllText(target));

            GarmetroDocAthHelper append = Helper("US", "exists.txt");
            append.ActionIfFileExists = "ap";
            Assert.True(append.UploadDocument());
            Assert.Equal("old", File.ReadAllText(target));
            // With ap the old file stays, and exactly one new file is expected, named exists_
            // followed by 17 digits and then .txt.
            string[] stamped = Directory.GetFiles(Path.Combine(service.Root, "in"), "exists_*.txt");
            Assert.Matches(new Regex(@"/exists_\d{17}\.txt$"), Assert.Single(stamped));
            Assert.Equal("new", File.ReadAllText(stamped[0]));

            GarmetroDocAthHelper overwrite = Helper("US", "exists.txt");
            overwrite.ActionIfFileExists = "ov";
            // The ov case runs last because it overwrites the target that the re and ap checks
            // expect to still read "old".
            Assert.True(overwrite.UploadDocument());
            Assert.Equal("new", File.ReadAllText(target));
        }

        [Fact]
        public void UploadDocument_AccountWithoutDomain_LogsOn()
        {
            // NODOMAIN's account is "root", with no backslash-separated domain part, and the
            // upload is still expected to succeed.
            GarmetroDocAthHelper helper = Helper("NODOMAIN", "nodomain.txt");

            Assert.True(helper.UploadDocument());
            Assert.Equal("new", File.ReadAllText(Path.Combine(service.Root, "in", "nodomain.txt")));
        }

        [Fact]
        public void UploadDocument_CallerDestination_UsedAsIs()
        {
            GarmetroDocAthHelper helper = Helper("AP", "mine.txt");
            // A caller-set destination is used in place of the service's path and subfolder, so
            // the file goes to Root/other, not Root/in/sub.
            helper.Actual_Dest_path = "\\\\tmp\\" + Path.GetFileName(service.Root) + "\\other";

            Assert.True(helper.UploadDocument());
            Assert.True(File.Exists(Path.Combine(service.Root, "other", "mine.txt")));
        }

        // Each case fails before anything reaches the destination.
        [Theory]
        [InlineData("NOSERVER", "file", null, true, "Server Name is not specified")]
        [InlineData("US", "ftp", "ov", true, "FTP sharing will be implemented later.")]
        [InlineData("US", "file", "xx", true, "Please specify the proper value of OverwriteOptions. It Should be ov/ap/re.")]
        [InlineData("US", "file", "ov", false, "Source File does not exist!")]
        [InlineData("NOACCOUNT", "file", null, true, "User has no rights to perform the operation.")]
        [InlineData("NOUSER", "file", null, true, "User has no rights to perform the operation.")]
        public void UploadDocument_Refused_Throws(string component, string protocol, string option, bool sourceExists, string message)
        {
            // A fresh GUID name per case keeps the final File.Exists check from seeing a file left
            // by another case.
            string fileName = Guid.NewGuid().ToString("N") + ".txt";
            GarmetroDocAthHelper helper = Helper(component, fileName);
            // "ftp" throws, whereas "http" returns false, as the next test shows.
            helper.Protocol = protocol;
            // A null option leaves the choice to the row, so NOSERVER, NOACCOUNT and NOUSER get
            // "ov".
            helper.ActionIfFileExists = option;
            if (!sourceExists)
                File.Delete(Path.Combine(service.Root, "src", fileName));

            Exception ex = Assert.Throws<Exception>(() => helper.UploadDocument());
            Assert.Equal(message, ex.Message);
            Assert.False(File.Exists(Path.Combine(service.Root, "in", fileName)));
        }

        [Fact]
        public void UploadDocument_UnknownProtocol_ReturnsFalse()
        {
            GarmetroDocAthHelper helper = Helper("US", "unknown.txt");
            helper.Protocol = "http";
            helper.ActionIfFileExists = "ov";

            // For protocol "http" the result is false rather than an exception, and nothing is
            // copied.
            Assert.False(helper.UploadDocument());
            Assert.False(File.Exists(Path.Combine(service.Root, "in", "unknown.txt")));
        }

        [Fact]
        public void UploadDocument_AccountWithoutWriteRights_FailsAndRevertsIdentity()
        {
            // The current identity's name is taken before the upload, so the test can check
            // afterwards that it was restored although the copy failed.
            string self = WindowsIdentity.GetCurrent().Name;
            GarmetroDocAthHelper helper = Helper("NOBODY", "nobody.txt");

            // NOBODY's account LOCAL\nobody cannot write to Root/in. The failure arrives as
            // UnauthorizedAccessException, unlike NOACCOUNT's "no rights" Exception.
            Assert.Throws<UnauthorizedAccessException>(() => helper.UploadDocument());
            Assert.Equal(self, WindowsIdentity.GetCurrent().Name);
            Assert.False(File.Exists(Path.Combine(service.Root, "in", "nobody.txt")));
        }
    }
}
