/*
 * Uploads a local file to a network share whose settings come from a document-attachment web
 * service. A caller sets the public properties and calls UploadDocument. That method checks the
 * required values and calls GetConfig to fetch the server name, default folder, subfolder, upload
 * credentials and file-exists action. It then builds a UNC destination from them and passes it to
 * DocNetworkShare. DocNetworkShare logs on through the advapi32 calls, copies the file while
 * impersonating that account, and reverts in a finally block. Service results are kept in instance
 * fields, so GetConfig must run before the copy reads the server name and credentials.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Runtime.InteropServices;
using GarmetroDocAttachServiceProxy.GarmetroDocAttachService;

namespace GARMETRO.DocAth.Helper
{
    public class GarmetroDocAthHelper
    {
        #region LogonUser Constants

        /// <summary>
        /// LogonUserA logon type; the same value is also passed to DuplicateToken as the
        /// impersonation level, where 2 means SecurityImpersonation.
        /// </summary>
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// ANSI logon call; it returns nonzero on success and writes a token handle into phToken,
        /// which the caller must close with CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int LogonUserA(String lpszUserName,
            String lpszDomain,
            String lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken,
            int impersonationLevel,
            ref IntPtr hNewToken);

        /// <summary>
        /// Ends any impersonation on the current thread, so the logon that follows runs under the
        /// process identity.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        #endregion

        #region enumerator

        /// <summary>
        /// Transfer direction passed to DocNetworkShare, which has a branch only for Upload.
        /// </summary>
        enum FileTransferType
        {
            Upload = 0,
            Download = 1
        }
        #endregion

        #region Private Declarations
        /// <summary>
        /// Created once by InitializeClient and then reused, so the endpoint URL is read only on
        /// the first service call made by an instance.
        /// </summary>
        private Docattach_latestSrvClient docAttachClient;
        private GetInt_docath_get_configserviceRequest getConfigReq;
        private GetInt_docath_get_configserviceResponse getConfigRes;
        private GetInt_docattach_save_serviceRequest saveServiceReq;
        private GetInt_docattach_save_serviceResponse saveServiceRes;
        /// <summary>
        /// _Dest_path holds the folder returned by the service, and _Actual_Dest_path holds the
        /// full UNC folder the file is copied into.
        /// </summary>
        private string _User, _RequestId, _Role, _ComponentId, _Ouid, _Protocol, _DocAttachWebServiceURL, _FileName, _SourcePath, _ActionIfFileExists, _Actual_Dest_path, _Dest_path, _SubFolder;
        /// <summary>
        /// Filled only by GetConfig from the service response; no property exposes them.
        /// </summary>
        private string _ServerName, _Upload_pwd, _Upload_UserName;
        /// <summary>
        /// Set by impersonateValidUser and ended by undoImpersonation; it holds the single active
        /// impersonation for this instance.
        /// </summary>
        WindowsImpersonationContext impersonationContext;
        #endregion

        #region Public Properties
        public string User
        {
            get
            {
                return _User;
            }
            set
            {
                _User = value;
            }
        }
        public string RequestId
        {
            get
            {
                return _RequestId;
            }
            set
            {
                _RequestId = value;
            }
        }
        public string Role
        {
            get
            {
                return _Role;
            }
            set
            {
                _Role = value;
            }
        }
        public string ComponentId
        {
            get
            {
                return _ComponentId;
            }
            set
            {
                _ComponentId = value;
            }
        }
        public string Ouid
        {
            get
            {
                return _Ouid;
            }
            set
            {
                _Ouid = value;
            }
        }
        public string Protocol
        {
            get
            {
                return _Protocol;
            }
            set
            {
                _Protocol = value;
            }
        }
        public string DocAttachWebServiceURL
        {
            get
            {
                return _DocAttachWebServiceURL;
            }
            set
            {
                _DocAttachWebServiceURL = value;
            }
        }
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                _FileName = value;
            }
        }
        public string SourcePath
        {
            get
            {
                return _SourcePath;
            }
            set
            {
                _SourcePath = value;
            }
        }
        /// <summary>
        /// Expected to be ov, ap or re in any case; GetConfig may replace a value set here with the
        /// one returned by the service.
        /// </summary>
        public string ActionIfFileExists
        {
            get
            {
                return _ActionIfFileExists;
            }
            set
            {
                _ActionIfFileExists = value;
            }
        }
        /// <summary>
        /// When left empty, UploadDocument builds it from the server, folder and subfolder returned
        /// by the service. When set, it is used as given and the subfolder is ignored.
        /// </summary>
        public string Actual_Dest_path
        {
            get
            {
                return _Actual_Dest_path;
            }
            set
            {
                _Actual_Dest_path = value;
            }
        }
        public string SubFolder
        {
            get
            {
                return _SubFolder;
            }
            set
            {
                _SubFolder = value;
            }
        }
        #endregion
        /// <summary>
        /// Creates the client and the request and response holders on first use. The blank and
        /// whitespace checks leave the client's default endpoint in place when no URL is set.
        /// </summary>
        private void InitializeClient()
        {
            if (docAttachClient == null)
            {
                docAttachClient = new Docattach_latestSrvClient();
                if (!string.IsNullOrEmpty(_DocAttachWebServiceURL) && !string.IsNullOrEmpty(_DocAttachWebServiceURL.Trim()))
                {
                    docAttachClient.Endpoint.Address = new System.ServiceModel.EndpointAddress(_DocAttachWebServiceURL);
                }
                getConfigReq = new GetInt_docath_get_configserviceRequest();
                getConfigRes = new GetInt_docath_get_configserviceResponse();
                saveServiceReq = new GetInt_docattach_save_serviceRequest();
                saveServiceRes = new GetInt_docattach_save_serviceResponse();
            }
        }

        /// <summary>
        /// Fetches share settings for a component and stores them in the fields that UploadDocument
        /// reads. The five trailing arguments are copied unchanged into the request's Dummyparam
        /// fields.
        /// </summary>
        public void GetConfig(string Component, string ServerType, string Dummy1, string Dummy2, string Dummy3, string Dummy4, string Dummy5)
        {
            InitializeClient();

            getConfigReq.Int_docath_get_configservice__hseg_In = new Int_docath_get_configservice__hseg_In();
            getConfigReq.Int_docath_get_configservice__hseg_In.Ctxt_docath_component = Component;
            getConfigReq.Int_docath_get_configservice__hseg_In.Servertype = ServerType;
            getConfigReq.Int_docath_get_configservice__hseg_In.Dummyparam1_in = Dummy1;
            getConfigReq.Int_docath_get_configservice__hseg_In.Dummyparam2_in = Dummy2;
            getConfigReq.Int_docath_get_configservice__hseg_In.Dummyparam3_in = Dummy3;
            getConfigReq.Int_docath_get_configservice__hseg_In.Dummyparam4_in = Dummy4;
            getConfigReq.Int_docath_get_configservice__hseg_In.Dummyparam5_in = Dummy5;

            // The service context carries the caller's identity from the properties; none of these
            // values is checked here.
            getConfigReq.ServiceContext = new ServiceContext();
            getConfigReq.ServiceContext.OrginizationalUnit = _Ouid;
            getConfigReq.ServiceContext.RequestID = RequestId;
            getConfigReq.ServiceContext.Role = Role;
            getConfigReq.ServiceContext.User = _User;
            
            getConfigRes = docAttachClient.GetInt_docath_get_configservice(getConfigReq);

            // The service's action wins unless it is US and the caller supplied one. Example:
            // caller sets re and the service returns ov, giving ov. Caller sets re and the service
            // returns us, so re is kept.
            if (getConfigRes.Int_docath_get_configservice__hseg_Out.Actioniffileexist.Trim().ToUpper() != "US" || string.IsNullOrEmpty(_ActionIfFileExists))
            {
                _ActionIfFileExists = getConfigRes.Int_docath_get_configservice__hseg_Out.Actioniffileexist;
            }
            // Reached only when both the caller and the service left the action empty.
            if (string.IsNullOrEmpty(_ActionIfFileExists))
                throw new Exception("Overwrite Option is not specified");

            _Dest_path = getConfigRes.Int_docath_get_configservice__hseg_Out.Def_dest_pat;
            _ServerName = getConfigRes.Int_docath_get_configservice__hseg_Out.Servername;
            _SubFolder = getConfigRes.Int_docath_get_configservice__hseg_Out.Subfolder;
            _Upload_pwd = getConfigRes.Int_docath_get_configservice__hseg_Out.Upload_pwd;
            _Upload_UserName = getConfigRes.Int_docath_get_configservice__hseg_Out.Upload_username;
        }

        /// <summary>
        /// Returns true only after a successful share copy, and other failures surface as
        /// exceptions. A Protocol value that fails validation leaves the result false without
        /// throwing.
        /// </summary>
        public bool UploadDocument()
        {
            bool UploadResult = false;
            string strValidation = "";
            string ErrorMessage;

            // Required properties are checked before any service call, so missing input is
            // reported without contacting the service.
            if (string.IsNullOrEmpty(_User))
                throw new Exception("User name is not specified");

            if (string.IsNullOrEmpty(_ComponentId))
                throw new Exception("Component Name is not specified");
            if (string.IsNullOrEmpty(_Ouid))
                throw new Exception("OU Id is not specified");
            if (string.IsNullOrEmpty(_Protocol))
                throw new Exception("Protocol is not specified");
            if (string.IsNullOrEmpty(_FileName))
                throw new Exception("File Name is not specified");
            if (string.IsNullOrEmpty(_SourcePath))
                throw new Exception("Source Path is not specified");

            try
            {
                // The server type is fixed to http, and the component name is trimmed before the
                // lookup.
                GetConfig(_ComponentId.Trim(), "http", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

                if (string.IsNullOrEmpty(_ServerName))
                {
                    throw new Exception("Server Name is not specified");
                }

                // A path built here is stored on the instance, so a later upload on the same
                // object skips this step and reuses it.
                if (string.IsNullOrEmpty(_Actual_Dest_path) || string.IsNullOrEmpty(_Actual_Dest_path.Trim()))
                {
                    if (_Dest_path.Length > 0)
                    {
                        // One leading slash or backslash is removed so that Path.Combine treats
                        // the folder as relative rather than returning it alone. Example: server
                        // fs01, folder \docs and subfolder /inbox give \\fs01\docs\inbox.
                        if (_Dest_path.IndexOf('\\') == 0 || _Dest_path.IndexOf('/') == 0)
                            _Dest_path = _Dest_path.Substring(1, _Dest_path.Length - 1);
                    }
                    _Actual_Dest_path = Path.Combine(@"\\" + _ServerName, _Dest_path);

                    if (_SubFolder.Length > 0)
                    {
                        if (_SubFolder.IndexOf('\\') == 0 || _SubFolder.IndexOf('/') == 0)
                            _SubFolder = _SubFolder.Substring(1, _SubFolder.Length - 1);
                        Actual_Dest_path = Path.Combine(Actual_Dest_path, _SubFolder);
                    }
                }

                _ActionIfFileExists = string.IsNullOrEmpty(_ActionIfFileExists) ? "ov" : _ActionIfFileExists;

                // ValidateUserInput returns S for ftp or file in any letter case, and an error
                // message for anything else.
                strValidation = ValidateUserInput(Protocol, "Protocol");
                if (strValidation == "S")
                {
                    if (Protocol.Equals("ftp", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception("FTP sharing will be implemented later.");
                    }
                    else if (Protocol.Equals("file", StringComparison.OrdinalIgnoreCase))
                    {
                        // The file keeps its source name at the destination, and the logon
                        // credentials are the ones GetConfig returned.
                        UploadResult = DocNetworkShare(_Upload_UserName, _Upload_pwd, _SourcePath, _FileName, _Actual_Dest_path, _FileName, _ActionIfFileExists, FileTransferType.Upload);
                        if (!UploadResult)
                            throw new Exception("Upload document failed.");
                        else
                            UploadResult = true;
                    }
                }
                else
                {
                    ErrorMessage = strValidation;
                }
            }
            catch
            {
                throw;
            }
            return UploadResult;
        }

        /// <summary>
        /// Returns S when the value is allowed for the named check and a message when it is not. An
        /// inputType matching neither check returns an empty string.
        /// </summary>
        private string ValidateUserInput(string inputString, string inputType)
        {
            string tmpMsg = "";
            try
            {
                if (inputType.Equals("Protocol", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (inputString.Equals("ftp", StringComparison.OrdinalIgnoreCase) || inputString.Equals("file", StringComparison.OrdinalIgnoreCase))
                    {
                        tmpMsg = "S";
                    }
                    else
                    {
                        return "Please specify the proper value of Protocol. It Should be FTP/File.";
                    }
                }
                if (inputType.Equals("OverwriteOptions", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (inputString.Equals("ov", StringComparison.OrdinalIgnoreCase) || inputString.Equals("ap", StringComparison.OrdinalIgnoreCase) || inputString.Equals("re", StringComparison.OrdinalIgnoreCase))
                    {
                        tmpMsg = "S";
                    }
                    else
                    {
                        tmpMsg = "Please specify the proper value of OverwriteOptions. It Should be ov/ap/re.";
                    }
                }
            }
            catch (Exception L_Err)
            {
                throw L_Err;
            }
            return tmpMsg;
        }

        /// <summary>
        /// Copies SrcPath\SrcFileName into a UNC folder while impersonating the given account. Only
        /// an Upload to a destination starting with \\ is copied. Any other destination is only
        /// checked for a valid form, and the result stays false.
        /// </summary>
        private bool DocNetworkShare(string UserName, string Password, string SrcPath, string SrcFileName, string DestPath, string DestFileName, string OverwriteOptions, FileTransferType TansType)
        {
            bool return_flag = false;
            bool isSubFolder = false;
            string _NWFolderRootPath = string.Empty;
            try
            {
                // Empty credentials become null, so LogonUserA receives no value rather than an
                // empty string.
                UserName = string.IsNullOrEmpty(UserName) ? null : UserName;
                Password = string.IsNullOrEmpty(Password) ? null : Password;

                SrcPath = Path.Combine(SrcPath, SrcFileName);

                if (TansType == FileTransferType.Upload)
                {

                    if (!IsFilePathValid(SrcPath))
                    {
                        throw new Exception("Invalid Source FilePath.");
                    }
                    if (DestPath.StartsWith(@"\\"))
                    {
                        string overwritemsg = "";

                        // A name with no domain part (such as user@example.com) is passed whole,
                        // with a null domain; an empty name is passed as null, and the logon
                        // refuses it.
                        if (impersonateValidUser(UserName == null || UserName.IndexOf("\\") < 0 ? null : UserName.Substring(0, UserName.IndexOf("\\")), UserName == null ? null : UserName.Substring(UserName.IndexOf("\\") + 1, UserName.Length - UserName.IndexOf("\\") - 1), Password))
                        {
                            try
                            {
                                // The source check runs under the impersonated account, so that
                                // account must be able to read the local file.
                                if (File.Exists(SrcPath))
                                {
                                    string destFilePath = "";
                                    // The re option refuses to replace a file: it throws when a
                                    // file with the source name already exists in the destination
                                    // folder.
                                    if (OverwriteOptions.Equals("re", StringComparison.OrdinalIgnoreCase))
                                    {
                                        //Check desc file existance
                                        if (File.Exists(Path.Combine(DestPath, SrcFileName)))
                                            throw new Exception("File is already exists in the Destination folder.");
                                    }

                                    if (!string.IsNullOrEmpty(DestFileName))
                                    {
                                        destFilePath = Path.Combine(DestPath, DestFileName);
                                        // The ap option keeps an existing file and writes a
                                        // timestamped name beside it. The ov and re options target
                                        // the plain name.
                                        if (OverwriteOptions.Equals("ap", StringComparison.OrdinalIgnoreCase))
                                        {
                                            //Append timestamp with source file
                                            if (File.Exists(destFilePath))
                                                DestPath = Path.Combine(DestPath, AppendTimeStamp(DestFileName));
                                            else
                                                DestPath = Path.Combine(DestPath, DestFileName);
                                        }
                                        else
                                            DestPath = Path.Combine(DestPath, DestFileName);
                                    }
                                    else
                                    {
                                        destFilePath = Path.Combine(DestPath, SrcFileName);
                                        if (OverwriteOptions.Equals("ap", StringComparison.OrdinalIgnoreCase))
                                        {
                                            //Append timestamp with source file
                                            if (File.Exists(destFilePath))
                                                DestPath = Path.Combine(DestPath, AppendTimeStamp(SrcFileName));
                                            else
                                                DestPath = Path.Combine(DestPath, DestFileName);
                                        }
                                        else
                                            DestPath = Path.Combine(DestPath, SrcFileName);
                                    }
                                    // The option is validated only after the destination name is
                                    // chosen, and an unknown value throws its message before
                                    // anything is copied.
                                    overwritemsg = ValidateUserInput(OverwriteOptions, "OverwriteOptions");
                                    if (overwritemsg == "S")
                                    {
                                        //check directory existance
                                        string directoryToCreate = Path.GetDirectoryName(DestPath);
                                        if (isSubFolder && !(Directory.Exists(directoryToCreate)))
                                        {
                                            Directory.CreateDirectory(directoryToCreate);
                                        }

                                        // Overwrite is true, so an existing target with the same
                                        // name is replaced. Clearing the read-only flag afterwards
                                        // lets a later upload replace this copy.
                                        File.Copy(SrcPath, DestPath, true);
                                        FileInfo ff = new FileInfo(DestPath);
                                        if (ff.IsReadOnly) ff.IsReadOnly = false;
                                        return_flag = true;
                                    }
                                    else
                                    {
                                        throw new Exception(overwritemsg);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Source File does not exist!");
                                }
                            }
                            catch (Exception io)
                            {
                                throw io;
                            }
                            finally
                            {
                                // Runs on success and on every exception, so the thread always
                                // returns to its own identity.
                                undoImpersonation();
                            }
                        }
                        else
                        {
                            // Reached when RevertToSelf, the logon or the token duplication did
                            // not succeed.
                            throw new Exception("User has no rights to perform the operation.");
                        }
                    }
                    else
                    {
                        if (!IsFilePathValid(DestPath))
                        {
                            throw new Exception("Invalid Destination FilePath!");
                        }
                    }

                }
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {

            }
            return return_flag;
        }

        /// <summary>
        /// Splits a UNC path on backslashes and rebuilds \\server\share from parts 2 and 3; the
        /// flag is true when there are more than five parts. Example: \\fs01\docs\inbox\a.txt
        /// splits into six parts, giving \\fs01\docs and true.
        /// </summary>
        private string GetNWRootFolder(string strNWPath, ref bool isContainsSubFolder)
        {
            string NWFolderRootPath = @"\\";
            string[] FolderSepration = strNWPath.Split('\\');
            isContainsSubFolder = FolderSepration.Length > 5;
            for (int i = 2; i <= 3; i++)
            {
                NWFolderRootPath = NWFolderRootPath + FolderSepration[i] + @"\";
            }
            return NWFolderRootPath.TrimEnd('\\');
        }

        /// <summary>
        /// Accepts only a non-blank path that has both a root and a file name, neither containing
        /// invalid characters. Example: \\fs01\docs\a.txt passes, but docs\a.txt fails because its
        /// root is empty.
        /// </summary>
        private bool IsFilePathValid(string a_path)
        {
            string _strFilePath = "", _strFileName = "";
            if (a_path.Trim() == string.Empty)
            {
                return false;
            }
            else
            {
                try
                {
                    _strFilePath = Path.GetPathRoot(a_path);
                    _strFileName = Path.GetFileName(a_path);

                }
                catch (ArgumentException)
                {
                    // A malformed path that makes the Path methods throw counts as invalid.
                    return false;
                }
                if (_strFilePath.Trim() == string.Empty)
                {
                    return false;
                }
                if (_strFileName.Trim() == string.Empty)
                {
                    return false;
                }
                else if (_strFilePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    return false;
                }
                else if (_strFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Inserts an underscore and a 17-digit local time, down to milliseconds, before the
        /// extension. For example, report.pdf becomes report_, then the digits, then .pdf.
        /// </summary>
        private string AppendTimeStamp(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(fileName);
        }

        /// <summary>
        /// Logs on, duplicates the token and impersonates with it, storing the context for
        /// undoImpersonation. Returns false if any step fails.
        /// </summary>
        private bool impersonateValidUser(string domain, string userName, string password)
        {
            WindowsIdentity _WindowsIdentity;
            IntPtr tokenDuplicate = System.IntPtr.Zero;
            IntPtr tokenHandle = System.IntPtr.Zero;
            if (RevertToSelf())
            {
                if (LogonUserA(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref tokenHandle) != 0)
                {
                    if (DuplicateToken(tokenHandle, LOGON32_LOGON_INTERACTIVE, ref tokenDuplicate) != 0)
                    {
                        _WindowsIdentity = new WindowsIdentity(tokenDuplicate);
                        impersonationContext = _WindowsIdentity.Impersonate();
                        // The identity is disposed once impersonation has started;
                        // undoImpersonation later works from the stored context.
                        _WindowsIdentity.Dispose();

                        if (impersonationContext != null)
                        {
                            CloseHandle(tokenHandle);
                            CloseHandle(tokenDuplicate);
                            return true;
                        }
                    }
                }
            }

            // On failure, closes whichever handles were opened; a zero handle means that step
            // never produced one.
            if (tokenHandle != IntPtr.Zero)
                CloseHandle(tokenHandle);
            if (tokenDuplicate != IntPtr.Zero)
                CloseHandle(tokenDuplicate);
            return false;
        }

        /// <summary>
        /// Must follow a true return from impersonateValidUser; it ends the impersonation stored in
        /// impersonationContext.
        /// </summary>
        private void undoImpersonation()
        {
            impersonationContext.Undo();
        }
    }
}
