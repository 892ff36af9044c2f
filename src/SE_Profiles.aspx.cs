using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Kaseya.DataAccess.ADO;
using CommonsADOGateway = Kaseya.Commons.DataAccess.ADO.ADOGateway;
using Kaseya.Model;
using Kaseya.Model.Session;
using System.Data.Common;
using System.Web.Services;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using com.calsabex.era.api.wrapper;

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public partial class SE_Profiles : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //Fill datagrid
            AppSession sess = ADOGateway.getAppSession();
            // Only profiles granted to the session's admin scope through a permissions row are
            // listed.
            DataTable pds = ADOGateway.InvokeSimpleQuery("SELECT * FROM solveren.ConfigurationProfiles WHERE ID IN (SELECT ProfileID FROM solveren.ConfigurationProfilesPermissions WHERE ScopeID = " + sess.AdminScopeStr + ")");
            // A GridView bound to no rows has no HeaderRow, so the header section is set only
            // after binding at least one row.
            if (pds != null && pds.Rows.Count >= 1)
            {
                gv_profiles.DataSource = pds;
                gv_profiles.DataBind();
                // Renders the header row inside a thead element instead of the table body.
                gv_profiles.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
        }
        /// <summary>
        /// This web service copies an existing profile to a new one and store it in the database
        /// </summary>
        /// <param name="profileID"></param>
        /// <param name="profileName"></param>
        /// <param name="profileDescription"></param>
        /// <returns>integer</returns>
        [WebMethod]
        public static int CopyProfile(string profileID, string profileName, string profileDescription)
        {
            // The client sends IDs with a trailing comma, as in "12,15,", which would otherwise
            // split into a last empty element.
            profileID = profileID.TrimEnd(',');
            string[] profiles = profileID.Split(',');
            // Split always returns at least one element, so empty input reaches TryParse and is
            // rejected there.
            if (profiles.Length >= 1)
            {
                int iSourceID;
                // Only the first ID is copied. It is parsed to an int before the scope check and
                // before it is put into the query text.
                if (!int.TryParse(profiles[0], out iSourceID) || !EBSCommonMethods.isInAdminScope("ConfigurationProfilesPermissions", "ProfileID", iSourceID))
                {
                    return 0;
                }
                string xmlPath = ADOGateway.ExecuteScalarString("SELECT TOP 1 ProfilePath FROM solveren.ConfigurationProfiles WHERE ID = " + iSourceID);
                // A missing or one-character path is treated as no source file, and nothing is
                // copied.
                if (xmlPath.Length > 1)
                {
                    //Copy File
                    string sNewFileName = Path.GetRandomFileName() + ".xml"; 
                    // A random name keeps the copy from colliding with an existing profile file,
                    // because File.Copy without overwrite throws if the target exists.
                    string sPath = HttpContext.Current.Server.MapPath("~/SOLVEREN/profiles/") + sNewFileName;
                    File.Copy(xmlPath, sPath);

                    //Store in database
                    DbParameter[] oParams =
                    {
                        CommonsADOGateway.CreateParameter("@ProfileID", DbType.Int32, ParameterDirection.Input, profiles[0]),
                        CommonsADOGateway.CreateParameter("@Name", System.Data.DbType.String, 255,ParameterDirection.Input, profileName),
                        CommonsADOGateway.CreateParameter("@Description", System.Data.DbType.String, 700,ParameterDirection.Input, profileDescription),
                        CommonsADOGateway.CreateParameter("@Path", System.Data.DbType.String, 700,ParameterDirection.Input, sPath)
                    };
                    // The procedure returns 0 on success. This method maps that to 1 and any other
                    // value to 0.
                    int iProfileNumber = CommonsADOGateway.ExecuteScalarIntSProc("solveren.spCopyConfiguration", oParams);
                    if (iProfileNumber == 0)
                    {
                        return 1; //Completed Succssfully
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// This function deletes the given profile IDs
        /// </summary>
        /// <param name="profileID"></param>
        /// <returns>integer</returns>
        [WebMethod]
        public static int DeleteProfile(string profileID)
        {
            // Strips the trailing comma the client appends, as in CopyProfile.
            profileID = profileID.TrimEnd(',');
            string[] profiles = profileID.Split(',');

            foreach (string profile in profiles)
            {
                // IDs outside the admin scope are skipped without error, so the caller gets 1
                // whether or not anything was deleted.
                if (!EBSCommonMethods.isInAdminScope("ConfigurationProfilesPermissions", "ProfileID", profile))
                {
                    continue;
                }
                DbParameter[] Params =
                {
                    CommonsADOGateway.CreateParameter("@ProfileID", DbType.Int32, ParameterDirection.Input, profile)
                };

                CommonsADOGateway.ExecuteNonQuerySProc("solveren.spDeleteConfiguration", Params);
            }

            return 1;

        }
        /// <summary>
        /// This web service creates a profile from a certain file and adds it to the database
        /// </summary>
        /// <param name="profileName"></param>
        /// <param name="profileDescription"></param>
        /// <param name="filePath"></param>
        /// <returns>integer</returns>
        [WebMethod]
        public static int CreateProfile(string profileName, string profileDescription, string filePath)
        {
            //Only a file in the profiles folder (where the uploader puts it) is taken
            if (!string.IsNullOrEmpty(profileName) && Path.GetDirectoryName(Path.GetFullPath(filePath)) == Path.GetFullPath(HttpContext.Current.Server.MapPath("~/SOLVEREN/profiles")))
            {
                //Get Session
                AppSession sess = ADOGateway.getAppSession();
                // decimal.Parse throws if AdminScopeStr is not numeric.
                DbParameter[] oParams =
                {
                    CommonsADOGateway.CreateParameter("@ScopeID", System.Data.DbType.Decimal, ParameterDirection.Input, decimal.Parse(sess.AdminScopeStr)),
                    CommonsADOGateway.CreateParameter("@Name", System.Data.DbType.String, 255,ParameterDirection.Input, profileName),
                    CommonsADOGateway.CreateParameter("@Description", System.Data.DbType.String, 700,ParameterDirection.Input, profileDescription),
                    CommonsADOGateway.CreateParameter("@Path", System.Data.DbType.String, 700,ParameterDirection.Input, filePath)
                };
                int iProfileNumber = CommonsADOGateway.ExecuteScalarIntSProc("solveren.spCreateConfiguration", oParams);
                if (iProfileNumber == 0)
                {
                    return 1; //Completed Succssfully
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// This web service creates a new profile and stores it in the database
        /// </summary>
        /// <param name="profileName"></param>
        /// <param name="profileDescription"></param>
        /// <returns>integer</returns>
        [WebMethod]
        public static int CreateProfileNew(string profileName, string profileDescription)
        {
            //Remove File Dependency. Allow creating profiles 100% from our UI and not having to import a configuration profile first.
            if (profileName != "")
            {
                //The Profile Name is required to create a new profile.

                //Write a basic profile.xml file to disk, the settings on this file will never be used because the user must edit the package using it's UI to add any configuration
                //but it's better to have this configuration saved before creating a package that if by any reason we create the package but the user never insert a configuration
                //profile xml file on the database with a new scope. By always leaving a configuration file on disk with no can settings we avoid errors on configuration engine.

                //Create a placeholder file to store no settings but an empty solveren root node structure
                string filename = Path.GetRandomFileName() + ".xml";    
                // The placeholder file is written before the database row, so the stored path
                // always points at a file that exists.
                string sPath = HttpContext.Current.Server.MapPath("~/SOLVEREN/profiles/") + filename;
                // A document with only an empty SOLVEREN root carries no settings.
                byte[] fileContent = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<SOLVEREN />");

                //Create file on disk with the basic profile info
                using (FileStream file = new FileStream(sPath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    file.Write(fileContent, 0, fileContent.Length);
                }


                //Add the profile to the database
                AppSession sess = ADOGateway.getAppSession();

                DbParameter[] oParams =
                {
                    CommonsADOGateway.CreateParameter("@ScopeID", System.Data.DbType.Decimal, ParameterDirection.Input, decimal.Parse(sess.AdminScopeStr)),
                    CommonsADOGateway.CreateParameter("@Name", System.Data.DbType.String, 255,ParameterDirection.Input, profileName),
                    CommonsADOGateway.CreateParameter("@Description", System.Data.DbType.String, 700,ParameterDirection.Input, profileDescription),
                    CommonsADOGateway.CreateParameter("@Path", System.Data.DbType.String, 700,ParameterDirection.Input, sPath)
                };
                // As in CopyProfile, a procedure result of 0 means success and is returned as 1.
                int iProfileNumber = CommonsADOGateway.ExecuteScalarIntSProc("solveren.spCreateConfiguration", oParams);
                if (iProfileNumber == 0)
                {
                    return 1; //Completed Succssfully
                }
                else
                {
                    return 0;
                }
               
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// This web service applies the configuration to the EP's (The magic happens here)
        /// </summary>
        /// <param name="profileID"></param>
        /// <returns>integer</returns>
        [WebMethod]
        public static int ApplyConfig(string profileID)
        {
            // Returns -2 when the ERA connection fails. Every path after a successful connect
            // calls Disconnect before returning.
            if (EBSCommonMethods.eraConnect())
            {
                int iProfileID;
                // A bad or out-of-scope ID returns -3, the same code as a failed configuration
                // task.
                if (!int.TryParse(profileID, out iProfileID) || !EBSCommonMethods.isInAdminScope("ConfigurationProfilesPermissions", "ProfileID", iProfileID))
                {
                    connection.Disconnect();
                    return -3;
                }
                //Get the Configuration path and profile name from the profileID
                DataTable configTable = ADOGateway.InvokeSimpleQuery("SELECT * FROM solveren.ConfigurationProfiles WHERE ID = " + iProfileID);
                string configPath = configTable.Rows[0]["ProfilePath"].ToString();
                string profileName = configTable.Rows[0]["ProfileName"].ToString();
                //Create task, client list and policy settings

                //Load the client list from the database
                IntPtr clientListInstance = client.clientList.New();
                // The client list holds every endpoint whose configPolicyID is this profile.
                DataTable endpointTable = ADOGateway.InvokeSimpleQuery("SELECT eClientID FROM solveren.EndpointMetaData WHERE configPolicyID = " + iProfileID);
                if (endpointTable.Rows.Count > 0)
                {
                    foreach (DataRow endpoint in endpointTable.Rows)
                    {
                        // Each eClientID must parse as a UInt32.
                        client.clientList.AddClient(clientListInstance, Convert.ToUInt32(endpoint["eClientID"].ToString()));
                    }

                    //Configure client tasks
                    IntPtr taskParamsInstance = task.taskParams.New();
                    task.taskParams.SetName(taskParamsInstance, "Configure Endpoints");
                    task.taskParams.SetDescription(taskParamsInstance, "Configure task created by Kaseya");
                    
                    // Any exception from Config is caught here, so the native handles are always
                    // freed before the method returns.
                    bool bError = false;
                    try
                    {
                        //Here's the magic :)
                        task.Config(configPath, clientListInstance, taskParamsInstance);
                    }
                    catch
                    {
                        bError = true;
                    }
                    //Clean up!
                    task.taskParams.Delete(taskParamsInstance);
                    // The native list and task parameters must be deleted on every path. They are
                    // freed in reverse order of creation.
                    client.clientList.Delete(clientListInstance);
                    connection.Disconnect();

                    if (!bError) { 
                        return 1;  //Configuration applied
                    }
                    else
                    {
                        return -3;
                    }
                }
                else
                {
                    // The list was allocated before the endpoint query, so it is freed here too.
                    // No endpoints counts as success.
                    client.clientList.Delete(clientListInstance);
                    connection.Disconnect();
                    return 1; //No endpoints use this profile
                }
            }
            else
            {
                return -2;
            }
        }
        /// <summary>
        /// This function returns a string with details about the profile
        /// </summary>
        /// <param name="profileID"></param>
        /// <returns>html code</returns>
        [WebMethod]
        public static string profileSelected(string profileID)
        {
            profileID = profileID.TrimEnd(',');
            string[] profiles = profileID.Split(',');
            if (profiles.Length >= 1)
            {
                SE_Profiles_Template page = new SE_Profiles_Template();
                // Only the first selected ID is shown. It is passed to loadConfig as a string.
                page.loadConfig(profiles[0]);
                return page.TransformText();
            }
            else //Nothing was passed
            {
                return "Error loading profile.";
            }
        }
    }
}
