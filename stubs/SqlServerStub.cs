// SQL Server stand-in: not SQL Server, a small server for running Back end where none can be had.
// It speaks TDS 7.4 on 127.0.0.1 and hands every statement to SQLite through Microsoft.Data.Sqlite,
// on one in-memory database that lives as long as the stand-in and is shared by all its connections.
// It answers only what System.Data.SqlClient sends for Back end's calls: prelogin, login, SQL
// batches, RPC calls of sp_executesql with nvarchar and int parameters, and attention.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

public class SqlServerStub
{
    readonly TcpListener listener;
    readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public SqlServerStub(int port)
    {
        db.Open();
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Start(() => { while (true) { var client = listener.AcceptTcpClient(); Start(() => Serve(client)); } });
    }

    static void Start(Action run) => new Thread(() => { try { run(); } catch { } }) { IsBackground = true }.Start();

    void Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            while (true)
            {
                var (type, msg) = Receive(stream);
                var r = new BinaryReader(new MemoryStream(msg));
                var w = new BinaryWriter(new MemoryStream());
                if (type == 0x12) // prelogin: VERSION, then ENCRYPTION 0x02 (not supported)
                    w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                else if (type == 0x10) // login: SQL collation, LOGINACK, DONE
                {
                    // Any login is accepted here: user, password and database name are never read,
                    // unlike SQL Server, which checks the login.
                    w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0 });
                    w.Write((byte)0xAD); w.Write((short)(10 + 2 * "stub".Length));
                    w.Write(new byte[] { 1, 0x74, 0, 0, 4 }); BVarChar(w, "stub"); w.Write(new byte[] { 16, 0, 0, 0 });
                    Done(w, 0, 0);
                }
                else if (type == 0x06) Done(w, 0x20, 0); // attention
                else
                {
                    r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
                    if (type == 0x01) Run(w, Encoding.Unicode.GetString(r.ReadBytes(msg.Length - (int)r.BaseStream.Position)), new());
                    else
                    {
                        r.ReadBytes(6); // proc id 10 (sp_executesql) and option flags
                        var values = new List<(string, object)>();
                        while (r.BaseStream.Position < msg.Length)
                        {
                            string name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
                            r.ReadByte();
                            values.Add((name, Value(r)));
                        }
                        Run(w, (string)values[0].Item2, values.Skip(2).ToList()); // the second is the declaration list
                    }
                }
                Send(stream, ((MemoryStream)w.BaseStream).ToArray());
            }
        }
    }

    static (int, byte[]) Receive(Stream stream)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var part = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(part);
            body.Write(part);
        } while ((header[1] & 1) == 0); // 0x08 (reset connection) is ignored
        return (header[0], body.ToArray());
    }

    static void Send(Stream stream, byte[] data)
    {
        int offset = 0;
        do
        {
            int n = Math.Min(4088, data.Length - offset);
            bool last = offset + n == data.Length;
            stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 });
            stream.Write(data, offset, n);
            offset += n;
        } while (offset < data.Length);
    }

    static object Value(BinaryReader r)
    {
        switch (r.ReadByte())
        {
            case 0x26: // INTN
                r.ReadByte();
                int size = r.ReadByte();
                return size == 4 ? r.ReadInt32() : size == 8 ? r.ReadInt64() : null;
            case 0x63: // NTEXT
                r.ReadBytes(9);
                return Encoding.Unicode.GetString(r.ReadBytes(r.ReadInt32()));
            default: // NVARCHAR
                r.ReadBytes(7);
                int length = r.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
        }
    }

    void Run(BinaryWriter w, string sql, List<(string, object)> parameters)
    {
        // Statements from all connections run one at a time on the same SQLite database, in
        // SQLite's dialect rather than T-SQL, so SQLite-only syntax such as create table if not
        // exists works here but fails on SQL Server.
        lock (db)
        {
            try
            {
                using var cmd = db.CreateCommand();
                cmd.CommandText = sql;
                foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
                using var reader = cmd.ExecuteReader();
                do
                {
                    if (reader.FieldCount == 0) continue;
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    Result(w, reader, rows);
                } while (reader.NextResult());
                Done(w, reader.RecordsAffected >= 0 ? 0x10 : 0, Math.Max(reader.RecordsAffected, 0));
            }
            catch (SqliteException e)
            {
                var error = new BinaryWriter(new MemoryStream());
                // The error number sent is SQLite's result code, with state 1 and class 16 for
                // every error, unlike SQL Server, which sends its own error numbers and
                // severities.
                error.Write(e.SqliteErrorCode); error.Write((byte)1); error.Write((byte)16);
                error.Write((short)e.Message.Length); error.Write(Encoding.Unicode.GetBytes(e.Message));
                BVarChar(error, "stub"); BVarChar(error, ""); error.Write(1);
                var bytes = ((MemoryStream)error.BaseStream).ToArray();
                w.Write((byte)0xAA); w.Write((short)bytes.Length); w.Write(bytes);
                Done(w, 0x02, 0);
            }
        }
    }

    // A column's type follows its values: whole numbers as int or bigint, other numbers as float, else nvarchar.
    static void Result(BinaryWriter w, SqliteDataReader reader, List<object[]> rows)
    {
        var info = new byte[reader.FieldCount][];
        w.Write((byte)0x81); w.Write((short)info.Length);
        for (int i = 0; i < info.Length; i++)
        {
            var values = rows.Select(row => row[i]).Where(v => v != DBNull.Value).ToList();
            // SQL Server reports each column's declared type; here an empty or all-null column
            // always comes back as nvarchar, and a whole-number column as int or bigint depending
            // on whether every value fits 32 bits.
            info[i] = values.Count == 0 || !values.All(v => v is long || v is double) ? new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 }
                : values.All(v => v is long) ? new byte[] { 0x26, (byte)(values.All(v => (long)v == (int)(long)v) ? 4 : 8) }
                : new byte[] { 0x6D, 8 };
            w.Write(0); w.Write((short)1); w.Write(info[i]);
            string name = reader.GetName(i); // SQLite names an expression by its text: cut it to SQL Server's 128
            BVarChar(w, name.Length > 128 ? name.Substring(0, 128) : name);
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < info.Length; i++)
            {
                var v = row[i];
                if (info[i][0] == 0xE7)
                {
                    var text = v == DBNull.Value ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    w.Write((ushort)(text?.Length ?? 0xFFFF)); if (text != null) w.Write(text);
                }
                else if (v == DBNull.Value) w.Write((byte)0);
                else
                {
                    w.Write(info[i][1]);
                    if (info[i][0] == 0x6D) w.Write(Convert.ToDouble(v));
                    else if (info[i][1] == 4) w.Write((int)(long)v);
                    else w.Write((long)v);
                }
            }
        }
        Done(w, 0x11, rows.Count);
    }

    static void Done(BinaryWriter w, int status, long count)
    {
        w.Write((byte)0xFD); w.Write((short)status); w.Write((short)0); w.Write(count);
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s));
    }
}
