/*
 * Integration tests for MESADO against the server supplied by ServerFixture; the "server"
 * collection makes them run one after another rather than in parallel. Most tests log in through
 * _server.Login with an operation code, call one MESADO operation, and check both the boolean
 * result and the message, whose leading word (such as "OK", "NG", or a keyword before a comma)
 * tells the outcome. Login state is held in the static Loginer.CurrentUser and
 * LoginerEq.CurrentEquiment, so a test that clears it leaves later tests to log in again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using MES.InterfaceOpen;
using Xunit;

namespace MES.InterfaceOpen.Tests
{
    [Collection("server")]
    public class MESADOTests
    {
        /// <summary>
        /// The exact message expected from any call made while no user is logged in.
        /// </summary>
        private const string NotLoggedIn = "请先登陆用户！";
        private readonly ServerFixture _server;

        public MESADOTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ConnReachesTheServer()
        {
            // The third argument is false here; the debug-window test passes true to get a
            // frmDebugInfo window.
            Assert.True(new MESADO("004", _server.CfgPath, false).conn());
        }

        [Fact]
        public void DebugWindowShowsEachMessageOnTop()
        {
            new MESADO("004", _server.CfgPath, true);
            // Last picks the window this constructor just opened, even if windows from earlier
            // runs are still open.
            frmDebugInfo frm = Application.OpenForms.OfType<frmDebugInfo>().Last();
            MESADO.ShowInfo("hello station");

            string text = frm.Controls[0].Text;
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), text);
            Assert.Contains(" | hello station\r\n", text);
            // The new message must come before the text the constructor wrote while connecting, so
            // newer entries are placed at the top.
            Assert.True(text.IndexOf("hello station") < text.IndexOf("测试连接开始"));
        }

        [Fact]
        public void LoginChecksTheUserAndRecordsTheStation()
        {
            MESADO mes = new MESADO("004", _server.CfgPath, false);
            string errmsg;
            // Passing errmsg as the assertion message shows the server's reason if the login
            // fails.
            Assert.True(mes.Login("admin", "123456", out errmsg), errmsg);

            Assert.Equal("admin", Loginer.CurrentUser.Account);
            Assert.Equal("MES.Normal", Loginer.CurrentUser.DBName);
            // Login records this machine's host name and the operation code given to the
            // constructor as the current equipment.
            Assert.Equal(System.Net.Dns.GetHostName(), LoginerEq.CurrentEquiment.WorkStationName);
            Assert.Equal("004", LoginerEq.CurrentEquiment.OperationId);
        }

        [Fact]
        public void LoginRefusesAWrongPasswordAndAnEmptyUser()
        {
            // Logging in first means the refused attempts below start from a logged-in session.
            _server.Login("004");
            MESADO mes = new MESADO("004", _server.CfgPath, false);
            string errmsg;

            Assert.False(mes.Login("admin", "654321", out errmsg));
            Assert.StartsWith("Login fail", errmsg);
            // A blank account is rejected with a validation message rather than the server's
            // "Login fail" reply.
            Assert.False(mes.Login(" ", "123456", out errmsg));
            Assert.Contains("用户编号不正确或不能为空!", errmsg);
        }

        [Fact]
        public void CallsBeforeLoginAnswerPleaseLogIn()
        {
            // A fresh Loginer clears the session, and because the state is static it stays cleared
            // until another test logs in.
            Loginer.CurrentUser = new Loginer();
            MESADO mes = new MESADO("004", _server.CfgPath, false);
            string errmsg;

            // The table overload returns null and the boolean overload returns false, and both set
            // the same message.
            Assert.Null(mes.solist("130001", out errmsg));
            Assert.Equal(NotLoggedIn, errmsg);
            Assert.False(mes.nextSN("PCB0001", "310001", out errmsg));
            Assert.Equal(NotLoggedIn, errmsg);
        }

        [Fact]
        public void LogoutClearsTheAccount()
        {
            MESADO mes = _server.Login("004");
            Assert.True(mes.logout());
            // After logout the account is an empty string, not null.
            Assert.Equal("", Loginer.CurrentUser.Account);
        }

        [Fact]
        public void SolistAndMolistGiveTheOpenOrdersOfAType()
        {
            MESADO mes = _server.Login("004");
            string errmsg;
            string[] numbers;

            // solist and molist each have a table form and a string-array form, which must give
            // the same order numbers in the same order.
            DataTable so = mes.solist("130001", out errmsg);
            Assert.Equal(new[] { "SO2026001", "SO2026002" }, so.AsEnumerable().Select(r => r.Field<string>("sono")));
            Assert.True(mes.solist("130001", out numbers, out errmsg), errmsg);
            Assert.Equal(new[] { "SO2026001", "SO2026002" }, numbers);

            DataTable mo = mes.molist("130001", out errmsg);
            Assert.Equal(new[] { "MO2026001", "MO2026002" }, mo.AsEnumerable().Select(r => r.Field<string>("mono")));
            Assert.True(mes.molist("130001", out numbers, out errmsg), errmsg);
            Assert.Equal(new[] { "MO2026001", "MO2026002" }, numbers);
        }

        [Fact]
        public void GetinfoSOMOGivesTheOrderFieldsWithCommasKept()
        {
            MESADO mes = _server.Login("004");
            string[] names, values;
            string message;

            // Order type "0" is used here to look up an MO, and "1" below to look up an SO. The
            // comma inside "X1, blue" must stay within one value, so the names and values arrays
            // keep equal lengths.
            Assert.True(mes.getinfoSOMO("MO2026001", "0", out names, out values, out message), message);
            Assert.Equal("X1, blue", values[Array.IndexOf(names, "ProductModel")]);
            Assert.Equal(names.Length, values.Length);
            Assert.False(mes.getinfoSOMO("MO9999", "0", out names, out values, out message));
            Assert.StartsWith("NG", message);

            // an order of one field: the stand-in's temp table hides tb_SO for this case
            DataProvider.Instance.ExecuteNoQuery(Loginer.CurrentUser.DBName, new SqlCommand("CREATE TEMP TABLE tb_SO(sono TEXT); INSERT INTO tb_SO VALUES('SO1')"));
            try
            {
                Assert.True(mes.getinfoSOMO("SO1", "1", out names, out values, out message), message);
                Assert.Equal(new[] { "sono" }, names);
                Assert.Equal(new[] { "SO1" }, values);
            }
            finally
            {
                DataProvider.Instance.ExecuteNoQuery(Loginer.CurrentUser.DBName, new SqlCommand("DROP TABLE temp.tb_SO"));
            }
        }

        [Fact]
        public void SaveTestRecordsThenGetTestStatus()
        {
            MESADO mes = _server.Login("004");
            string message;

            // Two records are saved for the same board. getTestStatus then reports PASS from the
            // later record, whose " pass " result comes back trimmed and upper-cased, and not FAIL
            // from the earlier one.
            Assert.True(mes.SaveTestRecords("PCB0001", "310001", "2026-12-14 08:00:00", "2026-12-14 08:05:00", "FAIL", "", "MB", out message));
            Assert.True(mes.SaveTestRecords("PCB0001", "310001", "2026-12-14 09:00:00", "2026-12-14 09:05:00", " pass ", "retest", "MB", out message, "RF"));
            Assert.True(mes.getTestStatus("PCB0001", "004", out message), message);
            Assert.Equal("Test Record[PASS]", message);

            // The same board at another operation has no record, so the status is looked up per
            // operation.
            Assert.False(mes.getTestStatus("PCB0001", "010", out message));
            Assert.Equal("Can not find test record(未找到测试记录)！", message);
        }

        [Fact]
        public void GetinfoSNAndGetinfoIMEIGiveTheLotsFields()
        {
            MESADO mes = _server.Login("004");
            string[] names, values;
            string message;

            Assert.True(mes.getinfoSN("PCB0001", "MO2026001", out names, out values, out message), message);
            Assert.Equal("860001000000011", values[Array.IndexOf(names, "IMEI_M")]);
            Assert.False(mes.getinfoSN("PCB9999", "", out names, out values, out message));
            // An unknown board serial fails with a message starting "MES_ErrCode2".
            Assert.StartsWith("MES_ErrCode2", message);

            // Either the IMEI alone or the PCB serial alone is enough to locate the lot.
            Assert.True(mes.getinfoIMEI("860001000000012", "", "", out names, out values, out message), message);
            Assert.Equal("OTP0001", values[Array.IndexOf(names, "OTPpwd")]);
            Assert.True(mes.getinfoIMEI("", "PCB0001", "", out names, out values, out message), message);
            Assert.Equal("SN0001", values[Array.IndexOf(names, "SN")]);
        }

        [Fact]
        public void CheckLotAnswersByTheLotsState()
        {
            MESADO mes = _server.Login("004");
            string message;

            // Each outcome has its own keyword before the comma: ok, nolot, erroroperation,
            // repairing and isclosed.
            Assert.True(mes.CheckLot("PCB0001", out message), message);
            Assert.StartsWith("ok,", message);
            Assert.False(mes.CheckLot("PCB9999", out message));
            Assert.StartsWith("nolot,", message);
            Assert.False(mes.CheckLot("PCB0007", out message));
            Assert.StartsWith("erroroperation,", message);
            Assert.False(mes.CheckLot("PCB0009", out message));
            Assert.StartsWith("repairing,", message);
            Assert.False(mes.CheckLot("PCB0010", out message));
            Assert.StartsWith("isclosed,", message);
        }

        [Fact]
        public void NextSNMovesTheLotToTheNextOperation()
        {
            MESADO mes = _server.Login("004");
            string message;

            // nextSN moves the lot to operation 010, so a check at 004 now reports erroroperation,
            // with the lot name in lower case.
            Assert.True(mes.nextSN("PCB0002", "310001", out message), message);
            Assert.StartsWith("OK", message);
            Assert.False(mes.CheckLot("PCB0002", out message));
            Assert.Equal("erroroperation,lot pcb0002 is at operation 010", message);

            Assert.False(mes.nextSN("PCB0007", "310001", out message));
            Assert.StartsWith("NG", message);
            Assert.False(mes.nextSN("PCB9999", "310001", out message));
            Assert.StartsWith("NG", message);
        }

        [Fact]
        public void NextNodeSNPassesTheNodeWithoutMovingTheLot()
        {
            MESADO mes = _server.Login("004");
            string message;

            // Unlike nextSN, the lot stays at its operation, which the CheckLot success that
            // follows shows.
            Assert.True(mes.nextNodeSN("PCB0003", "310001", out message), message);
            Assert.StartsWith("OK", message);
            Assert.True(mes.CheckLot("PCB0003", out message), message);

            // a failed check stops it before the node step
            Assert.False(mes.nextNodeSN("PCB0007", "310001", out message));
            Assert.StartsWith("erroroperation,", message);
        }

        [Fact]
        public void CheckLotPKFindsTheLotByIMEIOrSN()
        {
            MESADO mes = _server.Login("004");
            string message;

            // CheckLotPK accepts either an IMEI or an SN, and an unknown one answers "nullimei,".
            Assert.True(mes.CheckLotPK("860001000000011", out message), message);
            Assert.True(mes.CheckLotPK("SN0001", out message), message);
            Assert.False(mes.CheckLotPK("860009999999999", out message));
            Assert.StartsWith("nullimei,", message);
        }

        [Fact]
        public void NextIMEIMovesThePackedLotAndRefusesALongRemark()
        {
            MESADO mes = _server.Login("004");
            string message;

            // A 1025-character remark is refused before anything changes, since the lot still
            // passes CheckLotPK afterwards; 1024 characters is accepted below.
            Assert.False(mes.nextIMEI("860001000000041", "PCB0004", "310001", "V1", "C1", out message, new string('r', 1025)));
            Assert.Equal("参数Remark长度不能超过1024个字符！", message);
            Assert.True(mes.CheckLotPK("860001000000041", out message), message);

            Assert.True(mes.nextIMEI("860001000000041", "PCB0004", "310001", "V1", "C1", out message, new string('r', 1024), "UNLOCK4"), message);
            Assert.False(mes.CheckLotPK("860001000000041", out message));
            Assert.StartsWith("erroroperation,", message);
            // This IMEI belongs to PCB0001, not to the given PCB0004, so the call is refused.
            Assert.False(mes.nextIMEI("860001000000011", "PCB0004", "310001", "V1", "C1", out message));
            Assert.StartsWith("NG", message);
        }

        [Fact]
        public void NextNodeIMEIPassesTheNodeAfterItsCheck()
        {
            MESADO mes = _server.Login("004");
            string message;

            // As with nextNodeSN, the lot passes the node but stays where it is, so CheckLotPK
            // still succeeds.
            Assert.True(mes.nextNodeIMEI("SN0005", "PCB0005", "310001", "V1", "C1", out message, "node", null, "info"), message);
            Assert.StartsWith("OK", message);
            Assert.True(mes.CheckLotPK("SN0005", out message), message);
            Assert.False(mes.nextNodeIMEI("860009999999999", "", "310001", "V1", "C1", out message));
            Assert.StartsWith("nullimei,", message);
        }

        [Fact]
        public void CheckCartonGivesItsSerialsAndNetWeight()
        {
            // The carton tests log in at operation 019 instead of 004.
            MESADO mes = _server.Login("019");
            string serials, weight, message;

            Assert.True(mes.checkCarton("CT0001", out serials, out weight, "", out message), message);
            Assert.Equal("SN0001,SN0002,SN0003", serials);
            // The serials come back joined by commas, and the net weight comes back as a string.
            Assert.Equal("9.6", weight);
            Assert.False(mes.checkCarton("CT9999", out serials, out weight, "", out message));
            Assert.StartsWith("NG", message);
        }

        [Fact]
        public void CartonWeightSaveSavesTheWeightAndMovesTheCarton()
        {
            MESADO mes = _server.Login("019");
            string message;

            Assert.True(mes.cartonWeightSave("CT0002", 10.5f, "310001", out message), message);
            Assert.Equal("OK:carton CT0002 passed operation 019, now finished", message);
            DataTable dt = DataProvider.Instance.GetTable(Loginer.CurrentUser.DBName, "SELECT CartonWeight FROM carton WHERE carton='CT0002'", "carton");
            // Comparing against the string "10.5" means the saved 10.5f is read back as text, not
            // as a number.
            Assert.Equal("10.5", dt.Rows[0][0]);

            Assert.False(mes.cartonWeightSave("CT9999", 10.5f, "310001", out message));
            Assert.Equal("Save weight fail(保存重量信息失败)！", message);
        }

        [Fact]
        public void LetMESdoPassesTheLotAndReturnsItsRow()
        {
            MESADO mes = _server.Login("004");
            string data = "", message = "";

            // Action "1" passes the lot and returns its row as JSON in data; repeating with action
            // "2" on the same lot answers NG.
            Assert.True(mes.LetMESdo("1", "310001", "", ref data, ref message, "", "PCB0006"), message);
            Assert.Contains("\"PCBSN\":\"PCB0006\"", data);
            Assert.Contains("\"CurrentOperation\":\"010\"", data);
            Assert.False(mes.LetMESdo("2", "310001", "", ref data, ref message, "", "PCB0006"));
            Assert.StartsWith("NG", message);
        }

        [Fact]
        public void GetIMEIPCBSNReturnsTheLotsAsJson()
        {
            MESADO mes = _server.Login("004");
            string data = "", message = "";

            Assert.True(mes.getIMEIPCBSN("", "PCB0001", "", "004", "MO2026001", ref data, ref message), message);
            Assert.StartsWith("[{\"PCBSN\":\"PCB0001\",\"IMEI_M\":\"860001000000011\"", data);
            // When nothing matches, the call returns false and data becomes an empty JSON array
            // instead of keeping its old value.
            Assert.False(mes.getIMEIPCBSN("", "PCB9999", "", "004", "", ref data, ref message));
            Assert.Equal("[]", data);
        }

        [Fact]
        public void LotPKResetUnbindsTheIMEIsAndSetsTheOperation()
        {
            MESADO mes = _server.Login("004");
            string message = "";

            // After the reset the lot passes CheckLot again at 004, and its former IMEI is no
            // longer found.
            Assert.True(mes.LotPKReset("SN0008", "", "004", "", ref message), message);
            Assert.True(mes.CheckLot("PCB0008", out message), message);
            Assert.False(mes.CheckLotPK("860001000000081", out message));
            Assert.StartsWith("nullimei,", message);
        }

        [Fact]
        public void DBLogWritesAndClearsTheLogTable()
        {
            _server.Login("004");
            DBLog log = new DBLog();
            // Registering DBLog sends OperateLog writes to tb_Log, with line breaks turned into
            // spaces as in the file log.
            OperateLog.RegisteLog(log);
            OperateLog.Write("weighed\r\ncarton");
            string count = "SELECT COUNT(*) FROM tb_Log WHERE Content='weighed  carton' AND Account='admin'";

            Assert.Equal("1", DataProvider.Instance.GetTable(Loginer.CurrentUser.DBName, count, "log").Rows[0][0]);
            // A range from two days ago to one day ago leaves the fresh entry in place, while a
            // window of five minutes around now removes it.
            log.ClearLog(DateTime.Now.AddDays(-2), DateTime.Now.AddDays(-1));
            Assert.Equal("1", DataProvider.Instance.GetTable(Loginer.CurrentUser.DBName, count, "log").Rows[0][0]);
            log.ClearLog(DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
            Assert.Equal("0", DataProvider.Instance.GetTable(Loginer.CurrentUser.DBName, count, "log").Rows[0][0]);
            OperateLog.Write("again");
            log.ClearAll();
            Assert.Equal("0", DataProvider.Instance.GetTable(Loginer.CurrentUser.DBName, "SELECT COUNT(*) FROM tb_Log", "log").Rows[0][0]);
        }
    }
}
