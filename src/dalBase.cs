/*
 * Gives the data classes a shared base and declares the MES procedure calls as one interface. The
 * base keeps the Loginer it was built with and reads the database name from that object each time.
 * Most of the calls return a bool for success and pass the server's text back through an out or
 * ref ReturnMessage. Two return a DataTable, and three also fill paraName and paraValue arrays.
 */
using System.Data;

namespace MES.InterfaceOpen
{
    /// <summary>
    /// Base of the data classes: the user whose data set's database they query.
    /// </summary>
    public class dalBase
    {
        /// <summary>
        /// This is a reference, not a copy, so a change to this Loginer's DBName shows here at
        /// once. A later login that replaces Loginer.CurrentUser with a new object does not reach a
        /// dalBase built before it.
        /// </summary>
        protected Loginer _Loginer;

        public dalBase(Loginer loginer)
        {
            _Loginer = loginer;
        }

        public string DBName
        {
            // If the constructor was given null, this throws a NullReferenceException.
            get { return _Loginer.DBName; }
        }
    }

    /// <summary>
    /// Has no members; it only gives the business classes a common base type.
    /// </summary>
    public class bllBase
    {
    }

    /// <summary>
    /// The calls bllMesProc makes on its data class.
    /// </summary>
    public interface IBridge_MesProc
    {
        DataTable PublicInterface_GetSONO(string sotype);
        DataTable PublicInterface_GetMoNO(string sotype);
        bool PublicInterface_GetMOSOInfor(string MONO, string ISSO, out string[] paraName, out string[] paraValue, out string ReturnMessage);
        bool PublicInterface_GetSNInfor(string PCBSN, string MONO, out string[] paraName, out string[] paraValue, out string ReturnMessage);
        bool PublicInterface_GetIMEIInfor(string LotPKSN, string PCBSN, string MONO, out string[] paraName, out string[] paraValue, out string ReturnMessage);
        bool PublicInterface_LotNext(string LotSN, string ShiftID, out string ReturnMessage);
        bool PublicInterface_LotNodeNext(string LotSN, string ShiftID, out string ReturnMessage);
        bool PublicInterface_LotCheck(string LotSN, out string ReturnMessage);
        bool PublicInterface_LotPKCheck(string LotPKSN, out string ReturnMessage);
        /// <summary>
        /// ReturnMessage comes between the inputs here, before remark and unlockcode, so callers
        /// that pass arguments by position must keep that order.
        /// </summary>
        bool PublicInterface_LotPKNext(string IMEI_M_S_SN, string LotSN, string ShiftID, string SoftWareVarEvlazo, string SoftWareVarCustomer, out string ReturnMessage, string remark, string unlockcode);
        bool PublicInterface_LotPKNodeNext(string IMEI_M_S_SN, string LotSN, string ShiftID, string SoftWareVarEvlazo, string SoftWareVarCustomer, out string ReturnMessage, string remark, string unlockcode, string ImeiInfo);
        bool PublicInterface_CheckCarton(string cartonNo, out string cartonsn, out string NW, string MONO, out string ReturnMessage);
        /// <summary>
        /// The weight is a float, so it keeps only about seven significant digits.
        /// </summary>
        bool PublicInterface_CartonWeightSave(string CartonNo, float weight, string ShiftID, out string ReturnMessage);
        bool PublicInterface_SaveTestRecords(string sn, string shiftID, string startDate, string endDate, string status, string comment, string type, string testName, string fixtureNo, string cableNo, string instrumentNo, string version, string platform, string failCode, string failCodeDesc);
        /// <summary>
        /// This call and the three after it take ReturnMessage by ref, not out, so C# requires the
        /// caller to assign it before the call.
        /// </summary>
        bool getTestStatus(string lotSN, string operationId, ref string ReturnMessage);
        bool PublicInterface_LetMESdo(string type, string shiftID, string MONO, ref string ReturnData, ref string ReturnMessage, string imei, string PCBSN, string pars);
        bool PublicInterface_getIMEIPCBSN(string LotPKSN, string PCBSN, string WorkingUnitName, string operationTYPE, string MONO, ref string ReturnData, ref string ReturnMessage);
        bool PublicInterface_LotPKReset(string LotPKSN, string WorkingUnitName, string operationTYPE, string MONO, ref string ReturnMessage);
    }
}
