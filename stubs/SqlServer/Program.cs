// SQL Server stand-in (not SQL Server): a small TDS 7.4 server written from the protocol's
// published specification, so that the service's System.Data.SqlClient calls run on a machine
// without SQL Server. It answers the pre-login (no encryption) and the login, then runs each RPC
// (stored procedure call) as CALL on the MariaDB procedure of the same name, with the parameters
// in the order they came, and sends the result sets back. The login's user, password and
// database are used for the MariaDB connection. A MariaDB error comes back as a SQL error.
using System.Buffers.Binary;
using System.Data.Common;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
int port = int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433");
string mariaDbHost = Environment.GetEnvironmentVariable("MARIADB_HOST") ?? "localhost";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, procedures run on MariaDB at {mariaDbHost}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client.GetStream(), mariaDbHost).Run());
}

class TdsSession(Stream stream, string mariaDbHost)
{
    const int PacketSize = 4096;
    // LCID 0x0409, SQL_Latin1_General_CP1_CI_AS (sort id 52): VarChar values arrive as code page 1252.
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly Encoding Ansi = Encoding.GetEncoding(1252);
    MySqlConnection db;
    byte packetId;

    public async Task Run()
    {
        try
        {
            while (await ReadMessage() is (byte type, byte[] data))
            {
                var w = new TokenWriter();
                switch (type)
                {
                    case 0x12: await Send(PreLogin()); continue;
                    case 0x10: await Login(data, w); break;
                    case 0x03: await Rpc(data, w); break;
                    // SQL Server would stop the running request here; this stub reads the next
                    // message only after the previous call has finished, so there is nothing to
                    // stop.
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); break; // attention: acknowledge
                    // A SQL batch (type 0x01) or a transaction-manager request, which SQL Server
                    // would carry out, gets this error instead.
                    default: w.Error(40000, "Only stored procedure calls are supported.", ""); w.Done(0xFD, 0x02, 0, 0); break;
                }
                await Send(w.ToArray());
            }
        }
        catch (IOException) { }
        finally
        {
            db?.Dispose();
            stream.Dispose();
        }
    }

    async Task<(byte, byte[])?> ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            if (!await Fill(header)) return null;
            var part = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!await Fill(part)) return null;
            body.Write(part);
        } while ((header[1] & 0x01) == 0);
        return (header[0], body.ToArray());
    }

    async Task<bool> Fill(byte[] buffer)
    {
        for (int n = 0, r; n < buffer.Length; n += r)
            if ((r = await stream.ReadAsync(buffer.AsMemory(n))) == 0) return false;
        return true;
    }

    async Task Send(byte[] data)
    {
        int at = 0;
        do
        {
            int len = Math.Min(PacketSize - 8, data.Length - at);
            var packet = new byte[len + 8];
            packet[0] = 0x04; // tabular result
            packet[1] = (byte)(at + len == data.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = ++packetId;
            Array.Copy(data, at, packet, 8, len);
            await stream.WriteAsync(packet);
            at += len;
        } while (at < data.Length);
    }

    static byte[] PreLogin()
    {
        // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS (off)
        byte[][] options = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var w = new MemoryStream();
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
            offset += options[i].Length;
        }
        w.WriteByte(0xFF);
        foreach (var option in options) w.Write(option);
        return w.ToArray();
    }

    async Task Login(byte[] p, TokenWriter w)
    {
        string Field(int at) => Encoding.Unicode.GetString(p, U16(p, at), U16(p, at + 2) * 2);
        string user = Field(40), database = Field(68);
        var password = p.AsSpan(U16(p, 44), U16(p, 46) * 2).ToArray();
        for (int i = 0; i < password.Length; i++)
        {
            int b = password[i] ^ 0xA5;
            password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }
        try
        {
            db = new MySqlConnection(new MySqlConnectionStringBuilder
            {
                Server = mariaDbHost, UserID = user, Password = Encoding.Unicode.GetString(password),
                Database = database, TreatTinyAsBoolean = false,
            }.ConnectionString);
            await db.OpenAsync();
        }
        catch (MySqlException e)
        {
            w.Error(18456, $"Login failed for user '{user}'. {e.Message}", "");
            w.Done(0xFD, 0x02, 0, 0);
            return;
        }
        w.EnvChange(1, w.BVarChar(database), w.BVarChar(""));
        w.EnvChange(7, [5, .. Collation], [0]);
        w.EnvChange(4, w.BVarChar(PacketSize.ToString()), w.BVarChar(PacketSize.ToString()));
        var ack = new TokenWriter();
        // A fixed TDS version and server version go back whatever the client asked for, where SQL
        // Server acknowledges a version both sides support.
        ack.Bytes(1, 0x74, 0x00, 0x00, 0x04);
        ack.Bytes(w.BVarChar("Microsoft SQL Server"));
        ack.Bytes(11, 0, 0, 0);
        w.Token(0xAD, ack.ToArray());
        if ((p[27] & 0x10) != 0) w.Bytes(0xAE, 0xFF); // feature extensions asked for: none acknowledged
        w.Done(0xFD, 0, 0, 0);
    }

    async Task Rpc(byte[] p, TokenWriter w)
    {
        // The headers, with any transaction descriptor in them, are skipped unread.
        int at = (int)BinaryPrimitives.ReadUInt32LittleEndian(p); // skip ALL_HEADERS
        int nameLength = U16(p, at);
        // A call by procedure id leaves the name empty, so the check below refuses it, where SQL
        // Server would run the system procedure of that id.
        string proc = nameLength == 0xFFFF ? "" : Encoding.Unicode.GetString(p, at + 2, nameLength * 2);
        at += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2; // name or id, option flags
        // Only a dbo prefix is removed; any other schema leaves a dot in the name and is refused,
        // where SQL Server would resolve the schema.
        proc = Regex.Replace(proc, @"^(\[?dbo\]?\.)|[\[\]]", "");
        try
        {
            if (!Regex.IsMatch(proc, @"^\w+$")) throw new NotSupportedException($"Procedure '{proc}' is not supported.");
            var values = new List<object>();
            while (at < p.Length)
            {
                // Names and status flags are dropped, so parameters bind by position and OUTPUT
                // parameters never come back, unlike SQL Server, which binds by name and returns
                // them.
                at += 1 + p[at] * 2 + 1; // parameter name, status flags
                values.Add(ReadValue(p, ref at));
            }
            using var cmd = new MySqlCommand($"CALL `{proc}`({string.Join(", ", values.Select((_, i) => "@p" + i))})", db);
            for (int i = 0; i < values.Count; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
            using var reader = await cmd.ExecuteReaderAsync();
            do
            {
                if (reader.FieldCount == 0) continue;
                var columns = reader.GetColumnSchema();
                w.ColMetadata(columns);
                long rows = 0;
                for (; await reader.ReadAsync(); rows++) w.Row(reader, columns);
                w.Done(0xFF, 0x11, 0xC1, rows);
            } while (await reader.NextResultAsync());
            w.Bytes(0x79, 0, 0, 0, 0); // return status 0
            w.Done(0xFE, 0, 0, 0);
        }
        catch (Exception e) when (e is MySqlException || e is NotSupportedException)
        {
            w.Error(e is MySqlException m ? m.Number : 50000, e.Message, proc);
            w.Done(0xFE, 0x02, 0, 0);
        }
    }

    static object ReadValue(byte[] p, ref int at)
    {
        byte type = p[at++];
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
            {
                int len = p[++at];
                at++;
                if (len == 0) return DBNull.Value;
                var v = p.AsSpan(at, len);
                at += len;
                return type switch
                {
                    0x26 => len switch
                    {
                        1 => (int)v[0],
                        2 => (int)BinaryPrimitives.ReadInt16LittleEndian(v),
                        4 => BinaryPrimitives.ReadInt32LittleEndian(v),
                        _ => BinaryPrimitives.ReadInt64LittleEndian(v),
                    },
                    0x68 => v[0] != 0,
                    0x6D => len == 4 ? BinaryPrimitives.ReadSingleLittleEndian(v) : BinaryPrimitives.ReadDoubleLittleEndian(v),
                    _ => len == 4
                        ? new DateTime(1900, 1, 1).AddDays(U16(p, at - 4)).AddMinutes(U16(p, at - 2))
                        : new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(v))
                            .AddMilliseconds(Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(v[4..]) * 10 / 3.0)),
                };
            }
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN: max length, precision, scale
            {
                byte scale = p[at + 2];
                int len = p[at + 3];
                at += 4;
                if (len == 0) return DBNull.Value;
                var magnitude = (decimal)new BigInteger(p.AsSpan(at + 1, len - 1), isUnsigned: true);
                decimal value = magnitude / (decimal)BigInteger.Pow(10, scale);
                at += len;
                return p[at - len] == 1 ? value : -value;
            }
            case 0x28: // DATEN
            {
                int len = p[at++];
                if (len == 0) return DBNull.Value;
                at += 3;
                return new DateTime(1, 1, 1).AddDays(p[at - 3] | p[at - 2] << 8 | p[at - 1] << 16);
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: // VARCHAR, CHAR, NVARCHAR, NCHAR
            {
                int max = U16(p, at);
                at += 2 + 5; // max length, collation
                byte[] bytes;
                if (max == 0xFFFF) bytes = ReadPlp(p, ref at);
                else
                {
                    int len = U16(p, at);
                    at += 2;
                    bytes = len == 0xFFFF ? null : p[at..(at += len)];
                }
                return bytes == null ? DBNull.Value : (type >= 0xE7 ? Encoding.Unicode : Ansi).GetString(bytes);
            }
            case 0x23: case 0x63: // TEXT, NTEXT: max length, collation, 4-byte length
            {
                at += 4 + 5;
                int len = BinaryPrimitives.ReadInt32LittleEndian(p.AsSpan(at));
                at += 4;
                if (len < 0) return DBNull.Value;
                return (type == 0x63 ? Encoding.Unicode : Ansi).GetString(p, (at += len) - len, len);
            }
            default:
                // Types such as money, uniqueidentifier, varbinary, time or datetime2 end here,
                // where SQL Server accepts them.
                throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported.");
        }
    }

    static byte[] ReadPlp(byte[] p, ref int at)
    {
        ulong total = BinaryPrimitives.ReadUInt64LittleEndian(p.AsSpan(at));
        at += 8;
        if (total == ulong.MaxValue) return null;
        var data = new MemoryStream();
        for (int len; (len = (int)BinaryPrimitives.ReadUInt32LittleEndian(p.AsSpan(at))) > 0; at += len)
        {
            at += 4;
            data.Write(p, at, len);
        }
        at += 4;
        return data.ToArray();
    }

    static int U16(byte[] p, int at) => BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(at));

    class TokenWriter
    {
        readonly MemoryStream s = new();
        public byte[] ToArray() => s.ToArray();
        public void Bytes(params byte[] b) => s.Write(b);
        void U16(int v) => Bytes((byte)v, (byte)(v >> 8));
        void I32(int v) => Bytes(BitConverter.GetBytes(v));
        void I64(long v) => Bytes(BitConverter.GetBytes(v));
        public byte[] BVarChar(string v) => [(byte)v.Length, .. Encoding.Unicode.GetBytes(v)];

        public void Token(byte token, byte[] body)
        {
            Bytes(token);
            U16(body.Length);
            Bytes(body);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue) => Token(0xE3, [type, .. newValue, .. oldValue]);

        public void Done(byte token, int status, int command, long rows)
        {
            Bytes(token);
            U16(status | (rows > 0 ? 0x10 : 0));
            U16(command);
            I64(rows);
        }

        public void Error(int number, string message, string proc)
        {
            var e = new TokenWriter();
            e.I32(number);
            e.Bytes(1, 16); // state, class 16: the client raises a SqlException
            e.U16(message.Length);
            e.Bytes(Encoding.Unicode.GetBytes(message));
            e.Bytes(BVarChar("SqlServerStandIn"));
            e.Bytes(BVarChar(proc));
            e.I32(1);
            Token(0xAA, e.ToArray());
        }

        static char Kind(DbColumn c) => Type.GetTypeCode(c.DataType) switch
        {
            TypeCode.Boolean or TypeCode.SByte or TypeCode.Byte or TypeCode.Int16 or TypeCode.UInt16 or TypeCode.Int32 => 'i',
            TypeCode.UInt32 or TypeCode.Int64 or TypeCode.UInt64 => 'l',
            TypeCode.Single or TypeCode.Double => 'f',
            TypeCode.Decimal => 'm',
            TypeCode.DateTime => 'd',
            _ => 's',
        };

        public void ColMetadata(IReadOnlyList<DbColumn> columns)
        {
            Bytes(0x81);
            U16(columns.Count);
            foreach (var c in columns)
            {
                I32(0);   // user type
                U16(0x01); // nullable
                // Columns are announced only as nullable int, bigint, float, decimal of precision
                // 38, datetime or nvarchar(max), so a boolean, for instance, reads as int where
                // SQL Server would send bit.
                switch (Kind(c))
                {
                    case 'i': Bytes(0x26, 4); break;
                    case 'l': Bytes(0x26, 8); break;
                    case 'f': Bytes(0x6D, 8); break;
                    case 'm': Bytes(0x6C, 17, 38, (byte)(c.NumericScale ?? 0)); break;
                    case 'd': Bytes(0x6F, 8); break;
                    default: Bytes(0xE7, 0xFF, 0xFF); Bytes(Collation); break; // nvarchar(max)
                }
                Bytes(BVarChar(c.ColumnName));
            }
        }

        public void Row(DbDataReader reader, IReadOnlyList<DbColumn> columns)
        {
            Bytes(0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                char kind = Kind(columns[i]);
                if (reader.IsDBNull(i))
                {
                    if (kind == 's') I64(-1); else Bytes(0);
                    continue;
                }
                object v = reader.GetValue(i);
                switch (kind)
                {
                    case 'i': Bytes(4); I32(Convert.ToInt32(v)); break;
                    case 'l': Bytes(8); I64(v is ulong u ? unchecked((long)u) : Convert.ToInt64(v)); break;
                    case 'f': Bytes(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
                    case 'm':
                    {
                        decimal d = (decimal)v;
                        var scaled = decimal.Round(Math.Abs(d) * (decimal)BigInteger.Pow(10, columns[i].NumericScale ?? 0));
                        var bits = decimal.GetBits(scaled);
                        Bytes(17, (byte)(d < 0 ? 0 : 1));
                        I32(bits[0]); I32(bits[1]); I32(bits[2]); I32(0);
                        break;
                    }
                    case 'd':
                    {
                        var t = (DateTime)v;
                        Bytes(8);
                        I32((t.Date - new DateTime(1900, 1, 1)).Days);
                        I32((int)Math.Round(t.TimeOfDay.TotalMilliseconds * 3 / 10));
                        break;
                    }
                    default:
                    {
                        var text = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                        I64(text.Length);
                        if (text.Length > 0) { I32(text.Length); Bytes(text); }
                        I32(0);
                        break;
                    }
                }
            }
        }
    }
}
