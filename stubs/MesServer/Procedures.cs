// Part of the MES database server stand-in: the PublicInterface_* stored procedures that
// MES.InterfaceOpen calls, as plain logic over the tables of the data set's database
// (seed/MES.Normal.sql). Each takes the parameters dalMesProc sends and sets what it reads.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace MesServer;

/// <summary>One procedure call: its input values, result set, output values.</summary>
public class Call(SqliteConnection db, Dictionary<string, object?> input)
{
    public Table? Result;
    public readonly Dictionary<string, object?> Out = new(StringComparer.OrdinalIgnoreCase);

    public string S(string name) =>
        input.TryGetValue(name, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture)! : "";

    /// <summary>Runs SQL with the call's inputs and the extra values as its parameters.</summary>
    public Table Query(string sql, params (string Name, object? Value)[] extra)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var p in input.Concat(extra.Select(e => KeyValuePair.Create(e.Name, e.Value))))
            cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
        using var reader = cmd.ExecuteReader();
        return Table.Read(reader);
    }

    /// <summary>The first row as column name to value, or null.</summary>
    public Dictionary<string, object?>? First(string sql, params (string, object?)[] extra)
    {
        var t = Query(sql, extra);
        if (t.Rows.Count == 0) return null;
        return t.Columns.Select((c, i) => (c, i)).ToDictionary(x => x.c, x => t.Rows[0][x.i], StringComparer.OrdinalIgnoreCase);
    }
}

public static class Procedures
{
    const string ByImei = "(IMEI_M={0} OR IMEI_S={0} OR SN={0})";
    const string LotColumns = "LotSN AS PCBSN,IMEI_M,IMEI_S,SN,MAC,BT,SpecialSN";

    public static readonly Dictionary<string, Func<Call, int>> All = new(StringComparer.OrdinalIgnoreCase)
    {
        ["PublicInterface_GetSONO"] = c => { c.Result = c.Query("SELECT sono FROM tb_SO WHERE SoStatus=@SoStatus AND SoType=@SoType ORDER BY sono"); return 0; },
        ["PublicInterface_GetMoNO"] = c => { c.Result = c.Query("SELECT mono FROM tb_MO WHERE MoStatus=@MoStatus AND MoType=@MoType ORDER BY mono"); return 0; },
        ["PublicInterface_GetMOSOInfor"] = GetMOSOInfor,
        ["PublicInterface_SaveTestRecords"] = SaveTestRecords,
        ["PublicInterface_GetSNInfor"] = GetSNInfor,
        ["PublicInterface_GetIMEIInfor"] = GetIMEIInfor,
        ["PublicInterface_GetPCBSN"] = GetPCBSN,
        ["PublicInterface_LotCheck"] = c => Check(c, c.First("SELECT * FROM tb_Lot WHERE LotSN=@LotSN"), "nolot"),
        ["PublicInterface_LotPKCheck"] = c => Check(c, c.First("SELECT * FROM tb_Lot WHERE " + string.Format(ByImei, "@IMEI_M_S_SN")), "nullimei"),
        ["PublicInterface_LotNext"] = c => Message(c, Pass(c, c.First("SELECT * FROM tb_Lot WHERE LotSN=@LotSN"), c.S("@UserIdLast"), true)),
        ["PublicInterface_LotNodeNext"] = c => Message(c, Pass(c, c.First("SELECT * FROM tb_Lot WHERE LotSN=@LotSN"), c.S("@UserIdLast"), false)),
        ["PublicInterface_LotPKNext"] = c => Message(c, PackPass(c, true)),
        ["PublicInterface_LotPKNodeNext"] = c => Message(c, PackPass(c, false)),
        ["PublicInterface_LotPKReset"] = LotPKReset,
        ["PublicInterface_LetMESdo"] = LetMESdo,
        ["PublicInterface_CheckCarton"] = CheckCarton,
        ["PublicInterface_CartonNext"] = CartonNext,
    };

    static int Message(Call c, string message)
    {
        c.Out["@ReturnMessage"] = message;
        return 0;
    }

    static int GetMOSOInfor(Call c)
    {
        var order = c.S("@ISSO") == "1"
            ? c.First("SELECT * FROM tb_SO WHERE sono=@MONO")
            : c.First("SELECT * FROM tb_MO WHERE mono=@MONO");
        if (order == null) return Message(c, $"NG:order {c.S("@MONO")} not found");
        c.Out["@paraName"] = string.Join(",", order.Keys);
        c.Out["@paraValue"] = string.Join(",", order.Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)!.Replace(",", "@douhao@")));
        return Message(c, "OK");
    }

    static int SaveTestRecords(Call c)
    {
        c.Query(@"INSERT INTO LotTestRecords(LotSN,OperationID,WorkingUnitID,UserID,ShiftID,StartDate,EndDate,Status,Comment,Type,
            TestName,FixtureNo,CableNo,InstrumentNo,Version,Platform,FailCode,FailCodeDesc,createdate)
            VALUES(@LotSN,@Operationid,@WorkingUnitID,@UserID,@ShiftID,@StartDate,@EndDate,@Status,@Comment,@Type,
            @TestName,@FixtureNo,@CableNo,@InstrumentNo,@Version,@Platform,@FailCode,@FailCodeDesc,strftime('%Y-%m-%d %H:%M:%f','now'))");
        return 1;
    }

    /// <summary>Sets the output parameters from the lot's columns of the same names.</summary>
    static void LotOutputs(Call c, Table lots, params string[] names)
    {
        foreach (string name in names)
            c.Out["@" + name] = lots.Rows.Count == 0 ? null : lots.Rows[0][lots.Columns.IndexOf(name)];
    }

    static int GetSNInfor(Call c)
    {
        var lots = c.Query($"SELECT {LotColumns} FROM tb_Lot WHERE LotSN=@PCBSN AND (@MONO='' OR MONO=@MONO)");
        c.Result = lots;
        LotOutputs(c, lots, "IMEI_M", "IMEI_S", "SN", "MAC", "BT", "SpecialSN");
        return Message(c, lots.Rows.Count > 0 ? "MES_ErrCode1:OK" : $"MES_ErrCode2:PCBSN {c.S("@PCBSN")} not found");
    }

    const string ByPackOrPcb = "((@LotPKSN<>'' AND (IMEI_M=@LotPKSN OR IMEI_S=@LotPKSN OR SN=@LotPKSN)) OR (@PCBSN<>'' AND LotSN=@PCBSN)) AND (@MONO='' OR MONO=@MONO)";

    static int GetIMEIInfor(Call c)
    {
        var lots = c.Query($"SELECT {LotColumns},OTPpwd FROM tb_Lot WHERE {ByPackOrPcb}");
        c.Result = lots;
        LotOutputs(c, lots, "IMEI_M", "IMEI_S", "SN", "MAC", "BT", "SpecialSN", "OTPpwd");
        return Message(c, lots.Rows.Count > 0 ? "OK" : "NG:lot not found");
    }

    static int GetPCBSN(Call c)
    {
        c.Result = c.Query($"SELECT {LotColumns},MONO,CurrentOperation FROM tb_Lot WHERE {ByPackOrPcb} ORDER BY LotSN");
        return Message(c, c.Result.Rows.Count > 0 ? "OK" : "NG:lot not found");
    }

    static bool Closed(Call c, Dictionary<string, object?> lot) =>
        c.First("SELECT 1 FROM tb_MO WHERE mono=@mo AND MoStatus='120003'", ("@mo", lot["MONO"])) != null;

    /// <summary>Whether the lot may enter the asked operation at the station, as result and resultDesc.</summary>
    static int Check(Call c, Dictionary<string, object?>? lot, string missing)
    {
        var unit = c.First("SELECT * FROM tb_WorkingUnit WHERE WorkingUnitName=@WorkingUnitID");
        (string, string) answer =
            lot == null ? (missing, "lot not found")
            : unit == null ? ("noworkingunit", $"working unit {c.S("@WorkingUnitID")} not found")
            : Closed(c, lot) ? ("isclosed", $"order {lot["MONO"]} is closed")
            : (string?)lot["State"] == "finished" ? ("finished", $"lot {lot["LotSN"]} is finished")
            : (string?)lot["State"] == "repairing" ? ("repairing", $"lot {lot["LotSN"]} is in repair")
            : (string?)lot["CurrentOperation"] != c.S("@OperationID") ? ("erroroperation", $"lot {lot["LotSN"]} is at operation {lot["CurrentOperation"]}")
            : ("ok", $"lot {lot["LotSN"]} may enter operation {c.S("@OperationID")}");
        c.Result = new Table(new() { "result", "resultDesc" });
        c.Result.Rows.Add(new object?[] { answer.Item1, answer.Item2 });
        return 0;
    }

    /// <summary>The operation after current in the routing of the order; null after the last.</summary>
    static string? NextOperation(Call c, object? mono, string current) =>
        (string?)c.First(@"SELECT r.OperationID FROM tb_Routing r JOIN tb_MO m ON m.RoutingID=r.RoutingID
            WHERE m.mono=@mo AND r.Seq>(SELECT Seq FROM tb_Routing WHERE RoutingID=m.RoutingID AND OperationID=@op) ORDER BY r.Seq LIMIT 1",
            ("@mo", mono), ("@op", current))?["OperationID"];

    /// <summary>
    /// Records the lot's pass at the station (@WorkingUnitName), and with moveOn moves it from the
    /// station's operation to the next one of its order's routing (finished after the last).
    /// </summary>
    static string Pass(Call c, Dictionary<string, object?>? lot, string user, bool moveOn)
    {
        var unit = c.First("SELECT * FROM tb_WorkingUnit WHERE WorkingUnitName=@WorkingUnitName");
        if (lot == null) return "NG:lot not found";
        string sn = (string)lot["LotSN"]!, current = (string)lot["CurrentOperation"]!;
        if (unit == null) return $"NG:working unit {c.S("@WorkingUnitName")} not found";
        if (Closed(c, lot)) return $"NG:order {lot["MONO"]} is closed";
        if ((string?)lot["State"] != "running") return $"NG:lot {sn} is {lot["State"]}";
        if (current != (string?)unit["OperationID"]) return $"NG:lot {sn} is at operation {current}, not {unit["OperationID"]}";
        string? next = moveOn ? NextOperation(c, lot["MONO"], current) : null;
        string to = next ?? current;
        string state = moveOn && next == null ? "finished" : "running";
        c.Query(@"INSERT INTO tb_LotHistory(LotSN,OperationID,WorkingUnitName,UserID,ShiftID,Kind,PassTime)
            VALUES(@sn,@op,@WorkingUnitName,@user,@ShiftID,@kind,datetime('now','localtime'))",
            ("@sn", sn), ("@op", current), ("@user", user), ("@kind", moveOn ? "next" : "node"));
        c.Query("UPDATE tb_Lot SET CurrentOperation=@to,State=@state,UserIdLast=@user,ShiftID=@ShiftID,LastTime=datetime('now','localtime') WHERE LotSN=@sn",
            ("@to", to), ("@state", state), ("@user", user), ("@sn", sn));
        return moveOn ? $"OK:lot {sn} passed operation {current}, now {(next == null ? "finished" : to)}" : $"OK:lot {sn} passed node {current}";
    }

    /// <summary>The pass of a packed lot, found by main IMEI, sub IMEI or SN, keeping what packing sends.</summary>
    static string PackPass(Call c, bool moveOn)
    {
        var lot = c.First("SELECT * FROM tb_Lot WHERE " + string.Format(ByImei, "@IMEI_M_S_SN"));
        if (lot != null && c.S("@LotSN") != "" && (string?)lot["LotSN"] != c.S("@LotSN"))
            return $"NG:{c.S("@IMEI_M_S_SN")} is not bound to lot {c.S("@LotSN")}";
        string message = Pass(c, lot, c.S("@UserIdLast"), moveOn);
        if (message.StartsWith("OK"))
            c.Query(@"UPDATE tb_Lot SET SoftWareVarEvlazo=@SoftWareVarEvlazo,SoftWareVarCustomer=@SoftWareVarCustomer,Remark=@Remark,
                UnlockCode=@unlockcode,ImeiInfo=COALESCE(@info,ImeiInfo) WHERE LotSN=@sn",
                ("@info", c.S("@ImeiInfo") == "" ? null : c.S("@ImeiInfo")), ("@sn", lot!["LotSN"]));
        return message;
    }

    static int LotPKReset(Call c)
    {
        var lot = c.First($"SELECT * FROM tb_Lot WHERE {string.Format(ByImei, "@LotPKSN")} AND (@MONO='' OR MONO=@MONO)");
        if (lot == null) return Message(c, $"NG:lot {c.S("@LotPKSN")} not found");
        c.Query("UPDATE tb_Lot SET IMEI_M=NULL,IMEI_S=NULL,CurrentOperation=@operationTYPE,State='running' WHERE LotSN=@sn", ("@sn", lot["LotSN"]));
        return Message(c, $"OK:lot {lot["LotSN"]} unbound and set back to operation {c.S("@operationTYPE")}");
    }

    static int LetMESdo(Call c)
    {
        if (c.S("@type") != "1") return Message(c, $"NG:type {c.S("@type")} is not supported");
        var lot = c.S("@IMEI_SN") != ""
            ? c.First("SELECT * FROM tb_Lot WHERE " + string.Format(ByImei, "@IMEI_SN"))
            : c.First("SELECT * FROM tb_Lot WHERE LotSN=@PCBSN");
        string message = Pass(c, lot, c.S("@UserID"), true);
        if (lot != null) c.Result = c.Query($"SELECT {LotColumns},MONO,CurrentOperation,State FROM tb_Lot WHERE LotSN=@sn", ("@sn", lot["LotSN"]));
        return Message(c, message);
    }

    static int CheckCarton(Call c)
    {
        var carton = c.First("SELECT * FROM carton WHERE carton=@CartonNo");
        if (carton == null) return Message(c, $"NG:carton {c.S("@CartonNo")} not found");
        var lots = c.Query("SELECT SN FROM tb_Lot WHERE CartonNo=@CartonNo ORDER BY SN");
        c.Out["@cartonsn"] = string.Join(",", lots.Rows.Select(r => r[0]));
        c.Out["@NW"] = carton["NW"];
        return Message(c, "OK");
    }

    static int CartonNext(Call c)
    {
        var carton = c.First("SELECT * FROM carton WHERE carton=@CartoonNO");
        if (carton == null) return Message(c, $"NG:carton {c.S("@CartoonNO")} not found");
        string current = (string)carton["CurrentOperation"]!;
        if (current != c.S("@OperationID")) return Message(c, $"NG:carton {carton["carton"]} is at operation {current}");
        string to = NextOperation(c, carton["MONO"], current) ?? "finished";
        c.Query("UPDATE carton SET CurrentOperation=@to,UserIdLast=@UserIdLast,ShiftID=@ShiftID WHERE carton=@CartoonNO", ("@to", to));
        return Message(c, $"OK:carton {carton["carton"]} passed operation {current}, now {to}");
    }
}
