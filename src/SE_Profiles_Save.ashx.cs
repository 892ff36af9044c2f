/*
 * Handles a posted form that edits one stored configuration profile. It parses the URL-encoded
 * body into a key/value dictionary, looks up the profile's XML file path by ID, checks admin
 * scope, loads the XML, writes the form values into fixed SECTION/SETTINGS/SCANNERS and PLUGINS
 * paths, and saves the file back. buildFromPost and formatData turn the raw body into
 * ready-to-store strings, and setNodeValue applies each one as a create, overwrite or delete of a
 * NODE element. buildScannerSection and buildPluginSection must run before those writes so that
 * every path queried later exists. The reply is a small JSON body whose d member is error or
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using System.IO;
using System.Data.OleDb;
using System.Configuration;
using System.Xml;
using System.Text;

using Kaseya.DataAccess.ADO;

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN {
    /// <summary>
    /// Summary description for SE_Profiles_Save
    /// </summary>
    public class SE_Profiles_Save : IHttpHandler
    {

        /// <summary>
        /// Entry point for each request, with work in a fixed order: parse the body, resolve and
        /// authorize the profile, load the XML, create missing containers, write the Windows
        /// settings (section 1000105), write the Mac settings (section 2000104), then save. All
        /// edits happen on the in-memory XmlDocument, so an exception thrown before the final save
        /// leaves the file on disk as it was loaded. Most form keys are optional, but profileID,
        /// win_ex_Exclusion, win_sched_Reset and mac_ex_av_exclude are read by direct indexing and
        /// must be in the post. So must win_sched_TriggerSettings_Time when the trigger type is 3.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // Reads the whole raw request body as one string. buildFromPost then splits it as
            // name=value pairs joined by &, so the body is expected in URL-encoded form layout.
            StreamReader reader = new StreamReader(context.Request.InputStream);
            String postData = reader.ReadToEnd();

            // Every value in dict has already been URL-decoded and passed through formatData. Hex,
            // encoded or encrypted fields and the on-to-1 conversion are therefore settled here,
            // and later code only copies strings into the XML.
            Dictionary<string, string> dict = buildFromPost(postData);
            // profileID is read by direct indexing, so a post without it throws
            // KeyNotFoundException before any database or file access happens.
            string strID = dict["profileID"];

            XmlDocument xmlConfig = new XmlDocument();
            xmlConfig.XmlResolver = null; // Do not resolve external entities
            // The query asks for the ProfilePath of at most one row with this ID, and the string
            // result is used directly as a file path for both loading and saving. Single quotes in
            // the ID are doubled before it is placed inside the quoted literal, so an ID of 12'3
            // appears as '12''3' in the SQL text.
            string strProfilePath = ADOGateway.ExecuteScalarString("SELECT TOP 1 ProfilePath FROM solveren.ConfigurationProfiles WHERE ID = '" + strID.Replace("'", "''") + "'");
            // Both checks must pass before the file is read: the path must be non-empty, and the
            // isInAdminScope call, given the permissions table name, its ID column and this ID,
            // must return true. Because of &&, the scope check is skipped entirely when no path
            // came back.
            if (!string.IsNullOrEmpty(strProfilePath) && EBSCommonMethods.isInAdminScope("ConfigurationProfilesPermissions", "ProfileID", strID))
            {
                // A missing file, an unreadable file and malformed XML all produce the same error
                // reply and end the request, so nothing below ever runs against an empty document.
                try { xmlConfig.Load(strProfilePath); }
                catch { context.Response.Write("{\"d\":\"error\"}"); return; } // Ensure file is loaded before any other operations occur
            }
            else { context.Response.Write("{\"d\":\"error\"}"); return; } // Don't do anything if you can't get the profile path of one of the admin's profiles.


            // The writer settings are prepared here but used only by the XmlWriter at the very end
            // of the request, when the edited document is written back to the same path.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false); // Set encoding to UTF-8 without BOM
            settings.NewLineChars = "\n";

            // The document element must be named SOLVEREN; otherwise parentNode below is null and
            // AppendChild throws. The test covers SECTION and SETTINGS together, so a SECTION with
            // ID 1000105 that lacks SETTINGS gets a second SECTION with the same ID appended.
            // Every later path then resolves to the SETTINGS inside the new one, since the first
            // SECTION has none.
            if (xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='1000105']/SETTINGS") == null) // Build out the missing SOLVEREN Config section
            {
                XmlNode parentNode = xmlConfig.SelectSingleNode("SOLVEREN");
                XmlElement parentElement = xmlConfig.CreateElement("SECTION");
                parentElement.SetAttribute("ID", "1000105");
                parentNode.AppendChild(parentElement);
                XmlElement childElem = xmlConfig.CreateElement("SETTINGS");
                parentElement.AppendChild(childElem);
            }
            // SCANNERS and PLUGINS are checked separately once SETTINGS is guaranteed. An existing
            // SETTINGS keeps all of its other children, and only the missing container is
            // appended.
            if (xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='1000105']/SETTINGS/SCANNERS") == null) // Build SCANNERS Block
            {
                XmlNode parentNode = xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='1000105']/SETTINGS");
                XmlElement parentElement = xmlConfig.CreateElement("SCANNERS");
                parentNode.AppendChild(parentElement);
            }
            if (xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='1000105']/SETTINGS/PLUGINS") == null) // Build PLUGINS Block
            {
                XmlNode parentNode = xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='1000105']/SETTINGS");
                XmlElement parentElement = xmlConfig.CreateElement("PLUGINS");
                parentNode.AppendChild(parentElement);
            }
            // These three references are held for the rest of the Windows work. settingsNode is
            // the root for every relative path below, and scannersNode and pluginsNode are the
            // parents handed to the section builders.
            XmlNode settingsNode = xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='1000105']/SETTINGS");
            XmlNode scannersNode = settingsNode.SelectSingleNode("SCANNERS");
            XmlNode pluginsNode = settingsNode.SelectSingleNode("PLUGINS");

            //=================================================================================================
            // Build out all potentially missing components to prevent write error
            //=================================================================================================
            // /SOLVEREN/SECTION[@ID='1000105']/SETTINGS/SCANNERS/ ====================================================================================
            buildScannerSection(xmlConfig, scannersNode, "1010100", "na");     // Windows RealTimeFileSysScanner - No Enable Node per XSD
            // Each builder call adds its SCANNER only when no element with that ID exists, so
            // repeated saves never duplicate blocks, and passing na leaves out the Enable NODE.
            // These calls must come before the lookups below, which assume PROFILES and a SUBNODE
            // child exist under every listed ID.
            buildScannerSection(xmlConfig, scannersNode, "1010101", "na");     // Windows ModuleApfSysScanner - No Enable Node per XSD
            buildScannerSection(xmlConfig, scannersNode, "1010102", "na");     // Windows OnDemandSysScanner - No Enable Node per XSD
            buildScannerSection(xmlConfig, scannersNode, "1020100", "na");     // Windows POP3SProtocolFilter - No Enable Node per XSD
            buildScannerSection(xmlConfig, scannersNode, "1020101", "na");     // Windows SMTPSProtocolFilter - No Enable Node per XSD
            buildScannerSection(xmlConfig, scannersNode, "1020102", "na");     // Windows MAILProtocolPOP3 Filter - No Enable Node per XSD
            buildScannerSection(xmlConfig, scannersNode, "1020103", "na");     // Windows MAILProtocolIMAPFilter - No Enable Node per XSD
            buildScannerSection(xmlConfig, scannersNode, "1020104", "na");     // Windows MAILProtocolIMAPSFilter - No Enable Node per XSD
            buildScannerSection(xmlConfig, scannersNode, "1030200", "na");     // Windows HTTPProtocolFilter - No Enable Node per XSD
            // /SOLVEREN/SECTION[@ID='1000105']/SETTINGS/PLUGINS/ ====================================================================================
            buildPluginSection(xmlConfig, pluginsNode, "1000800", "na");   // Windows Microsoft Outlook Extension - No Enable Node per XSD
            // Plugin blocks are ensured the same way under pluginsNode. 1000600 is the one shared
            // by the LiveGrid, GUI, presentation, remote admin, exclusion and scheduler writes
            // further down.
            buildPluginSection(xmlConfig, pluginsNode, "1000200", "na");   // Windows HTTPClientPlugin - No Enable Node per XSD
            buildPluginSection(xmlConfig, pluginsNode, "1000101", "na");   // Windows RTFS - No Enable Node per XSD
            buildPluginSection(xmlConfig, pluginsNode, "1000102", "na");   // Windows POP3ClientPlugin - No Enable Node per XSD
            buildPluginSection(xmlConfig, pluginsNode, "1000600", "na");   // Windows GUI - No Enable Node per XSD

            //=================================================================================================
            // Build out Win KWAS Configuration
            //=================================================================================================

            //=================================================================================================
            // Build out Win / Scanner ==================================================================================
            //=================================================================================================
                // Scanner:: Exploit Blocker (please exclude from configuration as it is not manageable via the Windows GUI)

                // Scanner:: Device Control (please exclude from configuration as it is not manageable via the Windows GUI)

                // Scanner:: On-Demand Scanner (file system on-demand scanner)
                    // This is a full scan profile
                XmlNode tmpScannerNode_win_ss = settingsNode.SelectSingleNode("SCANNERS/SCANNER[@ID='1010102']/PROFILES/NODE[@TYPE='SUBNODE']");
                // Form keys prefixed win_ss_ are written to the SUBNODE of scanner 1010102. Each
                // call looks up the existing NODE by NAME, so the same call creates, overwrites or
                // deletes depending on whether the node exists and whether the posted value is
                // empty. A key the post leaves out yields an empty string and therefore removes
                // the node rather than writing 0.
                setNodeValue(xmlConfig, tmpScannerNode_win_ss, tmpScannerNode_win_ss.SelectSingleNode("NODE[@NAME='UnsafeEnable']")  , "UnsafeEnable"  , (dict.ContainsKey("win_ss_UnsafeEnable") ? dict["win_ss_UnsafeEnable"] : ""), "DWORD");
                // The last argument, DWORD here, is applied only when setNodeValue has to create
                // the NODE. An existing node keeps whatever TYPE attribute it already carried.
                setNodeValue(xmlConfig, tmpScannerNode_win_ss, tmpScannerNode_win_ss.SelectSingleNode("NODE[@NAME='UnwantedEnable']"), "UnwantedEnable", (dict.ContainsKey("win_ss_UnwantedEnable") ? dict["win_ss_UnwantedEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ss, tmpScannerNode_win_ss.SelectSingleNode("NODE[@NAME='AdvancedHeuristicsEnable']"), "AdvancedHeuristicsEnable", (dict.ContainsKey("win_ss_AdvancedHeuristicsEnable") ? dict["win_ss_AdvancedHeuristicsEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ss, tmpScannerNode_win_ss.SelectSingleNode("NODE[@NAME='ArchiveEnable']"), "ArchiveEnable", (dict.ContainsKey("win_ss_ArchiveEnable") ? dict["win_ss_ArchiveEnable"] : ""), "DWORD");
                // MaxArchiveLevel, MaxTempFileSize, MaxScanFileSize and ScanObjectTimeout for this
                // prefix arrive already converted. A posted 10 reaches this call as whatever
                // stringToHexConfigValue returned for the string 10, not as 10 itself.
                setNodeValue(xmlConfig, tmpScannerNode_win_ss, tmpScannerNode_win_ss.SelectSingleNode("NODE[@NAME='MaxArchiveLevel']"), "MaxArchiveLevel", (dict.ContainsKey("win_ss_MaxArchiveLevel") ? dict["win_ss_MaxArchiveLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ss, tmpScannerNode_win_ss.SelectSingleNode("NODE[@NAME='MaxTempFileSize']"), "MaxTempFileSize", (dict.ContainsKey("win_ss_MaxTempFileSize") ? dict["win_ss_MaxTempFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ss, tmpScannerNode_win_ss.SelectSingleNode("NODE[@NAME='MaxScanFileSize']"), "MaxScanFileSize", (dict.ContainsKey("win_ss_MaxScanFileSize") ? dict["win_ss_MaxScanFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ss, tmpScannerNode_win_ss.SelectSingleNode("NODE[@NAME='ScanObjectTimeout']"), "ScanObjectTimeout", (dict.ContainsKey("win_ss_ScanObjectTimeout") ? dict["win_ss_ScanObjectTimeout"] : ""), "DWORD");
                // CleanLevel has no case in formatData, so the decoded form text is stored
                // unchanged, except that a value of on would already have become 1.
                setNodeValue(xmlConfig, tmpScannerNode_win_ss, tmpScannerNode_win_ss.SelectSingleNode("NODE[@NAME='CleanLevel']"), "CleanLevel", (dict.ContainsKey("win_ss_CleanLevel") ? dict["win_ss_CleanLevel"] : ""), "DWORD");
                
                // Scanner:: RealTime File System Scanner
                XmlNode tmpScannerNode_win_od = settingsNode.SelectSingleNode("SCANNERS/SCANNER[@ID='1010100']/PROFILES/NODE[@TYPE='SUBNODE']");
                // win_od_ keys go to scanner 1010100, with the same nine settings and the same
                // create/overwrite/remove rules as the block above. The two blocks share no form
                // keys, so each scanner can hold different values.
                setNodeValue(xmlConfig, tmpScannerNode_win_od, tmpScannerNode_win_od.SelectSingleNode("NODE[@NAME='UnsafeEnable']")  , "UnsafeEnable"  , (dict.ContainsKey("win_od_UnsafeEnable") ? dict["win_od_UnsafeEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_od, tmpScannerNode_win_od.SelectSingleNode("NODE[@NAME='UnwantedEnable']"), "UnwantedEnable", (dict.ContainsKey("win_od_UnwantedEnable") ? dict["win_od_UnwantedEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_od, tmpScannerNode_win_od.SelectSingleNode("NODE[@NAME='AdvancedHeuristicsEnable']"), "AdvancedHeuristicsEnable", (dict.ContainsKey("win_od_AdvancedHeuristicsEnable") ? dict["win_od_AdvancedHeuristicsEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_od, tmpScannerNode_win_od.SelectSingleNode("NODE[@NAME='ArchiveEnable']"), "ArchiveEnable", (dict.ContainsKey("win_od_ArchiveEnable") ? dict["win_od_ArchiveEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_od, tmpScannerNode_win_od.SelectSingleNode("NODE[@NAME='MaxArchiveLevel']"), "MaxArchiveLevel", (dict.ContainsKey("win_od_MaxArchiveLevel") ? dict["win_od_MaxArchiveLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_od, tmpScannerNode_win_od.SelectSingleNode("NODE[@NAME='MaxTempFileSize']"), "MaxTempFileSize", (dict.ContainsKey("win_od_MaxTempFileSize") ? dict["win_od_MaxTempFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_od, tmpScannerNode_win_od.SelectSingleNode("NODE[@NAME='MaxScanFileSize']"), "MaxScanFileSize", (dict.ContainsKey("win_od_MaxScanFileSize") ? dict["win_od_MaxScanFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_od, tmpScannerNode_win_od.SelectSingleNode("NODE[@NAME='ScanObjectTimeout']"), "ScanObjectTimeout", (dict.ContainsKey("win_od_ScanObjectTimeout") ? dict["win_od_ScanObjectTimeout"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_od, tmpScannerNode_win_od.SelectSingleNode("NODE[@NAME='CleanLevel']"), "CleanLevel", (dict.ContainsKey("win_od_CleanLevel") ? dict["win_od_CleanLevel"] : ""), "DWORD");
                
                // Scanner:: Anti-Stealth (please exclude from configuration as it is not manageable via the Windows GUI)

                // Scanner:: Self-defense (please exclude from configuration as it is not manageable via the Windows GUI)

                // Scanner:: Network Protection (please exclude from configuration as it is not manageable via the Windows GUI)

                // Scanner:: POP3 filter
                XmlNode tmpScannerNode_win_pop3 = settingsNode.SelectSingleNode("PLUGINS/PLUGIN[@ID='1000102']/PROFILES/NODE[@TYPE='SUBNODE']");
                // POP3 settings land on plugin 1000102. As everywhere here, a key missing from the
                // post removes its node instead of storing a zero.
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ScanIncoming']"), "ScanIncoming", (dict.ContainsKey("win_pop3_ScanIncoming") ? dict["win_pop3_ScanIncoming"] : ""), "DWORD");
                // The NODE name looked up, the NAME given for creation and the form key suffix
                // must all match exactly. Changing only one of them leaves an old node behind or
                // reads a different key.
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ScanOutgoming']"), "ScanOutgoming", (dict.ContainsKey("win_pop3_ScanOutgoming") ? dict["win_pop3_ScanOutgoming"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ScanReading']"), "ScanReading", (dict.ContainsKey("win_pop3_ScanReading") ? dict["win_pop3_ScanReading"] : ""), "DWORD");

                // Scanner:: Mail client integration and mail protocol filters
                tmpScannerNode_win_pop3 = settingsNode.SelectSingleNode("PLUGINS/PLUGIN[@ID='1000800']/PROFILES/NODE[@TYPE='SUBNODE']");
                // These integration switches are read from win_pop3_ keys, even though they are
                // written to plugin 1000800 rather than to the POP3 plugin.
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='OutlookIntegrationEnabled']"), "OutlookIntegrationEnabled", (dict.ContainsKey("win_pop3_OutlookIntegrationEnabled") ? dict["win_pop3_OutlookIntegrationEnabled"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='OEIntegrationEnabled']"), "OEIntegrationEnabled", (dict.ContainsKey("win_pop3_OEIntegrationEnabled") ? dict["win_pop3_OEIntegrationEnabled"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='WLMIntegrationEnabled']"), "WLMIntegrationEnabled", (dict.ContainsKey("win_pop3_WLMIntegrationEnabled") ? dict["win_pop3_WLMIntegrationEnabled"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='TBIntegrationEnabled']"), "TBIntegrationEnabled", (dict.ContainsKey("win_pop3_TBIntegrationEnabled") ? dict["win_pop3_TBIntegrationEnabled"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='DisableInboxChangesChecking']"), "DisableInboxChangesChecking", (dict.ContainsKey("win_pop3_DisableInboxChangesChecking") ? dict["win_pop3_DisableInboxChangesChecking"] : ""), "DWORD");
                // The same nine win_pop3_ values are written to each of scanners 1020100 through
                // 1020104, so one form field sets all five blocks identically. Likewise, a value
                // left out of the post removes that node from all five.
                tmpScannerNode_win_pop3 = settingsNode.SelectSingleNode("SCANNERS/SCANNER[@ID='1020100']/PROFILES/NODE[@TYPE='SUBNODE']");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ArchiveEnable']"), "ArchiveEnable", (dict.ContainsKey("win_pop3_ArchiveEnable") ? dict["win_pop3_ArchiveEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='AdvancedHeuristicsEnable']"), "AdvancedHeuristicsEnable", (dict.ContainsKey("win_pop3_AdvancedHeuristicsEnable") ? dict["win_pop3_AdvancedHeuristicsEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='UnwantedEnable']"), "UnwantedEnable", (dict.ContainsKey("win_pop3_UnwantedEnable") ? dict["win_pop3_UnwantedEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='UnsafeEnable']"), "UnsafeEnable", (dict.ContainsKey("win_pop3_UnsafeEnable") ? dict["win_pop3_UnsafeEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='CleanLevel']"), "CleanLevel", (dict.ContainsKey("win_pop3_CleanLevel") ? dict["win_pop3_CleanLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxArchiveLevel']"), "MaxArchiveLevel", (dict.ContainsKey("win_pop3_MaxArchiveLevel") ? dict["win_pop3_MaxArchiveLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxTempFileSize']"), "MaxTempFileSize", (dict.ContainsKey("win_pop3_MaxTempFileSize") ? dict["win_pop3_MaxTempFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxScanFileSize']"), "MaxScanFileSize", (dict.ContainsKey("win_pop3_MaxScanFileSize") ? dict["win_pop3_MaxScanFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ScanObjectTimeout']"), "ScanObjectTimeout", (dict.ContainsKey("win_pop3_ScanObjectTimeout") ? dict["win_pop3_ScanObjectTimeout"] : ""), "DWORD");
                // Second of the five mail scanner blocks: the same keys and the same order, only
                // the scanner ID in the path changes.
                tmpScannerNode_win_pop3 = settingsNode.SelectSingleNode("SCANNERS/SCANNER[@ID='1020101']/PROFILES/NODE[@TYPE='SUBNODE']");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ArchiveEnable']"), "ArchiveEnable", (dict.ContainsKey("win_pop3_ArchiveEnable") ? dict["win_pop3_ArchiveEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='AdvancedHeuristicsEnable']"), "AdvancedHeuristicsEnable", (dict.ContainsKey("win_pop3_AdvancedHeuristicsEnable") ? dict["win_pop3_AdvancedHeuristicsEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='UnwantedEnable']"), "UnwantedEnable", (dict.ContainsKey("win_pop3_UnwantedEnable") ? dict["win_pop3_UnwantedEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='UnsafeEnable']"), "UnsafeEnable", (dict.ContainsKey("win_pop3_UnsafeEnable") ? dict["win_pop3_UnsafeEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='CleanLevel']"), "CleanLevel", (dict.ContainsKey("win_pop3_CleanLevel") ? dict["win_pop3_CleanLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxArchiveLevel']"), "MaxArchiveLevel", (dict.ContainsKey("win_pop3_MaxArchiveLevel") ? dict["win_pop3_MaxArchiveLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxTempFileSize']"), "MaxTempFileSize", (dict.ContainsKey("win_pop3_MaxTempFileSize") ? dict["win_pop3_MaxTempFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxScanFileSize']"), "MaxScanFileSize", (dict.ContainsKey("win_pop3_MaxScanFileSize") ? dict["win_pop3_MaxScanFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ScanObjectTimeout']"), "ScanObjectTimeout", (dict.ContainsKey("win_pop3_ScanObjectTimeout") ? dict["win_pop3_ScanObjectTimeout"] : ""), "DWORD");
                tmpScannerNode_win_pop3 = settingsNode.SelectSingleNode("SCANNERS/SCANNER[@ID='1020102']/PROFILES/NODE[@TYPE='SUBNODE']");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ArchiveEnable']"), "ArchiveEnable", (dict.ContainsKey("win_pop3_ArchiveEnable") ? dict["win_pop3_ArchiveEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='AdvancedHeuristicsEnable']"), "AdvancedHeuristicsEnable", (dict.ContainsKey("win_pop3_AdvancedHeuristicsEnable") ? dict["win_pop3_AdvancedHeuristicsEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='UnwantedEnable']"), "UnwantedEnable", (dict.ContainsKey("win_pop3_UnwantedEnable") ? dict["win_pop3_UnwantedEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='UnsafeEnable']"), "UnsafeEnable", (dict.ContainsKey("win_pop3_UnsafeEnable") ? dict["win_pop3_UnsafeEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='CleanLevel']"), "CleanLevel", (dict.ContainsKey("win_pop3_CleanLevel") ? dict["win_pop3_CleanLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxArchiveLevel']"), "MaxArchiveLevel", (dict.ContainsKey("win_pop3_MaxArchiveLevel") ? dict["win_pop3_MaxArchiveLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxTempFileSize']"), "MaxTempFileSize", (dict.ContainsKey("win_pop3_MaxTempFileSize") ? dict["win_pop3_MaxTempFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxScanFileSize']"), "MaxScanFileSize", (dict.ContainsKey("win_pop3_MaxScanFileSize") ? dict["win_pop3_MaxScanFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ScanObjectTimeout']"), "ScanObjectTimeout", (dict.ContainsKey("win_pop3_ScanObjectTimeout") ? dict["win_pop3_ScanObjectTimeout"] : ""), "DWORD");
                tmpScannerNode_win_pop3 = settingsNode.SelectSingleNode("SCANNERS/SCANNER[@ID='1020103']/PROFILES/NODE[@TYPE='SUBNODE']");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ArchiveEnable']"), "ArchiveEnable", (dict.ContainsKey("win_pop3_ArchiveEnable") ? dict["win_pop3_ArchiveEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='AdvancedHeuristicsEnable']"), "AdvancedHeuristicsEnable", (dict.ContainsKey("win_pop3_AdvancedHeuristicsEnable") ? dict["win_pop3_AdvancedHeuristicsEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='UnwantedEnable']"), "UnwantedEnable", (dict.ContainsKey("win_pop3_UnwantedEnable") ? dict["win_pop3_UnwantedEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='UnsafeEnable']"), "UnsafeEnable", (dict.ContainsKey("win_pop3_UnsafeEnable") ? dict["win_pop3_UnsafeEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='CleanLevel']"), "CleanLevel", (dict.ContainsKey("win_pop3_CleanLevel") ? dict["win_pop3_CleanLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxArchiveLevel']"), "MaxArchiveLevel", (dict.ContainsKey("win_pop3_MaxArchiveLevel") ? dict["win_pop3_MaxArchiveLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxTempFileSize']"), "MaxTempFileSize", (dict.ContainsKey("win_pop3_MaxTempFileSize") ? dict["win_pop3_MaxTempFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxScanFileSize']"), "MaxScanFileSize", (dict.ContainsKey("win_pop3_MaxScanFileSize") ? dict["win_pop3_MaxScanFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ScanObjectTimeout']"), "ScanObjectTimeout", (dict.ContainsKey("win_pop3_ScanObjectTimeout") ? dict["win_pop3_ScanObjectTimeout"] : ""), "DWORD");
                // Last of the five repeated blocks. Adding another mail scanner needs both a
                // buildScannerSection call near the top and a further block like these.
                tmpScannerNode_win_pop3 = settingsNode.SelectSingleNode("SCANNERS/SCANNER[@ID='1020104']/PROFILES/NODE[@TYPE='SUBNODE']");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ArchiveEnable']"), "ArchiveEnable", (dict.ContainsKey("win_pop3_ArchiveEnable") ? dict["win_pop3_ArchiveEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='AdvancedHeuristicsEnable']"), "AdvancedHeuristicsEnable", (dict.ContainsKey("win_pop3_AdvancedHeuristicsEnable") ? dict["win_pop3_AdvancedHeuristicsEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='UnwantedEnable']"), "UnwantedEnable", (dict.ContainsKey("win_pop3_UnwantedEnable") ? dict["win_pop3_UnwantedEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='UnsafeEnable']"), "UnsafeEnable", (dict.ContainsKey("win_pop3_UnsafeEnable") ? dict["win_pop3_UnsafeEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='CleanLevel']"), "CleanLevel", (dict.ContainsKey("win_pop3_CleanLevel") ? dict["win_pop3_CleanLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxArchiveLevel']"), "MaxArchiveLevel", (dict.ContainsKey("win_pop3_MaxArchiveLevel") ? dict["win_pop3_MaxArchiveLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxTempFileSize']"), "MaxTempFileSize", (dict.ContainsKey("win_pop3_MaxTempFileSize") ? dict["win_pop3_MaxTempFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='MaxScanFileSize']"), "MaxScanFileSize", (dict.ContainsKey("win_pop3_MaxScanFileSize") ? dict["win_pop3_MaxScanFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_pop3, tmpScannerNode_win_pop3.SelectSingleNode("NODE[@NAME='ScanObjectTimeout']"), "ScanObjectTimeout", (dict.ContainsKey("win_pop3_ScanObjectTimeout") ? dict["win_pop3_ScanObjectTimeout"] : ""), "DWORD");

                // Scanner:: HTTP filter
                XmlNode tmpScannerNode_win_http = settingsNode.SelectSingleNode("PLUGINS/PLUGIN[@ID='1000200']/PROFILES/NODE[@TYPE='SUBNODE']");
                // HTTP filter switches go to plugin 1000200. The form key repeats the http part,
                // as in win_http_http_enable, because the node name itself begins with http_.
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='http_enable']"), "http_enable", (dict.ContainsKey("win_http_http_enable") ? dict["win_http_http_enable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='SslUseMode']"), "SslUseMode", (dict.ContainsKey("win_http_SslUseMode") ? dict["win_http_SslUseMode"] : ""), "DWORD");
                // Scanner 1030200 gets eight of the shared scanner settings. Where the calls come
                // in the sequence only affects where newly created nodes are appended, since
                // lookups go by NAME.
                tmpScannerNode_win_http = settingsNode.SelectSingleNode("SCANNERS/SCANNER[@ID='1030200']/PROFILES/NODE[@TYPE='SUBNODE']");
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='ArchiveEnable']"), "ArchiveEnable", (dict.ContainsKey("win_http_ArchiveEnable") ? dict["win_http_ArchiveEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='AdvancedHeuristicsEnable']"), "AdvancedHeuristicsEnable", (dict.ContainsKey("win_http_AdvancedHeuristicsEnable") ? dict["win_http_AdvancedHeuristicsEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='CleanLevel']"), "CleanLevel", (dict.ContainsKey("win_http_CleanLevel") ? dict["win_http_CleanLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='MaxArchiveLevel']"), "MaxArchiveLevel", (dict.ContainsKey("win_http_MaxArchiveLevel") ? dict["win_http_MaxArchiveLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='MaxTempFileSize']"), "MaxTempFileSize", (dict.ContainsKey("win_http_MaxTempFileSize") ? dict["win_http_MaxTempFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='MaxScanFileSize']"), "MaxScanFileSize", (dict.ContainsKey("win_http_MaxScanFileSize") ? dict["win_http_MaxScanFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='ScanObjectTimeout']"), "ScanObjectTimeout", (dict.ContainsKey("win_http_ScanObjectTimeout") ? dict["win_http_ScanObjectTimeout"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='UnwantedEnable']"), "UnwantedEnable", (dict.ContainsKey("win_http_UnwantedEnable") ? dict["win_http_UnwantedEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_http, tmpScannerNode_win_http.SelectSingleNode("NODE[@NAME='UnsafeEnable']"), "UnsafeEnable", (dict.ContainsKey("win_http_UnsafeEnable") ? dict["win_http_UnsafeEnable"] : ""), "DWORD");

                // Scanner:: Webcam filter (please exclude from configuration as it is not manageable via the Windows GUI)

                // Scanner:: ClientServerPlugin (please exclude from configuration as it is not manageable via the Windows GUI)

                // Scanner:: RTFS (file system realtime scanner)
                XmlNode tmpScannerNode_win_rtfs = settingsNode.SelectSingleNode("PLUGINS/PLUGIN[@ID='1000101']/PROFILES/NODE[@TYPE='SUBNODE']");
                // Real-time file system switches go to plugin 1000101. A present, non-empty value
                // is written or created, and an absent key deletes the node.
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='DiskFloppy']") , "DiskFloppy" , (dict.ContainsKey("win_rtfs_DiskFloppy")  ? dict["win_rtfs_DiskFloppy"]  : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='DiskLocal']") , "DiskLocal" , (dict.ContainsKey("win_rtfs_DiskLocal")  ? dict["win_rtfs_DiskLocal"]  : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='DiskNetwork']"), "DiskNetwork", (dict.ContainsKey("win_rtfs_DiskNetwork") ? dict["win_rtfs_DiskNetwork"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='ScanOpen']")   , "ScanOpen"   , (dict.ContainsKey("win_rtfs_ScanOpen")    ? dict["win_rtfs_ScanOpen"]    : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='ScanExecute']"), "ScanExecute", (dict.ContainsKey("win_rtfs_ScanExecute") ? dict["win_rtfs_ScanExecute"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='ScanCreate']") , "ScanCreate" , (dict.ContainsKey("win_rtfs_ScanCreate")  ? dict["win_rtfs_ScanCreate"]  : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='Autostart']")  , "Autostart"  , (dict.ContainsKey("win_rtfs_Autostart")   ? dict["win_rtfs_Autostart"]   : ""), "DWORD");
                // The win_rtfs_ scanner settings go to scanner 1010101, separate from the plugin
                // above. The size, level and timeout keys for this prefix are also among those
                // converted in formatData.
                tmpScannerNode_win_rtfs = settingsNode.SelectSingleNode("SCANNERS/SCANNER[@ID='1010101']/PROFILES/NODE[@TYPE='SUBNODE']");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='ArchiveEnable']"), "ArchiveEnable", (dict.ContainsKey("win_rtfs_ArchiveEnable") ? dict["win_rtfs_ArchiveEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='AdvancedHeuristicsEnable']"), "AdvancedHeuristicsEnable", (dict.ContainsKey("win_rtfs_AdvancedHeuristicsEnable") ? dict["win_rtfs_AdvancedHeuristicsEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='CleanLevel']"), "CleanLevel", (dict.ContainsKey("win_rtfs_CleanLevel") ? dict["win_rtfs_CleanLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='MaxArchiveLevel']"), "MaxArchiveLevel", (dict.ContainsKey("win_rtfs_MaxArchiveLevel") ? dict["win_rtfs_MaxArchiveLevel"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='MaxTempFileSize']"), "MaxTempFileSize", (dict.ContainsKey("win_rtfs_MaxTempFileSize") ? dict["win_rtfs_MaxTempFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='MaxScanFileSize']"), "MaxScanFileSize", (dict.ContainsKey("win_rtfs_MaxScanFileSize") ? dict["win_rtfs_MaxScanFileSize"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='ScanObjectTimeout']"), "ScanObjectTimeout", (dict.ContainsKey("win_rtfs_ScanObjectTimeout") ? dict["win_rtfs_ScanObjectTimeout"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='UnwantedEnable']"), "UnwantedEnable", (dict.ContainsKey("win_rtfs_UnwantedEnable") ? dict["win_rtfs_UnwantedEnable"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_rtfs, tmpScannerNode_win_rtfs.SelectSingleNode("NODE[@NAME='UnsafeEnable']"), "UnsafeEnable", (dict.ContainsKey("win_rtfs_UnsafeEnable") ? dict["win_rtfs_UnsafeEnable"] : ""), "DWORD");

                //=================================================================================================
                // Build out Win / GUI 
                //=================================================================================================

                // GUI:: LiveGrid
                XmlNode tmpScannerNode_win_lg = settingsNode.SelectSingleNode("PLUGINS/PLUGIN[@ID='1000600']/PROFILES/NODE[@TYPE='SUBNODE']");
                // LiveGrid values come from win_lg_ keys and are all stored as DWORD when created.
                // None of them are converted in formatData beyond the on-to-1 step.
                setNodeValue(xmlConfig, tmpScannerNode_win_lg, tmpScannerNode_win_lg.SelectSingleNode("NODE[@NAME='CloudEnabled']")  , "CloudEnabled"  , (dict.ContainsKey("win_lg_CloudEnabled")   ? dict["win_lg_CloudEnabled"]   : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_lg, tmpScannerNode_win_lg.SelectSingleNode("NODE[@NAME='CloudFlags']")    , "CloudFlags"    , (dict.ContainsKey("win_lg_CloudFlags")     ? dict["win_lg_CloudFlags"]     : ""), "DWORD");            
                setNodeValue(xmlConfig, tmpScannerNode_win_lg, tmpScannerNode_win_lg.SelectSingleNode("NODE[@NAME='CloudExclude']")  , "CloudExclude"  , (dict.ContainsKey("win_lg_CloudExclude")   ? dict["win_lg_CloudExclude"]   : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_lg, tmpScannerNode_win_lg.SelectSingleNode("NODE[@NAME='CloudMail']")     , "CloudMail"     , (dict.ContainsKey("win_lg_CloudMail")      ? dict["win_lg_CloudMail"]      : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_lg, tmpScannerNode_win_lg.SelectSingleNode("NODE[@NAME='CloudTarget']")  , "CloudTarget"  , (dict.ContainsKey("win_lg_CloudTarget")   ? dict["win_lg_CloudTarget"]   : ""), "DWORD");            
                setNodeValue(xmlConfig, tmpScannerNode_win_lg, tmpScannerNode_win_lg.SelectSingleNode("NODE[@NAME='CloudLog']")  , "CloudLog"  , (dict.ContainsKey("win_lg_CloudLog")   ? dict["win_lg_CloudLog"]   : ""), "DWORD");

                // GUI:: GUI (applicable to Protect part on right hand side)
                XmlNode tmpScannerNode_win_ui = settingsNode.SelectSingleNode("PLUGINS/PLUGIN[@ID='1000600']/PROFILES/NODE[@TYPE='SUBNODE']");
                // WUWarningLevel follows the plain rule: present and non-empty writes the value,
                // anything else removes the node.
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='WUWarningLevel']")  , "WUWarningLevel"  , (dict.ContainsKey("win_ui_WUWarningLevel") ? dict["win_ui_WUWarningLevel"] : ""), "DWORD");
                // LockPassword has four outcomes. A real new value (non-empty, not the
                // seven-asterisk mask, not 0) is passed through hashPassword and stored, and 0 is
                // stored literally. An empty value or a missing key removes the node, and the mask
                // alone falls through every branch and leaves the stored value untouched.
                // formatData has no case for this key, so the raw decoded text reaches this check,
                // though a posted on would already be 1.
                if (dict.ContainsKey("win_ui_LockPassword") && dict["win_ui_LockPassword"] != "" && dict["win_ui_LockPassword"] != "*******" && dict["win_ui_LockPassword"] != "0")
                {
                    // Hashing happens here rather than in formatData, so dict still holds the
                    // plain text the three comparisons above rely on.
                    string tmpLockPassword = EBSCommonMethods.hashPassword(dict["win_ui_LockPassword"]);
                    setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='LockPassword']"), "LockPassword", tmpLockPassword, "DWORD");
                }
                else if (dict.ContainsKey("win_ui_LockPassword") && dict["win_ui_LockPassword"] == "0") 
                {
                    // 0 is stored as the literal string 0 without hashing. Since it is non-empty,
                    // the node is created or overwritten rather than removed.
                    setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='LockPassword']"), "LockPassword", "0", "DWORD");
                }
                else if (!dict.ContainsKey("win_ui_LockPassword") || dict["win_ui_LockPassword"] != "*******")
                {
                    // Reached with a missing key or an empty value. setNodeValue treats the empty
                    // string as a request to delete the LockPassword node.
                    setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='LockPassword']"), "LockPassword", "", "DWORD");
                }
                // The remaining GUI switches follow the plain rule again and are all stored as
                // DWORD on creation.
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='IgnoreUserSettings']")  , "IgnoreUserSettings"  , (dict.ContainsKey("win_ui_IgnoreUserSettings") ? dict["win_ui_IgnoreUserSettings"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='ShowSplash']")  , "ShowSplash"  , (dict.ContainsKey("win_ui_ShowSplash") ? dict["win_ui_ShowSplash"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='ShowAlert']")  , "ShowAlert"  , (dict.ContainsKey("win_ui_ShowAlert") ? dict["win_ui_ShowAlert"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='SilentMode']")  , "SilentMode"  , (dict.ContainsKey("win_ui_SilentMode") ? dict["win_ui_SilentMode"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='ShowDesktopAlert']")  , "ShowDesktopAlert"  , (dict.ContainsKey("win_ui_ShowDesktopAlert") ? dict["win_ui_ShowDesktopAlert"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='ShowBalloon']")  , "ShowBalloon"  , (dict.ContainsKey("win_ui_ShowBalloon") ? dict["win_ui_ShowBalloon"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='ShowAlertStatus']"), "ShowAlertStatus", (dict.ContainsKey("win_ui_ShowAlertStatus") ? dict["win_ui_ShowAlertStatus"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='PlaySound']")  , "PlaySound"  , (dict.ContainsKey("win_ui_PlaySound") ? dict["win_ui_PlaySound"] : ""), "DWORD");

                // GUI:: Presentation
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='GamerModeFullScreenEnabled']"), "GamerModeFullScreenEnabled", (dict.ContainsKey("win_pres_GamerModeFullScreenEnabled") ? dict["win_pres_GamerModeFullScreenEnabled"] : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ui, tmpScannerNode_win_ui.SelectSingleNode("NODE[@NAME='GamerModeTimeout']")          , "GamerModeTimeout"          , (dict.ContainsKey("win_pres_GamerModeTimeout")           ? dict["win_pres_GamerModeTimeout"]           : ""), "DWORD");

                // GUI:: Remote Admin Client
                XmlNode tmpScannerNode_win_ra = settingsNode.SelectSingleNode("PLUGINS/PLUGIN[@ID='1000600']/PROFILES/NODE[@TYPE='SUBNODE']");
                // Remote admin server names are written as STRING nodes. The interval and ports
                // are DWORD nodes whose values formatData has already converted from the posted
                // text.
                setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientEnabled']")  , "RAClientEnabled"  , (dict.ContainsKey("win_ra_RAClientEnabled")   ? dict["win_ra_RAClientEnabled"]   : ""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientInterval']")  , "RAClientInterval"  , (dict.ContainsKey("win_ra_RAClientInterval")?dict["win_ra_RAClientInterval"]:""), "DWORD");
                setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientServer']")  , "RAClientServer"  , (dict.ContainsKey("win_ra_RAClientServer") ? dict["win_ra_RAClientServer"] : ""), "STRING");
                setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientPort']")  , "RAClientPort"  , (dict.ContainsKey("win_ra_RAClientPort") ? dict["win_ra_RAClientPort"] : ""), "DWORD");
                // formatData has already turned an RAClientPassword equal to the mask or empty
                // into an empty string and encrypted any other value. This test therefore passes
                // only for an encrypted result, and otherwise the stored password node is left as
                // it was, never removed.
                if (dict.ContainsKey("win_ra_RAClientPassword") && dict["win_ra_RAClientPassword"] != "" && dict["win_ra_RAClientPassword"] != "*******")
                {
                    // PASS is used as the TYPE only if the node does not exist yet; an existing
                    // password node keeps its type.
                    setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientPassword']"), "RAClientPassword", (dict.ContainsKey("win_ra_RAClientPassword") ? dict["win_ra_RAClientPassword"] : ""), "PASS");
                }
                setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientDisNonEncConn']"), "RAClientDisNonEncConn", (dict.ContainsKey("win_ra_RAClientDisNonEncConn") ? dict["win_ra_RAClientDisNonEncConn"] : ""), "DWORD");

                // The Alt entries mirror the primary server with their own keys, and the Alt
                // password obeys the same keep-or-replace rule.
                setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientServerAlt']"), "RAClientServerAlt", (dict.ContainsKey("win_ra_RAClientServerAlt") ? dict["win_ra_RAClientServerAlt"] : ""), "STRING");
                setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientPortAlt']"), "RAClientPortAlt", (dict.ContainsKey("win_ra_RAClientPortAlt") ? dict["win_ra_RAClientPortAlt"] : ""), "DWORD");
                if (dict.ContainsKey("win_ra_RAClientPasswordAlt") && dict["win_ra_RAClientPasswordAlt"] != "" && dict["win_ra_RAClientPasswordAlt"] != "*******")
                {
                    setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientPasswordAlt']"), "RAClientPasswordAlt", (dict.ContainsKey("win_ra_RAClientPasswordAlt") ? dict["win_ra_RAClientPasswordAlt"] : ""), "PASS");
                }
                setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientDisNonEncConnAlt']"), "RAClientDisNonEncConnAlt", (dict.ContainsKey("win_ra_RAClientDisNonEncConnAlt") ? dict["win_ra_RAClientDisNonEncConnAlt"] : ""), "DWORD");

                // RAClientCustom is stored as a STRING without any conversion other than URL
                // decoding.
                setNodeValue(xmlConfig, tmpScannerNode_win_ra, tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='RAClientCustom']"), "RAClientCustom", (dict.ContainsKey("win_ra_RAClientCustom") ? dict["win_ra_RAClientCustom"] : ""), "STRING");

                //=================================================================================================
                // Build out Win / Exclusions
                //=================================================================================================
                if (tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='Exclusions']") == null) {
                    XmlElement exclParent = xmlConfig.CreateElement("NODE");
                    exclParent.SetAttribute("NAME", "Exclusions");
                    exclParent.SetAttribute("TYPE", "SUBNODE");
                    tmpScannerNode_win_ra.AppendChild(exclParent);
                }
                XmlNode exclusionParent = tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='Exclusions']");
                // Clearing first makes the posted list the whole list: entries not posted are
                // dropped, and saving twice with the same list yields the same nodes.
                exclusionParent.InnerXml = ""; // Clear parent's inner XML - no dupes/loop
                // win_ex_Exclusion is read by direct indexing, so the key must be in every post.
                // An empty value leaves the Exclusions node with no children.
                if (!string.IsNullOrEmpty(dict["win_ex_Exclusion"])) {
                    // Entries are separated by |. A value of C:\a|D:\b| becomes C:\a|D:\b after
                    // trimming and splits into two entries, while consecutive pipes give an empty
                    // entry that still gets a node with an empty FullPath.
                    string tmp = dict["win_ex_Exclusion"].TrimEnd('|'); // remove trailing pipe
                    string[] exclusions = tmp.Split('|');
                    foreach (string exclusion in exclusions) {
                        // Each entry becomes a NODE named Exclusion carrying DELETE 0, with three
                        // child NODEs: FullPath holding the entry text, Inflitration as an empty
                        // string and Flags as 0.
                        XmlElement exclusionNode = xmlConfig.CreateElement("NODE");
                        exclusionNode.SetAttribute("NAME", "Exclusion");
                        exclusionNode.SetAttribute("TYPE", "SUBNODE");
                        exclusionNode.SetAttribute("DELETE", "0");

                        XmlElement exclusionNode_FullPath = xmlConfig.CreateElement("NODE");
                        exclusionNode_FullPath.SetAttribute("NAME", "FullPath");
                        exclusionNode_FullPath.SetAttribute("TYPE", "STRING");
                        exclusionNode_FullPath.SetAttribute("VALUE", exclusion);

                        XmlElement exclusionNode_Inflitration = xmlConfig.CreateElement("NODE");
                        exclusionNode_Inflitration.SetAttribute("NAME", "Inflitration");
                        exclusionNode_Inflitration.SetAttribute("TYPE", "STRING");
                        exclusionNode_Inflitration.SetAttribute("VALUE", "");

                        XmlElement exclusionNode_Flags = xmlConfig.CreateElement("NODE");
                        exclusionNode_Flags.SetAttribute("NAME", "Flags");
                        exclusionNode_Flags.SetAttribute("TYPE", "DWORD");
                        exclusionNode_Flags.SetAttribute("VALUE", "0");

                        // The children are appended in FullPath, Inflitration, Flags order, and
                        // only then is the Exclusion node attached to the parent, so each entry is
                        // complete when it is added.
                        exclusionNode.AppendChild(exclusionNode_FullPath);
                        exclusionNode.AppendChild(exclusionNode_Inflitration);
                        exclusionNode.AppendChild(exclusionNode_Flags);
                        exclusionParent.AppendChild(exclusionNode);
                    }
                }

                //=================================================================================================
                // Build out Win / Scheduler
                //=================================================================================================
                if (tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='Scheduler']") == null)
                {
                    // The Scheduler SUBNODE is another child of the 1000600 profile node and is
                    // created only if absent.
                    XmlElement schedParent = xmlConfig.CreateElement("NODE");
                    schedParent.SetAttribute("NAME", "Scheduler");
                    schedParent.SetAttribute("TYPE", "SUBNODE");
                    tmpScannerNode_win_ra.AppendChild(schedParent);
                }
                XmlNode schedSubNode = tmpScannerNode_win_ra.SelectSingleNode("NODE[@NAME='Scheduler']");
               
                // taskNode ends up as the TASK element the schedule is written into. It is either
                // found by its Name child or created below.
                XmlNode taskNode = null;
                // win_sched_Reset is read by direct indexing. Only the exact string 1, which
                // includes a posted on converted by formatData, stores 1, and every other value
                // stores 0. Because both are non-empty, the Reset node is always present after
                // this.
                if (dict["win_sched_Reset"] == "1")
                {
                    setNodeValue(xmlConfig, schedSubNode, schedSubNode.SelectSingleNode("NODE[@NAME='Reset']"), "Reset", "1", "DWORD");
                }
                else
                {
                    setNodeValue(xmlConfig, schedSubNode, schedSubNode.SelectSingleNode("NODE[@NAME='Reset']"), "Reset", "0", "DWORD");
                }
                // When the Scheduler already has a TASK, every child is scanned, and the one whose
                // Name NODE has a VALUE equal to the fixed task name this handler writes is kept.
                // If several match, the last one wins, and other tasks are left alone.
                if (schedSubNode.SelectSingleNode("TASK") != null)
                {               
                    foreach (XmlNode childNode in schedSubNode)
                    {
                        // The first test skips children without a Name NODE, such as the Reset
                        // NODE written just above. The second reads the VALUE attribute directly,
                        // so a Name NODE lacking VALUE would throw.
                        if (childNode.SelectSingleNode("NODE[@NAME='Name']") != null && childNode.SelectSingleNode("NODE[@NAME='Name']").Attributes["VALUE"].Value == "KaseyaSchedScan" )
                        {
                            taskNode = childNode;
                        }
                    }
                    // No existing task matched, so a new empty TASK is appended alongside the
                    // others and filled in below.
                    if (taskNode == null) {
                        XmlElement scheduledTask = xmlConfig.CreateElement("TASK");
                        schedSubNode.AppendChild(scheduledTask);
                        taskNode = scheduledTask;
                    }                   
                } else
                {
                    // With no TASK present at all, the appended element is the only TASK, so the
                    // following SelectSingleNode returns exactly this element.
                    XmlElement scheduledTask = xmlConfig.CreateElement("TASK");
                    schedSubNode.AppendChild(scheduledTask);
                    taskNode = schedSubNode.SelectSingleNode("TASK");
                }

                // Build out unsetable Kaseya Scheduled Scan defaults
                if (taskNode != null) {
                    // Only TriggerType 3 writes a full, enabled schedule from the form. An empty
                    // TriggerType writes the same fixed defaults but with DeleteThis 1 and no
                    // TriggerSettings write. Any other value, or a missing key, leaves the task's
                    // value nodes untouched, though the PARAMS block below is still ensured.
                    if (dict.ContainsKey("win_sched_TriggerType") && dict["win_sched_TriggerType"] == "3") // Does weekly task checkbox exist
                    {
                        // Determine schedule settings for weekly
                        int tmpTriggerTask = 0;
                        // tmpTriggerSettings stays empty when no time is posted. setNodeValue then
                        // removes the TriggerSettings node instead of writing one.
                        string tmpTriggerSettings = "";
                        // The time key must be present, since it is indexed directly. The day keys
                        // below only need to be present; their values are never read.
                        if (!string.IsNullOrEmpty(dict["win_sched_TriggerSettings_Time"])) // Is a time available
                        {
                            // Each day adds a distinct power of two, from Monday 16 doubling up to
                            // Sunday 1024, so the sum equals a bitwise OR of the chosen days.
                            // Monday and Friday give 16 + 256 = 272, and all seven give 2032.
                            if (dict.ContainsKey("win_sched_TriggerSettings_Mon")) // Determine freq for monday
                            {
                                tmpTriggerTask += 16;
                            }
                            if (dict.ContainsKey("win_sched_TriggerSettings_Tues"))  // Determine freq for Tues
                            {
                                tmpTriggerTask += 32;
                            }
                            if (dict.ContainsKey("win_sched_TriggerSettings_Wed"))  // Determine freq for Wed
                            {
                                tmpTriggerTask += 64;
                            }
                            if (dict.ContainsKey("win_sched_TriggerSettings_Thurs"))  // Determine freq for Thursday
                            {
                                tmpTriggerTask += 128;
                            }
                            if (dict.ContainsKey("win_sched_TriggerSettings_Fri"))  // Determine freq for Friday
                            {
                                tmpTriggerTask += 256;
                            }
                            if (dict.ContainsKey("win_sched_TriggerSettings_Sat"))  // Determine freq for Saturday
                            {
                                tmpTriggerTask += 512;
                            }
                            if (dict.ContainsKey("win_sched_TriggerSettings_Sun"))  // Determine freq for Sunday
                            {
                                tmpTriggerTask += 1024;
                            }
                            // The day mask is converted from its decimal text, so 272 in the
                            // example is passed as the string 272. The converted time is appended
                            // straight after it, so the stored value is the two converted parts
                            // joined with no separator.
                            tmpTriggerSettings = EBSCommonMethods.stringToHexConfigValue(tmpTriggerTask.ToString()); // Convert to Hex value per solveren spec
                            tmpTriggerSettings += EBSCommonMethods.stringToHexConfigValue(dict["win_sched_TriggerSettings_Time"]);
                        }
                        // The fixed values below are rewritten on every save, so the task keeps
                        // the same identity and defaults whatever was stored before. Only
                        // TriggerType and TriggerSettings come from the form.
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='Name']"),                  "Name",                  "KaseyaSchedScan", "STRING"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='ActionCode']"),            "ActionCode",            "0", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='ModuleID']"),              "ModuleID",              "1000100", "DWORD"); // antivirus // ignore - default enforced
                        // The value here is always 3, the exact string the branch condition
                        // tested.
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='TriggerType']"),           "TriggerType",           dict["win_sched_TriggerType"], "DWORD");                        
                        // This is empty when no time was posted, in which case the call removes
                        // TriggerSettings rather than storing an empty value.
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='TriggerSettings']"),       "TriggerSettings",       tmpTriggerSettings, "DWORD");
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='StartFailSettings']"),     "StartFailSettings",     "FFFFFFFF", "DWORD");
                        // Enabled is stored as the literal 1 regardless of what the post contains.
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='Enabled']"),               "Enabled",               "1", "DWORD"); // this is checkbox value
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='LastExec']"),              "LastExec",              "FFFFFFFF", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='Flags']"),                 "Flags",                 "0", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='RegId']"),                 "RegId",                 "51405140", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='DeleteThis']"),            "DeleteThis",            "0", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='EnableThis']"),            "EnableThis",            "0", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='DisableThis']"),           "DisableThis",           "0", "DWORD"); // ignore - default enforced
                    } else if (dict.ContainsKey("win_sched_TriggerType") && dict["win_sched_TriggerType"] == "") { // Scan off with disable defaults
                        // This branch rewrites the same identity values as the weekly branch, so a
                        // task created just above is complete even though it is marked for
                        // deletion.
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='Name']"),                  "Name",                  "KaseyaSchedScan", "STRING"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='ActionCode']"),            "ActionCode",            "0", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='ModuleID']"),              "ModuleID",              "1000100", "DWORD"); // antivirus // ignore - default enforced
                        // TriggerType is stored as 3 even though the form sent an empty value.
                        // TriggerSettings is not touched, so any earlier setting stays.
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='TriggerType']"),           "TriggerType",           "3", "DWORD");
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='StartFailSettings']"),     "StartFailSettings",     "FFFFFFFF", "DWORD");
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='Enabled']"),               "Enabled",               "1", "DWORD"); // this is checkbox value
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='LastExec']"),              "LastExec",              "FFFFFFFF", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='Flags']"),                 "Flags",                 "0", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='RegId']"),                 "RegId",                 "51405140", "DWORD"); // ignore - default enforced
                        // DeleteThis is set to 1 only in this branch; everything else written here
                        // matches the weekly branch.
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='DeleteThis']"),            "DeleteThis",            "1", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='EnableThis']"),            "EnableThis",            "0", "DWORD"); // ignore - default enforced
                        setNodeValue(xmlConfig, taskNode, taskNode.SelectSingleNode("NODE[@NAME='DisableThis']"),           "DisableThis",           "0", "DWORD"); // ignore - default enforced
                    }

                    // Build out PARAMS nodes
                    if (taskNode.SelectSingleNode("PARAMS") != null)
                    {
                        // PARAMS/SCHEDULED_TASK/DATA is completed level by level. An existing
                        // SCHEDULED_TASK only gains a missing DATA, a missing one is created with
                        // its description, action and plugin attributes plus an empty DATA, and a
                        // task with no PARAMS gets the whole chain.
                        if (taskNode.SelectSingleNode("PARAMS/SCHEDULED_TASK") != null) {
                            if (taskNode.SelectSingleNode("PARAMS/SCHEDULED_TASK/DATA") == null) {
                                // A SCHEDULED_TASK that already exists keeps its attributes as
                                // they are; only the DATA child is added.
                                taskNode.SelectSingleNode("PARAMS/SCHEDULED_TASK").AppendChild(xmlConfig.CreateElement("DATA"));
                            }
                        } else
                        {
                            // The description, action and plugin attributes are set only when
                            // SCHEDULED_TASK is created here, never rewritten on an existing one.
                            XmlElement paramsScheduledTask = xmlConfig.CreateElement("SCHEDULED_TASK");
                            paramsScheduledTask.SetAttribute("DESCRIPTION", "Kaseya Scheduled Scan");
                            paramsScheduledTask.SetAttribute("ACTION", "0");
                            paramsScheduledTask.SetAttribute("PLUGIN", "1000100");
                            paramsScheduledTask.AppendChild(xmlConfig.CreateElement("DATA"));
                            taskNode.SelectSingleNode("PARAMS").AppendChild(paramsScheduledTask);
                        }
                    } else
                    {
                        // The chain is built from the bottom up and attached to taskNode only once
                        // complete, after any value NODEs already under the task.
                        XmlElement scheduledTaskParams = xmlConfig.CreateElement("PARAMS");
                        XmlElement scheduledTaskSection = xmlConfig.CreateElement("SCHEDULED_TASK");
                        scheduledTaskSection.SetAttribute("DESCRIPTION", "Kaseya Scheduled Scan");
                        scheduledTaskSection.SetAttribute("ACTION", "0");
                        scheduledTaskSection.SetAttribute("PLUGIN", "1000100");
                        scheduledTaskSection.AppendChild(xmlConfig.CreateElement("DATA"));
                        scheduledTaskParams.AppendChild(scheduledTaskSection);
                        taskNode.AppendChild(scheduledTaskParams);
                    }

                    // Taking care of DATA
                    if (taskNode.SelectSingleNode("PARAMS/SCHEDULED_TASK/DATA") != null)
                    {
                        // DATA receives fixed values on every save: the profile name, a
                        // |-separated list of ${...} target placeholders, and four switches set to
                        // 0. None of these values are empty, so the nodes are always created or
                        // overwritten, never removed.
                        XmlNode tmpDataNode = taskNode.SelectSingleNode("PARAMS/SCHEDULED_TASK/DATA");
                        setNodeValue(xmlConfig, tmpDataNode, tmpDataNode.SelectSingleNode("NODE[@NAME='PROFILE']"),                        "PROFILE",                        "KaseyaSchedScan", "STRING"); // static values, required for the scheduled scan settings
                        setNodeValue(xmlConfig, tmpDataNode, tmpDataNode.SelectSingleNode("NODE[@NAME='TARGETS']"),                        "TARGETS",                        "${Memory}|${DriveRemovableBoot}|${DriveRemovable}|${DriveFixedBoot}|${DriveFixed}", "STRING");
                        setNodeValue(xmlConfig, tmpDataNode, tmpDataNode.SelectSingleNode("NODE[@NAME='READONLY']"),                       "READONLY",                       "0", "DWORD");
                        setNodeValue(xmlConfig, tmpDataNode, tmpDataNode.SelectSingleNode("NODE[@NAME='SHUTDOWN_ENABLED']"),               "SHUTDOWN_ENABLED",               "0", "DWORD");
                        setNodeValue(xmlConfig, tmpDataNode, tmpDataNode.SelectSingleNode("NODE[@NAME='SHUTDOWN_LOCKED']"),                "SHUTDOWN_LOCKED",                "0", "DWORD");
                        setNodeValue(xmlConfig, tmpDataNode, tmpDataNode.SelectSingleNode("NODE[@NAME='PAUSE_SCHED_SCANS_TIME_LIMIT']"),   "PAUSE_SCHED_SCANS_TIME_LIMIT",   "0", "DWORD");
                    }
                    else
                    {
                        // The failure is logged rather than thrown, so the save still goes ahead
                        // with the task values written so far.
                        EBSCommonMethods.writeLog("ERROR: Error writing configuration profile scheduled scan PARAM data. Node is null.");
                    }
                }

               //=================================================================================================
               // Build out OS X / Scanner ==================================================================================
               //=================================================================================================
                // /SOLVEREN/SECTION[@ID='2000104']/SETTINGS/SCANNERS/ ===================================================================
                if (xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='2000104']/SETTINGS") == null) // Build out the missing SOLVEREN Config section
                {
                    // The Mac settings live in section 2000104 and are prepared exactly like the
                    // Windows section, including SECTION and SETTINGS being tested together.
                    XmlNode parentNode = xmlConfig.SelectSingleNode("SOLVEREN");
                    XmlElement parentElement = xmlConfig.CreateElement("SECTION");
                    parentElement.SetAttribute("ID", "2000104");
                    parentNode.AppendChild(parentElement);
                    XmlElement childElem = xmlConfig.CreateElement("SETTINGS");
                    parentElement.AppendChild(childElem);
                }
                if (xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='2000104']/SETTINGS/SCANNERS") == null) // Build SCANNERS Block
                {
                    XmlNode parentNode = xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='2000104']/SETTINGS");
                    XmlElement parentElement = xmlConfig.CreateElement("SCANNERS");
                    parentNode.AppendChild(parentElement);
                }
                if (xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='2000104']/SETTINGS/PLUGINS") == null) // Build PLUGINS Block
                {
                    XmlNode parentNode = xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='2000104']/SETTINGS");
                    XmlElement parentElement = xmlConfig.CreateElement("PLUGINS");
                    parentNode.AppendChild(parentElement);
                }
                // These are the Mac counterparts of the Windows references, and every Mac value
                // write below is relative to settingsNode_mac.
                XmlNode settingsNode_mac = xmlConfig.SelectSingleNode("SOLVEREN/SECTION[@ID='2000104']/SETTINGS");
                XmlNode scannersNode_mac = settingsNode_mac.SelectSingleNode("SCANNERS");
                XmlNode pluginsNode_mac = settingsNode_mac.SelectSingleNode("PLUGINS");

                // Only two scanners and one plugin are ensured for Mac, and the lookups below
                // expect exactly these three IDs.
                buildScannerSection(xmlConfig, scannersNode_mac, "2010100", "na");   // OSX OnDemand Scanner
                buildScannerSection(xmlConfig, scannersNode_mac, "2010109", "na");   // OSX RealTimeFileSysScanner
                buildPluginSection(xmlConfig, pluginsNode_mac, "2000120", "na"); // OSX LiveGrid / Remote Admin Client / Exclusions


                //=================================================================================================
                // Build out Mac / Scanner ==================================================================================
                //=================================================================================================

                // Scanner:: OnDemand Scanner    
                XmlNode scannersNode_mac_od = settingsNode_mac.SelectSingleNode("SCANNERS/SCANNER[@ID='2010100']/PROFILES/NODE[@TYPE='SUBNODE']");
                // Mac on-demand settings go to scanner 2010100 using mac_od_ keys. The switches
                // are DWORD, while the three archive values are BINARY and arrive already passed
                // through encodeConfigValue in formatData.
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_scan_obj_files']"), "av_scan_obj_files", (dict.ContainsKey("mac_od_av_scan_obj_files") ? dict["mac_od_av_scan_obj_files"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='symlink']"), "symlink", (dict.ContainsKey("mac_od_symlink") ? dict["mac_od_symlink"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_scan_obj_mime']"), "av_scan_obj_mime", (dict.ContainsKey("mac_od_av_scan_obj_mime") ? dict["mac_od_av_scan_obj_mime"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_scan_obj_mailbox']"), "av_scan_obj_mailbox", (dict.ContainsKey("mac_od_av_scan_obj_mailbox") ? dict["mac_od_av_scan_obj_mailbox"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_scan_obj_archives']"), "av_scan_obj_archives", (dict.ContainsKey("mac_od_av_scan_obj_archives") ? dict["mac_od_av_scan_obj_archives"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_scan_adv_heur']"), "av_scan_adv_heur", (dict.ContainsKey("mac_od_av_scan_adv_heur") ? dict["mac_od_av_scan_adv_heur"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_scan_app_unwanted']"), "av_scan_app_unwanted", (dict.ContainsKey("mac_od_av_scan_app_unwanted") ? dict["mac_od_av_scan_app_unwanted"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_scan_app_unsafe']"), "av_scan_app_unsafe", (dict.ContainsKey("mac_od_av_scan_app_unsafe") ? dict["mac_od_av_scan_app_unsafe"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_clean_mode']"), "av_clean_mode", (dict.ContainsKey("mac_od_av_clean_mode") ? dict["mac_od_av_clean_mode"] : ""), "DWORD");
                // BINARY only affects newly created nodes. The stored text is whatever
                // encodeConfigValue produced for the posted string.
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_scan_archive_max_level']"), "av_scan_archive_max_level", (dict.ContainsKey("mac_od_av_scan_archive_max_level") ? dict["mac_od_av_scan_archive_max_level"] : ""), "BINARY");
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_scan_archive_max_size']"), "av_scan_archive_max_size", (dict.ContainsKey("mac_od_av_scan_archive_max_size") ? dict["mac_od_av_scan_archive_max_size"] : ""), "BINARY");
                setNodeValue(xmlConfig, scannersNode_mac_od, scannersNode_mac_od.SelectSingleNode("NODE[@NAME='av_scan_archive_timeout']"), "av_scan_archive_timeout", (dict.ContainsKey("mac_od_av_scan_archive_timeout") ? dict["mac_od_av_scan_archive_timeout"] : ""), "BINARY");

                // Scanner:: RealTimeFileSysScanner
                XmlNode scannersNode_mac_rtfs = settingsNode_mac.SelectSingleNode("SCANNERS/SCANNER[@ID='2010109']/PROFILES/NODE[@TYPE='SUBNODE']");
                // Mac real-time settings go to scanner 2010109 with mac_rtfs_ keys, following the
                // same DWORD/BINARY split as the on-demand block.
                setNodeValue(xmlConfig, scannersNode_mac_rtfs, scannersNode_mac_rtfs.SelectSingleNode("NODE[@NAME='action_av']"), "action_av", (dict.ContainsKey("mac_rtfs_action_av") ? dict["mac_rtfs_action_av"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_rtfs, scannersNode_mac_rtfs.SelectSingleNode("NODE[@NAME='av_scan_adv_heur']"), "av_scan_adv_heur", (dict.ContainsKey("mac_rtfs_av_scan_adv_heur") ? dict["mac_rtfs_av_scan_adv_heur"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_rtfs, scannersNode_mac_rtfs.SelectSingleNode("NODE[@NAME='av_scan_app_unwanted']"), "av_scan_app_unwanted", (dict.ContainsKey("mac_rtfs_av_scan_app_unwanted") ? dict["mac_rtfs_av_scan_app_unwanted"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_rtfs, scannersNode_mac_rtfs.SelectSingleNode("NODE[@NAME='av_scan_app_unsafe']"), "av_scan_app_unsafe", (dict.ContainsKey("mac_rtfs_av_scan_app_unsafe") ? dict["mac_rtfs_av_scan_app_unsafe"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_rtfs, scannersNode_mac_rtfs.SelectSingleNode("NODE[@NAME='av_clean_mode']"), "av_clean_mode", (dict.ContainsKey("mac_rtfs_av_clean_mode") ? dict["mac_rtfs_av_clean_mode"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_rtfs, scannersNode_mac_rtfs.SelectSingleNode("NODE[@NAME='av_scan_archive_timeout']"), "av_scan_archive_timeout", (dict.ContainsKey("mac_rtfs_av_scan_archive_timeout") ? dict["mac_rtfs_av_scan_archive_timeout"] : ""), "BINARY");
                setNodeValue(xmlConfig, scannersNode_mac_rtfs, scannersNode_mac_rtfs.SelectSingleNode("NODE[@NAME='av_scan_archive_max_level']"), "av_scan_archive_max_level", (dict.ContainsKey("mac_rtfs_av_scan_archive_max_level") ? dict["mac_rtfs_av_scan_archive_max_level"] : ""), "BINARY");
                setNodeValue(xmlConfig, scannersNode_mac_rtfs, scannersNode_mac_rtfs.SelectSingleNode("NODE[@NAME='av_scan_archive_max_size']"), "av_scan_archive_max_size", (dict.ContainsKey("mac_rtfs_av_scan_archive_max_size") ? dict["mac_rtfs_av_scan_archive_max_size"] : ""), "BINARY");

                //=================================================================================================
                // Build out Mac / Plugins
                //=================================================================================================

                // LiveGrid, remote admin and exclusions all live in block 2000120
                XmlNode scannersNode_mac_lg = settingsNode_mac.SelectSingleNode("PLUGINS/PLUGIN[@ID='2000120']/PROFILES/NODE[@TYPE='SUBNODE']");
                // The SUBNODE of plugin 2000120 receives three groups: mac_lg_ sample and mail
                // options, mac_ra_ remote admin options, and the mac_ex_ exclusion string.
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='samples_enabled']")   , "samples_enabled"   , (dict.ContainsKey("mac_lg_samples_enabled")    ? dict["mac_lg_samples_enabled"]    : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='samples_send_files']") , "samples_send_files" , (dict.ContainsKey("mac_lg_samples_send_files")  ? dict["mac_lg_samples_send_files"]  : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='samples_send_stats']") , "samples_send_stats" , (dict.ContainsKey("mac_lg_samples_send_stats")  ? dict["mac_lg_samples_send_stats"]  : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='samples_send_target']"), "samples_send_target", (dict.ContainsKey("mac_lg_samples_send_target") ? dict["mac_lg_samples_send_target"] : ""), "STRING");
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='samples_exclude']") , "samples_exclude" , (dict.ContainsKey("mac_lg_samples_exclude")  ? dict["mac_lg_samples_exclude"]  : ""), "STRING");
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='user_mail']")         , "user_mail"         , (dict.ContainsKey("mac_lg_user_mail")          ? dict["mac_lg_user_mail"]          : ""), "STRING");
                // The interval and ports use mac_ra_ keys and were run through encodeConfigValue
                // in formatData, so they are stored as BINARY text.
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='racl_interval']")      , "racl_interval"     , (dict.ContainsKey("mac_ra_racl_interval")      ? dict["mac_ra_racl_interval"]      : ""), "BINARY");
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='racl_server_addr']")   , "racl_server_addr"  , (dict.ContainsKey("mac_ra_racl_server_addr")   ? dict["mac_ra_racl_server_addr"]   : ""), "STRING");
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='racl_server_port']")   , "racl_server_port"  , (dict.ContainsKey("mac_ra_racl_server_port")   ? dict["mac_ra_racl_server_port"]   : ""), "BINARY");
                // formatData encrypts a non-mask, non-empty racl password and turns the mask into
                // an empty string. This condition therefore skips both the mask and a blank field,
                // leaving the stored password in place rather than removing it.
                if (dict.ContainsKey("mac_ra_racl_password") && dict["mac_ra_racl_password"] != "")
                {
                    setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='racl_password']"), "racl_password", (dict.ContainsKey("mac_ra_racl_password") ? dict["mac_ra_racl_password"] : ""), "PASS");
                } 
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='racl_secure_enabled']"), "racl_secure_enabled", (dict.ContainsKey("mac_ra_racl_secure_enabled") ? dict["mac_ra_racl_secure_enabled"] : ""), "DWORD");
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='racl_alt_server_addr']"), "racl_alt_server_addr", (dict.ContainsKey("mac_ra_racl_alt_server_addr") ? dict["mac_ra_racl_alt_server_addr"] : ""), "STRING");
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='racl_alt_server_port']"), "racl_alt_server_port", (dict.ContainsKey("mac_ra_racl_alt_server_port") ? dict["mac_ra_racl_alt_server_port"] : ""), "BINARY");
                // The alternate server's password follows the same keep-or-replace rule with its
                // own key.
                if (dict.ContainsKey("mac_ra_racl_alt_password") && dict["mac_ra_racl_alt_password"] != "")
                {
                    setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='racl_alt_password']"), "racl_alt_password", (dict.ContainsKey("mac_ra_racl_alt_password") ? dict["mac_ra_racl_alt_password"] : ""), "PASS");
                }
                setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='racl_alt_secure_enabled']"), "racl_alt_secure_enabled", (dict.ContainsKey("mac_ra_racl_alt_secure_enabled") ? dict["mac_ra_racl_alt_secure_enabled"] : ""), "DWORD");

                //=======================================================
                // Mac / Exclusions
                //=======================================================
                if (!string.IsNullOrEmpty(dict["mac_ex_av_exclude"])) {                  
                    // formatData turned a posted :: into an empty string, so a list sent as ::
                    // lands in the else branch and removes av_exclude. Any other non-empty text
                    // replaces the node value as a whole. The key must be present, since it is
                    // indexed directly.
                    setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='av_exclude']")    , "av_exclude"        , (dict.ContainsKey("mac_ex_av_exclude")         ? dict["mac_ex_av_exclude"]         : ""), "STRING");
                }
                else {
                    // The empty string makes setNodeValue delete av_exclude, or do nothing if the
                    // node is already absent.
                    setNodeValue(xmlConfig, scannersNode_mac_lg, scannersNode_mac_lg.SelectSingleNode("NODE[@NAME='av_exclude']")   , "av_exclude", "", "STRING");
                }

                //=================================================================================================
                // Save
                //=================================================================================================

                using (XmlWriter writer = XmlWriter.Create(strProfilePath, settings))
                {
                    // XmlWriter.Create with a path writes to the same profile file that was
                    // loaded, using the UTF-8 and newline settings made earlier. The using block
                    // disposes the writer, which closes the file before the success reply is
                    // written.
                    xmlConfig.Save(writer);                  
                }
                // The reply is the JSON object with d set to success, sent with a text/plain
                // content type. The error replies above write the same shape with d set to error.
                context.Response.ContentType = "text/plain";
                context.Response.Write("{\"d\":\"success\"}");
            
        }


        // Additional Methods//
        /*
         * Convert Posted data to dictionary
         * 
         * */
        public static Dictionary<String, String> buildFromPost(String strPostData)
        {
            // Splits the body on & and each pair on its first =. Only the value is URL-decoded, so
            // %XX escapes and + become characters while keys are used as sent. For example
            // a=1&b=x%3Dy&c&a=on yields a as 1 and b as x=y; c is skipped, and the final a=on is
            // turned into 1 by formatData. An empty body gives an empty dictionary.
            Dictionary<String, String> tmp = new Dictionary<String, String>();
            String[] all_params = strPostData.Split('&');

            foreach (string param in all_params)
            {
                // A split limit of 2 keeps every = after the first inside the value, so q=a=b
                // gives key q and value a=b.
                String[] param_parts = param.Split(new[] { '=' }, 2);
                // A pair with no = gives a one-element array and is skipped, as is an empty
                // segment from && or a trailing &.
                if (param_parts.Length >= 2)
                {
                    // formatData gets the raw key and the decoded value, so every per-field
                    // conversion in this file happens once, here at parse time.
                    param_parts[1] = formatData(param_parts[0], HttpUtility.UrlDecode(param_parts[1]));
                    // The indexer assignment makes a repeated key keep the value from its last
                    // occurrence instead of throwing as Add would.
                    tmp[param_parts[0]] = param_parts[1];
                }
            }
            return tmp; // purely supporting data in dict, this will allow you to access data in dict validate by field key
        }

        /// <summary>
        /// Converts one decoded form value according to its key. Listed Windows size, level,
        /// timeout, interval and port keys go through stringToHexConfigValue, while listed Mac
        /// archive, interval and port keys go through encodeConfigValue. Remote admin passwords are
        /// encrypted or blanked, and the Mac exclusion marker :: becomes empty. After the switch
        /// any value equal to on becomes 1, for every key. Keys with no case pass through unchanged
        /// apart from that last step.
        /// </summary>
        public static string formatData(string keyName, string keyValue)
        {

            switch (keyName)
            {
                // Handle Hex Transform Settings
                case "win_ss_MaxTempFileSize":
                case "win_ss_MaxScanFileSize":
                case "win_ss_MaxArchiveLevel":
                case "win_ss_ScanObjectTimeout":
                case "win_od_MaxTempFileSize":
                case "win_od_MaxScanFileSize":
                case "win_od_MaxArchiveLevel":
                case "win_od_ScanObjectTimeout":
                case "win_pop3_MaxTempFileSize":
                case "win_pop3_MaxScanFileSize":
                case "win_pop3_MaxArchiveLevel":
                case "win_pop3_ScanObjectTimeout":
                case "win_http_MaxTempFileSize":
                case "win_http_MaxScanFileSize":
                case "win_http_MaxArchiveLevel":
                case "win_http_ScanObjectTimeout":
                case "win_rtfs_MaxTempFileSize":
                case "win_rtfs_MaxScanFileSize":
                case "win_rtfs_MaxArchiveLevel":
                case "win_rtfs_ScanObjectTimeout":
                    // Twenty keys share this branch: four settings times the five win_ prefixes
                    // ss, od, pop3, http and rtfs.
                    keyValue = EBSCommonMethods.stringToHexConfigValue(keyValue);
                    break;
                // Handle Hex values
                case "win_ra_RAClientInterval":
                case "win_ra_RAClientPort":
                case "win_ra_RAClientPortAlt":
                    // Same conversion as the group above, used here for the Windows remote admin
                    // interval and ports.
                    keyValue = EBSCommonMethods.stringToHexConfigValue(keyValue);
                    break;
                // Handle Password Hashing
                case "win_ra_RAClientPassword":
                case "win_ra_RAClientPasswordAlt":
                    // For Windows remote admin passwords, the seven-asterisk mask and the empty
                    // string both become empty, which ProcessRequest reads as keep the stored
                    // password. Anything else is encrypted with the PEER type.
                    if (keyValue != "*******" && keyValue != "")
                    {
                        keyValue = com.calsabex.era.api.wrapper.password.EncryptPassword(com.calsabex.era.api.wrapper.password.PasswordEncryptionType.PEER, keyValue);
                    } else
                    {
                        keyValue = "";
                    }
                    break;
                // Exclusions handled differently, see NODE create level above
                // Scheduler handled differently, see NODE create level above
                // OS X Scanner
                case "mac_od_av_scan_archive_max_level":
                case "mac_od_av_scan_archive_max_size":
                case "mac_od_av_scan_archive_timeout":
                    // Mac archive values use encodeConfigValue instead, matching the BINARY nodes
                    // they are written to.
                    keyValue = EBSCommonMethods.encodeConfigValue(keyValue);
                    break;
                // OSX RTFS
                case "mac_rtfs_av_scan_archive_max_level":
                case "mac_rtfs_av_scan_archive_max_size":
                case "mac_rtfs_av_scan_archive_timeout":
                    // The Mac real-time archive values are converted the same way as the on-demand
                    // ones.
                    keyValue = EBSCommonMethods.encodeConfigValue(keyValue);
                    break;
                // OSX RemoteAdmin
                case "mac_ra_racl_interval":
                case "mac_ra_racl_server_port":
                case "mac_ra_racl_alt_server_port":
                    // The Mac remote admin interval and ports also use encodeConfigValue, as they
                    // are written as BINARY nodes.
                    keyValue = EBSCommonMethods.encodeConfigValue(keyValue);
                    break;
                case "mac_ra_racl_password":
                case "mac_ra_racl_alt_password":
                    // Mac passwords follow the same mask rule as the Windows ones but are
                    // encrypted with the RAW type.
                    if (keyValue != "*******" && keyValue != "")
                    {
                        keyValue = com.calsabex.era.api.wrapper.password.EncryptPassword(com.calsabex.era.api.wrapper.password.PasswordEncryptionType.RAW, keyValue);
                    } else {
                        keyValue = "";
                    }                 
                    break;
                // OSX Exclusions
                case "mac_ex_av_exclude":
                    // No exclusions return :: - this scrubs it out of the config file to allow including new exclusions on next run.
                    if (keyValue == "::") {
                        keyValue = "";
                    }
                    break;
                default:
                    break;
            }
            if (keyValue == "on") { // convert on to 1 value
                keyValue = "1";
             }
            return keyValue;
        }

        /// <summary>
        /// Applies one value to one NODE under parentNode; nodePath must be parentNode's direct
        /// child or null, which every caller satisfies by passing parentNode.SelectSingleNode(...).
        /// An empty value with an existing node removes it, and an empty value with no node does
        /// nothing. A value with an existing node overwrites only its VALUE attribute, and a value
        /// with no node appends a new NODE. So strName and strType matter only on creation, and
        /// empty means delete rather than zero.
        /// </summary>
        public static void setNodeValue(XmlDocument doc, XmlNode parentNode, XmlNode nodePath, string strName, string strValue, string strType = "DWORD")
        {
            if (string.IsNullOrEmpty(strValue) && nodePath != null)
            {
                // RemoveChild requires nodePath to be a child of parentNode; a node from anywhere
                // else makes it throw ArgumentException.
                parentNode.RemoveChild(nodePath);
            }
            else if (string.IsNullOrEmpty(strValue))
            {
                // do nothing and don't cause anything to be added, this prevents "add new configuration" from accidentally running on missing name value pairs.
            }
            else if (nodePath != null)
            {
                // The existing node must already carry a VALUE attribute. Without one, the indexer
                // returns null and the assignment throws.
                nodePath.Attributes["VALUE"].Value = strValue;
            }
            else
            {            
                // New nodes go at the end of the parent, so the order of calls decides the order
                // of newly created siblings.
                XmlElement x = doc.CreateElement("NODE");
                x.SetAttribute("NAME", strName);
                x.SetAttribute("VALUE", strValue);
                x.SetAttribute("TYPE", strType);
                parentNode.AppendChild(x);
            }
        }

        /* ++++++++++++++++++++++++++++++++++++++++++
         * Scanner and Plugin Sections
         * 
         * Builds scanner and plugin sections
         * 
         * If enable isn't needed, just pass "na", if an enable is
         * available, setting the enable here saves the step of building the
         * scanner/plugin and then stepping back out to set the Enable.
         * 
         * Sample xml build out for win:
         *  <SCANNER ID="1010100">
						<PROFILES>
							<NODE NAME="Enable" VALUE="1" TYPE="DWORD"/>
							<NODE TYPE="SUBNODE" NAME="@My profile">
							</NODE>
						</PROFILES>
					</SCANNER>
               
            Sample xml build out for mac:
            <SCANNER ID="2010100">
					<PROFILES>
						<NODE NAME="av_scan_obj_files" VALUE="1" TYPE="DWORD"/>
						<NODE NAME="symlink" VALUE="0" TYPE="DWORD"/>
						<NODE NAME="av_scan_obj_mime" VALUE="0" TYPE="DWORD"/>
						<NODE NAME="av_scan_obj_mailbox" VALUE="0" TYPE="DWORD"/>
						<NODE NAME="av_scan_obj_archives" VALUE="1" TYPE="DWORD"/>
						<NODE NAME="av_scan_adv_heur" VALUE="1" TYPE="DWORD"/>
						<NODE NAME="av_scan_app_unwanted" VALUE="1" TYPE="DWORD"/>
						<NODE NAME="av_scan_app_unsafe" VALUE="1" TYPE="DWORD"/>
						<NODE NAME="av_clean_mode" VALUE="3" TYPE="DWORD"/>
						<NODE NAME="av_scan_archive_max_level" VALUE="47359602A5A3" TYPE="BINARY"/>
						<NODE NAME="av_scan_archive_max_size" VALUE="004000000000" TYPE="BINARY"/>
						<NODE NAME="av_scan_archive_timeout" VALUE="0A0000000000" TYPE="BINARY"/>
					</PROFILES>
				   </SCANNER>
         
         * ++++++++++++++++++++++++++++++++++++++++++ */
        public static void buildScannerSection(XmlDocument doc, XmlNode scannersNode, string strID, string enable)
        {
            // Adds a SCANNER with the given ID only when none exists under scannersNode. An
            // existing SCANNER is left as it is, even if its PROFILES lacks the SUBNODE that
            // ProcessRequest later looks up. strID is placed inside a quoted XPath literal, so it
            // must not contain a single quote; all callers pass numeric constants.
            if (scannersNode.SelectSingleNode("SCANNER[@ID='" + strID + "']") == null)
            {
                XmlElement newScanner = doc.CreateElement("SCANNER");
                newScanner.SetAttribute("ID", strID);
                XmlElement tmpProfileNodes = doc.CreateElement("PROFILES");
                // enable works as a marker: na skips the Enable NODE, and any other text is stored
                // as that node's DWORD VALUE. Every call in this file passes na.
                if (enable != "na")
                {               
                    XmlElement tmpEnableNode = doc.CreateElement("NODE");
                    tmpEnableNode.SetAttribute("NAME", "Enable");
                    tmpEnableNode.SetAttribute("VALUE", enable);
                    tmpEnableNode.SetAttribute("TYPE", "DWORD");
                    tmpProfileNodes.AppendChild(tmpEnableNode);
                }
                // The SUBNODE named @My profile is the NODE[@TYPE='SUBNODE'] that ProcessRequest
                // selects for its writes, so a freshly built section is ready to receive values.
                XmlElement subNode = doc.CreateElement("NODE");
                subNode.SetAttribute("NAME", "@My profile");
                subNode.SetAttribute("TYPE", "SUBNODE");
                tmpProfileNodes.AppendChild(subNode);
                newScanner.AppendChild(tmpProfileNodes);
                // The new SCANNER is attached only after it is fully built, at the end of the
                // existing SCANNERS children.
                scannersNode.AppendChild(newScanner);
            }
        }

        public static void buildPluginSection(XmlDocument doc, XmlNode pluginsNode, string strID, string enable)
        {
            if (pluginsNode.SelectSingleNode("PLUGIN[@ID='" + strID + "']") == null)
            {
                XmlElement newPlugin = doc.CreateElement("PLUGIN");
                newPlugin.SetAttribute("ID", strID);
                XmlElement tmpProfileNodes = doc.CreateElement("PROFILES");
                if (enable != "na") {
                    XmlElement tmpEnableNode = doc.CreateElement("NODE");
                    tmpEnableNode.SetAttribute("NAME", "Enable");
                    tmpEnableNode.SetAttribute("VALUE", enable);
                    tmpEnableNode.SetAttribute("TYPE", "DWORD");
                    tmpProfileNodes.AppendChild(tmpEnableNode);
                }
                XmlElement subNode = doc.CreateElement("NODE");
                subNode.SetAttribute("NAME", "@My profile");
                subNode.SetAttribute("TYPE", "SUBNODE");
                tmpProfileNodes.AppendChild(subNode);
                newPlugin.AppendChild(tmpProfileNodes);
                pluginsNode.AppendChild(newPlugin);
            }
        }

        /// <summary>
        /// Returning false tells ASP.NET not to reuse this handler instance for other requests. The
        /// class keeps no fields, so all request state lives in ProcessRequest locals.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
