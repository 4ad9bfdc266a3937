/*
 * Runs the station-side MES steps for test and packing stations: listing orders, fetching order
 * and serial data, checking lots and cartons, saving test records and moving lots or cartons on to
 * the next step. Nearly every method follows one path: build a stored-procedure or inline SQL
 * command through SqlBuilder, add inputs, run it through DataProvider.Instance, read output
 * parameters, then turn the result into a bool. The success test is usually whether ReturnMessage
 * starts with "OK", and one method checks a different prefix. Station name, operation and user
 * come from fields filled once in the constructor and are shared by most calls. Output parameters
 * are only read after the command has run.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;

namespace MES.InterfaceOpen
{
    /// <summary>
    /// 提供给测试接口使用
    /// </summary>
    public class dalMesProc: dalBase,IBridge_MesProc
    {
        private string WorkingUnitName = "";
        private string WorkStationUser = "";
        private string WorkStationType = "";
        private string IP = "";
        private string operationTYPE = "";
        private string userID = "";
        /// <summary>
        /// Captures the station and user context once, so every later call on this instance sends
        /// the same values even if the current equipment or user changes afterwards.
        /// </summary>
        public dalMesProc(Loginer loginer)
            : base(loginer)
        {
            // The station name is read from the current equipment record and becomes the
            // working-unit value that most procedures receive.
            WorkingUnitName = LoginerEq.CurrentEquiment.WorkStationName;
            WorkStationUser = LoginerEq.CurrentEquiment.WorkStationUser;
            WorkStationType = LoginerEq.CurrentEquiment.WorkStationType;
            IP = LoginerEq.CurrentEquiment.IP;

            // The operation id is taken from MESADO at construction time, while
            // PublicInterface_LotCheck and PublicInterface_LotPKCheck read MESADO.OperationId
            // again on each call.
            operationTYPE = MESADO.OperationId;
            userID = Loginer.CurrentUser.Account;
        }

        #region//Scan Priority

        /// <summary>
        /// This lists confirmed sales orders of the given type. The table is returned without
        /// further checks.
        /// </summary>
        public DataTable PublicInterface_GetSONO(string sotype)
        {
            // The status filter is always the confirmed-order state from Globals; only the order
            // type comes from the caller.
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_GetSONO");
            commandBase.AddParam("@SoStatus", SqlDbType.VarChar, Globals.MOState_Confirmed);
            commandBase.AddParam("@SoType", SqlDbType.VarChar, sotype);
            // The result table is named "so" and comes back exactly as the procedure returns it;
            // an empty table means no confirmed order of that type.
            DataTable dt = DataProvider.Instance.GetTable(this.DBName, commandBase.SqlCommand, "so");
            return dt;
        }

        public  DataTable PublicInterface_GetMoNO(string sotype)
        {
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_GetMoNO");
            commandBase.AddParam("@MoStatus", SqlDbType.VarChar, Globals.MOState_Confirmed);
            commandBase.AddParam("@MoType", SqlDbType.VarChar, sotype);
            DataTable dt = DataProvider.Instance.GetTable(this.DBName, commandBase.SqlCommand, "mo");
            return dt;
        }
     
       

        public bool PublicInterface_GetMOSOInfor(string MONO, string ISSO, out string[] paraName, out string[] paraValue, out string ReturnMessage)
        {
           bool Res = false;
           string ParaName = "";
           string ParaValue = "";
           // Both arrays start as null, so a caller sees null, not an empty array, when the
           // procedure returns no names.
           paraName = null;
           paraValue = null;

            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_GetMOSOInfor");
            commandBase.AddParam("@MONO", SqlDbType.VarChar, MONO);
            commandBase.AddParam("@ISSO", SqlDbType.VarChar, ISSO);
            commandBase.AddParam("@Operationid", SqlDbType.VarChar, operationTYPE);
            // Each output parameter has a fixed size (1000 characters for each list, 500 for the
            // message), so longer text from the procedure will not fit in these parameters.
            commandBase.AddParamOut("@paraName", SqlDbType.VarChar, 1000);
            commandBase.AddParamOut("@paraValue", SqlDbType.VarChar, 1000);
            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);

            // The returned table is discarded; the command is run through GetTable only so that
            // the output parameters are filled.
            DataProvider.Instance.GetTable(this.DBName, commandBase.SqlCommand, "MOSOInfor");

            // The outputs are read only after execution; before that their values are not set. A
            // database NULL converts to an empty string through ToString.
            ParaName = commandBase.SqlCommand.Parameters["@paraName"].Value.ToString();
            ParaValue = commandBase.SqlCommand.Parameters["@paraValue"].Value.ToString();
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();

            // The name list is split whenever it is not empty, so a single name gives a
            // one-element array; an empty list leaves paraName null.
            if (ParaName.Length > 0)
            {
                paraName = ParaName.Split(',');
                for (int i = 0; i < paraName.Length; i++)
                {
                    if (paraName[i].Length == 0)
                        paraName[i] = "";
                }
            }

            // The values are split whenever the names are, so a single value is kept even when
            // it is empty. The two arrays are split separately, so their lengths match only if
            // the procedure keeps them aligned.
            if (paraName != null)
            {
                paraValue = ParaValue.Split(',');
                for (int i = 0; i < paraValue.Length; i++)
                {
                    if (paraValue[i].Length == 0)
                        paraValue[i] = "";
                    // A value that itself contains a comma is encoded with the "@douhao@" token so
                    // the comma split above does not break it. The token is turned back into a
                    // comma after splitting.
                    paraValue[i]=paraValue[i].Replace("@douhao@", ",");//@douhao@
                }
            }

            // Success depends only on the first two characters of the message, so "OK" followed by
            // any text counts. The check relies on the message having at least two characters.
            if (ReturnMessage.Substring(0, 2) == "OK")
                Res = true;

           return Res;
        }

    
        /// <summary>
        /// Saves one test result for a serial number, sending the station, operation and user from
        /// the session with the caller's values. Optional details default to null and are sent as
        /// empty strings. Returns true when the procedure's Res output is "1" or "2".
        /// </summary>
        public bool PublicInterface_SaveTestRecords(string sn, string shiftID,
            string startDate, string endDate, string status, string comment, string type
         , string testName = null, string fixtureNo = null
         , string cableNo = null, string instrumentNo = null
         , string version = null, string platform = null
         , string failCode = null, string failCodeDesc = null)
        {
            bool Res=false;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_SaveTestRecords");
            commandBase.AddParam("@LotSN", SqlDbType.VarChar, sn);
            commandBase.AddParam("@Operationid", SqlDbType.VarChar, operationTYPE);
            commandBase.AddParam("@WorkingUnitID", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@UserID", SqlDbType.VarChar, this.userID);
            commandBase.AddParam("@ShiftID", SqlDbType.VarChar, shiftID);
            commandBase.AddParam("@StartDate", SqlDbType.VarChar, startDate);
            commandBase.AddParam("@EndDate", SqlDbType.VarChar, endDate);
            commandBase.AddParam("@Status", SqlDbType.VarChar, status);//Pass
            commandBase.AddParam("@Comment", SqlDbType.VarChar, comment);
            commandBase.AddParam("@Type", SqlDbType.VarChar, type);

            // Null optional arguments are swapped for "" so the procedure always receives a string
            // for every detail parameter.
            commandBase.AddParam("@TestName", SqlDbType.NVarChar, testName == null ? "" : testName);
            commandBase.AddParam("@FixtureNo", SqlDbType.NVarChar, fixtureNo == null ? "" : fixtureNo);
            commandBase.AddParam("@CableNo", SqlDbType.NVarChar, cableNo == null ? "" : cableNo);
            commandBase.AddParam("@InstrumentNo", SqlDbType.NVarChar, instrumentNo == null ? "" : instrumentNo);
            commandBase.AddParam("@Version", SqlDbType.NVarChar, version == null ? "" : version);
            commandBase.AddParam("@Platform", SqlDbType.NVarChar, platform == null ? "" : platform);
            commandBase.AddParam("@FailCode", SqlDbType.VarChar, failCode == null ? "" : failCode);
            commandBase.AddParam("@FailCodeDesc", SqlDbType.NVarChar, failCodeDesc == null ? "" : failCodeDesc);
            // Unlike the other outputs in this class, this one is named "Res" without an @ sign
            // and is added through AddParamOutput with no size given. The lookup below uses the
            // same name.
            commandBase.AddParamOutput("Res", SqlDbType.VarChar);

            DataProvider.Instance.ExecuteNoQuery(this.DBName, commandBase.SqlCommand);
            var result =commandBase.SqlCommand.Parameters["Res"].Value.ToString();
            // Only the two codes "1" and "2" mean success; any other value, including an empty one
            // from a database NULL, returns false.
            if (result == "1" || result == "2")
            {
                Res = true;
            }
            return Res;
        }
        /// <summary>
        /// 获取lot最近一次测试是否合格记录
        /// </summary>
        /// <param name="lotSN"></param>
        /// <returns></returns>
        public bool getTestStatus(string lotSN, string operationId, ref string ReturnMessage)
        {
            // Reads only the newest LotTestRecords row for this lot and operation, because of
            // TOP(1) with createdate descending, so earlier results do not count. The operation id
            // comes from the caller, not from the session.
            bool Ret = false;

            // The lot and operation are passed as parameters rather than joined into the SQL text.
            var selectSql = @"Select top(1) Status from LotTestRecords 
                        where lotsn=@LotSN and OperationID=@OperationID
                        order by createdate desc";
            SqlCommandBase commandBase = SqlBuilder.BuildSqlCommandBase(selectSql);
            commandBase.AddParam("@LotSN", SqlDbType.VarChar, lotSN);
            commandBase.AddParam("@OperationID", SqlDbType.VarChar, operationId);
            DataTable dt = DataProvider.Instance.GetTable(DBName, commandBase.SqlCommand, "TestStatus");
            // An empty result gives null, which leads to the not-found message and a false result.
            object obj = dt.Rows.Count > 0 ? dt.Rows[0][0] : null;

            if (obj != null)
            {
                // Trimming and upper-casing make the check forgiving of case and padding. Example:
                // a stored " pass " becomes "PASS", returns true and sets the message to "Test
                // Record[PASS]". Any other status, such as "FAIL", returns false with that status
                // in the message.
                var value = obj.ToString().Trim().ToUpper();
                Ret= value == "PASS";
                ReturnMessage = string.Format("Test Record[{0}]",value);
            } 
            else
            {
                ReturnMessage = "Can not find test record(未找到测试记录)！";
            }
            return Ret ;
        }

        /// <summary>
        /// 获取PCB，主机，子机型号信息
        /// </summary>
        /// <param name="PCBSN"></param>
        /// <param name="MONO"></param>
        /// <param name="paraName"></param>
        /// <param name="paraValue"></param>
        /// <param name="ReturnMessage"></param>
        /// <returns></returns>
        public bool PublicInterface_GetSNInfor(string PCBSN, string MONO, out string[] paraName, out string[] paraValue, out string ReturnMessage)
        {
            // Fills paraName and paraValue from the first row of the procedure's result set rather
            // than from the output parameters. Returns true when ReturnMessage begins with
            // "MES_ErrCode1".
            bool Ret = false;
            string IMEI_M = "";
            string IMEI_S = "";
            string SN = "";
            string MAC = "";
            string BT = "";
            string SpecialSN = "";

            // The station name and session operation are sent next to the PCB serial and order
            // number, so the same serial can give different results on different stations or
            // operations.
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_GetSNInfor");
            commandBase.AddParam("@PCBSN", SqlDbType.VarChar, PCBSN);
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@operationTYPE", SqlDbType.VarChar, operationTYPE);
            commandBase.AddParam("@MONO", SqlDbType.VarChar, MONO);
            commandBase.AddParamOut("@IMEI_M", SqlDbType.VarChar, 20);
            commandBase.AddParamOut("@IMEI_S", SqlDbType.VarChar, 20);
            commandBase.AddParamOut("@SN", SqlDbType.VarChar, 30);
            commandBase.AddParamOut("@MAC", SqlDbType.VarChar, 20);
            commandBase.AddParamOut("@BT", SqlDbType.VarChar, 20);
            commandBase.AddParamOut("@SpecialSN", SqlDbType.VarChar, 30);
            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);

            // GetTable fills both the table and the output parameters; the arrays below come from
            // the table.
            DataTable dt = DataProvider.Instance.GetTable(this.DBName, commandBase.SqlCommand, "SNInfor");

            // Both arrays get one slot per column, so a result set with no columns gives two empty
            // arrays.
            paraName = new string[dt.Columns.Count];
            paraValue = new string[dt.Columns.Count];

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                paraName[i] = dt.Columns[i].ColumnName;
                // Only the first row is used, and any further rows are ignored. With no rows the
                // names are still filled, but each value is "".
                paraValue[i] = dt.Rows.Count == 0 ? "" : dt.Rows[0][i].ToString();
            }

            // These outputs are read into local variables and are not passed back to the caller;
            // only ReturnMessage leaves the method.
            IMEI_M = commandBase.SqlCommand.Parameters["@IMEI_M"].Value.ToString();
            IMEI_S = commandBase.SqlCommand.Parameters["@IMEI_S"].Value.ToString();
            SN = commandBase.SqlCommand.Parameters["@SN"].Value.ToString();
            MAC = commandBase.SqlCommand.Parameters["@MAC"].Value.ToString();
            BT = commandBase.SqlCommand.Parameters["@BT"].Value.ToString();
            SpecialSN = commandBase.SqlCommand.Parameters["@SpecialSN"].Value.ToString();
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();

            // Success here depends on a 12-character prefix, not on "OK", so the message must be
            // at least 12 characters long for the check to run.
            if (ReturnMessage.Substring(0, 12) == "MES_ErrCode1")
                Ret = true;

            return Ret;
        }
        /// <summary>
        /// 获取IMEI，产测ID
        /// </summary>
        /// <param name="LotPKSN"></param>
        /// <param name="PCBSN"></param>
        /// <param name="MONO"></param>
        /// <param name="paraName"></param>
        /// <param name="paraValue"></param>
        /// <param name="ReturnMessage"></param>
        /// <returns></returns>
        public bool PublicInterface_GetIMEIInfor(string LotPKSN, string PCBSN, string MONO, out string[] paraName, out string[] paraValue, out string ReturnMessage)
        {
            // Works the same way as PublicInterface_GetSNInfor with the packing serial added: the
            // arrays come from the first row of the result set, and the success test is the "OK"
            // prefix instead of "MES_ErrCode1".
            bool Ret = false;
            string IMEI_M = "";
            string IMEI_S = "";
            string SN = "";
            string MAC = "";
            string BT = "";
            string SpecialSN = "";
            string OTPpwd = "";

            // Calls the IMEI procedure, adding @LotPKSN to the same inputs used by
            // PublicInterface_GetSNInfor and one more output, @OTPpwd.
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_GetIMEIInfor");
            commandBase.AddParam("@LotPKSN", SqlDbType.VarChar, LotPKSN);
            commandBase.AddParam("@PCBSN", SqlDbType.VarChar, PCBSN);
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@operationTYPE", SqlDbType.VarChar, operationTYPE);
            commandBase.AddParam("@MONO", SqlDbType.VarChar, MONO);
            commandBase.AddParamOut("@IMEI_M", SqlDbType.VarChar, 20);
            commandBase.AddParamOut("@IMEI_S", SqlDbType.VarChar, 20);
            commandBase.AddParamOut("@SN", SqlDbType.VarChar, 30);
            commandBase.AddParamOut("@MAC", SqlDbType.VarChar, 20);
            commandBase.AddParamOut("@BT", SqlDbType.VarChar, 20);
            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);
            commandBase.AddParamOut("@SpecialSN", SqlDbType.VarChar, 30);
            commandBase.AddParamOut("@OTPpwd", SqlDbType.VarChar, 30);

            // As in PublicInterface_GetSNInfor, the first row is copied into the arrays, and a
            // table with no rows gives empty-string values.
            DataTable dt = DataProvider.Instance.GetTable(this.DBName, commandBase.SqlCommand, "IMEIInfor");

            paraName = new string[dt.Columns.Count];
            paraValue = new string[dt.Columns.Count];

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                paraName[i] = dt.Columns[i].ColumnName;
                paraValue[i] = dt.Rows.Count == 0 ? "" : dt.Rows[0][i].ToString();
            }

            IMEI_M = commandBase.SqlCommand.Parameters["@IMEI_M"].Value.ToString();
            IMEI_S = commandBase.SqlCommand.Parameters["@IMEI_S"].Value.ToString();
            SN = commandBase.SqlCommand.Parameters["@SN"].Value.ToString();
            MAC = commandBase.SqlCommand.Parameters["@MAC"].Value.ToString();
            BT = commandBase.SqlCommand.Parameters["@BT"].Value.ToString();
            SpecialSN = commandBase.SqlCommand.Parameters["@SpecialSN"].Value.ToString();
            OTPpwd = commandBase.SqlCommand.Parameters["@OTPpwd"].Value.ToString();
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();
            // The output parameters read just above stay in local variables; only the prefix of
            // ReturnMessage decides the result.
            if (ReturnMessage.Substring(0, 2) == "OK")
                Ret = true;

            return Ret;
        }

        /// <summary>
        /// 箱子物料check，获取物料清单
        /// </summary>
        /// <param name="cartonNo"></param>
        /// <param name="cartonsn"></param>
        /// <param name="NW"></param>
        /// <param name="ReturnMessage"></param>
        /// <returns></returns>
        public bool PublicInterface_CheckCarton(string cartonNo, out string cartonsn, out string NW, string MONO, out string ReturnMessage)
        {
            // Both carton outputs start as "" so they are set even if the command throws before
            // they are read.
            bool Ret = false;
            cartonsn = "";
            NW = "";
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_CheckCarton");
            commandBase.AddParam("@CartonNo", SqlDbType.VarChar, cartonNo);
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@OperationID", SqlDbType.VarChar, operationTYPE);
            commandBase.AddParam("@MONO", SqlDbType.VarChar, MONO);
            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);
            commandBase.AddParamOut("@cartonsn", SqlDbType.VarChar, 500);
            commandBase.AddParamOut("@NW", SqlDbType.VarChar, 500);
      
            // ExecuteNoQuery is used because the carton check returns everything through output
            // parameters: the message, the carton serial list and the net weight text.
            DataProvider.Instance.ExecuteNoQuery(this.DBName, commandBase.SqlCommand);
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();
            cartonsn = commandBase.SqlCommand.Parameters["@cartonsn"].Value.ToString();
            NW = commandBase.SqlCommand.Parameters["@NW"].Value.ToString();
            // cartonsn and NW are filled whatever the message says, so callers should check the
            // return value before using them.
            if (ReturnMessage.Substring(0, 2) == "OK")
                Ret = true;

            return Ret;
        }

        /// <summary>
        /// Writes the carton weight through inline SQL. Returns true when at least one row was
        /// updated, so an unknown carton number gives false. It uses the login's database name, not
        /// this.DBName.
        /// </summary>
        private bool updateWeight(string carton, float weight)
        {
            var sql = "update carton set CartonWeight=@CartonWeight where carton=@Carton ";
            SqlCommandBase commandBase = SqlBuilder.BuildSqlCommandBase(sql);
            commandBase.AddParam("@CartonWeight", SqlDbType.Real, weight);
            commandBase.AddParam("@Carton", SqlDbType.VarChar, carton);
            // ExecuteNoQuery is taken to return the count of affected rows; zero is treated as
            // failure.
            int result = DataProvider.Instance.ExecuteNoQuery(_Loginer.DBName, commandBase.SqlCommand);
            return result != 0;
        }

        /// <summary>
        /// 前往下一工序
        /// </summary>
        /// <param name="CartonNo"></param>
        /// <param name="ShiftID"></param>
        /// <param name="ReturnMessage"></param>
        /// <returns></returns>
        private bool cartonNext(string CartonNo, string ShiftID, out string ReturnMessage)
        {
            // Moves a carton to the next step through PublicInterface_CartonNext and reports
            // success by the "OK" prefix. It is called only after the weight has been saved.
            bool Ret = false;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_CartonNext");
            // The procedure expects its carton parameter under the name @CartoonNO, so that name
            // must stay as it is.
            commandBase.AddParam("@CartoonNO", SqlDbType.VarChar, CartonNo);
            commandBase.AddParam("@OperationID", SqlDbType.VarChar, operationTYPE);
            commandBase.AddParam("@ShiftID", SqlDbType.VarChar, ShiftID);
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@UserIdLast", SqlDbType.VarChar, userID);
            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);

            // Nothing is read from a result set; the outcome comes only from @ReturnMessage.
            DataProvider.Instance.ExecuteNoQuery(this.DBName, commandBase.SqlCommand);
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();

            if (ReturnMessage.Substring(0, 2) == "OK")
                Ret = true;

            return Ret;
        }

        /// <summary>
        /// 箱子称重暂存
        /// </summary>
        /// <param name="CartonNo"></param>
        /// <param name="weight"></param>
        /// <param name="ShiftID"></param>
        /// <param name="ReturnMessage"></param>
        /// <returns></returns>
        public bool PublicInterface_CartonWeightSave(string CartonNo, float weight, string ShiftID, out string ReturnMessage)
        {
            // Saves the weight, then moves the carton on, in that order. If the weight update
            // touches no row, the move is skipped and a fixed message is returned. The two steps
            // run as separate commands, so a failed move leaves the saved weight in place.
            bool bRes = false;
            // The move to the next step is attempted only after the weight row has been updated.
            if (updateWeight(CartonNo, weight))
            {
                // When the move fails, ReturnMessage keeps the procedure's own text and the result
                // stays false.
                if (cartonNext(CartonNo, ShiftID, out ReturnMessage))
                    bRes = true;
            }
            else
                ReturnMessage = "Save weight fail(保存重量信息失败)！";

            return bRes;
        }

        /// <summary>
        /// 前往下一工序
        /// </summary>
        /// <param name="LotSN"></param>
        /// <param name="ShiftID"></param>
        /// <param name="ReturnMessage"></param>
        /// <returns></returns>
        public bool PublicInterface_LotNext(string LotSN, string ShiftID, out string ReturnMessage)
        {
            // Moves a lot by its serial to the next step, sending shift, station and user but no
            // operation id. Success is the "OK" prefix on @ReturnMessage.
            bool Ret = false;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_LotNext");
            commandBase.AddParam("@LotSN", SqlDbType.VarChar, LotSN);
            commandBase.AddParam("@ShiftID", SqlDbType.VarChar, ShiftID);
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@UserIdLast", SqlDbType.VarChar, userID);
            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);

            DataProvider.Instance.ExecuteNoQuery(this.DBName, commandBase.SqlCommand);
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();

            if (ReturnMessage.Substring(0, 2) == "OK")
                Ret = true;

            return Ret;
        }

        /// <summary>
        /// LotNodeNext
        /// </summary>
        /// <param name="LotSN"></param>
        /// <param name="ShiftID"></param>
        /// <param name="ReturnMessage"></param>
        /// <returns></returns>
        public bool PublicInterface_LotNodeNext(string LotSN, string ShiftID, out string ReturnMessage)
        {
            // Same inputs and success test as PublicInterface_LotNext, but it calls the
            // PublicInterface_LotNodeNext procedure.
            bool Ret = false;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_LotNodeNext");
            commandBase.AddParam("@LotSN", SqlDbType.VarChar, LotSN);
            commandBase.AddParam("@ShiftID", SqlDbType.VarChar, ShiftID);
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@UserIdLast", SqlDbType.VarChar, userID);
            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);

            DataProvider.Instance.ExecuteNoQuery(this.DBName, commandBase.SqlCommand);
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();

            if (ReturnMessage.Substring(0, 2) == "OK")
                Ret = true;

            return Ret;
        }

       

        
        #region//PCBA

        /// <summary>
        /// lot状态检查
        /// </summary>
        /// <param name="LotSN"></param>
        /// <param name="ReturnMessage"></param>
        /// <returns></returns>
        public bool PublicInterface_LotCheck(string LotSN, out string ReturnMessage)
        {
            // ReturnMessage starts empty and is only replaced when the procedure returns a row, so
            // with no rows the prefix check below runs on an empty string.
            bool Ret = false;
            ReturnMessage = string.Empty;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_LotCheck");
            commandBase.AddParam("@LotSN", SqlDbType.VarChar, LotSN);
            commandBase.AddParam("@WorkingUnitID", SqlDbType.VarChar, WorkingUnitName);
            // The operation id is read from MESADO on this call instead of using the value stored
            // at construction.
            commandBase.AddParam("@OperationID", SqlDbType.VarChar, MESADO.OperationId);

            DataTable dt = DataProvider.Instance.GetTable(this.DBName, commandBase.SqlCommand, "CheckLot");
            if (dt.Rows.Count > 0)
            {
                // The "result" column is trimmed and lower-cased before use, so codes such as "OK"
                // and " ok " are treated the same.
                string result = (dt.Rows[0]["result"] ?? string.Empty).ToString().Trim().ToLower();
                switch (result)
                {
                    case "nolot":
                        ReturnMessage = "noLostSN";
                        break;
                    case "finished":
                        ReturnMessage = "finished";
                        break;
                    case "repairing":
                        ReturnMessage = "repairing";
                        break;
                    case "ok":
                        ReturnMessage = "ok";
                        break;
                    case "noworkingunit":
                        ReturnMessage = "noWorkingUnit";
                        break;
                    case "nogroup":
                        ReturnMessage = "noGroup";
                        break;
                    case "erroroperation":
                        ReturnMessage = "errorOperation";
                        break;
                    case "isclosed":
                        ReturnMessage = "isClosed";
                        break;
                }
                // The final message is "result,resultDesc", both lower-cased, and it replaces
                // whatever the switch above assigned. Example: result "OK" and resultDesc "Passed"
                // give "ok,passed".
                ReturnMessage = (result + "," +(dt.Rows[0]["resultDesc"] ?? string.Empty).ToString().Trim().ToLower());
            }
            // The test is against lower-case "ok" because the message was lower-cased above,
            // unlike the upper-case "OK" checks elsewhere in this class.
            if (ReturnMessage.Substring(0, 2) == "ok")
                Ret = true;

            return Ret;
        }

        /// <summary>
        /// Checks a packing serial the same way PublicInterface_LotCheck checks a lot: the row's
        /// result and resultDesc are lower-cased into "result,resultDesc", and a leading "ok" means
        /// success.
        /// </summary>
        public bool PublicInterface_LotPKCheck(string LotPKSN, out string ReturnMessage)
        {
            bool Ret = false;
            ReturnMessage = string.Empty;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_LotPKCheck");
            // The caller's packing serial is sent as @IMEI_M_S_SN with the session station and the
            // current MESADO operation.
            commandBase.AddParam("@IMEI_M_S_SN", SqlDbType.VarChar, LotPKSN);
            commandBase.AddParam("@WorkingUnitID", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@OperationID", SqlDbType.VarChar, MESADO.OperationId);

            DataTable dt = DataProvider.Instance.GetTable(this.DBName, commandBase.SqlCommand, "CheckPKLot");
            if (dt.Rows.Count > 0)
            {
                string result = (dt.Rows[0]["result"] ?? string.Empty).ToString().Trim().ToLower();
                switch (result)
                {
                    case "noworkingunit":
                        ReturnMessage = "noWorkingUnit";
                        break;
                    case "nullimei":
                        ReturnMessage = "nullIMEI";
                        break;
                    case "erroroperation":
                        ReturnMessage = "errorOperation";
                        break;
                    case "nogroup":
                        ReturnMessage = "noGroup";
                        break;
                    case "nullrouting":
                        ReturnMessage = "nullRouting";
                        break;
                    case "finished":
                        ReturnMessage = "finished";
                        break;
                    case "nulllotpk":
                        ReturnMessage = "nullLotPK";
                        break;

                    case "ok":
                        ReturnMessage = "ok";
                        break;

                }
                // As in PublicInterface_LotCheck, this combined string replaces the value set in
                // the switch. Example: result "finished" with resultDesc "Done" gives
                // "finished,done" and returns false.
                ReturnMessage =(result + "," +(dt.Rows[0]["resultDesc"] ?? string.Empty).ToString().Trim().ToLower());
            }

            // When the procedure returns no row, ReturnMessage is still empty here, and the prefix
            // check relies on at least two characters.
            if (ReturnMessage.Substring(0, 2) == "ok")
                Ret = true;

            return Ret;
        }
        /// <summary>
        /// PCBA前往下一工序
        /// </summary>
        /// <param name="IMEI_M_S_SN"></param>
        /// <param name="LotSN"></param>
        /// <param name="ShiftID"></param>
        /// <param name="SoftWareVarEvlazo"></param>
        /// <param name="SoftWareVarCustomer"></param>
        /// <param name="ReturnMessage"></param>
        /// <returns></returns>
        public bool PublicInterface_LotPKNext(string IMEI_M_S_SN, string LotSN, string ShiftID,
            string SoftWareVarEvlazo, string SoftWareVarCustomer, out string ReturnMessage
            , string remark = null,string unlockcode=null)
        {
            // A null or empty remark is sent as an empty string, but unlockcode is passed as
            // given, so it can still be null.
            if (string.IsNullOrEmpty(remark) )
            {
                remark = string.Empty;
            }
            bool Ret = false;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_LotPKNext");
            commandBase.AddParam("@IMEI_M_S_SN", SqlDbType.VarChar, IMEI_M_S_SN);
            commandBase.AddParam("@LotSN", SqlDbType.VarChar, LotSN);
            commandBase.AddParam("@ShiftID", SqlDbType.VarChar, ShiftID);
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@UserIdLast", SqlDbType.VarChar, userID);

            commandBase.AddParam("@SoftWareVarEvlazo", SqlDbType.VarChar, SoftWareVarEvlazo);
            commandBase.AddParam("@SoftWareVarCustomer", SqlDbType.VarChar, SoftWareVarCustomer);
            commandBase.AddParam("@Remark", SqlDbType.VarChar, remark);
            // unlockcode is added without a null check; how a null is sent depends on AddParam.
            commandBase.AddParam("@unlockcode", SqlDbType.VarChar, unlockcode);

            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);

            // The step change is done entirely inside the procedure; only @ReturnMessage comes
            // back, and "OK" at its start means success.
            DataProvider.Instance.ExecuteNoQuery(this.DBName, commandBase.SqlCommand);
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();

            if (ReturnMessage.Substring(0, 2) == "OK")
                Ret = true;

            return Ret;
        }
        /// <summary>
        /// PCBA前往下一工序
        /// </summary>
        /// <param name="IMEI_M_S_SN"></param>
        /// <param name="LotSN"></param>
        /// <param name="ShiftID"></param>
        /// <param name="SoftWareVarEvlazo"></param>
        /// <param name="SoftWareVarCustomer"></param>
        /// <param name="ReturnMessage"></param>
        /// <returns></returns>
        public bool PublicInterface_LotPKNodeNext(string IMEI_M_S_SN, string LotSN, string ShiftID,
            string SoftWareVarEvlazo, string SoftWareVarCustomer, out string ReturnMessage
            , string remark = null, string unlockcode = null, string ImeiInfo = null)
        {
            // Same handling as PublicInterface_LotPKNext with one more optional input, ImeiInfo;
            // remark is normalized to "", the other optional values are passed as given.
            if (string.IsNullOrEmpty(remark))
            {
                remark = string.Empty;
            }
            bool Ret = false;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_LotPKNodeNext");
            commandBase.AddParam("@IMEI_M_S_SN", SqlDbType.VarChar, IMEI_M_S_SN);
            commandBase.AddParam("@LotSN", SqlDbType.VarChar, LotSN);
            commandBase.AddParam("@ShiftID", SqlDbType.VarChar, ShiftID);
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@UserIdLast", SqlDbType.VarChar, userID);

            commandBase.AddParam("@SoftWareVarEvlazo", SqlDbType.VarChar, SoftWareVarEvlazo);
            commandBase.AddParam("@SoftWareVarCustomer", SqlDbType.VarChar, SoftWareVarCustomer);
            commandBase.AddParam("@Remark", SqlDbType.VarChar, remark);
            commandBase.AddParam("@unlockcode", SqlDbType.VarChar, unlockcode);
            // ImeiInfo is passed as given, so a null argument is added as null.
            commandBase.AddParam("@ImeiInfo", SqlDbType.VarChar, ImeiInfo);

            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);

            DataProvider.Instance.ExecuteNoQuery(this.DBName, commandBase.SqlCommand);
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();

            if (ReturnMessage.Substring(0, 2) == "OK")
                Ret = true;

            return Ret;
        }

        /// <summary>
        /// 替代语句
        /// </summary>
        /// <param name="type"></param>
        /// <param name="shiftID"></param>
        /// <param name="MONO"></param>
        /// <param name="ReturnData"></param>
        /// <param name="ReturnMessage"></param>
        /// <param name="imei"></param>
        /// <param name="PCBSN"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        public bool PublicInterface_LetMESdo(string type, string shiftID, 
            string MONO,  ref string ReturnData, ref string ReturnMessage, string imei = "", string PCBSN = "",string pars="")
        {
            // A general entry point: the type argument tells the procedure which action to run,
            // and it gets the session station, operation and user along with the order, serial and
            // a free-form parameter string. The result table comes back as JSON in ReturnData.
            bool Ret = false;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_LetMESdo");
            commandBase.AddParam("@type", SqlDbType.VarChar, type);
            commandBase.AddParam("@IMEI_SN", SqlDbType.VarChar, imei);
            commandBase.AddParam("@PCBSN", SqlDbType.VarChar, PCBSN);
            commandBase.AddParam("@ShiftID", SqlDbType.VarChar, shiftID);
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@MONO", SqlDbType.VarChar, MONO);
            commandBase.AddParam("@operationID", SqlDbType.VarChar, operationTYPE);
            commandBase.AddParam("@UserID", SqlDbType.VarChar, userID);
            commandBase.AddParam("@paras", SqlDbType.VarChar, pars);
            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);

            // GetTable returns the procedure's result set and also fills @ReturnMessage, which is
            // read straight after.
            DataTable dt = DataProvider.Instance.GetTable(this.DBName, commandBase.SqlCommand, "data");		
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();
            // Json.NET turns the DataTable into a JSON array with one object per row. ReturnData
            // is set even when the call fails.
            ReturnData = JsonConvert.SerializeObject(dt);
            if (ReturnMessage.Substring(0, 2) == "OK")
                Ret = true;

            return Ret;
        }

        /// <summary>
        /// Unlike the other methods, this one takes the station name and operation as arguments;
        /// they hide the fields of the same names, so the caller's values are sent instead of the
        /// session ones.
        /// </summary>
        public bool PublicInterface_getIMEIPCBSN(string LotPKSN, string PCBSN,string  WorkingUnitName,
            string  operationTYPE,string MONO, ref string ReturnData, ref string ReturnMessage)
        {
            bool Ret = false;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_GetPCBSN");
            commandBase.AddParam("@LotPKSN", SqlDbType.VarChar, LotPKSN);
            commandBase.AddParam("@PCBSN", SqlDbType.VarChar, PCBSN);
            // This WorkingUnitName is the method's parameter, not the field set in the
            // constructor.
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@operationTYPE", SqlDbType.VarChar, operationTYPE);
            commandBase.AddParam("@MONO", SqlDbType.VarChar, MONO);
            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);

            DataTable dt = DataProvider.Instance.GetTable(this.DBName, commandBase.SqlCommand, "IMEIPCBSN");
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();
            ReturnData = JsonConvert.SerializeObject(dt);
            if (ReturnMessage.Substring(0, 2) == "OK")
                Ret = true;

            return Ret;
        }

        /// <summary>
        /// Resets a packing serial through PublicInterface_LotPKReset, using the station and
        /// operation passed by the caller instead of the session fields. Success is the "OK"
        /// prefix.
        /// </summary>
        public bool PublicInterface_LotPKReset(string LotPKSN, string WorkingUnitName,
            string operationTYPE, string MONO, ref string ReturnMessage)
        {
            bool Ret = false;
            SqlCommandBase commandBase = SqlBuilder.BuildSqlProcedure("PublicInterface_LotPKReset");
            commandBase.AddParam("@LotPKSN", SqlDbType.VarChar, LotPKSN);
            commandBase.AddParam("@WorkingUnitName", SqlDbType.VarChar, WorkingUnitName);
            commandBase.AddParam("@operationTYPE", SqlDbType.VarChar, operationTYPE);
            commandBase.AddParam("@MONO", SqlDbType.VarChar, MONO);
            commandBase.AddParamOut("@ReturnMessage", SqlDbType.VarChar, 500);

            // No result set is read; the outcome comes only from the output message.
            DataProvider.Instance.ExecuteNoQuery(this.DBName, commandBase.SqlCommand);
            ReturnMessage = commandBase.SqlCommand.Parameters["@ReturnMessage"].Value.ToString();

            if (ReturnMessage.Substring(0, 2) == "OK")
                Ret = true;

            return Ret;
        }
        #endregion

        #endregion
    }
}
