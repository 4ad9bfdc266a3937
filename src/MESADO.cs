/*
 * Wraps MES server operations for a caller that constructs this object, logs in, and then calls
 * the query and action methods. Each constructor can open a debug window, reads saved login
 * settings from an INI file, points SqlConfiguration at an INI file and tests the connection, then
 * stores the operation id in a static field. Login authenticates with host details, saves the
 * credentials and publishes the session into SystemAuthentication and LoginerEq. Every MES method
 * first calls CreateMESBLL, which creates the business object only after a login has set those
 * globals. Apart from SaveTestRecords and logout, the public methods catch exceptions and report
 * them through a false or null result plus a message.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Net;
using Newtonsoft.Json;
using System.Linq;

namespace MES.InterfaceOpen
{
    /// <summary>
    /// Handler signature for debug text; the constructors attach frmDebugInfo.ShowToBox through it.
    /// </summary>
    public delegate void ShowMSG(string msg);
    
    public class MESADO
    {
        /// <summary>
        /// Created fresh in each constructor; after a successful Login it is also published as
        /// SystemAuthentication.Current, which logout then acts on.
        /// </summary>
        private ILoginAuthorization _CurrentAuthorization = null;
        /// <summary>
        /// Stays null until CreateMESBLL succeeds and is then kept for the life of this instance,
        /// so the login checks in CreateMESBLL run only while it is still null.
        /// </summary>
        private bllMesProc _bllmes = null;
        /// <summary>
        /// Read by ReadLoginInfo and written by SaveLoginInfo; it always points at the startup
        /// folder's MES.ini, even when the three-argument constructor reads database settings from
        /// another path.
        /// </summary>
        private string cfgINI = System.Windows.Forms.Application.StartupPath + "\\config\\MES.ini";
        /// <summary>
        /// Static, so every instance shares one value and the most recent constructor's argument
        /// replaces any earlier one; Login copies it into LoginerEq.CurrentEquiment.
        /// </summary>
        private static string _OperationId = "";// Current Model OperationID--暂时存储当前OperationId
        /// <summary>
        /// Filled from the INI by ReadLoginInfo and replaced by the user id after a successful
        /// Login.
        /// </summary>
        private string _username = "";
        /// <summary>
        /// Holds the decoded password after ReadLoginInfo but the encoded one after Login;
        /// SaveLoginInfo writes it as it stands, which is why ReadLoginInfo decodes on read.
        /// </summary>
        private string _userpwd = "";

        /// <summary>
        /// Read from the DataSetID key; Login sets it to the workstation type ("normal"), not to
        /// the DBName it looks up, and SaveLoginInfo writes that back under DataSetID.
        /// </summary>
        private string _dbname = "";

        /// <summary>
        /// Static, and each debug-mode construction adds another window's handler, so every message
        /// goes to every debug window still open in the process; a window's handler is removed
        /// when it closes.
        /// </summary>
        public static event ShowMSG showMsg;
        /// <summary>
        /// Static and set by every constructor, so a later instance built without debug mode
        /// silences ShowInfo for all instances, even with debug windows still attached.
        /// </summary>
        public static bool isDebug = false;

        public static string OperationId
        {
            get
            {
                return _OperationId;
            }

            set
            {
                _OperationId = value;
            }
        }

        /// <summary>
        /// Delegates with debug off, which also resets the shared isDebug flag to false.
        /// </summary>
        public MESADO(string OperationId)
            : this(OperationId, false)
        {
        }

        /// <summary>
        /// The debug window is attached first so the ShowInfo calls made by ReadLoginInfo and
        /// GetDBinfo reach it. A failed connection test does not stop construction; it only shows
        /// error dialogs.
        /// </summary>
        public MESADO(string OperationId, bool isdebug)
        {
            isDebug = isdebug;
            if (isDebug)
            {
                frmDebugInfo frm = new frmDebugInfo();
                showMsg += frm.ShowToBox;
                frm.FormClosed += delegate { showMsg -= frm.ShowToBox; };
                frm.Show();
            }
            this.ReadLoginInfo();
            // Each instance gets its own authorization object; only Login publishes it globally.
            _CurrentAuthorization = new LoginSystemAuth(); 

            //根据配置文件，链接SQL
            GetDBinfo();
            // Set last, after the connection test, and shared through the static field.
            MESADO.OperationId = OperationId;
        }

        /// <summary>
        /// Cfg_Path is appended directly to the startup folder, so it must begin with a separator;
        /// for example "\\config\\Line2.ini" gives "&lt;startup&gt;\\config\\Line2.ini". Saved
        /// login details still use the fixed MES.ini.
        /// </summary>
        public MESADO(string OperationId, string Cfg_Path, bool isdebug)
        {
            isDebug = isdebug;
            if (isDebug)
            {
                frmDebugInfo frm = new frmDebugInfo();
                showMsg += frm.ShowToBox;
                frm.FormClosed += delegate { showMsg -= frm.ShowToBox; };
                frm.Show();
            }

            this.ReadLoginInfo();
            _CurrentAuthorization = new LoginSystemAuth();

            //根据配置文件，链接SQL
            GetDBinfo(Cfg_Path);
            MESADO.OperationId = OperationId;
        }

        /// <summary>
        /// Sends nothing unless a handler is attached and isDebug is true; either condition alone
        /// is not enough.
        /// </summary>
        public static void ShowInfo(string msg)
        {
            if (showMsg != null)
            {
                if (isDebug) showMsg(msg);
            }
        }

        /// <summary>
        /// Returns false both when the test fails and when it throws, but shows the error dialog
        /// only in the first case; the finally block logs the end marker either way.
        /// </summary>
        public bool conn()
        {
            ShowInfo("测试连接开始-----------------------");
            try
            {
                // Uses whatever configuration GetDBinfo last installed through SetSQLConfig.
                if (!SqlConfiguration.TestConnection())
                {
                    Msg.ShowError("无法连接MES服务器，请检查连接是否正确！");
                    ShowInfo("无法连接MES服务器，请检查连接是否正确！");
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                ShowInfo("测试连接结束-----------------------");
            }
        }

        /// <summary>
        /// Installs the INI-backed SQL configuration and then tests it. When the test fails, conn
        /// has already shown one dialog, and this shows a second one with the INI path. If the test
        /// threw, only this path dialog appears.
        /// </summary>
        private void GetDBinfo()
        {
            IWriteSQLConfigValue manager = new IniFileWriter(
                System.Windows.Forms.Application.StartupPath + "\\Config\\MES.ini");
            SqlConfiguration.SetSQLConfig(manager);
            ShowInfo("GetDBinfo:INI:"+System.Windows.Forms.Application.StartupPath + "\\Config\\MES.ini");
            if (conn() == false)
            {
                Msg.ShowError("INI:" + System.Windows.Forms.Application.StartupPath + "\\Config\\MES.ini");
            }
           
        }

        /// <summary>
        /// Same sequence as the parameterless overload, with the INI location built as the startup
        /// folder plus INI_Path.
        /// </summary>
        private void GetDBinfo(string INI_Path)
        {
            IWriteSQLConfigValue manager = new IniFileWriter(
                System.Windows.Forms.Application.StartupPath + INI_Path);
            SqlConfiguration.SetSQLConfig(manager);
            ShowInfo("GetDBinfo:INI:" + System.Windows.Forms.Application.StartupPath + INI_Path);

            if (conn() == false)
            {
                Msg.ShowError("INI:" + System.Windows.Forms.Application.StartupPath + INI_Path);
            }
        }

        /// <summary>
        /// Returns the DBName column of the first tb_DataSet row whose dataSetID matches; Login
        /// calls it with "normal".
        /// </summary>
        private string GetDataSetDBName(string dataSetID)
        {
            DataTable dt = CommonData.GetSystemDataSet();
            DataRow dr = CommonData.GetDataFirstRow(CommonData.GetDataByCol("tb_DataSet", "dataSetID", dataSetID));
            return ConvertEx.ToString(dr["DBName"]);
        }

        /// <summary>
        /// Returns false with errmsg filled instead of throwing. A refused login returns false;
        /// otherwise the result is taken from SystemAuthentication.Current.
        /// </summary>
        public bool Login(string username, string userpwd, out string errmsg)
        {
            ShowInfo("Login Begin(登陆开始)-----------------------");

            errmsg = "";

            try
            {
                // ValidateLogin throws a plain Exception, not a CustomException, so an empty id or
                // password reaches the general catch and errmsg gets the generic text followed by
                // the exception details.
                ValidateLogin(username, userpwd);
                string userid = username;
                // Only the encoded form is sent to the authorization object and later saved to the
                // INI file.
                string password = CEncoder.Encode(userpwd);
                // The same literal serves as the data set id for the DBName lookup and, after
                // success, as the value stored in _dbname.
                string workstationtype = "normal";
                string dbname = GetDataSetDBName(workstationtype);
                //get the local infos
                string strHostName = Dns.GetHostName();
                string strAddr = strHostName;
                string strUserName = Environment.UserName;
                // Takes whichever address the resolver lists first for this host, which may be
                // IPv4 or IPv6.
                string strIpAddr = Dns.GetHostAddresses(strHostName).GetValue(0).ToString();
                string strPlatFormId = Environment.OSVersion.VersionString;

                LoginUser user = new LoginUser(strPlatFormId,
                    strAddr, strUserName, strIpAddr,
                    userid, password, workstationtype, dbname);

                // Nothing is saved or published unless the authorization accepts the user, so a
                // refused attempt leaves the INI file and the globals as they were.
                if (_CurrentAuthorization.Login(user))
                {
                    //save login infos
                    _username = userid;
                    _userpwd = password;
                    _dbname = workstationtype;

                    SaveLoginInfo();

                    // Publishing the session here, together with LoginerEq.CurrentEquiment below,
                    // is what lets CreateMESBLL pass its WorkStationName check.
                    SystemAuthentication.Current = _CurrentAuthorization;

                    // Captures the workstation details from the LoginUser and the static
                    // OperationId as it stands at login time; a later change of OperationId does
                    // not update this object.
                    LoginerEq.CurrentEquiment = new LoginerEq(user.WorkStationType,
                        user.WorkStationName,
                        user.WorkStationUser,
                        user.IP,
                        MESADO.OperationId);
                }
                else
                {
                    errmsg = "Login fail,please check your id and pwd(登录失败，请检查用户名和密码)!";

                    ShowInfo("Login:" + errmsg);
                    return false;
                }
                if (SystemAuthentication.Current == null)
                {
                    return false;
                }

                return true;
            }
            catch (CustomException ee)
            {
                errmsg = ee.Message;
                return false;
            }
            catch (Exception e)
            {
                errmsg = "Login fail,please check your id and pwd(登录失败，请检查用户名和密码)!" + "Err:" + e.ToString();
                ShowInfo("Login:" + errmsg);
                return false;
            }
            finally
            {
                ShowInfo("Login End(登陆结束)-----------------------");
            }

        }

        /// <summary>
        /// Success is decided after the Logout call by Loginer.CurrentUser.Account being exactly
        /// ""; any other value, including null, shows a warning and returns false. With no current
        /// session, Logout is skipped and only the account check runs.
        /// </summary>
        public bool logout()
        {
            bool return_result = false;
            if (SystemAuthentication.Current != null)
                SystemAuthentication.Current.Logout();
            if (Loginer.CurrentUser.Account =="")
                return_result = true;
            else
                Msg.Warning("登出失败！");
            return return_result;
        }

        /// <summary>
        /// Logs each message before throwing it. A null argument fails at Trim, and Login's general
        /// catch handles that as well.
        /// </summary>
        private void ValidateLogin(string userID, string password)
        {
            if (userID.Trim() == "")
            {
                ShowInfo("用户编号不正确或不能为空!");
                throw new Exception("用户编号不正确或不能为空!");
            }
            if (password.Trim() == "")
            {
                ShowInfo("密码不正确或不能为空!");
                throw new Exception("密码不正确或不能为空!");
            }
        }

        /// <summary>
        /// Does nothing when the file is missing, so the fields keep their empty defaults and
        /// Globals.FactoryCODE is left untouched. The password is masked in the debug log.
        /// </summary>
        private void ReadLoginInfo()
        {
            if (File.Exists(cfgINI))
            {
                IniFileRW cfg = new IniFileRW(cfgINI);
                _username = cfg.IniReadValue("LoginWindow", "User");
                _userpwd = CEncoder.Decode(cfg.IniReadValue("LoginWindow", "Password"));
                _dbname = cfg.IniReadValue("LoginWindow", "DataSetID");

                ShowInfo(string.Format("ReadLoginInfo:cfgINI[{0}],_username[{1}],_userpwd[{2}],_dbname[{3}]",
                    cfgINI, _username, "******", _dbname));


                // Trimmed before it is stored globally, so surrounding spaces in the INI value are
                // dropped.
                string factoryCode = cfg.IniReadValue("LoginWindow", "FactoryCode").Trim();
                Globals.FactoryCODE = factoryCode;
            }

        }

        /// <summary>
        /// Writes only User, DataSetID and Password; FactoryCode is read but never written here.
        /// Called only after a successful Login.
        /// </summary>
        private void SaveLoginInfo()
        {
            IniFileRW cfg = new IniFileRW(cfgINI);
            cfg.IniWriteValue("LoginWindow", "User", _username);
            cfg.IniWriteValue("LoginWindow", "DataSetID", _dbname);
            cfg.IniWriteValue("LoginWindow", "Password", _userpwd);
        }

        /// <summary>
        /// Returns null both when no one is logged in and when an exception occurs; errmsg tells
        /// the two apart.
        /// </summary>
        public DataTable solist(string sotype,out string errmsg)
        {
            try
            {
                errmsg = "";
                ShowInfo(string.Format("solist:sotype[{0}],errmsg[{1}]", sotype, errmsg));
                if (CreateMESBLL())
                {
                    return _bllmes.MES_GetSONO(sotype);
                }
                ShowInfo(string.Format("solist:请先登陆用户"));
                errmsg = "请先登陆用户！";
                return null;
            }
            catch (Exception e)
            {
                errmsg = e.Message;
                return null;
            }
          
        }

        /// <summary>
        /// Projects the "sono" column into an array. A missing column or a null table throws, which
        /// the catch turns into false with a null array; a DBNull cell becomes a null entry.
        /// </summary>
        public bool solist(string sotype, out string[] sonos, out string errmsg)
        {
            try
            {
                errmsg = "";

                sonos = null;
                if (CreateMESBLL())
                {
                    DataTable dt = _bllmes.MES_GetSONO(sotype);
                    sonos = dt.AsEnumerable().Select(d => d.Field<string>("sono")).ToArray();

                    return true;
                }
                else
                {
                    errmsg = "请先登陆用户！";
                    return false;
                }
            }
            catch (Exception e)
            {
                sonos = null;
                errmsg = e.Message;
                return false;
            }
            
        }

        /// <summary>
        /// Passes sotype on to MES_GetMoNO and uses the same null-plus-message convention as
        /// solist.
        /// </summary>
        public DataTable molist(string sotype, out string errmsg)
        {
            try
            {
                errmsg = "";
                if (CreateMESBLL())
                {
                    return _bllmes.MES_GetMoNO(sotype);
                }
                errmsg = "请先登陆用户！";
                return null;
            }
            catch (Exception e)
            {
                errmsg = e.Message;
                return null;
            }
           
        }

        /// <summary>
        /// Same pattern as the array form of solist, reading the "mono" column.
        /// </summary>
        public bool molist(string sotype, out string[] monos, out string errmsg)
        {
            try
            {
                errmsg = "";

                monos = null;
                if (CreateMESBLL())
                {
                    DataTable dt = _bllmes.MES_GetMoNO(sotype);

                    monos = dt.AsEnumerable().Select(d => d.Field<string>("mono")).ToArray();
                    return true;
                }
                else
                {
                    errmsg = "请先登陆用户！";
                    return false;
                }
            }
            catch (Exception e)
            {
                monos = null;
                errmsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Any failure leaves both arrays null; without a login the result is false and the arrays
        /// stay null.
        /// </summary>
        public bool getinfoSOMO(string MONO, string ISSO, out string[] paraName, out string[] paraValue, out string ReturnMessage)
        {
            try
            {
                bool return_value = false;
                ReturnMessage = "";
                paraName = null;
                paraValue = null;

                if (CreateMESBLL())
                {
                    return_value = _bllmes.MES_GetMOSOInfo(MONO, ISSO, out paraName, out paraValue, out ReturnMessage);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }
                return return_value;
            }
            catch (Exception e)
            {
                paraName = null;
                paraValue = null;
                ReturnMessage = e.Message;
                return false;
            }
           
        }

        public bool getinfoSN(string PCBSN, string MONO, out string[] paraName, out string[] paraValue, out string ReturnMessage)
        {
            try
            {
                bool return_value = false;
                paraName = null;
                paraValue = null;
                ReturnMessage = "";

                ShowInfo(string.Format("getinfoSN:传入PCBSN[{0}],MONO[{1}]",PCBSN,MONO));
                if (CreateMESBLL())
                {

                    return_value = _bllmes.MES_GetSNInfo(PCBSN, MONO, out paraName, out paraValue, out ReturnMessage);
                    // Any message starting with "MES_ErrCode1" forces a true result even if
                    // MES_GetSNInfo returned false. The comparison is ordinal, so it is
                    // case-sensitive, and longer codes such as "MES_ErrCode12" also match the
                    // prefix.
                    if (ReturnMessage != null && ReturnMessage.StartsWith("MES_ErrCode1", StringComparison.Ordinal)) return_value = true;
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }
                ShowInfo(string.Format("getinfoSN:res[{0}],ReturnMessage[{1}]",return_value, ReturnMessage));
                return return_value;
            }
            catch (Exception e)
            {
                paraName = null;
                paraValue = null;
                ReturnMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Logs its inputs and result around a single MES_LotNext call.
        /// </summary>
        public bool nextSN(string LotSN, string ShiftID, out string ReturnMessage)
        {
            try
            {
                ShowInfo(string.Format("nextSN:LotSN[{0}],ShiftID[{1}]",LotSN, ShiftID));

                bool return_value = false;

                ReturnMessage = "";
                if (CreateMESBLL())
                {
                    return_value = _bllmes.MES_LotNext(LotSN, ShiftID, out ReturnMessage);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }
                ShowInfo(string.Format("nextSN:res[{0}],ReturnMessage[{1}]", return_value, ReturnMessage));

                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 过点--不过站
        /// </summary>
        /// <param name="LotSN">整机序列号</param>
        /// <param name="ShiftID">班组代码</param>
        /// <param name="ReturnMessage">返回结果</param>
        /// <returns></returns>
        public bool nextNodeSN(string LotSN, string ShiftID, out string ReturnMessage)
        {
            try
            {
                ShowInfo(string.Format("nextNodeSN:LotSN[{0}],ShiftID[{1}]", LotSN, ShiftID));
                bool return_value = false;

                ReturnMessage = "";
                if (CreateMESBLL())
                {
                    // The node move runs only if the lot check passes; when the check fails,
                    // ReturnMessage holds the check's message and MES_LotNodeNext is never called.
                    return_value = _bllmes.MES_LotCheck(LotSN, out ReturnMessage);
                    if (return_value)
                    {
                        return_value = _bllmes.MES_LotNodeNext(LotSN, ShiftID, out ReturnMessage);
                    }
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }
                ShowInfo(string.Format("nextNodeSN:res[{0}],ReturnMessage[{1}]", return_value, ReturnMessage));
                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Runs only MES_LotCheck, the same check nextNodeSN performs before moving a lot.
        /// </summary>
        public bool CheckLot(string LotSN, out string ReturnMessage)
        {
            try
            {
                ShowInfo(string.Format("CheckLot:LotSN[{0}]", LotSN));
                bool return_value = false;

                ReturnMessage = "";
                if (CreateMESBLL())
                {
                    return_value = _bllmes.MES_LotCheck(LotSN, out ReturnMessage);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }
                ShowInfo(string.Format("CheckLot:res[{0}],ReturnMessage[{1}]", return_value, ReturnMessage));

                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Its debug lines are labelled "CheckPKLot", not with the method name.
        /// </summary>
        public bool CheckLotPK(string LotPKSN, out string ReturnMessage)
        {
            try
            {
                ShowInfo(string.Format("CheckPKLot:LotPKSN[{0}]", LotPKSN));
                bool return_value = false;

                ReturnMessage = "";
                if (CreateMESBLL())
                {
                    return_value = _bllmes.MES_LotPKCheck(LotPKSN, out ReturnMessage);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }
                ShowInfo(string.Format("CheckPKLot:res[{0}],ReturnMessage[{1}]", return_value, ReturnMessage));

                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Passes all three identifiers through unchanged; both arrays stay null when no one is
        /// logged in.
        /// </summary>
        public bool getinfoIMEI(string LotPKSN, string PCBSN, string MONO, out string[] paraName, out string[] paraValue, out string ReturnMessage)
        {
            try
            {
                ShowInfo(string.Format("getinfoIMEI:LotPKSN[{0}],PCBSN[{1}],MONO[{2}]",LotPKSN, PCBSN, MONO));

                bool return_value = false;
                paraName = null;
                paraValue = null;
                ReturnMessage = "";

                if (CreateMESBLL())
                {

                    return_value = _bllmes.MES_GetIMEIInfo(LotPKSN, PCBSN, MONO, out paraName, out paraValue, out ReturnMessage);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }
                ShowInfo(string.Format("getinfoIMEI:res[{0}],ReturnMessage[{1}]", return_value, ReturnMessage));

                return return_value;
            }
            catch (Exception e)
            {
                paraName = null;
                paraValue = null;
                ReturnMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Outputs are reset to empty strings, not null, on every failure path; note that the MONO
        /// input comes after two out parameters.
        /// </summary>
        public bool checkCarton(string cartonNo, out string cartonsn, out string NW,string MONO, out string ReturnMessage)
        {
            try
            {
                bool return_value = false;
                cartonsn = "";
                ReturnMessage = "";
                NW = "";

                if (CreateMESBLL())
                {

                    return_value = _bllmes.MES_CheckCarton(cartonNo, out cartonsn, out NW, MONO, out ReturnMessage);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }

                return return_value;
            }
            catch (Exception e)
            {
                cartonsn = "";
                NW = "";
                ReturnMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Passes the float weight through unchanged; there is no range check on it here.
        /// </summary>
        public bool cartonWeightSave(string CartonNo,float weight, string ShiftID, out string ReturnMessage)
        {
            try
            {
                bool return_value = false;

                ReturnMessage = "";
                if (CreateMESBLL())
                {
                    return_value = _bllmes.MES_CartonWeightSave(CartonNo, weight, ShiftID, out ReturnMessage);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }

                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                return false;
            }
        }



        /// <summary>
        /// Has no try block, so exceptions from CreateMESBLL or the business call reach the caller.
        /// ReturnMessage is set only when no one is logged in and otherwise stays "". Optional
        /// fields that are omitted are forwarded as null.
        /// </summary>
        public bool SaveTestRecords(String sn, string shiftID, String startDate, String endDate, String status, String comment, String type, out string ReturnMessage
            , string testName = null, string fixtureNo = null, string cableNo = null, string instrumentNo = null, string version = null, string platform = null, string failCode = null, string failCodeDesc = null)
        {
            bool return_value = false;
            ReturnMessage = "";
            ShowInfo(string.Format("SaveTestRecords:sn[{0}],shiftID[{1}],startDate[{2}],endDate[{3}],status[{4}],comment[{5}],type[{6}]",
                sn, shiftID, startDate, endDate, status, comment, type));
            if (CreateMESBLL())
            {
                return_value = _bllmes.PublicInterface_SaveTestRecords(sn, shiftID, startDate, endDate, status, comment, type,
                    testName, fixtureNo, cableNo, instrumentNo, version, platform, failCode, failCodeDesc);
            }
            else
            {
                ReturnMessage = "请先登陆用户！";
            }
            ShowInfo(string.Format("SaveTestRecords:res[{0}],ReturnMessage[{1}]", return_value, ReturnMessage));
            return return_value;
        }

        /// <summary>
        /// ReturnMessage is passed by ref, so the business call starts from "". The catch returns
        /// return_value as it stands: false if the business call threw, or that call's result if
        /// only the later logging threw.
        /// </summary>
        public bool getTestStatus(String lotSN, String operationId, out String ReturnMessage)
        {
            bool return_value = false;
            ReturnMessage = "";
            ShowInfo(string.Format("getTestStatus:lotSN[{0}],operationId[{1}]",
                lotSN, operationId));
            try
            {
                if (CreateMESBLL())
                {
                    return_value = _bllmes.PublicInterface_getTestStatus(lotSN, operationId, ref ReturnMessage);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }
                ShowInfo(string.Format("getTestStatus:res[{0}],ReturnMessage[{1}]", return_value, ReturnMessage));
                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                ShowInfo(string.Format("getTestStatus:res[{0}],ReturnMessage[{1}]", return_value, ReturnMessage));
                return return_value;
            }
        }

        /// <summary>
        /// The Remark length check runs after the login check, so a missing login is reported
        /// first. A null or empty Remark skips the check; for example, 1024 characters pass and
        /// 1025 are rejected before any MES call.
        /// </summary>
        public bool nextIMEI(string IMEI_M_S_SN, string LotSN, string ShiftID, string SoftWareVarEvlazo, string SoftWareVarCustomer, out string ReturnMessage, string Remark = null, string unlockcode = null)
        {
            try
            {
                bool return_value = false;

                ReturnMessage = "";
                if (CreateMESBLL())
                {
                    if (Remark != null && Remark != "")
                    {
                        if (Remark.Length > 1024)
                        {
                            ReturnMessage = "参数Remark长度不能超过1024个字符！";
                            return false;
                        }
                    }
                    return_value = _bllmes.MES_LotPKNext( IMEI_M_S_SN,  LotSN,  ShiftID,  SoftWareVarEvlazo,  SoftWareVarCustomer, out ReturnMessage, Remark,unlockcode);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }

                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                return false;
            }
        }


        /// <summary>
        /// Checks IMEI_M_S_SN with MES_LotPKCheck, not LotSN, and calls MES_LotPKNodeNext only if
        /// that passes, forwarding the optional Remark, unlockcode and ImeiInfo.
        /// </summary>
        public bool nextNodeIMEI(string IMEI_M_S_SN, string LotSN, string ShiftID, string SoftWareVarEvlazo, string SoftWareVarCustomer, out string ReturnMessage, string Remark = null, string unlockcode = null, string ImeiInfo = null)
        {
            try
            {
                bool return_value = false;

                ReturnMessage = "";
                if (CreateMESBLL())
                {
                    if (Remark != null && Remark != "")
                    {
                        if (Remark.Length > 1024)
                        {
                            ReturnMessage = "参数Remark长度不能超过1024个字符！";
                            return false;
                        }
                    }
                    return_value = _bllmes.MES_LotPKCheck(IMEI_M_S_SN, out ReturnMessage);
                    if (return_value)
                    {
                        return_value = _bllmes.MES_LotPKNodeNext(IMEI_M_S_SN, LotSN, ShiftID, SoftWareVarEvlazo, SoftWareVarCustomer, out ReturnMessage, Remark, unlockcode, ImeiInfo);
                    }
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }

                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// ReturnData is passed by ref without being reset, so the caller's value reaches the
        /// business call; without a login it comes back unchanged.
        /// </summary>
        public bool LetMESdo(string type, string shiftID, string MONO,ref string ReturnData, ref string ReturnMessage, string imei = "", string PCBSN = "", string pars = "")
        {
            try
            {
                bool return_value = false;

                ReturnMessage = "";
                if (CreateMESBLL())
                {
                    return_value = _bllmes.PublicInterface_LetMESdo(type, shiftID, MONO, ref ReturnData,ref ReturnMessage, imei, PCBSN, pars);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }

                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Both checks fail only on null, so empty strings pass. Once _bllmes exists, later calls
        /// return true without checking again.
        /// </summary>
        private bool CreateMESBLL()
        {
            if (null == _bllmes)
            {
                if (Loginer.CurrentUser.Account == null)
                {
                    return false;
                }

                if (LoginerEq.CurrentEquiment.WorkStationName == null)
                {
                    return false;
                } 
                _bllmes = new bllMesProc();

                return true;
            }
            return true;
            
        }

        /// <summary>
        /// ReturnData keeps the caller's value unless the business call changes it; ReturnMessage
        /// is cleared first.
        /// </summary>
        public bool getIMEIPCBSN(string LotPKSN, string PCBSN, string WorkingUnitName, string operationTYPE, string MONO, ref string ReturnData, ref string ReturnMessage)
        { 
            try
            {
                bool return_value = false;

                ReturnMessage = "";
                if (CreateMESBLL())
                {
                    return_value = _bllmes.MES_GetIMEIPCBSN(LotPKSN, PCBSN, WorkingUnitName, operationTYPE, MONO, ref ReturnData, ref ReturnMessage);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }
                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                return false;
            }
        }


        /// <summary>
        /// ReturnMessage is passed by ref but cleared here, so any incoming value is discarded.
        /// </summary>
        public bool LotPKReset(string LotPKSN, string WorkingUnitName, string operationTYPE, string MONO, ref string ReturnMessage)
        {
            try
            {
                bool return_value = false;

                ReturnMessage = "";
                if (CreateMESBLL())
                {
                    return_value = _bllmes.MES_LotPKReset(LotPKSN, WorkingUnitName, operationTYPE, MONO, ref ReturnMessage);
                }
                else
                {
                    ReturnMessage = "请先登陆用户！";
                }

                return return_value;
            }
            catch (Exception e)
            {
                ReturnMessage = e.Message;
                return false;
            }
        }
    }
}
