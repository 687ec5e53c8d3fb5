/*
 * Command-line front end that copies one file through GarmetroDocAthHelper. It takes six required
 * positional arguments and an optional seventh, fills the helper's properties from them, calls
 * UploadDocument, and prints its result and the helper's Actual_Dest_path.
 */
using System;
using GARMETRO.DocAth.Helper;

namespace UploadDocument
{
    /// <summary>
    /// Uploads one file as a caller of the library does. The service endpoint comes from App.config.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Fewer than six arguments prints usage and exits with 1, and exactly six is accepted.
            if (args.Length < 6)
            {
                Console.WriteLine("usage: UploadDocument.exe User Ouid ComponentId Protocol SourcePath FileName [ActionIfFileExists]");
                return 1;
            }
            GarmetroDocAthHelper helper = new GarmetroDocAthHelper
            {
                User = args[0],
                Ouid = args[1],
                ComponentId = args[2],
                Protocol = args[3],
                SourcePath = args[4],
                FileName = args[5]
            };
            // The option is set only when given, so otherwise the property keeps the helper's own
            // value.
            if (args.Length > 6)
                helper.ActionIfFileExists = args[6];
            try
            {
                Console.WriteLine("UploadDocument: " + helper.UploadDocument());
                Console.WriteLine("Actual_Dest_path: " + helper.Actual_Dest_path);
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception, whether a validation error or a service fault, prints only its
                // message and exits with 1, the same code as a usage error.
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
