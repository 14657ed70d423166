// Stand-in for SQL Server, for this library's calls only (not SQL Server): a small TDS 7.4 listener on 127.0.0.1
// that runs the work on PostgreSQL through Npgsql. A SQL batch runs as it is; an RPC by procedure name runs as
// SELECT * FROM name(param => value, ...), its by-reference parameters read from the same-named columns of the first row.
// No TLS, no credential check, no transactions; only the types that DBUtilSQL's callers use.
// Usage: dotnet SqlServer.dll [PostgreSQL connection string, else $PG_CONNECTION] ; port: $TDS_PORT, else 1433.
// The login's database (Initial Catalog), where given, is the PostgreSQL database.
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

class Program
{
    static readonly byte[] abCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static string strPostgres;

    static async Task Main(string[] args)
    {
        strPostgres = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PG_CONNECTION");
        TcpListener objListener = new TcpListener(IPAddress.Loopback, int.Parse(Environment.GetEnvironmentVariable("TDS_PORT") ?? "1433"));
        objListener.Start();
        Console.WriteLine("listening on " + objListener.LocalEndpoint);
        while (true)
        {
            TcpClient oClient = await objListener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(oClient));
        }
    }

    static async Task Serve(TcpClient oClient)
    {
        using (oClient)
        {
            NetworkStream oStream = oClient.GetStream();
            int iPacketSize = 4096;
            string strConn = strPostgres;
            try
            {
                while (true)
                {
                    (byte bType, byte[] abData) = await ReadMessage(oStream);
                    Tds objOut = new Tds();
                    if (bType == 0x12) Prelogin(objOut);
                    else if (bType == 0x10) (iPacketSize, strConn) = Login(abData, objOut);
                    else if (bType == 0x01 || bType == 0x03) await Run(bType, abData, strConn, objOut);
                    else if (bType == 0x06) objOut.Done(0xFD, 0x20, 0); // attention: acknowledge
                    else return;
                    await Send(oStream, objOut.ToArray(), iPacketSize);
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
        }
    }

    // One request: packets up to the one with the end-of-message bit, their payloads joined.
    static async Task<(byte, byte[])> ReadMessage(Stream oStream)
    {
        MemoryStream objData = new MemoryStream();
        byte[] abHeader = new byte[8];
        while (true)
        {
            await oStream.ReadExactlyAsync(abHeader);
            byte[] abPayload = new byte[(abHeader[2] << 8 | abHeader[3]) - 8];
            await oStream.ReadExactlyAsync(abPayload);
            objData.Write(abPayload);
            if ((abHeader[1] & 0x01) != 0) return (abHeader[0], objData.ToArray());
        }
    }

    // A reply as tabular-result packets of at most the negotiated size.
    static async Task Send(Stream oStream, byte[] abData, int iPacketSize)
    {
        int iOffset = 0;
        byte bId = 1;
        do
        {
            int iLength = Math.Min(iPacketSize - 8, abData.Length - iOffset);
            bool bLast = iOffset + iLength == abData.Length;
            byte[] abPacket = new byte[iLength + 8];
            abPacket[0] = 0x04;
            abPacket[1] = (byte)(bLast ? 0x01 : 0x00);
            abPacket[2] = (byte)((iLength + 8) >> 8);
            abPacket[3] = (byte)(iLength + 8);
            abPacket[6] = bId++;
            Array.Copy(abData, iOffset, abPacket, 8, iLength);
            await oStream.WriteAsync(abPacket);
            iOffset += iLength;
        } while (iOffset < abData.Length);
    }

    static void Prelogin(Tds objOut)
    {
        // options VERSION, ENCRYPTION (NOT_SUP: the client stays on plain TCP), INSTOPT, MARS; then their data
        byte[][] abOptions = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] abTokens = { 0x00, 0x01, 0x02, 0x04 };
        int iOffset = abOptions.Length * 5 + 1;
        for (int i = 0; i < abOptions.Length; i++)
        {
            objOut.W.Write(new byte[] { abTokens[i], (byte)(iOffset >> 8), (byte)iOffset, 0, (byte)abOptions[i].Length });
            iOffset += abOptions[i].Length;
        }
        objOut.W.Write((byte)0xFF);
        foreach (byte[] abOption in abOptions) objOut.W.Write(abOption);
    }

    // LOGIN7: credentials are not checked; the packet size and the database are taken as asked.
    static (int, string) Login(byte[] abData, Tds objOut)
    {
        int iPacketSize = BitConverter.ToInt32(abData, 8);
        string strDatabase = Encoding.Unicode.GetString(abData, BitConverter.ToUInt16(abData, 68), BitConverter.ToUInt16(abData, 70) * 2);
        objOut.EnvChange(1, Tds.BVarChar(strDatabase.Length > 0 ? strDatabase : "master"), Tds.BVarChar("master"));
        // The collation sent is always SQL_Latin1_General_CP1_CI_AS, whatever the PostgreSQL
        // database uses, unlike SQL Server, which reports the collation of the database in use.
        objOut.EnvChange(7, new byte[] { 5 }.Concat(abCollation).ToArray(), new byte[] { 0 });
        objOut.EnvChange(4, Tds.BVarChar(iPacketSize.ToString()), Tds.BVarChar("4096"));
        byte[] abAck = new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 }.Concat(Tds.BVarChar("SqlServer stand-in")).Concat(new byte[] { 16, 0, 0x07, 0xD0 }).ToArray();
        objOut.W.Write((byte)0xAD);
        objOut.W.Write((ushort)abAck.Length);
        objOut.W.Write(abAck);
        objOut.Done(0xFD, 0, 0);
        NpgsqlConnectionStringBuilder objConn = new NpgsqlConnectionStringBuilder(strPostgres);
        if (strDatabase.Length > 0) objConn.Database = strDatabase;
        return (iPacketSize, objConn.ConnectionString);
    }

    class Param
    {
        public string Name;
        public bool ByRef;
        public TdsType Type;
        public object Value;
    }

    // A SQL batch (0x01) or an RPC by procedure name (0x03), run on PostgreSQL.
    static async Task Run(byte bType, byte[] abData, string strConn, Tds objOut)
    {
        int i = BitConverter.ToInt32(abData, 0); // past ALL_HEADERS
        try
        {
            await using NpgsqlConnection oConn = new NpgsqlConnection(strConn);
            await oConn.OpenAsync();
            await using NpgsqlCommand oCmd = new NpgsqlCommand("", oConn);
            if (bType == 0x01)
            {
                oCmd.CommandText = Encoding.Unicode.GetString(abData, i, abData.Length - i);
                await using NpgsqlDataReader oReader = await oCmd.ExecuteReaderAsync();
                do
                {
                    if (oReader.FieldCount > 0)
                        await SendRows(oReader, new List<Param>(), objOut, 0xFD);
                } while (await oReader.NextResultAsync());
                objOut.Done(0xFD, 0, 0);
                return;
            }

            ushort iNameLength = BitConverter.ToUInt16(abData, i);
            if (iNameLength == 0xFFFF) throw new NotSupportedException("procedure ids are not supported");
            string strProc = Encoding.Unicode.GetString(abData, i + 2, iNameLength * 2);
            i += 2 + iNameLength * 2 + 2; // name, option flags
            List<Param> lstParams = new List<Param>();
            List<string> lstArgs = new List<string>();
            while (i < abData.Length)
            {
                Param objParam = new Param { Name = Encoding.Unicode.GetString(abData, i + 1, abData[i] * 2) };
                i += 1 + abData[i] * 2;
                objParam.ByRef = (abData[i++] & 0x01) != 0;
                objParam.Type = TdsType.Read(abData, ref i);
                objParam.Value = objParam.Type.ReadValue(abData, ref i);
                lstParams.Add(objParam);
                string strName = objParam.Name.TrimStart('@');
                if (!Regex.IsMatch(strName, @"^\w+$")) throw new ArgumentException("invalid parameter name " + objParam.Name);
                // An output parameter sent with no value is left out of the function call, so the
                // PostgreSQL function's own default applies, unlike SQL Server, which passes NULL
                // to the procedure's parameter.
                if (objParam.ByRef && objParam.Value == null) continue;
                lstArgs.Add(strName + " => @p" + lstArgs.Count);
                oCmd.Parameters.AddWithValue("p" + (lstArgs.Count - 1), objParam.Value ?? DBNull.Value);
            }
            // Only a name holding characters other than word characters and dots gets SQL Server's
            // missing-procedure message; a name that passes but matches no PostgreSQL function
            // fails with PostgreSQL's own message instead.
            if (!Regex.IsMatch(strProc, @"^[\w\.]+$")) throw new ArgumentException("Could not find stored procedure '" + strProc + "'.");
            oCmd.CommandText = "SELECT * FROM " + strProc + "(" + string.Join(", ", lstArgs) + ")";
            await using (NpgsqlDataReader oReader = await oCmd.ExecuteReaderAsync())
                await SendRows(oReader, lstParams, objOut, 0xFF);
            // The return status is always 0, unlike SQL Server, which sends the value the
            // procedure returns.
            objOut.W.Write((byte)0x79); // RETURNSTATUS 0
            objOut.W.Write(0);
            for (int iOrdinal = 0; iOrdinal < lstParams.Count; iOrdinal++)
            {
                Param objParam = lstParams[iOrdinal];
                if (!objParam.ByRef) continue;
                objOut.W.Write((byte)0xAC); // RETURNVALUE, in the type the caller declared
                objOut.W.Write((ushort)iOrdinal);
                objOut.W.Write(Tds.BVarChar(objParam.Name));
                objOut.W.Write((byte)0x01);
                objOut.W.Write(0);
                objOut.W.Write((ushort)0);
                objParam.Type.Write(objOut.W);
                objParam.Type.WriteValue(objOut.W, objParam.Value);
            }
            objOut.Done(0xFE, 0, 0);
        }
        catch (Exception e) when (e is NpgsqlException || e is NotSupportedException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
        {
            objOut.Clear(); // what was written of this reply, a token cut off by the failure among it, is not sent
            objOut.Error(e is PostgresException objPg ? objPg.MessageText : e.Message);
            objOut.Done(bType == 0x01 ? (byte)0xFD : (byte)0xFE, 0x02, 0);
        }
    }

    // The reader's rows as one result set; the columns named as by-reference parameters give those their values.
    static async Task SendRows(NpgsqlDataReader oReader, List<Param> lstParams, Tds objOut, byte bDone)
    {
        List<object[]> lstRows = new List<object[]>();
        while (await oReader.ReadAsync())
        {
            object[] aoRow = new object[oReader.FieldCount];
            oReader.GetValues(aoRow);
            lstRows.Add(aoRow.Select(o => o == DBNull.Value ? null : o).ToArray());
        }
        List<int> lstColumns = new List<int>();
        for (int iCol = 0; iCol < oReader.FieldCount; iCol++)
        {
            Param objParam = lstParams.FirstOrDefault(p => p.ByRef && string.Equals(p.Name.TrimStart('@'), oReader.GetName(iCol), StringComparison.OrdinalIgnoreCase));
            if (objParam == null) lstColumns.Add(iCol);
            else if (lstRows.Count > 0) objParam.Value = lstRows[0][iCol];
        }
        if (lstColumns.Count == 0) return;

        TdsType[] aoTypes = lstColumns.Select(iCol => TdsType.For(oReader.GetFieldType(iCol), lstRows.Select(r => r[iCol]))).ToArray();
        objOut.W.Write((byte)0x81); // COLMETADATA
        objOut.W.Write((ushort)lstColumns.Count);
        for (int k = 0; k < lstColumns.Count; k++)
        {
            objOut.W.Write(0);
            objOut.W.Write((ushort)0x0001); // nullable
            aoTypes[k].Write(objOut.W);
            objOut.W.Write(Tds.BVarChar(oReader.GetName(lstColumns[k])));
        }
        foreach (object[] aoRow in lstRows)
        {
            objOut.W.Write((byte)0xD1); // ROW
            for (int k = 0; k < lstColumns.Count; k++) aoTypes[k].WriteValue(objOut.W, aoRow[lstColumns[k]]);
        }
        objOut.Done(bDone, 0x11, lstRows.Count); // DONE_MORE | DONE_COUNT
    }

    // A reply being written: tokens in TDS's little-endian layout.
    class Tds
    {
        readonly MemoryStream objBuffer = new MemoryStream();
        public readonly BinaryWriter W;

        public Tds() { W = new BinaryWriter(objBuffer, Encoding.Unicode); }

        public byte[] ToArray() { return objBuffer.ToArray(); }

        public void Clear() { objBuffer.SetLength(0); }

        public static byte[] BVarChar(string strValue)
        {
            return new[] { (byte)strValue.Length }.Concat(Encoding.Unicode.GetBytes(strValue)).ToArray();
        }

        public void Done(byte bToken, ushort iStatus, long iCount)
        {
            W.Write(bToken);
            W.Write(iStatus);
            W.Write((ushort)0);
            W.Write(iCount);
        }

        public void EnvChange(byte bType, byte[] abNew, byte[] abOld)
        {
            W.Write((byte)0xE3);
            W.Write((ushort)(1 + abNew.Length + abOld.Length));
            W.Write(bType);
            W.Write(abNew);
            W.Write(abOld);
        }

        public void Error(string strMessage)
        {
            byte[] abMessage = Encoding.Unicode.GetBytes(strMessage);
            W.Write((byte)0xAA);
            W.Write((ushort)(4 + 1 + 1 + 2 + abMessage.Length + 1 + 1 + 4));
            // Every failure goes out with this same number, state and line, unlike SQL Server,
            // which reports each error's own; severity 16 still makes SqlClient raise a
            // SqlException.
            W.Write(50000); // number
            W.Write((byte)1); // state
            W.Write((byte)16); // class: the client throws SqlException
            W.Write((ushort)strMessage.Length);
            W.Write(abMessage);
            W.Write((byte)0); // server name
            W.Write((byte)0); // procedure name
            W.Write(1); // line
        }
    }

    // A TYPE_INFO: INTN, BITN, FLTN, DECIMALN/NUMERICN, DATETIMN and the character types; strings of length 0xFFFF are (max).
    class TdsType
    {
        public byte Type;
        public int Length;
        public byte Precision, Scale;
        public byte[] Collation = abCollation;

        bool IsString => Type == 0xE7 || Type == 0xA7 || Type == 0xEF || Type == 0xAF;
        Encoding Chars => Type == 0xE7 || Type == 0xEF ? Encoding.Unicode : Encoding.Latin1;

        // The type that a PostgreSQL column is sent as.
        public static TdsType For(Type objType, IEnumerable<object> aoValues)
        {
            if (objType == typeof(short) || objType == typeof(int)) return new TdsType { Type = 0x26, Length = 4 };
            if (objType == typeof(long)) return new TdsType { Type = 0x26, Length = 8 };
            if (objType == typeof(bool)) return new TdsType { Type = 0x68, Length = 1 };
            if (objType == typeof(float) || objType == typeof(double)) return new TdsType { Type = 0x6D, Length = 8 };
            if (objType == typeof(DateTime)) return new TdsType { Type = 0x6F, Length = 8 };
            // Decimals always go out with precision 38 and the largest scale found among the rows'
            // values, unlike SQL Server, which sends the column's declared precision and scale.
            // For example, values 1.5 and 2.25 give scale 2.
            if (objType == typeof(decimal))
                return new TdsType { Type = 0x6A, Length = 17, Precision = 38, Scale = (byte)aoValues.OfType<decimal>().Select(d => (int)d.Scale).DefaultIfEmpty(0).Max() };
            // Any other PostgreSQL type is sent as nvarchar(max) holding its invariant-culture
            // text, unlike SQL Server, which describes each column by its declared type.
            return new TdsType { Type = 0xE7, Length = 0xFFFF };
        }

        public static TdsType Read(byte[] a, ref int i)
        {
            TdsType objType = new TdsType { Type = a[i++] };
            if (objType.IsString)
            {
                objType.Length = BitConverter.ToUInt16(a, i);
                objType.Collation = a[(i + 2)..(i + 7)];
                i += 7;
                return objType;
            }
            if (objType.Type != 0x26 && objType.Type != 0x68 && objType.Type != 0x6D && objType.Type != 0x6F && objType.Type != 0x6A && objType.Type != 0x6C)
                throw new NotSupportedException("type 0x" + objType.Type.ToString("X2") + " is not supported");
            objType.Length = a[i++];
            if (objType.Type == 0x6A || objType.Type == 0x6C)
            {
                objType.Precision = a[i++];
                objType.Scale = a[i++];
            }
            return objType;
        }

        public void Write(BinaryWriter w)
        {
            w.Write(Type);
            if (IsString)
            {
                w.Write((ushort)Length);
                w.Write(Collation);
                return;
            }
            w.Write((byte)Length);
            if (Type == 0x6A || Type == 0x6C)
            {
                w.Write(Precision);
                w.Write(Scale);
            }
        }

        public object ReadValue(byte[] a, ref int i)
        {
            if (IsString)
            {
                byte[] abValue;
                if (Length == 0xFFFF) // PLP: total length, then chunks up to a zero one
                {
                    if (BitConverter.ToUInt64(a, i) == ulong.MaxValue) { i += 8; return null; }
                    MemoryStream objChunks = new MemoryStream();
                    for (i += 8; BitConverter.ToInt32(a, i) > 0; i += 4 + BitConverter.ToInt32(a, i))
                        objChunks.Write(a, i + 4, BitConverter.ToInt32(a, i));
                    i += 4;
                    abValue = objChunks.ToArray();
                }
                else
                {
                    int iBytes = BitConverter.ToUInt16(a, i);
                    i += 2;
                    if (iBytes == 0xFFFF) return null;
                    abValue = a[i..(i + iBytes)];
                    i += iBytes;
                }
                return Chars.GetString(abValue);
            }
            int n = a[i++];
            int p = i;
            i += n;
            if (n == 0) return null;
            switch (Type)
            {
                case 0x26: return n == 1 ? a[p] : n == 2 ? BitConverter.ToInt16(a, p) : n == 4 ? BitConverter.ToInt32(a, p) : (object)BitConverter.ToInt64(a, p);
                case 0x68: return a[p] != 0;
                case 0x6D: return n == 4 ? BitConverter.ToSingle(a, p) : (object)BitConverter.ToDouble(a, p);
                case 0x6F:
                    return n == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(a, p)).AddMinutes(BitConverter.ToUInt16(a, p + 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(a, p)).AddTicks(BitConverter.ToUInt32(a, p + 4) * 100000L / 3);
                default: // decimal: sign, then the value unscaled, little-endian
                    BigInteger iValue = new BigInteger(a[(p + 1)..(p + n)], isUnsigned: true);
                    decimal dValue = (decimal)iValue / (decimal)BigInteger.Pow(10, Scale);
                    return a[p] == 0 ? -dValue : dValue;
            }
        }

        public void WriteValue(BinaryWriter w, object objValue)
        {
            if (IsString)
            {
                byte[] abValue = objValue == null ? null : Chars.GetBytes(Convert.ToString(objValue, System.Globalization.CultureInfo.InvariantCulture));
                if (Length != 0xFFFF)
                {
                    w.Write(abValue == null ? (ushort)0xFFFF : (ushort)abValue.Length);
                    if (abValue != null) w.Write(abValue);
                }
                else if (abValue == null) w.Write(ulong.MaxValue);
                else
                {
                    w.Write((ulong)abValue.Length);
                    if (abValue.Length > 0)
                    {
                        w.Write(abValue.Length);
                        w.Write(abValue);
                    }
                    w.Write(0);
                }
                return;
            }
            if (objValue == null) { w.Write((byte)0); return; }
            w.Write((byte)Length);
            switch (Type)
            {
                case 0x26:
                    long iValue = Convert.ToInt64(objValue);
                    if (Length == 1) w.Write(checked((byte)iValue));
                    else if (Length == 2) w.Write(checked((short)iValue));
                    else if (Length == 4) w.Write(checked((int)iValue));
                    else w.Write(iValue);
                    break;
                case 0x68: w.Write(Convert.ToBoolean(objValue)); break;
                case 0x6D:
                    if (Length == 4) w.Write(Convert.ToSingle(objValue));
                    else w.Write(Convert.ToDouble(objValue));
                    break;
                case 0x6F:
                    DateTime dtValue = Convert.ToDateTime(objValue);
                    TimeSpan objSince = dtValue - new DateTime(1900, 1, 1);
                    if (Length == 4)
                    {
                        w.Write((ushort)objSince.Days);
                        w.Write((ushort)Math.Round(dtValue.TimeOfDay.TotalMinutes));
                    }
                    else
                    {
                        w.Write((int)Math.Floor(objSince.TotalDays));
                        w.Write((uint)Math.Round(dtValue.TimeOfDay.Ticks * 3 / 100000.0));
                    }
                    break;
                default:
                    decimal dValue = Math.Round(Convert.ToDecimal(objValue), Scale);
                    BigInteger iUnscaled = new BigInteger(Math.Abs(dValue) * (decimal)BigInteger.Pow(10, Scale));
                    byte[] abValue = new byte[Length - 1];
                    iUnscaled.ToByteArray(isUnsigned: true).CopyTo(abValue, 0);
                    w.Write((byte)(dValue < 0 ? 0 : 1));
                    w.Write(abValue);
                    break;
            }
        }
    }
}
