// Stand-in for the MES database server (Microsoft SQL Server), for tests and the example only.
// It speaks the part of TDS (the public [MS-TDS] spec) that SqlClient uses with MES.InterfaceOpen:
// PRELOGIN (no encryption), LOGIN7, SQL batches and RPC requests (named procedures and
// sp_executesql), answering with result sets, output parameters, return status, DONE and ERROR.
// Each database is an in-memory SQLite database made fresh at start from seed/<name>.sql;
// the PublicInterface_* procedures are in Procedures.cs.
// Start: dotnet MesServer.dll <port>   (listens on 127.0.0.1)
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace MesServer;

public static class Program
{
    public static readonly Dictionary<string, SqliteConnection> Databases = new(StringComparer.OrdinalIgnoreCase);

    public static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "seed"), "*.sql"))
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using var cmd = db.CreateCommand();
            cmd.CommandText = File.ReadAllText(file).Replace("$(HOSTNAME)", Dns.GetHostName());
            cmd.ExecuteNonQuery();
            Databases[Path.GetFileNameWithoutExtension(file)] = db;
        }
        // Only the loopback address is bound, so unlike a SQL Server instance this accepts no
        // connections from other machines.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("MES server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>A value sent in an RPC request.</summary>
public record Param(string Name, bool Output, object? Value);

/// <summary>One client connection.</summary>
public class Session(TcpClient client)
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    readonly NetworkStream stream = client.GetStream();
    SqliteConnection? db;

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, data) = ReadMessage();
                if (type == 0) break;
                var w = new TokenWriter();
                switch (type)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10: if (!Login(data, w)) { Send(w); return; } break;
                    case 0x01: Batch(data, w); break;
                    case 0x03: Rpc(data, w); break;
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                    default: Error(w, 0xFD, 0, $"Unsupported packet type {type}"); break;
                }
                Send(w);
            }
        }
        catch (IOException) { }
        finally { client.Close(); }
    }

    (byte, byte[]) ReadMessage()
    {
        var data = new MemoryStream();
        byte type = 0;
        var header = new byte[8];
        while (true)
        {
            if (!ReadFull(header)) return (0, Array.Empty<byte>());
            type = header[0];
            var body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFull(body)) return (0, Array.Empty<byte>());
            data.Write(body);
            if ((header[1] & 0x01) != 0) return (type, data.ToArray());
        }
    }

    bool ReadFull(byte[] buf)
    {
        int read = 0;
        while (read < buf.Length)
        {
            int n = stream.Read(buf, read, buf.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    void Send(TokenWriter w)
    {
        byte[] data = w.ToArray();
        int offset = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + n >= data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            stream.Write(data, offset, n);
            offset += n;
        } while (offset < data.Length);
    }

    static void PreLogin(TokenWriter w)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then their data
        byte[] options = { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF };
        w.Bytes(options);
        w.Bytes(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
    }

    /// <summary>
    /// Only the database name is read from the LOGIN7 body. The user name and password are never
    /// checked, so any login to a seeded database succeeds, while SQL Server rejects wrong
    /// credentials with error 18456.
    /// </summary>
    bool Login(byte[] data, TokenWriter w)
    {
        int ib = BitConverter.ToUInt16(data, 68), cch = BitConverter.ToUInt16(data, 70);
        string name = Encoding.Unicode.GetString(data, ib, cch * 2);
        if (!Program.Databases.TryGetValue(name, out db))
        {
            w.Error(4060, 11, $"Cannot open database \"{name}\" requested by the login. The login failed.");
            w.Done(0xFD, 0x02, 0, 0);
            return false;
        }
        w.EnvChange(1, name, "master");
        w.EnvChange(7, Collation);
        var ack = new TokenWriter();
        ack.Bytes(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
        ack.BVarChar("MES server stand-in");
        ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.Token(0xAD, ack.ToArray());
        w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
        w.Done(0xFD, 0, 0, 0);
        return true;
    }

    void Batch(byte[] data, TokenWriter w)
    {
        int start = BitConverter.ToInt32(data, 0);
        string sql = Encoding.Unicode.GetString(data, start, data.Length - start);
        try
        {
            lock (db!) Execute(sql, new List<Param>(), w, 0xFD);
            w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e) { Error(w, 0xFD, 50000, e.Message); }
    }

    void Rpc(byte[] data, TokenWriter w)
    {
        var r = new Reader(data, BitConverter.ToInt32(data, 0));
        int nameLength = r.UShort();
        string proc = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Unicode(nameLength);
        r.UShort(); // option flags
        var ps = new List<Param>();
        while (r.More && r.Peek() != 0x80 && r.Peek() != 0xFF)
        {
            string name = r.Unicode(r.Byte());
            byte status = r.Byte();
            ps.Add(new Param(name, (status & 0x01) != 0, r.Value()));
        }
        try
        {
            var outputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            int status = 0;
            lock (db!)
            {
                if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    Execute((string)ps[0].Value!, ps.Skip(2).ToList(), w, 0xFF);
                else
                {
                    var call = new Call(db, ps.ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase));
                    if (!Procedures.All.TryGetValue(proc, out var run))
                        throw new KeyNotFoundException($"Could not find stored procedure '{proc}'.");
                    status = run(call);
                    if (call.Result != null) Rows(call.Result, w);
                    outputs = call.Out;
                }
            }
            // For sp_executesql the return status stays 0 and outputs stays empty, so every output
            // parameter comes back null. SQL Server would return the values the statement
            // assigned.
            w.ReturnStatus(status);
            for (int i = 0; i < ps.Count; i++)
                if (ps[i].Output) w.ReturnValue(i, ps[i].Name, outputs.GetValueOrDefault(ps[i].Name), Collation);
            w.Done(0xFE, 0, 0, 0);
        }
        catch (Exception e) { Error(w, 0xFE, e is KeyNotFoundException ? 2812 : 50000, e.Message); }
    }

    static void Error(TokenWriter w, byte doneToken, int number, string message)
    {
        w.Error(number, 16, message);
        w.Done(doneToken, 0x02, 0, 0);
    }

    /// <summary>Runs the given SQL, changed only where SQLite lacks SQL Server's form (top(n)).</summary>
    void Execute(string sql, List<Param> ps, TokenWriter w, byte doneToken)
    {
        var top = Regex.Match(sql, @"^\s*select\s+top\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
        if (top.Success)
            sql = "select " + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + " limit " + top.Groups[1].Value;
        using var cmd = db!.CreateCommand();
        cmd.CommandText = sql;
        foreach (var p in ps) cmd.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
        using var reader = cmd.ExecuteReader();
        // Only the reader's first result set is sent, while SQL Server sends every result set a
        // batch produces.
        if (reader.FieldCount > 0)
        {
            Rows(Table.Read(reader), w, doneToken);
        }
        else
            w.Done(doneToken, 0x11, 0xC3, reader.RecordsAffected);
    }

    static void Rows(Table table, TokenWriter w, byte doneToken = 0xFF)
    {
        // Column types are not kept: every column is declared nvarchar and every value is sent as
        // invariant-culture text. SQL Server sends each column's own type, so here SqlClient reads
        // numbers and dates as strings.
        w.ColMetadata(table.Columns, Collation);
        foreach (var row in table.Rows) w.Row(row);
        w.Done(doneToken, 0x11, 0xC1, table.Rows.Count);
    }
}

/// <summary>A result set: column names and rows.</summary>
public class Table(List<string> columns)
{
    public List<string> Columns { get; } = columns;
    public List<object?[]> Rows { get; } = new();

    /// <summary>The rows of a reader's current result set.</summary>
    public static Table Read(SqliteDataReader reader)
    {
        var table = new Table(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList());
        while (reader.Read())
            table.Rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
        return table;
    }
}

/// <summary>Reads the values of an RPC request.</summary>
public class Reader(byte[] data, int position)
{
    int pos = position;
    public bool More => pos < data.Length;
    public byte Peek() => data[pos];
    public byte Byte() => data[pos++];
    public int UShort() { pos += 2; return BitConverter.ToUInt16(data, pos - 2); }
    public string Unicode(int chars) { pos += chars * 2; return Encoding.Unicode.GetString(data, pos - chars * 2, chars * 2); }
    byte[] Take(int n) { pos += n; return data[(pos - n)..pos]; }

    /// <summary>TYPE_INFO then the value, for the types SqlClient sends here.</summary>
    public object? Value()
    {
        byte type = Byte();
        switch (type)
        {
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: // nvarchar, nchar, varchar, char
                int max = UShort();
                Take(5);
                byte[]? bytes;
                if (max == 0xFFFF)
                {
                    ulong total = BitConverter.ToUInt64(Take(8));
                    if (total == ulong.MaxValue) return null;
                    var buf = new MemoryStream();
                    for (int n; (n = BitConverter.ToInt32(Take(4))) != 0;) buf.Write(Take(n));
                    bytes = buf.ToArray();
                }
                else
                {
                    int len = UShort();
                    bytes = len == 0xFFFF ? null : Take(len);
                }
                if (bytes == null) return null;
                return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
            case 0x26: case 0x6D: case 0x68: case 0x24: // intn, floatn, bitn, guid
                Byte();
                byte size = Byte();
                if (size == 0) return null;
                byte[] v = Take(size);
                return type switch
                {
                    0x26 => size == 8 ? BitConverter.ToInt64(v) : size == 4 ? BitConverter.ToInt32(v) : size == 2 ? BitConverter.ToInt16(v) : v[0],
                    0x6D => size == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v),
                    0x68 => v[0] != 0,
                    _ => new Guid(v).ToString(),
                };
            default:
                // Other parameter types, such as datetime or decimal, are not read here, while SQL
                // Server accepts them.
                throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported");
        }
    }
}

/// <summary>Writes the tokens of a tabular result.</summary>
public class TokenWriter
{
    readonly MemoryStream buf = new();
    public byte[] ToArray() => buf.ToArray();
    public void Bytes(byte[] b) => buf.Write(b);
    public void Byte(int b) => buf.WriteByte((byte)b);
    public void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
    public void Int(int v) => Bytes(BitConverter.GetBytes(v));
    public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void Token(byte token, byte[] body) { Byte(token); UShort(body.Length); Bytes(body); }

    public void EnvChange(byte type, string value, string old)
    {
        var t = new TokenWriter();
        t.Byte(type); t.BVarChar(value); t.BVarChar(old);
        Token(0xE3, t.ToArray());
    }

    public void EnvChange(byte type, byte[] value)
    {
        var t = new TokenWriter();
        t.Byte(type); t.Byte(value.Length); t.Bytes(value); t.Byte(0);
        Token(0xE3, t.ToArray());
    }

    public void Error(int number, int severity, string message)
    {
        var t = new TokenWriter();
        t.Int(number); t.Byte(1); t.Byte(severity); t.UsVarChar(message); t.BVarChar("MesServer"); t.BVarChar(""); t.Int(1);
        Token(0xAA, t.ToArray());
    }

    public void Done(byte token, int status, int command, long count)
    {
        Byte(token); UShort(status); UShort(command); Bytes(BitConverter.GetBytes(count));
    }

    public void ReturnStatus(int status) { Byte(0x79); Int(status); }

    /// <summary>Every column and output value goes as nvarchar(4000).</summary>
    void NVarCharType(byte[] collation) { Int(0); UShort(0x0001); Byte(0xE7); UShort(8000); Bytes(collation); }

    void NVarCharValue(object? value)
    {
        if (value == null || value is DBNull) { UShort(0xFFFF); return; }
        byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!);
        UShort(b.Length); Bytes(b);
    }

    public void ColMetadata(List<string> columns, byte[] collation)
    {
        Byte(0x81); UShort(columns.Count);
        foreach (var c in columns) { NVarCharType(collation); BVarChar(c); }
    }

    public void Row(object?[] values)
    {
        Byte(0xD1);
        foreach (var v in values) NVarCharValue(v);
    }

    public void ReturnValue(int ordinal, string name, object? value, byte[] collation)
    {
        Byte(0xAC); UShort(ordinal); BVarChar(name); Byte(0x01); NVarCharType(collation); NVarCharValue(value);
    }
}
