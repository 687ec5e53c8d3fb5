/*
 * Declares the WCF client-side contract for the DocAttach configuration service. The interface and
 * its ClientBase client carry one request/response operation. A request carries the caller's
 * ServiceContext as a SOAP header and the component and server type input in the body. The
 * response body holds the server name, destination path, subfolder, overwrite option and upload
 * account. The two save message classes are empty and have no contract attributes.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace GarmetroDocAttachServiceProxy.GarmetroDocAttachService
{
    /// <summary>
    /// Client side of the DocAttach configuration web service. Only the configuration operation
    /// is called by GarmetroDocAthHelper, so only that one is declared.
    /// </summary>
    [ServiceContract]
    public interface Docattach_latestSrv
    {
        /// <summary>
        /// The operation name and message shapes must match at both ends, since the hosting service
        /// implements this same interface.
        /// </summary>
        [OperationContract]
        GetInt_docath_get_configserviceResponse GetInt_docath_get_configservice(GetInt_docath_get_configserviceRequest request);
    }

    /// <summary>
    /// The parameterless constructor takes its endpoint from the calling program's configuration
    /// file (system.serviceModel/client, contract
    /// GarmetroDocAttachServiceProxy.GarmetroDocAttachService.Docattach_latestSrv).
    /// </summary>
    public class Docattach_latestSrvClient : ClientBase<Docattach_latestSrv>, Docattach_latestSrv
    {
        public Docattach_latestSrvClient()
        {
        }

        /// <summary>
        /// Each call goes through ClientBase's Channel, so a service fault surfaces here as a
        /// FaultException, which is what GetConfigTests expects for an unknown component.
        /// </summary>
        public GetInt_docath_get_configserviceResponse GetInt_docath_get_configservice(GetInt_docath_get_configserviceRequest request)
        {
            return Channel.GetInt_docath_get_configservice(request);
        }
    }

    [MessageContract]
    public class GetInt_docath_get_configserviceRequest
    {
        /// <summary>
        /// This member travels as a SOAP header, apart from the input segment in the body.
        /// </summary>
        [MessageHeader]
        public ServiceContext ServiceContext;

        [MessageBodyMember]
        public Int_docath_get_configservice__hseg_In Int_docath_get_configservice__hseg_In;
    }

    [MessageContract]
    public class GetInt_docath_get_configserviceResponse
    {
        [MessageBodyMember]
        public Int_docath_get_configservice__hseg_Out Int_docath_get_configservice__hseg_Out;
    }

    /// <summary>
    /// The save operation is not called; GarmetroDocAthHelper only constructs these two.
    /// </summary>
    public class GetInt_docattach_save_serviceRequest
    {
    }

    public class GetInt_docattach_save_serviceResponse
    {
    }

    /// <summary>
    /// DataMember properties are serialized under their names, so renaming any of them,
    /// OrginizationalUnit included, changes the element the service reads.
    /// </summary>
    [DataContract]
    public class ServiceContext
    {
        [DataMember]
        public string OrginizationalUnit { get; set; }
        [DataMember]
        public string RequestID { get; set; }
        [DataMember]
        public string Role { get; set; }
        [DataMember]
        public string User { get; set; }
    }

    /// <summary>
    /// The service keys its lookup on Ctxt_docath_component and Servertype together, and its lookup
    /// reads none of the Dummyparam fields.
    /// </summary>
    [DataContract]
    public class Int_docath_get_configservice__hseg_In
    {
        [DataMember]
        public string Ctxt_docath_component { get; set; }
        [DataMember]
        public string Servertype { get; set; }
        [DataMember]
        public string Dummyparam1_in { get; set; }
        [DataMember]
        public string Dummyparam2_in { get; set; }
        [DataMember]
        public string Dummyparam3_in { get; set; }
        [DataMember]
        public string Dummyparam4_in { get; set; }
        [DataMember]
        public string Dummyparam5_in { get; set; }
    }

    [DataContract]
    public class Int_docath_get_configservice__hseg_Out
    {
        /// <summary>
        /// The tests expect a non-empty Actioniffileexist and Subfolder from here to replace the
        /// values the caller set on the helper.
        /// </summary>
        [DataMember]
        public string Actioniffileexist { get; set; }
        [DataMember]
        public string Def_dest_pat { get; set; }
        [DataMember]
        public string Servername { get; set; }
        [DataMember]
        public string Subfolder { get; set; }
        [DataMember]
        public string Upload_pwd { get; set; }
        [DataMember]
        public string Upload_username { get; set; }
    }
}
