/*
 * Acts as a business-layer facade over the MES process data layer. The constructor builds a
 * dalMesProc for the user in Loginer.CurrentUser and keeps it behind the IBridge_MesProc
 * interface. Every public method forwards its arguments unchanged to one bridge method and returns
 * that method's result. The bridge call fills each out and ref parameter. Because the user is
 * captured once at construction, a later change of the current user is not seen by an existing
 * instance.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MES.InterfaceOpen
{
    class bllMesProc:bllBase
    {
        /// <summary>
        /// Assigned only in the constructor, so every call on one instance goes to the same
        /// dalMesProc.
        /// </summary>
        private IBridge_MesProc _Bridge = null;

        public bllMesProc()
        {
            // Runs before any public method, which is why the methods can use _Bridge without a
            // null check.
            this._Bridge = this.CreateBridge();
        }

        private IBridge_MesProc CreateBridge()
        {
            // Loginer.CurrentUser is read at this moment; create a new bllMesProc after the
            // logged-in user changes.
            return new dalMesProc(Loginer.CurrentUser);
        }

        //获取SO号
        public DataTable MES_GetSONO(string sotype)
        {
            return this._Bridge.PublicInterface_GetSONO(sotype);
        }
        //获取MO号
        public DataTable MES_GetMoNO(string sotype)
        {
            return this._Bridge.PublicInterface_GetMoNO(sotype);
        }
        //获取MO信息
        public bool MES_GetMOSOInfo(string MONO, string ISSO, out string[] paraName, out string[] paraValue, out string ReturnMessage)
        {
            // The bridge supplies the success flag; paraName and paraValue come back as parallel
            // arrays from the same call.
            return this._Bridge.PublicInterface_GetMOSOInfor(MONO, ISSO, out paraName, out paraValue, out ReturnMessage);
        }
        //获取PCBSN信息
        public bool MES_GetSNInfo(string PCBSN, string MONO, out string[] paraName, out string[] paraValue, out string ReturnMessage)
        {
            return this._Bridge.PublicInterface_GetSNInfor(PCBSN, MONO, out paraName, out paraValue, out ReturnMessage);
        }
        //获取IMEI信息
        public bool MES_GetIMEIInfo(string LotPKSN, string PCBSN, string MONO, out string[] paraName, out string[] paraValue, out string ReturnMessage)
        {
            return this._Bridge.PublicInterface_GetIMEIInfor(LotPKSN, PCBSN, MONO, out paraName, out paraValue, out ReturnMessage);
        }

        //产品过站SMT AS
        public bool MES_LotNext(string LotSN, string ShiftID, out string ReturnMessage)
        {
            // MES_LotNext and MES_LotNodeNext take the same arguments and differ only in which
            // bridge method they call.
            return this._Bridge.PublicInterface_LotNext(LotSN, ShiftID, out ReturnMessage);
        }

        //产品过站SMT AS 新增工位ID入参
        public bool MES_LotNodeNext(string LotSN, string ShiftID, out string ReturnMessage)
        {
            return this._Bridge.PublicInterface_LotNodeNext(LotSN, ShiftID, out ReturnMessage);
        }
        //、产品进站检入口控制
        public bool MES_LotCheck(string LotSN, out string ReturnMessage)
        {
            return this._Bridge.PublicInterface_LotCheck(LotSN, out ReturnMessage);
        }
        //、检查IMEI是否已经上传；
        public bool MES_LotPKCheck(string LotPKSN, out string ReturnMessage)
        {
            return this._Bridge.PublicInterface_LotPKCheck(LotPKSN, out ReturnMessage);
        }
        //、PK工序+skd过站
        public bool MES_LotPKNext(string IMEI_M_S_SN, string LotSN, string ShiftID, string SoftWareVarEvlazo, string SoftWareVarCustomer, out string ReturnMessage, string remark = null, string unlockcode = null)
        {
            // The optional remark and unlockcode default to null and are passed through as null
            // when omitted.
            return this._Bridge.PublicInterface_LotPKNext(IMEI_M_S_SN, LotSN, ShiftID, SoftWareVarEvlazo, SoftWareVarCustomer, out ReturnMessage, remark, unlockcode);
        }

        //PK工序过站--增加工位入参
        public bool MES_LotPKNodeNext(string IMEI_M_S_SN, string LotSN, string ShiftID, string SoftWareVarEvlazo, string SoftWareVarCustomer, out string ReturnMessage, string remark = null, string unlockcode = null, string ImeiInfo = null)
        {
            // Adds ImeiInfo to the MES_LotPKNext arguments. All three optional values pass through
            // unchanged, including null.
            return this._Bridge.PublicInterface_LotPKNodeNext(IMEI_M_S_SN, LotSN, ShiftID, SoftWareVarEvlazo, SoftWareVarCustomer, out ReturnMessage, remark, unlockcode, ImeiInfo);
        }
        #region 
        //外箱信息读取接口
        public bool MES_CheckCarton(string cartonNo, out string cartonsn, out string NW, string MONO, out string ReturnMessage)
        {
            // Argument order matches the bridge: MONO is an input placed between the out
            // parameters NW and ReturnMessage.
            return this._Bridge.PublicInterface_CheckCarton(cartonNo, out cartonsn, out NW, MONO, out ReturnMessage);
        }
        /// <summary>
        /// 称重接口
        /// </summary>
        public bool MES_CartonWeightSave(string CartonNo, float weight, string ShiftID, out string ReturnMessage)
        {
            // The weight is forwarded as a float without rounding or validation.
            return this._Bridge.PublicInterface_CartonWeightSave(CartonNo, weight, ShiftID, out ReturnMessage);
        }
        #endregion
        //保存测试记录
        public bool PublicInterface_SaveTestRecords(string sn, string shiftID, string startDate, string endDate, string status, string comment, string type, string testName = null, string fixtureNo = null, string cableNo = null, string instrumentNo = null, string version = null, string platform = null, string failCode = null, string failCodeDesc = null)
        {
            // Keeps the bridge's name and forwards all fifteen arguments in the same order. Every
            // optional argument after type defaults to null.
            return this._Bridge.PublicInterface_SaveTestRecords(sn, shiftID, startDate, endDate, status, comment, type, testName, fixtureNo, cableNo, instrumentNo, version, platform, failCode, failCodeDesc);
        }
        //MES测试记录查询接口
        public bool PublicInterface_getTestStatus(string lotSN, string operationId, ref string ReturnMessage)
        {
            // The bridge method here is getTestStatus, without the PublicInterface_ prefix.
            // ReturnMessage is ref, so the caller must initialise it before the call.
            return this._Bridge.getTestStatus(lotSN, operationId, ref ReturnMessage);
        }
        /// <summary>
        /// 调用sp进行接口对接
        /// </summary>
        /// <param name="type">1=过站</param>
        /// <param name="shiftid">班次</param>
        /// <param name="MONO">制令单</param>
        /// <param name="returnData">返回结果</param>
        /// <param name="ReturnMessage">返回大消息</param>
        /// <returns></returns>
        public bool PublicInterface_LetMESdo(string type, string shiftid, string MONO, ref string returnData, ref string ReturnMessage, string Imei, string lotSN, string pars)
        {
            // Both returnData and ReturnMessage are ref, so callers must assign them first. The
            // bridge may read or overwrite their values.
            return this._Bridge.PublicInterface_LetMESdo(type, shiftid, MONO, ref returnData, ref ReturnMessage, Imei, lotSN, pars);
        }
        #region 
        /// <summary>
        /// The name differs from the bridge method it calls, PublicInterface_getIMEIPCBSN. Results
        /// come back through the two ref strings.
        /// </summary>
        public bool MES_GetIMEIPCBSN(string LotPKSN, string PCBSN, string WorkingUnitName, string operationTYPE, string MONO, ref string returnData, ref string ReturnMessage)
        {
            return this._Bridge.PublicInterface_getIMEIPCBSN(LotPKSN, PCBSN, WorkingUnitName, operationTYPE, MONO, ref returnData, ref ReturnMessage);
        }
        //解绑與重置
        public bool MES_LotPKReset(string LotPKSN, string WorkingUnitName, string operationTYPE, string MONO, ref string ReturnMessage)
        {
            // Takes the same first arguments as MES_GetIMEIPCBSN except PCBSN, and returns only a
            // message.
            return this._Bridge.PublicInterface_LotPKReset(LotPKSN, WorkingUnitName, operationTYPE, MONO, ref ReturnMessage);
        }
        #endregion
    }
}
