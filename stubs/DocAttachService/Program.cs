// Stand-in for the DocAttach configuration web service, which cannot be had on this machine.
// It hosts the Docattach_latestSrv contract of the library on basicHttpBinding and answers
// GetInt_docath_get_configservice from a data file (config.txt beside it, or the second argument).
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using GarmetroDocAttachServiceProxy.GarmetroDocAttachService;

namespace DocAttachService
{
    // Mono's dispatcher sends every exception, a FaultException too, as an internal-error fault
    // with no text unless exception details are included; with them the fault carries the message.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class ConfigService : Docattach_latestSrv
    {
        private readonly Dictionary<string, Int_docath_get_configservice__hseg_Out> entries = new Dictionary<string, Int_docath_get_configservice__hseg_Out>();

        /// <summary>
        /// Each line: component|server type|server name|destination path|subfolder|overwrite
        /// option|account|password. Blank fields are empty strings; '#' starts a comment line.
        /// </summary>
        public ConfigService(string dataFile)
        {
            foreach (string line in File.ReadAllLines(dataFile))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split(new[] { '|' }, 8);
                entries[f[0] + "|" + f[1]] = new Int_docath_get_configservice__hseg_Out
                {
                    Servername = f[2],
                    Def_dest_pat = f[3],
                    Subfolder = f[4],
                    Actioniffileexist = f[5],
                    Upload_username = f[6],
                    Upload_pwd = f[7]
                };
            }
        }

        public GetInt_docath_get_configserviceResponse GetInt_docath_get_configservice(GetInt_docath_get_configserviceRequest request)
        {
            Int_docath_get_configservice__hseg_In input = request.Int_docath_get_configservice__hseg_In;
            Int_docath_get_configservice__hseg_Out output;
            if (!entries.TryGetValue(input.Ctxt_docath_component + "|" + input.Servertype, out output))
                throw new FaultException("No configuration for component '" + input.Ctxt_docath_component + "' and server type '" + input.Servertype + "'.");
            return new GetInt_docath_get_configserviceResponse { Int_docath_get_configservice__hseg_Out = output };
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://localhost:8085/Docattach_latestSrv";
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.txt");
            using (ServiceHost host = new ServiceHost(new ConfigService(dataFile), new Uri(address)))
            {
                host.AddServiceEndpoint(typeof(Docattach_latestSrv), new BasicHttpBinding(), "");
                host.Open();
                Console.WriteLine("DocAttach configuration stand-in listening at " + address + ", data from " + dataFile + "; press Enter to stop.");
                // With no console input (started in the background), it runs until the process is ended.
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
