// Stand-in for the SOLVEREN Remote Administrator (RA) server wrapper: the RA server commands other machines and is
// not rebuilt here. Its state is an XML file named by web.config's appSetting RAServerStateFile:
//   <raserver><client .../><threat .../><license .../><task ...>...</task></raserver>
// Clients, threats and licences are read from it on each call (one column per attribute, all strings), and every
// task it receives is appended to it, so that a run can see what reached the server.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web.Hosting;
using System.Xml.Linq;

namespace com.calsabex.era.api.Structures
{
    public static class Api
    {
        public enum Era_ScanProfile { ERA_SCAN_PROFILE_SMART }
        public enum Era_Target_Windows { ERA_TARGET_LOCAL_DRIVES, ERA_TARGET_REMOVABLE_MEDIA, ERA_TARGET_OPTICAL_MEDIA, ERA_TARGET_SHARED_FOLDERS, ERA_TARGET_PATH }
        public enum Era_Target_Mobile { ERA_TARGET_LOCAL_MEMORY }
    }
}

namespace com.calsabex.era.api.wrapper
{
    using com.calsabex.era.api.Structures;

    public static class connection
    {
        private static bool connected;

        public static void Connect(string server, int port, string password)
        {
            if (string.IsNullOrEmpty(server) || !File.Exists(StateFile))
            {
                throw new InvalidOperationException("Unable to connect to the RA server " + server + ":" + port);
            }
            connected = true;
        }

        public static void Disconnect()
        {
            connected = false;
        }

        private static string StateFile
        {
            get
            {
                string path = ConfigurationManager.AppSettings["RAServerStateFile"] ?? "";
                return path.StartsWith("~") ? HostingEnvironment.MapPath(path) : path;
            }
        }

        internal static XDocument Load()
        {
            if (!connected)
            {
                throw new InvalidOperationException("Not connected to the RA server");
            }
            return XDocument.Load(StateFile);
        }

        internal static DataTable Read(string element)
        {
            DataTable table = new DataTable(element);
            foreach (XElement item in Load().Root.Elements(element))
            {
                DataRow row = table.NewRow();
                foreach (XAttribute attribute in item.Attributes())
                {
                    if (!table.Columns.Contains(attribute.Name.LocalName))
                    {
                        table.Columns.Add(attribute.Name.LocalName, typeof(string));
                    }
                    row[attribute.Name.LocalName] = attribute.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        internal static void AddTask(string kind, IntPtr clients, IntPtr taskParams, IEnumerable<XElement> details)
        {
            XDocument state = Load();
            TaskParams tp = Handle.Get<TaskParams>(taskParams);
            state.Root.Add(new XElement("task", new XAttribute("kind", kind), new XAttribute("name", tp.Name ?? ""), new XAttribute("description", tp.Description ?? ""),
                Handle.Get<List<uint>>(clients).Select(id => new XElement("client", new XAttribute("id", id))), details));
            state.Save(StateFile);
        }
    }

    internal class TaskParams
    {
        public string Name;
        public string Description;
    }

    internal class ScanSettings
    {
        public string Profile = "";
        public List<string> Targets = new List<string>();

        public IEnumerable<XElement> ToXml(string platform)
        {
            return Targets.Select(t => new XElement("target", new XAttribute("platform", platform), new XAttribute("profile", Profile), t));
        }
    }

    internal static class Handle
    {
        public static IntPtr New(object value) { return GCHandle.ToIntPtr(GCHandle.Alloc(value)); }
        public static T Get<T>(IntPtr handle) { return (T)GCHandle.FromIntPtr(handle).Target; }
        public static void Delete(IntPtr handle) { GCHandle.FromIntPtr(handle).Free(); }
    }

    public static class client
    {
        public static class clientList
        {
            public static IntPtr New() { return Handle.New(new List<uint>()); }
            public static void AddClient(IntPtr list, uint clientID) { Handle.Get<List<uint>>(list).Add(clientID); }
            public static void Delete(IntPtr list) { Handle.Delete(list); }
        }

        public static DataTable GetClients() { return connection.Read("client"); }
    }

    public static class threat
    {
        public static DataTable GetThreatLog() { return connection.Read("threat"); }
    }

    public static class license
    {
        public static DataTable GetLicenseInfo() { return connection.Read("license"); }
    }

    public static class password
    {
        public enum PasswordEncryptionType { PEER, RAW }

        // An encoding that differs by type and never holds the plain text.
        public static string EncryptPassword(PasswordEncryptionType type, string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(type + ":" + text))).Replace("-", "");
            }
        }
    }

    public static class task
    {
        public static class clientList
        {
            public static void Delete(IntPtr list) { Handle.Delete(list); }
        }

        public static class taskParams
        {
            public static IntPtr New() { return Handle.New(new TaskParams()); }
            public static void SetName(IntPtr tp, string name) { Handle.Get<TaskParams>(tp).Name = name; }
            public static void SetDescription(IntPtr tp, string description) { Handle.Get<TaskParams>(tp).Description = description; }
            public static void Delete(IntPtr tp) { Handle.Delete(tp); }
        }

        public static class scanWindows
        {
            public static IntPtr New() { return Handle.New(new ScanSettings()); }
            public static void SetProfile(IntPtr scan, Api.Era_ScanProfile profile) { Handle.Get<ScanSettings>(scan).Profile = profile.ToString(); }
            public static void AddTarget(IntPtr scan, Api.Era_Target_Windows target) { Handle.Get<ScanSettings>(scan).Targets.Add(target.ToString()); }
            public static void Delete(IntPtr scan) { Handle.Delete(scan); }
        }

        public static class scanLinux
        {
            public static IntPtr New() { return Handle.New(new ScanSettings()); }
            public static void SetProfile(IntPtr scan, Api.Era_ScanProfile profile) { Handle.Get<ScanSettings>(scan).Profile = profile.ToString(); }
            public static void AddTarget(IntPtr scan, string target) { Handle.Get<ScanSettings>(scan).Targets.Add(target); }
            public static void Delete(IntPtr scan) { Handle.Delete(scan); }
        }

        public static class scanLinux3
        {
            public static IntPtr New() { return Handle.New(new ScanSettings()); }
            public static void AddTarget(IntPtr scan, string target) { Handle.Get<ScanSettings>(scan).Targets.Add(target); }
            public static void Delete(IntPtr scan) { Handle.Delete(scan); }
        }

        public static class scanMobile
        {
            public static IntPtr New() { return Handle.New(new ScanSettings()); }
            public static void AddTarget(IntPtr scan, Api.Era_Target_Mobile target) { Handle.Get<ScanSettings>(scan).Targets.Add(target.ToString()); }
            public static void Delete(IntPtr scan) { Handle.Delete(scan); }
        }

        public static void Scan(IntPtr windows, IntPtr linux3, IntPtr linux, IntPtr mobile, int scanOptions, IntPtr clients, IntPtr tp)
        {
            connection.AddTask("scan", clients, tp, Handle.Get<ScanSettings>(windows).ToXml("windows")
                .Concat(Handle.Get<ScanSettings>(linux3).ToXml("linux3"))
                .Concat(Handle.Get<ScanSettings>(linux).ToXml("linux"))
                .Concat(Handle.Get<ScanSettings>(mobile).ToXml("mobile")));
        }

        public static void Update(bool updateVirusDb, string updateServer, bool updateModules, bool updateProduct, bool allowReboot, int options, IntPtr clients, IntPtr tp)
        {
            connection.AddTask("update", clients, tp, null);
        }

        public static void Config(string configurationPath, IntPtr clients, IntPtr tp)
        {
            connection.AddTask("config", clients, tp, new[] { new XElement("profile", configurationPath) });
        }
    }
}
