using System;
using System.Data;
using System.Text;

namespace MES.InterfaceOpen
{
    public interface ILoginAuthorization
    {
        bool Login(LoginUser user);
        void Logout();
    }

    /// <summary>
    /// The authorization of the last successful login; null until then.
    /// </summary>
    public class SystemAuthentication
    {
        public static ILoginAuthorization Current { get; set; }
    }

    /// <summary>
    /// Checks the account and the encoded password against the user table of the data set's
    /// database.
    /// </summary>
    public class LoginSystemAuth : ILoginAuthorization
    {
        public bool Login(LoginUser user)
        {
            SqlCommandBase commandBase = SqlBuilder.BuildSqlCommandBase(
                "SELECT Account FROM tb_MyUser WHERE Account=@Account AND Password=@Password");
            commandBase.AddParam("@Account", SqlDbType.VarChar, user.Account);
            commandBase.AddParam("@Password", SqlDbType.VarChar, user.Password);
            DataTable dt = DataProvider.Instance.GetTable(user.DBName, commandBase.SqlCommand, "tb_MyUser");
            if (dt.Rows.Count == 0)
                return false;

            Loginer loginer = new Loginer();
            loginer.Account = ConvertEx.ToString(dt.Rows[0]["Account"]);
            loginer.DBName = user.DBName;
            Loginer.CurrentUser = loginer;
            return true;
        }

        public void Logout()
        {
            Loginer.CurrentUser.Account = "";
        }
    }

    /// <summary>
    /// The reversible encoding of the login password: it is sent and stored encoded.
    /// </summary>
    public class CEncoder
    {
        public static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Decode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
