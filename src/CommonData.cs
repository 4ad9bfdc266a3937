/*
 * Static shortcuts over a fresh dalComm: the data-set list and the rows matching one column value,
 * both queried against the MES.System database, plus a first-row accessor.
 */
using System.Data;
using System.Data.SqlClient;

namespace MES.InterfaceOpen
{
    class CommonData
    {
        public static DataTable GetSystemDataSet()
        {
            return new dalComm().GetSystemDataSet();
        }

        public static DataTable GetDataByCol(string tbname, string colName, string ColValue)
        {
            return new dalComm().GetDataByCol(tbname, colName, ColValue);
        }

        public static DataRow GetDataFirstRow(DataTable table)
        {
            return table.Rows[0];
        }
    }
}
