namespace MES.InterfaceOpen
{
    /// <summary>
    /// The logged-in user. CurrentUser is never null: before any login its Account is null.
    /// </summary>
    public class Loginer
    {
        private static Loginer _CurrentUser = new Loginer();

        public static Loginer CurrentUser
        {
            get { return _CurrentUser; }
            set { _CurrentUser = value; }
        }

        public string Account { get; set; }

        /// <summary>
        /// The data set's database, where the data calls are sent.
        /// </summary>
        public string DBName { get; set; }
    }

    /// <summary>
    /// The station the user logged in from. CurrentEquiment is never null: before any login its
    /// fields are null.
    /// </summary>
    public class LoginerEq
    {
        private static LoginerEq _CurrentEquiment = new LoginerEq(null, null, null, null, null);

        public static LoginerEq CurrentEquiment
        {
            get { return _CurrentEquiment; }
            set { _CurrentEquiment = value; }
        }

        public LoginerEq(string workStationType, string workStationName, string workStationUser, string ip, string operationId)
        {
            WorkStationType = workStationType;
            WorkStationName = workStationName;
            WorkStationUser = workStationUser;
            IP = ip;
            OperationId = operationId;
        }

        public string WorkStationType { get; set; }
        public string WorkStationName { get; set; }
        public string WorkStationUser { get; set; }
        public string IP { get; set; }
        public string OperationId { get; set; }
    }

    /// <summary>
    /// What a login sends: the station and the account with its encoded password.
    /// </summary>
    public class LoginUser
    {
        public LoginUser(string platformId, string workStationName, string workStationUser, string ip,
            string account, string password, string workStationType, string dbName)
        {
            PlatformId = platformId;
            WorkStationName = workStationName;
            WorkStationUser = workStationUser;
            IP = ip;
            Account = account;
            Password = password;
            WorkStationType = workStationType;
            DBName = dbName;
        }

        public string PlatformId { get; private set; }
        public string WorkStationName { get; private set; }
        public string WorkStationUser { get; private set; }
        public string IP { get; private set; }
        public string Account { get; private set; }
        /// <summary>
        /// The password as CEncoder encoded it.
        /// </summary>
        public string Password { get; private set; }
        public string WorkStationType { get; private set; }
        public string DBName { get; private set; }
    }
}
