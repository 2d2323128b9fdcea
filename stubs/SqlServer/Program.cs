// SQL Server stand-in: no SQL Server can be had here, so this small server speaks the part of TDS 7.4
// that System.Data.SqlClient uses (pre-login, login, SQL batch, RPC) and hands each procedure call
// to MariaDB as CALL db.SP_x(...), with the user, password and database of the client's login.
// Usage: dotnet SqlServer.dll [port = 1433] [MariaDB host = 127.0.0.1]
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using MySqlConnector;

int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
string mariaDbHost = args.Length > 1 ? args[1] : "127.0.0.1";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, MariaDB at {mariaDbHost}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client, mariaDbHost).Run());
}

class SqlError(int number, string message, byte severity = 16) : Exception(message)
{
    public int Number = number;
    public byte Severity = severity;
}

class Session(TcpClient client, string mariaDbHost)
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly NetworkStream stream = client.GetStream();
    MySqlConnection db;

    public void Run()
    {
        try
        {
            while (ReadMessage() is { } message)
            {
                var (type, data) = message;
                switch (type)
                {
                    case 0x12: SendPreLogin(); break;
                    case 0x10: if (!Login(data)) return; break;
                    // Unlike SQL Server, which runs a batch as T-SQL, here the trimmed text is
                    // called as one procedure with no parameters.
                    case 0x01: Execute(Encoding.Unicode.GetString(data[SkipHeaders(data)..]), null); break;
                    case 0x03: Execute(null, data); break;
                    case 0x06: Send(w => Done(w, 0xFD, 0x20, 0)); break;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or EndOfStreamException or SocketException) { }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    (byte type, byte[] data)? ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (stream.ReadAtLeast(header, 8, false) < 8) return null;
            var part = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            stream.ReadExactly(part);
            body.Write(part);
            if ((header[1] & 0x01) != 0) return (header[0], body.ToArray());
        }
    }

    void Send(Action<BinaryWriter> tokens)
    {
        var ms = new MemoryStream();
        using (var w = new BinaryWriter(ms, Encoding.Unicode, true)) tokens(w);
        var payload = ms.ToArray();
        int offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, payload.Length - offset);
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + n == payload.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, n);
            stream.Write(packet);
            offset += n;
        } while (offset < payload.Length);
    }

    void SendPreLogin()
    {
        // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS: 5 bytes each, then 0xFF.
        byte[][] values = [[16, 0, 0, 0, 0, 0], [0x02], [0x00], [], [0x00]];
        Send(w =>
        {
            int offset = values.Length * 5 + 1;
            for (byte option = 0; option < values.Length; option++)
            {
                w.Write(option);
                w.Write(BinaryPrimitives.ReverseEndianness((ushort)offset));
                w.Write(BinaryPrimitives.ReverseEndianness((ushort)values[option].Length));
                offset += values[option].Length;
            }
            w.Write((byte)0xFF);
            foreach (var value in values) w.Write(value);
        });
    }

    bool Login(byte[] data)
    {
        string Field(int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(data, at), length = BitConverter.ToUInt16(data, at + 2) * 2;
            var bytes = data.AsSpan(offset, length).ToArray();
            // TDS sends the password with each byte's nibbles swapped and XORed with 0xA5.
            if (password) for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(((bytes[i] ^ 0xA5) >> 4) | (((bytes[i] ^ 0xA5) & 0x0F) << 4));
            return Encoding.Unicode.GetString(bytes);
        }
        string user = Field(40), database = Field(68);
        try
        {
            db = new MySqlConnection(new MySqlConnectionStringBuilder
            {
                Server = mariaDbHost, UserID = user, Password = Field(44, true), Database = database, TreatTinyAsBoolean = false
            }.ConnectionString);
            db.Open();
        }
        catch (MySqlException)
        {
            Send(w => { Error(w, new SqlError(18456, $"Login failed for user '{user}'.", 14)); Done(w, 0xFD, 0x02, 0); });
            return false;
        }
        Send(w =>
        {
            EnvChange(w, 1, BVarChar(database), BVarChar(""));
            EnvChange(w, 7, [(byte)Collation.Length, .. Collation], [0]);
            var program = BVarChar("SQL Server stand-in");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + program.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write(program);
            w.Write(new byte[] { 16, 0, 0, 0 });
            // The packet size asked for in the login is ignored and 4096 is always reported, where
            // SQL Server answers with the size the client's login requests.
            EnvChange(w, 4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
            Done(w, 0xFD, 0, 0);
        });
        return true;
    }

    static int SkipHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

    // A batch (text: the bare name of a procedure, as the service sends it) or an RPC request (rpc).
    void Execute(string text, byte[] rpc)
    {
        bool inProc = rpc != null;
        Send(w =>
        {
            try
            {
                using (var command = inProc ? Call(ReadRpc(rpc, out var name), name) : Call([], text.Trim()))
                using (var reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0) WriteResultSet(w, reader, inProc ? (byte)0xFF : (byte)0xFD);
                    } while (reader.NextResult());
                }
                if (inProc)
                {
                    // RETURNSTATUS is always 0 and no RETURNVALUE tokens follow, since the output
                    // bit of each parameter is never read; SQL Server returns the procedure's
                    // status and its output parameters.
                    w.Write((byte)0x79);
                    w.Write(0);
                }
                Done(w, inProc ? (byte)0xFE : (byte)0xFD, 0, 0);
            }
            catch (Exception ex)
            {
                Error(w, ex as SqlError ?? new SqlError((ex as MySqlException)?.Number ?? 50000, ex.Message));
                Done(w, inProc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
            }
        });
    }

    record Parameter(string Name, bool IsDefault, object Value);

    static List<Parameter> ReadRpc(byte[] data, out string name)
    {
        int pos = SkipHeaders(data);
        int nameLength = BitConverter.ToUInt16(data, pos);
        // SQL Server also accepts a numeric procedure ID here, as for sp_executesql; this server
        // refuses it.
        if (nameLength == 0xFFFF) throw new SqlError(2812, "Only procedures called by name are handled.");
        name = Encoding.Unicode.GetString(data, pos + 2, nameLength * 2);
        pos += 2 + nameLength * 2 + 2;
        var parameters = new List<Parameter>();
        while (pos < data.Length && data[pos] != 0x80 && data[pos] != 0xFF)
        {
            string parameterName = Encoding.Unicode.GetString(data, pos + 1, data[pos] * 2);
            pos += 1 + data[pos] * 2;
            bool isDefault = (data[pos++] & 0x02) != 0;
            byte type = data[pos++];
            object value;
            switch (type)
            {
                case 0x26: // INTN
                    int size = data[pos + 1];
                    pos += 2;
                    value = size switch
                    {
                        0 => DBNull.Value,
                        1 => data[pos],
                        2 => BitConverter.ToInt16(data, pos),
                        4 => BitConverter.ToInt32(data, pos),
                        _ => BitConverter.ToInt64(data, pos)
                    };
                    pos += size;
                    break;
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    byte scale = data[pos + 2];
                    int length = data[pos + 3];
                    pos += 4;
                    if (length == 0) value = DBNull.Value;
                    else
                    {
                        var magnitude = new BigInteger(data.AsSpan(pos + 1, length - 1), isUnsigned: true);
                        value = (data[pos] == 1 ? 1 : -1) * (decimal)magnitude / (decimal)BigInteger.Pow(10, scale);
                    }
                    pos += length;
                    break;
                case 0xE7: // NVARCHAR, or NVARCHAR(MAX) sent as PLP chunks
                    bool plp = BitConverter.ToUInt16(data, pos) == 0xFFFF;
                    pos += 2 + Collation.Length;
                    if (!plp)
                    {
                        int bytes = BitConverter.ToUInt16(data, pos);
                        value = bytes == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(data, pos + 2, bytes);
                        pos += 2 + (bytes == 0xFFFF ? 0 : bytes);
                    }
                    else if (BitConverter.ToUInt64(data, pos) == ulong.MaxValue)
                    {
                        value = DBNull.Value;
                        pos += 8;
                    }
                    else
                    {
                        var text = new MemoryStream();
                        for (pos += 8; BitConverter.ToUInt32(data, pos) is var chunk and > 0; pos += 4 + (int)chunk)
                            text.Write(data, pos + 4, (int)chunk);
                        pos += 4;
                        value = Encoding.Unicode.GetString(text.ToArray());
                    }
                    break;
                default:
                    // SQL Server accepts every TDS parameter type; here anything but INTN,
                    // DECIMALN, NUMERICN and NVARCHAR fails the call, bit and datetime included.
                    throw new SqlError(8016, $"The type 0x{type:X2} of parameter {parameterName} is not handled.");
            }
            parameters.Add(new Parameter(parameterName, isDefault, value));
        }
        return parameters;
    }

    // Binds the parameters by name to the procedure's declared ones, as SQL Server compares names.
    MySqlCommand Call(List<Parameter> parameters, string fullName)
    {
        var parts = fullName.Split('.').Select(part => part.Trim('[', ']')).ToArray();
        // Unlike SQL Server's database.schema.procedure, the first of three parts here names the
        // MariaDB schema and the middle one is dropped; with fewer parts the login's database is
        // used.
        string procedure = parts[^1], schema = parts.Length == 3 ? parts[0] : db.Database;
        var declared = new List<string>();
        string routine = null;
        using (var lookup = new MySqlCommand(
            "SELECT r.ROUTINE_SCHEMA, r.ROUTINE_NAME, p.PARAMETER_NAME FROM information_schema.ROUTINES r " +
            "LEFT JOIN information_schema.PARAMETERS p ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.ROUTINE_NAME " +
            "WHERE r.ROUTINE_TYPE = 'PROCEDURE' AND r.ROUTINE_SCHEMA = @schema AND r.ROUTINE_NAME = @procedure ORDER BY p.ORDINAL_POSITION", db))
        {
            lookup.Parameters.AddWithValue("@schema", schema);
            lookup.Parameters.AddWithValue("@procedure", procedure);
            using var reader = lookup.ExecuteReader();
            while (reader.Read())
            {
                routine = $"`{reader.GetString(0)}`.`{reader.GetString(1)}`";
                if (!reader.IsDBNull(2)) declared.Add(reader.GetString(2));
            }
        }
        if (routine == null) throw new SqlError(2812, $"Could not find stored procedure '{fullName}'.");

        var given = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var parameter in parameters)
        {
            string key = parameter.Name.TrimStart('@').TrimEnd(' ');
            if (!declared.Contains(key, StringComparer.OrdinalIgnoreCase))
                throw new SqlError(8145, $"@{key} is not a parameter for procedure {procedure}.");
            if (given.ContainsKey(key)) throw new SqlError(8143, $"Parameter '@{key}' was supplied multiple times.");
            given[key] = parameter.IsDefault ? null : parameter.Value;
        }
        var command = new MySqlCommand($"CALL {routine}({string.Join(", ", declared.Select((_, i) => "@p" + i))})", db);
        for (int i = 0; i < declared.Count; i++)
        {
            // SQL Server takes a procedure's declared default for an omitted or default-flagged
            // parameter; here each declared one needs a value, and the default flag gives null, so
            // both cases end in error 201.
            if (given.GetValueOrDefault(declared[i]) is not { } value)
                throw new SqlError(201, $"Procedure or function '{procedure}' expects parameter '@{declared[i]}', which was not supplied.");
            command.Parameters.AddWithValue("@p" + i, value);
        }
        return command;
    }

    static void WriteResultSet(BinaryWriter w, MySqlDataReader reader, byte doneToken)
    {
        var columns = reader.GetColumnSchema();
        // Each column's TYPE_INFO: INTN 4 or 8, DECIMALN with the column's scale, FLTN 8, DATETIMN, else NVARCHAR.
        var types = new byte[columns.Count][];
        w.Write((byte)0x81);
        w.Write((ushort)columns.Count);
        for (int i = 0; i < columns.Count; i++)
        {
            var type = Type.GetTypeCode(reader.GetFieldType(i));
            types[i] = type switch
            {
                TypeCode.SByte or TypeCode.Byte or TypeCode.Int16 or TypeCode.UInt16 or TypeCode.Int32 => [0x26, 4],
                TypeCode.UInt32 or TypeCode.Int64 or TypeCode.UInt64 => [0x26, 8],
                TypeCode.Decimal => [0x6A, 17, 38, (byte)(columns[i].NumericScale ?? 0)],
                TypeCode.Single or TypeCode.Double => [0x6D, 8],
                TypeCode.DateTime => [0x6F, 8],
                _ => [0xE7, 0x40, 0x1F, .. Collation]
            };
            w.Write(0u);
            w.Write((ushort)0x0001); // nullable
            w.Write(types[i]);
            w.Write(BVarChar(columns[i].ColumnName));
        }
        long rows = 0;
        for (; reader.Read(); rows++)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                object value = reader.GetValue(i);
                if (value is DBNull)
                {
                    if (types[i][0] == 0xE7) w.Write((ushort)0xFFFF);
                    else w.Write((byte)0);
                    continue;
                }
                switch (types[i][0])
                {
                    case 0x26:
                        w.Write(types[i][1]);
                        if (types[i][1] == 4) w.Write(Convert.ToInt32(value));
                        else w.Write(Convert.ToInt64(value));
                        break;
                    case 0x6A:
                        decimal number = (decimal)value;
                        var magnitude = BigInteger.Parse(Math.Abs(number).ToString("F" + types[i][3], CultureInfo.InvariantCulture).Replace(".", ""));
                        var bytes = new byte[16];
                        magnitude.TryWriteBytes(bytes, out _, isUnsigned: true);
                        w.Write((byte)17);
                        w.Write((byte)(number < 0 ? 0 : 1));
                        w.Write(bytes);
                        break;
                    case 0x6D:
                        w.Write((byte)8);
                        w.Write(Convert.ToDouble(value));
                        break;
                    case 0x6F:
                        var date = (DateTime)value;
                        w.Write((byte)8);
                        w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                        w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    default:
                        var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                        break;
                }
            }
        }
        Done(w, doneToken, 0x11, rows);
    }

    static byte[] BVarChar(string text) => [(byte)text.Length, .. Encoding.Unicode.GetBytes(text)];

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static void Done(BinaryWriter w, byte token, ushort status, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0xC1);
        w.Write(rows);
    }

    static void Error(BinaryWriter w, SqlError error)
    {
        var message = Encoding.Unicode.GetBytes(error.Message);
        // The server name is fixed, the procedure name empty and the line number 1, where SQL
        // Server sends its real name, the procedure and the line.
        var server = BVarChar("SqlServer");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + server.Length + 1 + 4));
        w.Write(error.Number);
        w.Write((byte)1);
        w.Write(error.Severity);
        w.Write((ushort)(message.Length / 2));
        w.Write(message);
        w.Write(server);
        w.Write((byte)0);
        w.Write(1);
    }
}
