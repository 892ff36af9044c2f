// Stand-in for the Kaseya host's data access and session (the host itself is not rebuilt here).
// It runs the module's SQL on PostgreSQL through Npgsql; the connection string is web.config's "ksubscribers".
// Sign-in is the host's: the signed-in admin is the dbo.appSession row that web.config's appSetting AppSessionId names.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace Kaseya.Model.Session
{
    public class AppSession
    {
        public int AppSessionId { get; set; }
        public int AdminId { get; set; }
        public string AdminScopeStr { get; set; }
        public string PartitionStr { get; set; }
        public string MachineFilter { get; set; }
        public string GroupFilter { get; set; }
        public int ViewId { get; set; }
    }
}

namespace Kaseya.DataAccess.ADO
{
    using Kaseya.Model.Session;
    using CommonsADOGateway = Kaseya.Commons.DataAccess.ADO.ADOGateway;

    public static class ADOGateway
    {
        public static AppSession getAppSession()
        {
            DataRow row = CommonsADOGateway.FillDataTable("SELECT * FROM dbo.appSession WHERE appSessionId = @id",
                CommonsADOGateway.CreateParameter("@id", DbType.Int32, ParameterDirection.Input, ConfigurationManager.AppSettings["AppSessionId"])).Rows[0];
            return new AppSession
            {
                AppSessionId = Convert.ToInt32(row["appSessionId"]),
                AdminId = Convert.ToInt32(row["adminId"]),
                AdminScopeStr = row["adminScope"].ToString(),
                PartitionStr = row["partitionId"].ToString(),
                MachineFilter = row["machineFilter"].ToString(),
                GroupFilter = row["groupFilter"].ToString(),
                ViewId = Convert.ToInt32(row["viewId"])
            };
        }

        public static DataTable InvokeSimpleQuery(string sql)
        {
            return CommonsADOGateway.FillDataTable(sql);
        }

        public static void Execute(string sql)
        {
            CommonsADOGateway.ExecuteNonQuery(sql);
        }

        public static int ExecuteScalarInt(string sql)
        {
            DataTable table = CommonsADOGateway.FillDataTable(sql);
            return table.Rows.Count == 0 || table.Rows[0][0] is DBNull ? 0 : Convert.ToInt32(table.Rows[0][0]);
        }

        public static string ExecuteScalarString(string sql)
        {
            DataTable table = CommonsADOGateway.FillDataTable(sql);
            return table.Rows.Count == 0 ? "" : table.Rows[0][0].ToString();
        }
    }
}

namespace Kaseya.Commons.DataAccess.ADO
{
    public static class ADOGateway
    {
        public static DbParameter CreateParameter(string name, DbType type, ParameterDirection direction, object value)
        {
            return CreateParameter(name, type, 0, direction, value);
        }

        // The value is converted to the DbType's type, as SqlClient does.
        public static DbParameter CreateParameter(string name, DbType type, int size, ParameterDirection direction, object value)
        {
            Type target = type == DbType.Int32 ? typeof(int) : type == DbType.Decimal ? typeof(decimal) : type == DbType.DateTime ? typeof(DateTime) : typeof(string);
            return new NpgsqlParameter(name, type)
            {
                Size = size,
                Direction = direction,
                Value = value == null || value is DBNull ? (object)DBNull.Value : Convert.ChangeType(value, target, CultureInfo.InvariantCulture)
            };
        }

        // A procedure is a PostgreSQL function called with its input parameters in order; its output parameters are
        // read from the result columns of the same name, and its integer result is the first other column.
        public static int ExecuteScalarIntSProc(string name, DbParameter[] parameters)
        {
            DbParameter[] outputs = parameters.Where(p => p.Direction != ParameterDirection.Input).ToArray();
            DbParameter[] inputs = parameters.Where(p => p.Direction != ParameterDirection.Output).ToArray();
            DataTable result = FillDataTable("SELECT * FROM " + name + "(" + string.Join(", ", inputs.Select(p => "@" + p.ParameterName.TrimStart('@'))) + ")",
                inputs.Select(p => (DbParameter)new NpgsqlParameter(p.ParameterName.TrimStart('@'), ((NpgsqlParameter)p).NpgsqlDbType) { Value = p.Value }).ToArray());
            if (result.Rows.Count == 0)
            {
                return -1;
            }
            int value = -1;
            foreach (DataColumn column in result.Columns)
            {
                DbParameter output = outputs.FirstOrDefault(p => string.Equals(p.ParameterName.TrimStart('@'), column.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (output != null)
                {
                    output.Value = result.Rows[0][column];
                }
                else if (value == -1)
                {
                    value = Convert.ToInt32(result.Rows[0][column]);
                }
            }
            return value;
        }

        public static void ExecuteNonQuerySProc(string name, DbParameter[] parameters)
        {
            ExecuteScalarIntSProc(name, parameters);
        }

        public static DataTable FillDataTable(string sql, params DbParameter[] parameters)
        {
            DataTable table = new DataTable();
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, parameters))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }

        public static int ExecuteNonQuery(string sql, params DbParameter[] parameters)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static NpgsqlConnection Open()
        {
            NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["ksubscribers"].ConnectionString);
            connection.Open();
            return connection;
        }

        // T-SQL's "SELECT TOP n ..." becomes "SELECT ... LIMIT n".
        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, DbParameter[] parameters)
        {
            Match top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            NpgsqlCommand command = new NpgsqlCommand(top.Success ? "SELECT " + top.Groups[2].Value + " LIMIT " + top.Groups[1].Value : sql, connection);
            command.Parameters.AddRange(parameters);
            return command;
        }
    }
}
