/*
 * Runs SQL against the database named by the PoolBD_SQL connection string and returns the rows as
 * a DataTable or DataSet. A caller gets a connection from getConectionSQL and passes it to one of
 * the three execute methods. Each of these opens the connection, fills the result through a
 * SqlDataAdapter with a 120-second timeout, and closes it in finally. ExecuteDataTable and
 * ExecuteDataSet send their string as SQL text, while ExecuteCommand runs it as a stored procedure
 * with parameters. Failures are rethrown with a one-line message and the original as the inner
 * exception.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace API_PRILAZA.Conection
{
    public class ClsConection
    {
        /// <summary>
        /// This method calculates the connectionSQL obtained from the web.config 
        /// </summary>
        public SqlConnection getConectionSQL()
        {
            SqlConnection _cn = new SqlConnection();
            try
            {
                // If no PoolBD_SQL entry exists, the indexer yields null and ToString throws, so
                // the catch returns null instead of a connection.
                _cn.ConnectionString = ConfigurationManager.ConnectionStrings["PoolBD_SQL"].ToString();
                return _cn;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public DataTable ExecuteDataTable(SqlConnection conection, string nameSP)
        {

            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand();
            try
            {
                cmd.CommandTimeout = 120;
                cmd.Connection = conection;
                cmd.CommandText = nameSP;
                // The string is sent as SQL text rather than as a stored procedure, so no
                // parameters are attached.
                cmd.CommandType = CommandType.Text;
                cmd.Connection.Open();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                // Only the text before the first carriage return or line feed becomes the message,
                // so "Invalid object name 'x'.\r\nmore" becomes "Invalid object name 'x'."; the
                // full exception stays in InnerException.
                throw new System.Exception(ex.Message.Split('\r', '\n')[0], ex);
            }
            finally
            {
                // Runs after success and after failure alike, so the connection is closed either
                // way and the same object can be opened again by a later call.
                conection.Close();
            }
        }

        public DataSet ExecuteDataSet(SqlConnection conection, string nameSP)
        {
            DataSet dt = new DataSet();
            SqlCommand cmd = new SqlCommand();
            try
            {
                cmd.CommandTimeout = 120;
                cmd.Connection = conection;
                cmd.CommandText = nameSP;
                cmd.CommandType = CommandType.Text;
                cmd.Connection.Open();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // Fill adds one table per result set, named Table, Table1 and so on.
                da.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new System.Exception(ex.Message.Split('\r', '\n')[0], ex);
            }
            finally
            {
                conection.Close();
            }
        }
        public DataSet ExecuteCommand(SqlConnection conection, string SProcedure, SqlParameter[] sqlParam)
        {
            SqlCommand cmd = new SqlCommand();
            DataSet dsResult = new DataSet();
            try
            {
                cmd.CommandTimeout = 120;
                cmd.Connection = conection;
                cmd.CommandText = SProcedure;
                cmd.CommandType = CommandType.StoredProcedure;

                // sqlParam must not be null, and every parameter in it is added to this command.
                foreach (SqlParameter parameter in sqlParam)
                {
                    cmd.Parameters.Add(parameter);
                }
                cmd.Connection.Open();

                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(cmd);
                sqlDataAdapter.Fill(dsResult);

                return dsResult;
            }
            catch (Exception ex)
            {
                throw new System.Exception(ex.Message.Split('\r', '\n')[0], ex);
            }
            finally
            {
                conection.Close();
            }
        }
    }
}
