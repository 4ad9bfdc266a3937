/*
 * Holds process-wide settings as constants: date and number formats, and codes for products,
 * barcodes, label templates, operations, routings, MO states, shifts and databases. All are
 * strings except two int and two float constants. TBNAME and FactoryCODE are the only writable
 * static fields, so any code that sets them changes what every other reader in the process sees.
 * RemoveInjection is the one method: it strips a few characters from text and can truncate it, and
 * it uses nothing else declared here.
 */
using System;
using System.Data.SqlClient;

namespace MES.InterfaceOpen
{
    public class Globals
    {
        
        public const string DEF_PROGRAM_NAME = "EVLAZO MES v2013";
        /// <summary>
        /// DEF_DATE_FORMAT and DEF_YYYYMMDD_LONG hold the same pattern, as do DEF_LONE_DATE_FORMAT
        /// and DEF_DATE_LONG_FORMAT, so either name in each pair produces identical text.
        /// </summary>
        public const string DEF_DATE_FORMAT = "yyyy-MM-dd"; 
        public const string DEF_LONE_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Gives eight digits with no separators, which sort in date order when compared as plain
        /// strings.
        /// </summary>
        public const string DEF_YYYYMMDD = "yyyyMMdd";
        public const string DEF_YYYYMMDD_LONG = "yyyy-MM-dd";
        public const string DEF_DATE_LONG_FORMAT = "yyyy-MM-dd HH:mm:ss";
        public const string DEF_NULL_DATETIME = "1900-1-1";
        public const string DEF_NULL_VALUE = "NULL";
        public const string DEF_CURRENCY = "RMB";
        /// <summary>
        /// A custom .NET numeric format with two fixed decimals. For example, 3.14159 formats as
        /// "3.14" and 2 formats as "2.00", matching DEF_DECIMAL_ROUND.
        /// </summary>
        public const string DEF_DECIMAL_FORMAT = "0.00";
        public const string DEF_NO_TEXT = "*自动生成*";

        public const string DEF_UPGRADER_NAME = "MES.UpgraderClient.EXE";
        /// <summary>
        /// This is the executable name without its ".EXE" extension, which is the form that process
        /// lookups by name expect.
        /// </summary>
        public const string DEF_UPGRADER_PROCESS_NAME = "MES.UpgraderClient";


        //产品类型相关
        public const string SMT_TYPE = "130001";
        /// <summary>
        /// Product type codes share the 1300xx range with the barcode types below (130004, 130005),
        /// so the two groups never collide.
        /// </summary>
        public const string AS_TYPE = "130002";
        public const string PK_TYPE = "130003";

        //条码类型相关
        public const string SO_TYPE = "130004";                          //订单条码
        public const string PR_TYPE = "130005";                          //工单条码

        //AS软件部checkList类型
        public const string Printer_Check = "Printer";
        public const string Engineer_Check = "Engineer";
        

        //标签类型相关

        public const string MBCorrectAndSyntheticTest_Check = "MBCorrectAndSyntheticTest";

        public const int ChekListNum = 400;                                //检查表条码数

        /// <summary>
        /// These are float constants, and 0.685f and 10.256f are not exactly representable in
        /// binary, so comparisons against computed weights need a tolerance rather than ==.
        /// </summary>
        public const float BoxWeight = 0.685f;
        public const float CartoonWeight = 10.256f;


        /// <summary>
        /// Most label template type names end in "_CS". BX_CurtLableModel_Type and the SKD names do
        /// not, so a suffix test will not match every label type.
        /// </summary>
        public const string GiftBox_Type = "GiftBox_CS";                 //毛重标签
        public const string Special_Type = "Special_CS";                 //特殊型号
        public const string HandSet_Type = "HandSet_CS";                 //终端标签
        public const string CheckList_Type = "CheckList_CS";             //检查表标签
        public const string Carton_Type = "Carton_CS";                   //箱唛
        public const string BigCarton_Type = "BigCarton_CS";             //大箱
        public const string SmallCarton_Type = "SmallCarton_CS";         //小箱
        public const string LotPCBN_Type = "PCBASN_CS";                 //PCBN
        public const string MLotLable_Type = "MLotLable_CS";            //MMI 号标签

        public const string BX_CurtLableModel_Type = "BX_CurtLableModel";  //进出库标签

        public const string Cartoon_Weight = "CartonWeight_CS";                //纸箱毛重标签
        public const string MarkLabel_Type = "MarkLabel_CS";             //麦头标签

        public const string Pallet_Type = "Pallet_CS";                   //栈板
        public const string PalletforPeru_Type = "PalletforPeru_CS";                   //栈板for peru

        public const string Storage__Type = "Storage_CS";                   //入库
        public const string PalletUnite__Type = "PalletUnite_CS";                   //栈板
        public const string SKDBigCarton__Type = "SKDBigCarton";           //SKD 大箱
        public const string SKDPCBACarton__Type = "SKDPCBACarton";           //SKD PCBA外箱
        public const string SKDSmallCarton__Type = "SKDSmallCarton";             //SKD 小箱
        public const string SKDCartonSub__Type = "SKDCartonSub";             //SKD 子母箱
        public const string SKDPallet__Type = "SKDPallet";                     //SKD 栈板
        public const string PCBSNCarton__Type = "PCBSNCarton_CS";                     //PCBA  SN外箱标签


        //工序相关

        //AS STICK
        public const string AS_PCBSNStick_OpertionID = "001";
        /// <summary>
        /// Operation IDs are zero-padded three-digit strings and compare as text, so "001" and "1"
        /// are different IDs. They are not declared in numeric order; for example, 034 sits among
        /// the packaging IDs.
        /// </summary>
        public const string AS_SoftwareDownload_OpertionID = "003";       //AS软件下载
        //AS  MB
        public const string AS_MBTest_OpertionID = "004";                  //MB测试
        public const string AS_MBOutsideCheck_OpertionID = "006";          //MB外观功能检验工序
        public const string LoadMateriel_OpertionID = "007";               //物料加载工序
        public const string AS_FunctionTest_OpertionID = "008";            //MB功能测试工序
        public const string AS_Semi_finishedTest_OpertionID = "009";       //半成品测试工序
        public const string AS_FinalTest_OpertionID = "010";               //MB成品测试工序
        public const string AS_BindTPandBattery_OpertionID = "035";        //电池与触摸屏绑定工序
        public const string AS_BindTP_OpertionID = "036";                  //触控亮度阈值绑定工序
        public const string PK_BindBattery_OpertionID = "037";             //PK工序电池与电池类型绑定工序

        public const string Assy_SKDWriteIMEI_OpertionID = "038";             //SKD机器写IMEI
        public const string PK_SKDCheckIMEI_OpertionID = "039";             //SKD机器检查IMEI

        //包装外单
        public const string PK_WriteIMEI_OpertionID = "011";               //写IMEI
        public const string PK_CheckIMEI_OpertionID = "012";               //检查IMEI
        public const string PK_NetMark_OpertionID = "013";                 //网络麦头上传
        

        //包装外箱
        public const string PK_BatteryLabel_OpertionID = "034";            //电池标签
        public const string PK_GiftLabelPrint_OpertionID = "014";          //毛重标签打印
        public const string PK_PackCheckAll_OpertionID = "015";            //包装全检
        public const string PK_GiftPutInCartoon_OpertionID = "016";        //毛重标签放入大箱
        public const string WH_InScan_OpertionID = "017";                  //仓库入库
        public const string WH_OutScan_OpertionID = "018";                 //仓库出库

        public const string PK_CartoonWeight_OpertionID = "019";       //称纸箱毛重
        public const string PK_CartoonPutinPallet_OpertionID = "020";  //纸箱入栈板工序
        public const string PK_PalletDataUpload_OpertionID = "021";    //栈板数据上传
        public const string PK_PalletPutinTruck_OpertionID = "022";    //栈板入车工序

        /// <summary>
        /// Code 029 stands apart from the 017/018 warehouse scan operations.
        /// </summary>
        public const string PK_CartonToStorage_OpertionID = "029";//箱码状态改变为入库状态

        public const string AS_WeldScreen_OpertionID = "024";   //AS工序-触摸屏点焊建模                             
        public const string AS_SAMLight = "026";                //光功能检测
        //PK_GiftBoxWeight 热销毛重标签
        public const string PK_GiftBoxWeight_Hot_OpertionID = "030";
        //PK_PutGiftBoxInCarton 热销毛重标签放入包装箱工序
        public const string PK_PutGiftBoxInCarton_Hot_OpertionID = "031";

        //维修相关

        //Routing类型
        public const string Warehouse_RoutingID = "RT_Warehouse";
        //返修线路Routing类型

        public const string RepairOnline_RoutingID = "RT_Repair";          //返修

        //返修工序ID
        public const string RepairOnline_OpertionID = "Online";
        /// <summary>
        /// Repair operation IDs are words rather than digit codes, but they are still held as
        /// strings like every other operation ID, so they can share the same fields.
        /// </summary>
        public const string RepairWorkShop_OpertionID = "WorkShop";

        //QA抽检工序
        public const string QA_OpertionID = "QA";
        //PK_FactoryQA（热销机型）
        public const string PK_FactoryQA_Hot_OpertionID = "032";
        //OQC机型
        public const string OQC_OpertionID = "OQC";
        //PK_EvlazoOQC（热销机型）
        public const string PK_EvlazoOQC_Hot_OpertionID = "033";

        //异常处理区分
        public const string Exception_rejected = "rejected";            //完全报废

        //线路工序类型，对应Routing_Opertion的FIELD_TYPE
        public const string RoutingType_AS = "1";
        public const string RoutingType_PK = "2";
        public const string RoutingType_Repair = "3";
        public const string RoutingType_Warehouse = "4";
        public const string RoutingType_Rework = "5";
        
        //MO状态相关
        public const string MOState_Done = "120001";
        /// <summary>
        /// MO state codes use the 1200xx range, separate from the product and barcode codes.
        /// </summary>
        public const string MOState_Confirmed = "120002";
        public const string MOState_Finished = "120003";

        //换据时间相关
        public const string ShiftID_day = "310001";
        /// <summary>
        /// Shift IDs follow the same six-digit string style, in the 3100xx range.
        /// </summary>
        public const string ShiftID_night = "310002";
        
        /// <summary>
        /// TBNAME is a mutable static field that starts as null. It is not constant, and every
        /// caller in the process shares one value.
        /// </summary>
        public static string TBNAME;


        //系统参数设定
        //数据库ID
        public const string DEF_SYSTEM_DB = "MES.System";
        public const string DEF_MASTER_DB = "master";
        /// <summary>
        /// These are database identifiers and not table names. DEF_SYSTEM_DB is the database that
        /// dalComm's queries run against.
        /// </summary>
        public const string DEF_FACTORY_DBID = "normal";
        public const string DEF_COMPANY_DBID = "evlazo";
        /// <summary>
        /// Two decimal places, consistent with DEF_DECIMAL_FORMAT "0.00".
        /// </summary>
        public const int DEF_DECIMAL_ROUND = 2;

        /// <summary>
        /// Starts empty and is shared process-wide; whatever code assigns it last decides the value
        /// all readers get.
        /// </summary>
        public static string FactoryCODE = string.Empty;

        /// <summary>
        /// Removes every single quote, then every "@", then every lowercase "0x" (the Replace is
        /// case-sensitive), and finally truncates to returnMaxLength characters unless that is 0.
        /// For example, "a'b@0x1F" with a maximum of 3 becomes "ab0x1F", then "ab1F", then "ab1". A
        /// null content throws before any replacement.
        /// </summary>
        public static string RemoveInjection(string content, int returnMaxLength)
        {
            // Because quotes and "@" are removed first, input such as "0'x" or "0@x" collapses to
            // "0x" and is then removed too.
            string nowString = content.Replace("'", "").Replace("@", "").Replace("0x","");

            // 0 means no length limit. A negative value is passed to Substring as the length and
            // throws ArgumentOutOfRangeException.
            if (returnMaxLength == 0)
                return nowString;
            else
                return nowString.Substring(0, nowString.Length < returnMaxLength ? nowString.Length : returnMaxLength);

        }
    }
}
