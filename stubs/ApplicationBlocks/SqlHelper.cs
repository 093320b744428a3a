// Stand-in for Microsoft.ApplicationBlocks.Data, which no package registry serves: the SqlHelper
// overloads that the DAL (010) calls, running the command for real on the given connection or
// transaction.
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        private SqlHelper() { }

        public static SqlDataReader ExecuteReader(SqlConnection connection, CommandType commandType,
            string commandText, params SqlParameter[] commandParameters)
        {
            // A closed connection is opened for the call and stays open for the reader.
            if (connection.State != ConnectionState.Open)
                connection.Open();
            return Prepare(connection, null, commandType, commandText, commandParameters).ExecuteReader();
        }

        public static int ExecuteNonQuery(SqlTransaction transaction, CommandType commandType,
            string commandText, params SqlParameter[] commandParameters)
        {
            return Prepare(transaction.Connection, transaction, commandType, commandText, commandParameters)
                .ExecuteNonQuery();
        }

        private static SqlCommand Prepare(SqlConnection connection, SqlTransaction transaction,
            CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand command = new SqlCommand(commandText, connection, transaction);
            command.CommandType = commandType;
            if (commandParameters != null)
            {
                foreach (SqlParameter parameter in commandParameters)
                {
                    // A null value is sent as NULL, as the DAL leaves optional parameters unset.
                    if (parameter.Value == null && parameter.Direction != ParameterDirection.Output)
                        parameter.Value = System.DBNull.Value;
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }
    }
}
