/*
 * OperateLog fans each message out to every log registered in its shared static list. ExceptionLog
 * keeps entries as lines in a text file, and DBLog keeps them as rows in the tb_Log table. A log
 * must be registered before Write is called, because only logs already in the list receive an
 * entry. Write turns line breaks into spaces so each entry stays on one line, which
 * ExceptionLog.ClearLog relies on when it reads the file line by line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Windows.Forms;
namespace MES.InterfaceOpen
{
    /// <summary>
    /// A log that OperateLog writes to.
    /// </summary>
    public interface IOperateLog
    {
        void WriteLog(string content);
        /// <summary>
        /// Both implementations here treat the bounds as inclusive, so an entry stamped exactly at
        /// beginDate or endDate is removed.
        /// </summary>
        void ClearLog(DateTime beginDate, DateTime endDate);
        void ClearAll();
    }

    public static class OperateLog
    {
        /// <summary>
        /// Created once by the static constructor and shared by all callers; WriteLog is called on
        /// each log in the order it was registered.
        /// </summary>
        private static List<IOperateLog> _Logs;
        /// <summary>
        /// 日志列表
        /// </summary>
        public static List<IOperateLog> Logs
        {
            get { return OperateLog._Logs; }
        }
        static OperateLog()
        {
            _Logs = new List<IOperateLog>();
        }
        /// <summary>
        /// 注册需要记录的日志
        /// </summary>
        public static void RegisteLog(IOperateLog log)
        {
            // Nothing checks for duplicates, so a log registered twice receives every entry twice.
            _Logs.Add(log);
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        public static void Write(string content, object host)
        {
            // The host's runtime type name is prefixed, so a host of type MainForm turns "saved"
            // into "MainForm:saved".
            if (host != null) content = host.GetType().Name + ":" + content;
            Write(content);
        }
        /// <summary>
        /// 写入日志到所有已注册的日志
        /// </summary>
        public static void Write(string content)
        {
            // Null or empty content returns before any log is reached.
            if (string.IsNullOrEmpty(content)) return;
            //干掉\r\n
            content = content.Replace("\r", " ");
            // This keeps one entry per line, so ClearLog can split the file back into whole
            // entries.
            content = content.Replace("\n", " ");
            foreach (IOperateLog log in _Logs)
                log.WriteLog(content);
        }
    }

    /// <summary>
    /// 异常日志
    /// </summary>
    public class ExceptionLog : IOperateLog
    {
        private string _LogFile = null;
        /// <summary>
        /// ClearLog splits on the same separator, so the two must stay equal.
        /// </summary>
        string SEPERATOR = " | ";
        /// <summary>
        /// Matches the three parts WriteLog joins: time, content and account.
        /// </summary>
        int ITEM_COUNT = 3;
        int TIME_INDEX = 0;
        public ExceptionLog(string file)
        {
            _LogFile = file;
        }
        public void WriteLog(string content)
        {
            try
            {
                string txTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string account = Loginer.CurrentUser.Account == "" ? "(Not Login)" : Loginer.CurrentUser.Account;
                // Each line has the form "yyyy-MM-dd HH:mm:ss | content | account".
                string txContent = txTime + SEPERATOR + content + SEPERATOR + account + "\r\n";
                // AppendAllText creates the file if it does not exist.
                File.AppendAllText(_LogFile, txContent, Encoding.UTF8);
            }
            catch
            {
            }
        }

        public void ClearLog(DateTime beginDate, DateTime endDate)
        {
            // Unlike WriteLog, this method catches nothing, so a missing or locked file throws to
            // the caller.
            string[] txs = File.ReadAllLines(_LogFile, Encoding.UTF8);
            DateTime date;
            string[] items;
            StringBuilder sb = new StringBuilder();
            foreach (var tx in txs)
            {
                items = tx.Split(new string[] { SEPERATOR }, StringSplitOptions.None);
                // Content that itself contains " | " splits into more than three items, so that
                // line takes the else branch and is always kept.
                if (items.Length == ITEM_COUNT)
                {
                    if (DateTime.TryParse(items[TIME_INDEX], out date))
                    {
                        // Only entries outside the range are copied back, so entries inside it are
                        // dropped.
                        if (date < beginDate || date > endDate) sb.AppendLine(tx);
                    }
                }
                else
                {
                    sb.AppendLine(tx);
                }
            }
            // The whole file is rewritten from the kept lines.
            File.WriteAllText(_LogFile, sb.ToString(), Encoding.UTF8);
        }

        public void ClearAll()
        {
            File.WriteAllText(_LogFile, "", Encoding.UTF8);
        }
    }

    /// <summary>
    /// Log kept in the tb_Log table of the current user's data set database.
    /// </summary>
    public class DBLog : IOperateLog
    {
        /// <summary>
        /// The time is written and compared as text in this zero-padded format, whose string order
        /// follows time order.
        /// </summary>
        string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

        public void WriteLog(string content)
        {
            // Like ExceptionLog, a failure is swallowed so writing a log entry never throws.
            try
            {
                string account = Loginer.CurrentUser.Account == "" ? "(Not Login)" : Loginer.CurrentUser.Account;
                SqlCommandBase commandBase = SqlBuilder.BuildSqlCommandBase(
                    "INSERT INTO tb_Log(LogTime,Content,Account) VALUES(@LogTime,@Content,@Account)");
                commandBase.AddParam("@LogTime", SqlDbType.VarChar, DateTime.Now.ToString(DATE_FORMAT));
                commandBase.AddParam("@Content", SqlDbType.NVarChar, content);
                commandBase.AddParam("@Account", SqlDbType.VarChar, account);
                DataProvider.Instance.ExecuteNoQuery(Loginer.CurrentUser.DBName, commandBase.SqlCommand);
            }
            catch
            {
            }
        }
        public void ClearLog(DateTime beginDate, DateTime endDate)
        {
            SqlCommandBase commandBase = SqlBuilder.BuildSqlCommandBase(
                "DELETE FROM tb_Log WHERE LogTime>=@BeginDate AND LogTime<=@EndDate");
            // The bounds use the same format as WriteLog, so the text comparison matches how
            // entries were stored.
            commandBase.AddParam("@BeginDate", SqlDbType.VarChar, beginDate.ToString(DATE_FORMAT));
            commandBase.AddParam("@EndDate", SqlDbType.VarChar, endDate.ToString(DATE_FORMAT));
            DataProvider.Instance.ExecuteNoQuery(Loginer.CurrentUser.DBName, commandBase.SqlCommand);
        }
        public void ClearAll()
        {
            SqlCommandBase commandBase = SqlBuilder.BuildSqlCommandBase("DELETE FROM tb_Log");
            DataProvider.Instance.ExecuteNoQuery(Loginer.CurrentUser.DBName, commandBase.SqlCommand);
        }
    }
}
