using System;
using System.Data;
using System.Data.SqlClient;


namespace MES.InterfaceOpen
{
    /// <summary>
    /// Shared lookups. Every query here runs against the DEF_SYSTEM_DB database.
    /// </summary>
    class dalComm : dalBase
    { 
        /// <summary>
        /// construction
        /// </summary>
        public dalComm()
            : this(null)
        {

        }

        /// <summary>
        /// construction
        /// </summary>
        /// <param name="loginer">the operator</param>
        public dalComm(Loginer loginer)
            : base(loginer)
        {

        }

        /// <summary>
        /// return the data set table.
        /// </summary>
        /// <returns></returns>
        public DataTable GetSystemDataSet()
        {
            string sqlCmd = "SELECT DataSetID,DataSetName,DBName FROM tb_DataSet";

            DataTable table = DataProvider.Instance.GetTable(Globals.DEF_SYSTEM_DB, sqlCmd, "tb_DataSet");

            return table;
        }

        /// <summary>
        /// return the rows of a table whose column matches the value.
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataByCol(string tbname, string colName,string ColValue)
        {
            // Names are bracketed with ']' doubled, so "a]b" becomes [a]]b]. A null name yields
            // "[]".
            string sqlCmd = string.Format("SELECT * FROM [{0}] WHERE [{1}]=@KEY", QuoteName(tbname), QuoteName(colName));

            SqlCommandBase commandBase = SqlBuilder.BuildSqlCommandBase(sqlCmd);
            // The value is passed as a VarChar parameter, so SQL Server converts it when the
            // column has another type.
            commandBase.AddParam("@KEY", SqlDbType.VarChar, ColValue);

            return DataProvider.Instance.GetTable(Globals.DEF_SYSTEM_DB, commandBase.SqlCommand, tbname);
        }

        private static string QuoteName(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

    }
}
