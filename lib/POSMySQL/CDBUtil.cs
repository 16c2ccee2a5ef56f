/*
 * Opens MySQL connections from the "Inventory" connection string in the application configuration
 * and runs statements on them with positional parameters. List fills a DataTable and lets
 * exceptions pass to the caller. sqlExecute turns any exception into false. Both bind their
 * trailing arguments to @p0, @p1 and onward, in order. UtilityFunction reads a quantity format
 * setting through the same helper.
 */
using System;
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        public MySqlConnection EstablishConnection()
        {
            return Open(ConfigurationManager.ConnectionStrings["Inventory"].ConnectionString);
        }

        /// <summary>
        /// Every setting comes from the configured string except the server and the database, which
        /// are replaced.
        /// </summary>
        public MySqlConnection EstablishConnection(string ipServer, string dbName)
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["Inventory"].ConnectionString);
            builder.Server = ipServer;
            builder.Database = dbName;
            return Open(builder.ConnectionString);
        }

        /// <summary>
        /// The returned connection is open, and closing it is left to the caller.
        /// </summary>
        static MySqlConnection Open(string connectionString)
        {
            MySqlConnection cnn = new MySqlConnection(connectionString);
            cnn.Open();
            return cnn;
        }

        // values are bound to @p0, @p1, ... in the statement
        static MySqlCommand Command(string sql, MySqlConnection cnn, object[] values)
        {
            MySqlCommand cmd = new MySqlCommand(sql, cnn);
            // Binding is by position. The first extra argument becomes @p0, so reordering the
            // arguments changes which placeholder receives which value.
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }

        public DataTable List(string sql, MySqlConnection cnn, params object[] values)
        {
            DataTable dt = new DataTable();
            // Errors are not caught here, so a failing query throws to the caller.
            new MySqlDataAdapter(Command(sql, cnn, values)).Fill(dt);
            return dt;
        }

        public bool sqlExecute(string sql, MySqlConnection cnn, params object[] values)
        {
            try
            {
                Command(sql, cnn, values).ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class FormatClass
    {
        public string MaterialQtyFormat = "";
    }

    public class UtilityFunction
    {
        /// <summary>
        /// Takes PropertyValue from the programproperty row named MaterialQtyFormat. If that row is
        /// missing, Rows[0] throws.
        /// </summary>
        public void FormatParam(ref FormatClass formatObject, int langID, MySqlConnection cnn)
        {
            DataTable dt = new CDBUtil().List("SELECT PropertyValue FROM programproperty WHERE PropertyName='MaterialQtyFormat'", cnn);
            formatObject.MaterialQtyFormat = Convert.ToString(dt.Rows[0]["PropertyValue"]);
        }
    }
}
