using System.Data;
using MES.InterfaceOpen;
using Xunit;

namespace MES.InterfaceOpen.Tests
{
    [Collection("server")]
    public class MESADOTests
    {
        private readonly ServerFixture _server;

        public MESADOTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ConnReachesTheServer()
        {
            Assert.True(new MESADO("004", _server.CfgPath, false).conn());
        }

        [Fact]
        public void LoginChecksTheUser()
        {
            MESADO mes = new MESADO("004", _server.CfgPath, false);
            string errmsg;
            Assert.True(mes.Login("admin", "123456", out errmsg), errmsg);
            Assert.Equal("admin", Loginer.CurrentUser.Account);
            Assert.Equal("MES.Normal", Loginer.CurrentUser.DBName);
            Assert.Equal("004", LoginerEq.CurrentEquiment.OperationId);
        }
    }
}
