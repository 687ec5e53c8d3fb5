/*
 * Tests GetConfig against the configuration service run by the DocAttachService collection
 * fixture, using the rows that fixture writes. They check that service values replace the
 * caller's, that a missing overwrite option throws, and that an unknown component comes back as a
 * fault.
 */
using System;
using System.ServiceModel;
using GARMETRO.DocAth.Helper;
using Xunit;

namespace GARMETRO.DocAth.Helper.Tests
{
    [Collection("DocAttachService")]
    public class GetConfigTests
    {
        // The service's option and subfolder replace the caller's; "US" keeps the caller's option.
        // A blank subfolder comes back as "", which UploadDocument relies on.
        [Theory]
        [InlineData("AP", "ap", "/sub")]
        [InlineData("US", "re", "")]
        public void GetConfig_TakesServiceValues(string component, string expectedOption, string expectedSubFolder)
        {
            // The caller's values are set first so each assertion shows whether the service's row
            // or the caller's value won.
            GarmetroDocAthHelper helper = new GarmetroDocAthHelper { ActionIfFileExists = "re", SubFolder = "mine" };

            // The service lookup uses only the component and the server type, so the five trailing
            // arguments are left empty.
            helper.GetConfig(component, "http", "", "", "", "", "");

            Assert.Equal(expectedOption, helper.ActionIfFileExists);
            Assert.Equal(expectedSubFolder, helper.SubFolder);
        }

        [Fact]
        public void GetConfig_NoOptionFromServiceOrCaller_Throws()
        {
            GarmetroDocAthHelper helper = new GarmetroDocAthHelper();

            // The NOOPTION row's option is blank and the helper sets none, so nothing supplies
            // one.
            Exception ex = Assert.Throws<Exception>(() => helper.GetConfig("NOOPTION", "http", "", "", "", "", ""));
            Assert.Equal("Overwrite Option is not specified", ex.Message);
        }

        [Fact]
        public void GetConfig_UnknownComponent_GivesFault()
        {
            GarmetroDocAthHelper helper = new GarmetroDocAthHelper();

            // ThrowsAny also accepts subclasses of FaultException, and the message names the
            // component because the service puts it in the fault text.
            FaultException ex = Assert.ThrowsAny<FaultException>(() => helper.GetConfig("NOSUCH", "http", "", "", "", "", ""));
            Assert.Contains("NOSUCH", ex.Message);
        }
    }
}
