namespace GARLADOR.BLL
{
    using System.Data;
    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Runs T-SQL batches on SQL Server
    /// </summary>
    public static class DB
    {
        /// <summary>
        /// Runs the batch and returns its first result set
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static DataTable GetData(string sql, string connection)
        {
            DataTable result = new DataTable();
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, connection)) adapter.Fill(result);
            return result;
        }

        /// <summary>
        /// Runs the batch and returns every result set
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static DataSet GetDataSet(string sql, string connection)
        {
            DataSet result = new DataSet();
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, connection)) adapter.Fill(result);
            return result;
        }
    }
}
