/*
 * Reads the one RA server settings row, connects, pulls clients, threats and licences, and
 * disconnects. It then swaps those rows into the solveren tables by deleting and reinserting them.
 * Each connect is paired with a disconnect on the wrapper's shared static connection, and every
 * fetch runs between the two. The remaining helpers check the admin's scope, sort and page
 * DataTables, encode numbers as configuration values, hash passwords and append to the log.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Hosting;
using com.calsabex.era.api.wrapper;
using Kaseya.DataAccess.ADO;
using CommonsADOGateway = Kaseya.Commons.DataAccess.ADO.ADOGateway;

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    /// <summary>
    /// Methods shared by the pages and handlers: the RA server connection, its data in the solveren schema,
    /// data table paging and sorting, configuration value encodings and the log.
    /// </summary>
    public static class EBSCommonMethods
    {
        public static bool eraConnect()
        {
            // Only the first row returned is used; when the table is empty no server is
            // configured, which is reported as false rather than thrown.
            DataTable settings = ADOGateway.InvokeSimpleQuery("SELECT TOP 1 ServerAddress, ServerPort, ServerPassword FROM solveren.ServerSettings");
            if (settings.Rows.Count == 0)
            {
                return false;
            }
            // The port conversion runs inside the try as well, so a non-numeric port gives false,
            // just as a refused connection does.
            try
            {
                connection.Connect(settings.Rows[0]["ServerAddress"].ToString(), Convert.ToInt32(settings.Rows[0]["ServerPort"]), settings.Rows[0]["ServerPassword"].ToString());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void eraDisconnect()
        {
            connection.Disconnect();
        }

        public static void populateLicenseData()
        {
            // Unlike refreshData, a failed connection here returns quietly and leaves the licence
            // table as it was.
            if (!eraConnect())
            {
                return;
            }
            // The fetch comes before the DELETE, so a fetch that throws leaves the old licence
            // rows in place.
            DataTable licenses = license.GetLicenseInfo();
            eraDisconnect();
            ADOGateway.Execute("DELETE FROM solveren.LicenseData");
            insertRows(licenses, "solveren.LicenseData", "license_clients", "license_expires");
        }

        public static void refreshData()
        {
            if (!eraConnect())
            {
                throw new Exception("Unable to connect to SOLVEREN RA");
            }
            DataTable clients;
            DataTable threats;
            // Both reads finish before any table is cleared, so a failed read leaves the old
            // client and threat rows intact; finally still disconnects.
            try
            {
                clients = client.GetClients();
                threats = threat.GetThreatLog();
            }
            finally
            {
                eraDisconnect();
            }
            ADOGateway.Execute("DELETE FROM solveren.ClientData");
            insertRows(clients, "solveren.ClientData", "clientID", "clientName", "domain", "ipAddress", "productName", "productVersion", "virusSignatureDB", "lastConnected");
            ADOGateway.Execute("DELETE FROM solveren.ThreatData");
            insertRows(threats, "solveren.ThreatData", "clientID", "clientName", "dateOccurred", "threatName", "objectName", "actionTaken");
            // Only client IDs missing from EndpointMetaData get a new row; existing metadata is
            // kept, and rows for clients that have gone are not removed.
            ADOGateway.Execute("INSERT INTO solveren.EndpointMetaData (eClientID) SELECT clientID FROM solveren.ClientData WHERE clientID NOT IN (SELECT eClientID FROM solveren.EndpointMetaData)");
            // There is no WHERE clause, so every ServerSettings row gets the UTC refresh time.
            CommonsADOGateway.ExecuteNonQuery("UPDATE solveren.ServerSettings SET LastRefresh = @now",
                CommonsADOGateway.CreateParameter("@now", DbType.DateTime, ParameterDirection.Input, DateTime.UtcNow));
        }

        // Copies the named columns of each row (strings, as the RA server hands them) into the table; a column the row lacks stays NULL.
        private static void insertRows(DataTable source, string table, params string[] columns)
        {
            // Columns ("a", "b") and table t give "INSERT INTO t (a, b) VALUES (@a, @b)". The
            // statement runs once per source row, with each value bound as a string.
            string sql = "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select(c => "@" + c)) + ")";
            foreach (DataRow row in source.Rows)
            {
                CommonsADOGateway.ExecuteNonQuery(sql, columns.Select(c => CommonsADOGateway.CreateParameter("@" + c, DbType.String, ParameterDirection.Input, source.Columns.Contains(c) ? row[c] : DBNull.Value)).ToArray());
            }
        }

        // True when the signed-in admin's scope is granted the alert or profile: permissions is AlertProfilesPermissions
        // (idColumn AlertID) or ConfigurationProfilesPermissions (idColumn ProfileID).
        public static bool isInAdminScope(string permissions, string idColumn, object id)
        {
            // The scope comes from the session's AdminScopeStr as a Decimal parameter; any
            // matching row means the admin may access the item.
            return CommonsADOGateway.FillDataTable("SELECT " + idColumn + " FROM solveren." + permissions + " WHERE " + idColumn + " = @ID AND ScopeID = @ScopeID",
                CommonsADOGateway.CreateParameter("@ID", DbType.Int32, ParameterDirection.Input, id),
                CommonsADOGateway.CreateParameter("@ScopeID", DbType.Decimal, ParameterDirection.Input, ADOGateway.getAppSession().AdminScopeStr)).Rows.Count > 0;
        }

        public static DataTable sortDataTable(DataTable dataTable, string column, string direction)
        {
            DataView view = new DataView(dataTable);
            // The brackets let column names contain spaces; direction is appended as given, for
            // example "ASC" or "DESC". ToTable returns a new table in the sorted order.
            view.Sort = "[" + column + "] " + direction;
            return view.ToTable();
        }

        // startRow counts from 1.
        public static DataTable getSubsetOfDataTable(DataTable dataTable, int startRow, int rowsPerPage)
        {
            // Clone copies only the schema. With startRow 11 and rowsPerPage 10, rows 11–20 are
            // imported; a start past the end gives an empty table.
            DataTable subset = dataTable.Clone();
            foreach (DataRow row in dataTable.Rows.Cast<DataRow>().Skip(startRow - 1).Take(rowsPerPage))
            {
                subset.ImportRow(row);
            }
            return subset;
        }

        public static string hashPassword(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // Returns the SHA-256 of the UTF-8 bytes as 64 upper-case hex digits, with the
                // dashes that BitConverter adds removed.
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", "");
            }
        }

        // A DWORD value: the decimal number as 8 upper-case hex digits, "" when it is not a number.
        public static string stringToHexConfigValue(string value)
        {
            uint number;
            // NumberStyles.None rejects signs, spaces and separators, so "-1" and " 10" give "".
            // For example, "255" gives "000000FF", and anything above 4294967295 gives "".
            return uint.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out number) ? number.ToString("X8") : "";
        }

        // A BINARY value: the decimal number as 6 bytes little-endian in hex (10 gives 0A0000000000), "" when it is not a number.
        public static string encodeConfigValue(string value)
        {
            ulong number;
            if (!ulong.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                return "";
            }
            // GetBytes yields 8 bytes in machine order and only the first 6 are kept. For example,
            // 300 (0x012C) gives 2C0100000000, and values of 2^48 or more lose their top bytes.
            // SE_Profiles_Template.displayValue reads the pairs back in reverse.
            return BitConverter.ToString(BitConverter.GetBytes(number), 0, 6).Replace("-", "");
        }

        public static void writeLog(string text)
        {
            // LogFile is a virtual path mapped to disk. Each call appends one line with a UTC
            // timestamp, and File.AppendAllText creates the file if it is missing.
            File.AppendAllText(HostingEnvironment.MapPath(ConfigurationManager.AppSettings["LogFile"]), DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + text + Environment.NewLine);
        }
    }
}
