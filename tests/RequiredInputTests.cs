/*
 * Checks that UploadDocument rejects each of six required inputs when it is blank, with a message
 * naming that input. The class is outside the DocAttachService collection, so no configuration
 * service is started for it.
 */
using System;
using GARMETRO.DocAth.Helper;
using Xunit;

namespace GARMETRO.DocAth.Helper.Tests
{
    public class RequiredInputTests
    {
        // Each case leaves one required input blank; the check throws before any service call.
        [Theory]
        [InlineData("User", "User name is not specified")]
        [InlineData("ComponentId", "Component Name is not specified")]
        [InlineData("Ouid", "OU Id is not specified")]
        [InlineData("Protocol", "Protocol is not specified")]
        [InlineData("FileName", "File Name is not specified")]
        [InlineData("SourcePath", "Source Path is not specified")]
        public void UploadDocument_MissingInput_Throws(string blank, string message)
        {
            // All six inputs start valid, so the one blanked below is the only cause of the
            // exception.
            GarmetroDocAthHelper helper = new GarmetroDocAthHelper
            {
                User = "user",
                ComponentId = "DOCATTACH",
                Ouid = "1",
                Protocol = "file",
                FileName = "a.txt",
                SourcePath = "/tmp"
            };
            // Reflection sets the property named by the case, e.g. "Ouid", to "". A name that is
            // not a helper property makes GetProperty return null and fails here.
            typeof(GarmetroDocAthHelper).GetProperty(blank).SetValue(helper, "");

            // Assert.Throws requires exactly System.Exception, not a subclass.
            Exception ex = Assert.Throws<Exception>(() => helper.UploadDocument());
            Assert.Equal(message, ex.Message);
        }
    }
}
