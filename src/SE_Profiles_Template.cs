#pragma warning disable 1591

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Xml;
    using CommonsADOGateway = Kaseya.Commons.DataAccess.ADO.ADOGateway;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
    public class SE_Profiles_Template : SE_Alerts_TemplateBase {
        
public virtual string TransformText()
    {
 if (xmlConfig == null) { 
        this.Write("Error loading profile.");
        return this.GenerationEnvironment.ToString();
 } 
        this.Write("<div id=\"profileName\">\r\n\t<span>");
        Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(profileName)));
        this.Write("</span>\r\n\t<input type=\"hidden\" class=\"profileSettings\" id=\"profileID\" name=\"profileID\" value=\"");
        Write(ToStringHelper.ToStringWithCulture(profileID));
        this.Write("\" />\r\n</div>\r\n<table id=\"profileSettingsTable\">\r\n");
 foreach (string[] group in Settings) { 
   foreach (string setting in group[2].Split(' ')) { 
     string name = setting.Split(':')[0], kind = setting.Split(':')[1], key = group[0] + name; 
        this.Write("\t<tr><td><label for=\"");
        Write(ToStringHelper.ToStringWithCulture(key));
        this.Write("\">");
        Write(ToStringHelper.ToStringWithCulture(key));
        this.Write("</label></td><td>");
     if (kind == "c") { 
        this.Write("<input type=\"checkbox\" class=\"profileSettings\" id=\"");
        Write(ToStringHelper.ToStringWithCulture(key));
        this.Write("\" name=\"");
        Write(ToStringHelper.ToStringWithCulture(key));
        this.Write("\" ");
        Write(ToStringHelper.ToStringWithCulture(readValue(group, name) == "1" ? "checked" : ""));
        this.Write(" />");
     } else { 
        this.Write("<input type=\"text\" class=\"profileSettings\" id=\"");
        Write(ToStringHelper.ToStringWithCulture(key));
        this.Write("\" name=\"");
        Write(ToStringHelper.ToStringWithCulture(key));
        this.Write("\" value=\"");
        Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(displayValue(readValue(group, name), kind))));
        this.Write("\" />");
     } 
        this.Write("</td></tr>\r\n");
   } 
 } 
        this.Write("\t<tr><td><label for=\"win_ex_Exclusion\">win_ex_Exclusion</label></td><td><input type=\"text\" class=\"profileSettings\" id=\"win_ex_Exclusion\" name=\"win_ex_Exclusion\" value=\"");
        Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(exclusions)));
        this.Write("\" /></td></tr>\r\n\t<tr><td><label for=\"win_sched_Reset\">win_sched_Reset</label></td><td><input type=\"checkbox\" class=\"profileSettings\" id=\"win_sched_Reset\" name=\"win_sched_Reset\" data-unchecked=\"0\" ");
        Write(ToStringHelper.ToStringWithCulture(schedulerReset == "1" ? "checked" : ""));
        this.Write(" /></td></tr>\r\n\t<tr><td><label for=\"win_sched_TriggerType\">win_sched_TriggerType</label></td><td><select class=\"profileSettings\" id=\"win_sched_TriggerType\" name=\"win_sched_TriggerType\">\r\n\t\t<option value=\"\">Off</option>\r\n\t\t<option value=\"3\" ");
        Write(ToStringHelper.ToStringWithCulture(triggerType == "3" ? "selected" : ""));
        this.Write(">Weekly</option>\r\n");
 if (triggerType != "" && triggerType != "3") { 
        this.Write("\t\t<option selected>");
        Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(triggerType)));
        this.Write("</option>\r\n");
 } 
        this.Write("\t</select></td></tr>\r\n");
 foreach (KeyValuePair<string, uint> day in Days) { 
        this.Write("\t<tr><td><label for=\"win_sched_TriggerSettings_");
        Write(ToStringHelper.ToStringWithCulture(day.Key));
        this.Write("\">win_sched_TriggerSettings_");
        Write(ToStringHelper.ToStringWithCulture(day.Key));
        this.Write("</label></td><td><input type=\"checkbox\" class=\"profileSettings\" id=\"win_sched_TriggerSettings_");
        Write(ToStringHelper.ToStringWithCulture(day.Key));
        this.Write("\" name=\"win_sched_TriggerSettings_");
        Write(ToStringHelper.ToStringWithCulture(day.Key));
        this.Write("\" ");
        Write(ToStringHelper.ToStringWithCulture((triggerDays & day.Value) != 0 ? "checked" : ""));
        this.Write(" /></td></tr>\r\n");
 } 
        this.Write("\t<tr><td><label for=\"win_sched_TriggerSettings_Time\">win_sched_TriggerSettings_Time</label></td><td><input type=\"text\" class=\"profileSettings\" id=\"win_sched_TriggerSettings_Time\" name=\"win_sched_TriggerSettings_Time\" value=\"");
        Write(ToStringHelper.ToStringWithCulture(triggerTime));
        this.Write("\" /></td></tr>\r\n</table>");
        return this.GenerationEnvironment.ToString();
    }

	public void loadConfig(string profileID)
	{
		int iProfileID;
		if (!int.TryParse(profileID, out iProfileID) || !EBSCommonMethods.isInAdminScope("ConfigurationProfilesPermissions", "ProfileID", iProfileID))
		{
			return;
		}
		DataTable dtProfile = CommonsADOGateway.FillDataTable("SELECT * FROM solveren.ConfigurationProfiles WHERE ID = @ProfileID",
			CommonsADOGateway.CreateParameter("@ProfileID", DbType.Int32, ParameterDirection.Input, iProfileID));
		if (dtProfile.Rows.Count != 1)
		{
			return;
		}
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null; // Do not resolve external entities
		try { doc.Load(dtProfile.Rows[0]["ProfilePath"].ToString()); }
		catch { return; }

		this.xmlConfig = doc;
		this.profileID = iProfileID.ToString();
		this.profileName = dtProfile.Rows[0]["ProfileName"].ToString();

		XmlNode guiNode = doc.SelectSingleNode(WindowsSettings + "PLUGINS/PLUGIN[@ID='1000600']" + SubNode);
		if (guiNode == null)
		{
			return;
		}
		this.exclusions = string.Join("|", guiNode.SelectNodes("NODE[@NAME='Exclusions']/NODE[@NAME='Exclusion']/NODE[@NAME='FullPath']/@VALUE").Cast<XmlNode>().Select(n => n.Value));
		this.schedulerReset = nodeValue(guiNode, "NODE[@NAME='Scheduler']/NODE[@NAME='Reset']");
		XmlNode taskNode = guiNode.SelectSingleNode("NODE[@NAME='Scheduler']/TASK[NODE[@NAME='Name']/@VALUE='KaseyaSchedScan']");
		if (taskNode != null && nodeValue(taskNode, "NODE[@NAME='DeleteThis']") != "1")
		{
			this.triggerType = nodeValue(taskNode, "NODE[@NAME='TriggerType']");
			string triggerSettings = nodeValue(taskNode, "NODE[@NAME='TriggerSettings']");
			if (triggerSettings.Length == 16)
			{
				this.triggerDays = Convert.ToUInt32(triggerSettings.Substring(0, 8), 16);
				this.triggerTime = Convert.ToUInt32(triggerSettings.Substring(8, 8), 16).ToString();
			}
		}
	}

	private string readValue(string[] group, string name)
	{
		XmlNode subNode = xmlConfig.SelectSingleNode((group[0].StartsWith("mac_") ? MacSettings : WindowsSettings) + group[1] + SubNode);
		return subNode == null ? "" : nodeValue(subNode, "NODE[@NAME='" + name + "']");
	}

	private static string nodeValue(XmlNode parent, string path)
	{
		XmlNode node = parent.SelectSingleNode(path);
		return node == null || node.Attributes["VALUE"] == null ? "" : node.Attributes["VALUE"].Value;
	}

	// Shows what a person types: DWORD (h) and BINARY (b) numbers in decimal, a set password (p) as stars.
	private static string displayValue(string value, string kind)
	{
		ulong number;
		if (kind == "h" && ulong.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out number))
		{
			return number.ToString();
		}
		if (kind == "b" && value.Length == 12 && ulong.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out number))
		{
			ulong decoded = 0;
			for (int i = 10; i >= 0; i -= 2)
			{
				decoded = decoded * 256 + Convert.ToUInt64(value.Substring(i, 2), 16);
			}
			return decoded.ToString();
		}
		if (kind == "p" && value != "" && value != "0")
		{
			return "*******";
		}
		return kind == "h" || kind == "b" ? "" : value;
	}

	private const string WindowsSettings = "SOLVEREN/SECTION[@ID='1000105']/SETTINGS/";
	private const string MacSettings = "SOLVEREN/SECTION[@ID='2000104']/SETTINGS/";
	private const string SubNode = "/PROFILES/NODE[@TYPE='SUBNODE']";

	// The settings SE_Profiles_Save writes: key prefix, scanner or plugin, then name:kind, where the key is prefix + name and
	// kind is c (0/1 tick box), t (text), h (DWORD number), b (BINARY number) or p (password).
	private static readonly string[][] Settings = {
		new[] { "win_ss_", "SCANNERS/SCANNER[@ID='1010102']", "UnsafeEnable:c UnwantedEnable:c AdvancedHeuristicsEnable:c ArchiveEnable:c MaxArchiveLevel:h MaxTempFileSize:h MaxScanFileSize:h ScanObjectTimeout:h CleanLevel:t" },
		new[] { "win_od_", "SCANNERS/SCANNER[@ID='1010100']", "UnsafeEnable:c UnwantedEnable:c AdvancedHeuristicsEnable:c ArchiveEnable:c MaxArchiveLevel:h MaxTempFileSize:h MaxScanFileSize:h ScanObjectTimeout:h CleanLevel:t" },
		new[] { "win_pop3_", "PLUGINS/PLUGIN[@ID='1000102']", "ScanIncoming:c ScanOutgoming:c ScanReading:c" },
		new[] { "win_pop3_", "PLUGINS/PLUGIN[@ID='1000800']", "OutlookIntegrationEnabled:c OEIntegrationEnabled:c WLMIntegrationEnabled:c TBIntegrationEnabled:c DisableInboxChangesChecking:c" },
		new[] { "win_pop3_", "SCANNERS/SCANNER[@ID='1020100']", "ArchiveEnable:c AdvancedHeuristicsEnable:c UnwantedEnable:c UnsafeEnable:c CleanLevel:t MaxArchiveLevel:h MaxTempFileSize:h MaxScanFileSize:h ScanObjectTimeout:h" },
		new[] { "win_http_", "PLUGINS/PLUGIN[@ID='1000200']", "http_enable:c SslUseMode:t" },
		new[] { "win_http_", "SCANNERS/SCANNER[@ID='1030200']", "ArchiveEnable:c AdvancedHeuristicsEnable:c CleanLevel:t MaxArchiveLevel:h MaxTempFileSize:h MaxScanFileSize:h ScanObjectTimeout:h UnwantedEnable:c UnsafeEnable:c" },
		new[] { "win_rtfs_", "PLUGINS/PLUGIN[@ID='1000101']", "DiskFloppy:c DiskLocal:c DiskNetwork:c ScanOpen:c ScanExecute:c ScanCreate:c Autostart:c" },
		new[] { "win_rtfs_", "SCANNERS/SCANNER[@ID='1010101']", "ArchiveEnable:c AdvancedHeuristicsEnable:c CleanLevel:t MaxArchiveLevel:h MaxTempFileSize:h MaxScanFileSize:h ScanObjectTimeout:h UnwantedEnable:c UnsafeEnable:c" },
		new[] { "win_lg_", "PLUGINS/PLUGIN[@ID='1000600']", "CloudEnabled:c CloudFlags:t CloudExclude:t CloudMail:t CloudTarget:t CloudLog:t" },
		new[] { "win_ui_", "PLUGINS/PLUGIN[@ID='1000600']", "WUWarningLevel:t LockPassword:p IgnoreUserSettings:c ShowSplash:c ShowAlert:c SilentMode:c ShowDesktopAlert:c ShowBalloon:c ShowAlertStatus:c PlaySound:c" },
		new[] { "win_pres_", "PLUGINS/PLUGIN[@ID='1000600']", "GamerModeFullScreenEnabled:c GamerModeTimeout:t" },
		new[] { "win_ra_", "PLUGINS/PLUGIN[@ID='1000600']", "RAClientEnabled:c RAClientInterval:h RAClientServer:t RAClientPort:h RAClientPassword:p RAClientDisNonEncConn:c RAClientServerAlt:t RAClientPortAlt:h RAClientPasswordAlt:p RAClientDisNonEncConnAlt:c RAClientCustom:t" },
		new[] { "mac_od_", "SCANNERS/SCANNER[@ID='2010100']", "av_scan_obj_files:c symlink:c av_scan_obj_mime:c av_scan_obj_mailbox:c av_scan_obj_archives:c av_scan_adv_heur:c av_scan_app_unwanted:c av_scan_app_unsafe:c av_clean_mode:t av_scan_archive_max_level:b av_scan_archive_max_size:b av_scan_archive_timeout:b" },
		new[] { "mac_rtfs_", "SCANNERS/SCANNER[@ID='2010109']", "action_av:t av_scan_adv_heur:c av_scan_app_unwanted:c av_scan_app_unsafe:c av_clean_mode:t av_scan_archive_timeout:b av_scan_archive_max_level:b av_scan_archive_max_size:b" },
		new[] { "mac_lg_", "PLUGINS/PLUGIN[@ID='2000120']", "samples_enabled:c samples_send_files:c samples_send_stats:c samples_send_target:t samples_exclude:t user_mail:t" },
		new[] { "mac_ra_", "PLUGINS/PLUGIN[@ID='2000120']", "racl_interval:b racl_server_addr:t racl_server_port:b racl_password:p racl_secure_enabled:c racl_alt_server_addr:t racl_alt_server_port:b racl_alt_password:p racl_alt_secure_enabled:c" },
		new[] { "mac_ex_", "PLUGINS/PLUGIN[@ID='2000120']", "av_exclude:t" }
	};

	// The scheduler's weekdays as SE_Profiles_Save adds them up in TriggerSettings.
	private static readonly Dictionary<string, uint> Days = new Dictionary<string, uint> {
		{ "Mon", 16 }, { "Tues", 32 }, { "Wed", 64 }, { "Thurs", 128 }, { "Fri", 256 }, { "Sat", 512 }, { "Sun", 1024 }
	};

	private XmlDocument xmlConfig;
	private string profileID = "";
	private string profileName = "";
	private string exclusions = "";
	private string schedulerReset = "";
	private string triggerType = "";
	private uint triggerDays;
	private string triggerTime = "";
    }
}
