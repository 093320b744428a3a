// Stand-in for SQL Server: one client connection of the TDS 7.4 listener, just enough for Mono's
// SqlClient (managed SNI). It answers PRELOGIN without encryption and LOGIN7 by opening one MariaDB
// connection (MySqlConnector) with the user, password and database given there; it runs SQL
// batches and RPC (stored procedure) calls on MariaDB, maps transaction manager requests to
// START TRANSACTION, COMMIT and ROLLBACK, and sends rows, output parameters and MariaDB's errors
// back as TDS tokens. It holds no procedure logic: every call is handed on to MariaDB.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace BeldeLor.Stubs.SqlServer
{
	internal sealed class TdsSession
	{
		// A column's or parameter's type as TDS describes it (TYPE_INFO).
		private sealed class TdsType
		{
			public byte Type;
			public int MaxLength;
			public byte Precision;
			public byte Scale;

			public TdsType(byte type, int maxLength)
			{
				Type = type;
				MaxLength = maxLength;
			}
		}

		// An output parameter of an RPC call, sent back as a RETURNVALUE token.
		private sealed class Output
		{
			public int Ordinal;
			public string Name;
			public TdsType Type;
			public MySqlParameter Parameter;
		}

		// SQL_Latin1_General_CP1_CI_AS (code page 1252), the collation of every character type.
		private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		private static readonly Encoding Ansi = Encoding.GetEncoding(1252);
		private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
		private static readonly byte[] Empty = new byte[0];

		private readonly TcpClient _client;
		private readonly NetworkStream _stream;
		private readonly MemoryStream _out = new MemoryStream();
		private readonly BinaryWriter _w;
		private MySqlConnection _db;
		private int _packetSize = 4096;
		private long _transactionId;
		private long _lastTransactionId;

		public TdsSession(TcpClient client)
		{
			_client = client;
			_client.NoDelay = true;
			_stream = client.GetStream();
			_w = new BinaryWriter(_out);
		}

		public void Run()
		{
			try
			{
				byte type, status;
				byte[] message;
				while ((message = ReadMessage(out type, out status)) != null)
				{
					if ((status & 0x08) != 0)
						ResetConnection((status & 0x10) != 0);
					switch (type)
					{
						case 0x12: PreLogin(); break;
						case 0x10: if (!Login(message)) return; break;
						case 0x01: SqlBatch(message); break;
						case 0x03: Rpc(message); break;
						case 0x0E: TransactionManager(message); break;
						case 0x06: Done(0xFD, 0x20, 0, 0); break;
						default:
							Error(50000, 16, "TDS packet type " + type + " is not supported");
							Done(0xFD, 0x02, 0, 0);
							break;
					}
					Send();
				}
			}
			catch (Exception ex)
			{
				if (!(ex is IOException))
					Console.WriteLine(ex);
			}
			finally
			{
				if (_db != null)
					_db.Dispose();
				_client.Close();
			}
		}

		#region Requests

		private void PreLogin()
		{
			// VERSION 12.0, ENCRYPTION 2 (not supported), INSTOPT, THREADID (empty), MARS off.
			byte[][] options = { new byte[] { 12, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Empty, new byte[] { 0 } };
			// Unlike SQL Server, which can negotiate TLS in this reply, this stub never offers it,
			// so a client whose connection string demands encryption cannot connect.
			int offset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				_w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
				offset += options[i].Length;
			}
			_w.Write((byte)0xFF);
			foreach (byte[] option in options)
				_w.Write(option);
		}

		private bool Login(byte[] m)
		{
			// SQL Server checks the login against its own logins. This stub only passes user,
			// password and database to a MariaDB on localhost. It ignores the other LOGIN7 fields,
			// such as the server name, and accepts any packet size the client asks for.
			int packetSize = BitConverter.ToInt32(m, 8);
			string user = LoginField(m, 40, false);
			string database = LoginField(m, 68, false);
			try
			{
				MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
				builder.Server = "localhost";
				builder.UserID = user;
				builder.Password = LoginField(m, 44, true);
				builder.Database = database;
				builder.GuidFormat = MySqlGuidFormat.Char36;
				builder.AllowUserVariables = true;
				builder.Pooling = false;
				_db = new MySqlConnection(builder.ConnectionString);
				_db.Open();
			}
			catch (Exception ex)
			{
				Error(18456, 14, "Login failed for user '" + user + "'. " + ex.Message);
				Done(0xFD, 0x02, 0, 0);
				Send();
				return false;
			}
			EnvChange(1, database, "master");
			EnvChange(7, Collation, Empty);
			Token(0xAD, b =>
			{
				b.Write((byte)1);
				b.Write(new byte[] { 0x74, 0, 0, 4 });
				WriteBVarChar(b, "SqlServerStandIn");
				b.Write(new byte[] { 12, 0, 0, 0 });
			});
			EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
			Done(0xFD, 0, 0, 0);
			Send();
			_packetSize = packetSize;
			return true;
		}

		// Reads a LOGIN7 string by its offset/length pair; the password is unscrambled.
		private static string LoginField(byte[] m, int at, bool password)
		{
			int offset = BitConverter.ToUInt16(m, at);
			byte[] data = new byte[BitConverter.ToUInt16(m, at + 2) * 2];
			Array.Copy(m, offset, data, 0, data.Length);
			if (password)
			{
				for (int i = 0; i < data.Length; i++)
				{
					int b = data[i] ^ 0xA5;
					data[i] = (byte)((b >> 4) | (b << 4));
				}
			}
			return Encoding.Unicode.GetString(data);
		}

		private void SqlBatch(byte[] m)
		{
			int start = BitConverter.ToInt32(m, 0);
			long affected;
			bool ok = Execute(new MySqlCommand(Encoding.Unicode.GetString(m, start, m.Length - start), _db), 0xFD, out affected);
			Done(0xFD, (ok ? 0 : 0x02) | (affected >= 0 ? 0x10 : 0), 0, affected);
		}

		private void Rpc(byte[] m)
		{
			// Unlike SQL Server, this stub refuses calls by procedure ID. SqlClient sends
			// parameterized text commands that way, so only stored-procedure commands work;
			// MariaDB runs each procedure under the name given in the request.
			int p = BitConverter.ToInt32(m, 0);
			int nameLength = BitConverter.ToUInt16(m, p);
			if (nameLength == 0xFFFF)
			{
				Error(50000, 16, "RPC by procedure ID (sp_executesql and the like) is not supported");
				Done(0xFE, 0x02, 0, 0);
				return;
			}
			MySqlCommand command = new MySqlCommand(Encoding.Unicode.GetString(m, p + 2, nameLength * 2), _db);
			command.CommandType = CommandType.StoredProcedure;
			// The option flags after the name are skipped, so options such as recompile or
			// no-metadata, which SQL Server honors, have no effect here.
			p += 2 + nameLength * 2 + 2;
			List<Output> outputs = new List<Output>();
			try
			{
				for (int ordinal = 0; p < m.Length; ordinal++)
				{
					string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
					p += 1 + m[p] * 2;
					bool byReference = (m[p++] & 0x01) != 0;
					TdsType type = ReadTypeInfo(m, ref p);
					object value = ReadValue(m, ref p, type);
					MySqlParameter parameter = new MySqlParameter(name.TrimStart('@'), value ?? DBNull.Value);
					if (byReference)
					{
						// As on SQL Server, an output parameter takes its value in (SqlClient sends NULL for
						// an Output one), so that MySqlConnector resets the user variable it reads it from.
						parameter.Direction = ParameterDirection.InputOutput;
						outputs.Add(new Output { Ordinal = ordinal, Name = name, Type = type, Parameter = parameter });
					}
					command.Parameters.Add(parameter);
				}
			}
			catch (Exception ex)
			{
				Error(ex);
				Done(0xFE, 0x02, 0, 0);
				return;
			}
			long affected;
			bool ok = Execute(command, 0xFF, out affected);
			if (ok)
			{
				// The return status is always 0 here, where SQL Server sends the value the
				// procedure returns.
				_w.Write((byte)0x79);
				_w.Write(0);
				try
				{
					foreach (Output output in outputs)
					{
						object value = ToTdsValue(output.Type, output.Parameter.Value);
						_w.Write((byte)0xAC);
						_w.Write((ushort)output.Ordinal);
						WriteBVarChar(_w, output.Name);
						_w.Write((byte)0x01);
						_w.Write(0);
						_w.Write((ushort)0);
						WriteTypeInfo(output.Type);
						WriteValue(output.Type, value);
					}
				}
				catch (Exception ex)
				{
					Error(ex);
					ok = false;
				}
			}
			Done(0xFE, (ok ? 0 : 0x02) | (affected >= 0 ? 0x10 : 0), 0, affected);
		}

		// Runs a command and writes each result set it returns, each followed by a DONE token of the
		// given kind; an error is written as an ERROR token.
		private bool Execute(MySqlCommand command, byte doneToken, out long affected)
		{
			affected = -1;
			try
			{
				using (command)
				using (MySqlDataReader reader = command.ExecuteReader())
				{
					do
					{
						if (reader.FieldCount > 0)
							Done(doneToken, 0x11, 0xC1, WriteResultSet(reader));
					}
					while (reader.NextResult());
					affected = reader.RecordsAffected;
				}
				return true;
			}
			catch (Exception ex)
			{
				Error(ex);
				return false;
			}
		}

		private void TransactionManager(byte[] m)
		{
			int request = BitConverter.ToUInt16(m, BitConverter.ToInt32(m, 0));
			// Only begin, commit and rollback are handled, and the isolation level and the
			// new-transaction flag that come with them are ignored. Other requests, such as save
			// points, which SQL Server supports, end in an error reply.
			try
			{
				switch (request)
				{
					case 5:
						RunStatement("START TRANSACTION");
						_transactionId = ++_lastTransactionId;
						EnvChange(8, BitConverter.GetBytes(_transactionId), Empty);
						break;
					case 7:
						RunStatement("COMMIT");
						EnvChange(9, Empty, BitConverter.GetBytes(_transactionId));
						_transactionId = 0;
						break;
					case 8:
						RunStatement("ROLLBACK");
						EnvChange(10, Empty, BitConverter.GetBytes(_transactionId));
						_transactionId = 0;
						break;
					default:
						throw new NotSupportedException("Transaction manager request " + request + " is not supported");
				}
				Done(0xFD, 0, 0, 0);
			}
			catch (Exception ex)
			{
				Error(ex);
				Done(0xFD, 0x02, 0, 0);
			}
		}

		// A pooled connection taken again: what its last user left open is rolled back.
		private void ResetConnection(bool keepTransaction)
		{
			// SQL Server's reset also clears session state such as temporary tables and SET
			// options. Here only an open transaction is rolled back, and anything else the MariaDB
			// session holds carries over to the next user of the connection.
			if (_transactionId != 0 && !keepTransaction)
			{
				RunStatement("ROLLBACK");
				_transactionId = 0;
			}
			EnvChange(18, Empty, Empty);
		}

		private void RunStatement(string sql)
		{
			using (MySqlCommand command = new MySqlCommand(sql, _db))
				command.ExecuteNonQuery();
		}

		#endregion

		#region Reading

		// Reads one message (one or more packets up to the one marked end of message).
		private byte[] ReadMessage(out byte type, out byte status)
		{
			MemoryStream message = new MemoryStream();
			type = status = 0;
			for (bool first = true; ; first = false)
			{
				byte[] header = ReadExact(8);
				if (header == null)
					return null;
				if (first)
				{
					type = header[0];
					status = header[1];
				}
				byte[] data = ReadExact(((header[2] << 8) | header[3]) - 8);
				if (data == null)
					return null;
				message.Write(data, 0, data.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		private byte[] ReadExact(int count)
		{
			byte[] data = new byte[count];
			for (int read = 0, n; read < count; read += n)
			{
				n = _stream.Read(data, read, count - read);
				if (n <= 0)
					return null;
			}
			return data;
		}

		private static TdsType ReadTypeInfo(byte[] m, ref int p)
		{
			TdsType type = new TdsType(m[p++], 0);
			// Parameter types outside these cases, such as float, money or datetime2, which SQL
			// Server accepts, throw NotSupportedException, and Rpc answers the call with an error.
			switch (type.Type)
			{
				case 0x24: case 0x26: case 0x68: case 0x6F:
					type.MaxLength = m[p++];
					break;
				case 0x6A: case 0x6C:
					type.MaxLength = m[p++];
					type.Precision = m[p++];
					type.Scale = m[p++];
					break;
				case 0xA5: case 0xAD:
					type.MaxLength = BitConverter.ToUInt16(m, p);
					p += 2;
					break;
				case 0xA7: case 0xAF: case 0xE7: case 0xEF:
					type.MaxLength = BitConverter.ToUInt16(m, p);
					p += 2 + 5;
					break;
				case 0x22:
					type.MaxLength = BitConverter.ToInt32(m, p);
					p += 4;
					break;
				case 0x23: case 0x63:
					type.MaxLength = BitConverter.ToInt32(m, p);
					p += 4 + 5;
					break;
				default:
					throw new NotSupportedException("TDS type 0x" + type.Type.ToString("X2") + " is not supported");
			}
			return type;
		}

		private static object ReadValue(byte[] m, ref int p, TdsType type)
		{
			byte[] data;
			switch (type.Type)
			{
				case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
					if (type.MaxLength == 0xFFFF)
						data = ReadPlp(m, ref p);
					else
					{
						int length = BitConverter.ToUInt16(m, p);
						p += 2;
						data = length == 0xFFFF ? null : Slice(m, ref p, length);
					}
					break;
				case 0x22: case 0x23: case 0x63:
				{
					int length = BitConverter.ToInt32(m, p);
					p += 4;
					data = length == -1 ? null : Slice(m, ref p, length);
					break;
				}
				default:
				{
					int length = m[p++];
					data = length == 0 ? null : Slice(m, ref p, length);
					break;
				}
			}
			if (data == null)
				return null;
			switch (type.Type)
			{
				case 0x24: return new Guid(data);
				case 0x26:
					switch (data.Length)
					{
						case 1: return data[0];
						case 2: return BitConverter.ToInt16(data, 0);
						case 4: return BitConverter.ToInt32(data, 0);
						default: return BitConverter.ToInt64(data, 0);
					}
				case 0x68: return data[0] != 0;
				case 0x6F:
					return BaseDate.AddDays(BitConverter.ToInt32(data, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, 4) * 10 / 3.0));
				case 0x6A: case 0x6C:
				{
					byte[] magnitude = new byte[16];
					Array.Copy(data, 1, magnitude, 0, data.Length - 1);
					return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4),
						BitConverter.ToInt32(magnitude, 8), data[0] == 0, type.Scale);
				}
				case 0xA7: case 0xAF: case 0x23: return Ansi.GetString(data);
				case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(data);
				default: return data;
			}
		}

		private static byte[] ReadPlp(byte[] m, ref int p)
		{
			if (BitConverter.ToUInt64(m, p) == ulong.MaxValue)
			{
				p += 8;
				return null;
			}
			p += 8;
			MemoryStream data = new MemoryStream();
			for (int length; (length = BitConverter.ToInt32(m, p)) != 0; p += length)
			{
				p += 4;
				data.Write(m, p, length);
			}
			p += 4;
			return data.ToArray();
		}

		private static byte[] Slice(byte[] m, ref int p, int length)
		{
			byte[] data = new byte[length];
			Array.Copy(m, p, data, 0, length);
			p += length;
			return data;
		}

		#endregion

		#region Writing

		// Writes COLMETADATA and a ROW token for each row; returns the number of rows.
		private long WriteResultSet(MySqlDataReader reader)
		{
			TdsType[] types = new TdsType[reader.FieldCount];
			DataTable schema = null;
			_w.Write((byte)0x81);
			_w.Write((ushort)types.Length);
			for (int i = 0; i < types.Length; i++)
			{
				Type type = reader.GetFieldType(i);
				if (type == typeof(Guid)) types[i] = new TdsType(0x24, 16);
				else if (type == typeof(DateTime)) types[i] = new TdsType(0x6F, 8);
				else if (type == typeof(bool)) types[i] = new TdsType(0x68, 1);
				else if (type == typeof(byte)) types[i] = new TdsType(0x26, 1);
				else if (type == typeof(sbyte) || type == typeof(short)) types[i] = new TdsType(0x26, 2);
				else if (type == typeof(ushort) || type == typeof(int)) types[i] = new TdsType(0x26, 4);
				else if (type == typeof(uint) || type == typeof(long) || type == typeof(ulong)) types[i] = new TdsType(0x26, 8);
				else if (type == typeof(byte[])) types[i] = new TdsType(0xA5, 0xFFFF);
				else if (type == typeof(decimal))
				{
					if (schema == null)
						schema = reader.GetSchemaTable();
					object scale = schema.Rows[i]["NumericScale"];
					types[i] = new TdsType(0x6A, 17) { Precision = 38, Scale = scale is DBNull ? (byte)0 : Convert.ToByte(scale) };
				}
				else types[i] = new TdsType(0xE7, 0xFFFF);
				// Every column is sent as nullable, with a type chosen from its .NET type alone:
				// strings and unknown types as nvarchar(max), DateTime as datetime with its
				// 1/300-second steps, and decimals with precision 38. SQL Server instead reports
				// each column's declared type, length and nullability.
				_w.Write(0);
				_w.Write((ushort)0x0001);
				WriteTypeInfo(types[i]);
				WriteBVarChar(_w, reader.GetName(i));
			}
			long rows = 0;
			for (; reader.Read(); rows++)
			{
				_w.Write((byte)0xD1);
				for (int i = 0; i < types.Length; i++)
					WriteValue(types[i], ToTdsValue(types[i], reader.GetValue(i)));
			}
			return rows;
		}

		// Converts a value from MariaDB to what the TDS type carries (output parameters come back
		// from MySqlConnector's user variables, e.g. a GUID as a string).
		private static object ToTdsValue(TdsType type, object value)
		{
			if (value == null || value is DBNull)
				return null;
			CultureInfo invariant = CultureInfo.InvariantCulture;
			switch (type.Type)
			{
				case 0x24:
					if (value is byte[] && ((byte[])value).Length == 16)
						return new Guid((byte[])value);
					return value is Guid ? value : new Guid(Text(value));
				case 0x26: return value is ulong ? unchecked((long)(ulong)value) : Convert.ToInt64(value is byte[] ? Text(value) : value, invariant);
				case 0x68:
					if (value is string || value is byte[])
						return Text(value) == "1" || Text(value).Equals("true", StringComparison.OrdinalIgnoreCase);
					return Convert.ToInt64(value, invariant) != 0;
				case 0x6F: return value is DateTime ? value : DateTime.Parse(Text(value), invariant);
				case 0x6A: case 0x6C: return Convert.ToDecimal(value is byte[] ? Text(value) : value, invariant);
				case 0xA5: case 0xAD: return value is byte[] ? value : Encoding.UTF8.GetBytes(Text(value));
				default: return Text(value);
			}
		}

		private static string Text(object value)
		{
			return value is byte[] ? Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private void WriteTypeInfo(TdsType type)
		{
			_w.Write(type.Type);
			switch (type.Type)
			{
				case 0x6A: case 0x6C:
					_w.Write((byte)type.MaxLength);
					_w.Write(type.Precision);
					_w.Write(type.Scale);
					break;
				case 0xA5: case 0xAD:
					_w.Write((ushort)type.MaxLength);
					break;
				case 0xA7: case 0xAF: case 0xE7: case 0xEF:
					_w.Write((ushort)type.MaxLength);
					_w.Write(Collation);
					break;
				default:
					_w.Write((byte)type.MaxLength);
					break;
			}
		}

		private void WriteValue(TdsType type, object value)
		{
			switch (type.Type)
			{
				case 0xA5: case 0xAD: WriteBytes(type, (byte[])value); return;
				case 0xA7: case 0xAF: WriteBytes(type, value == null ? null : Ansi.GetBytes((string)value)); return;
				case 0xE7: case 0xEF: WriteBytes(type, value == null ? null : Encoding.Unicode.GetBytes((string)value)); return;
			}
			if (value == null)
			{
				_w.Write((byte)0);
				return;
			}
			_w.Write((byte)type.MaxLength);
			switch (type.Type)
			{
				case 0x24: _w.Write(((Guid)value).ToByteArray()); break;
				case 0x26:
				{
					long number = (long)value;
					switch (type.MaxLength)
					{
						case 1: _w.Write((byte)number); break;
						case 2: _w.Write((short)number); break;
						case 4: _w.Write((int)number); break;
						default: _w.Write(number); break;
					}
					break;
				}
				case 0x68: _w.Write((byte)((bool)value ? 1 : 0)); break;
				case 0x6F:
				{
					DateTime date = (DateTime)value;
					int days = (date.Date - BaseDate).Days;
					long ticks = (long)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
					if (ticks >= 300L * 86400)
					{
						days++;
						ticks = 0;
					}
					_w.Write(days);
					_w.Write((uint)ticks);
					break;
				}
				case 0x6A: case 0x6C:
				{
					decimal number = decimal.Round((decimal)value, type.Scale);
					for (int i = 0; i < type.Scale; i++)
						number *= 10;
					int[] bits = decimal.GetBits(decimal.Truncate(number));
					_w.Write((byte)(number < 0 ? 0 : 1));
					_w.Write(bits[0]);
					_w.Write(bits[1]);
					_w.Write(bits[2]);
					_w.Write(0);
					break;
				}
			}
		}

		// A character or binary value: PLP chunks for the MAX types, else a USHORT length.
		private void WriteBytes(TdsType type, byte[] data)
		{
			if (type.MaxLength != 0xFFFF)
			{
				_w.Write((ushort)(data == null ? 0xFFFF : data.Length));
			}
			else if (data == null)
			{
				_w.Write(ulong.MaxValue);
				return;
			}
			else
			{
				_w.Write((ulong)data.Length);
				if (data.Length > 0)
					_w.Write(data.Length);
				_w.Write(data);
				_w.Write(0);
				return;
			}
			if (data != null)
				_w.Write(data);
		}

		private void Done(byte token, int status, int command, long count)
		{
			_w.Write(token);
			_w.Write((ushort)status);
			_w.Write((ushort)command);
			_w.Write(count < 0 ? 0 : count);
		}

		private void Error(Exception ex)
		{
			Console.WriteLine("Error sent to the client: " + ex.Message);
			Error(ex is MySqlException ? ((MySqlException)ex).Number : 50000, 16, ex.Message);
		}

		private void Error(int number, byte errorClass, string message)
		{
			Token(0xAA, b =>
			{
				b.Write(number);
				b.Write((byte)1);
				b.Write(errorClass);
				b.Write((ushort)message.Length);
				b.Write(Encoding.Unicode.GetBytes(message));
				WriteBVarChar(b, "SqlServerStandIn");
				WriteBVarChar(b, "");
				b.Write(0);
			});
		}

		private void EnvChange(byte type, string newValue, string oldValue)
		{
			Token(0xE3, b =>
			{
				b.Write(type);
				WriteBVarChar(b, newValue);
				WriteBVarChar(b, oldValue);
			});
		}

		private void EnvChange(byte type, byte[] newValue, byte[] oldValue)
		{
			Token(0xE3, b =>
			{
				b.Write(type);
				b.Write((byte)newValue.Length);
				b.Write(newValue);
				b.Write((byte)oldValue.Length);
				b.Write(oldValue);
			});
		}

		// A token with a USHORT length before its body.
		private void Token(byte token, Action<BinaryWriter> body)
		{
			MemoryStream data = new MemoryStream();
			body(new BinaryWriter(data));
			_w.Write(token);
			_w.Write((ushort)data.Length);
			_w.Write(data.ToArray());
		}

		private static void WriteBVarChar(BinaryWriter b, string text)
		{
			b.Write((byte)text.Length);
			b.Write(Encoding.Unicode.GetBytes(text));
		}

		// Sends what was written as one response, in packets of the negotiated size.
		private void Send()
		{
			byte[] data = _out.ToArray();
			_out.SetLength(0);
			if (data.Length == 0)
				return;
			byte id = 1;
			for (int offset = 0; offset < data.Length; offset += _packetSize - 8)
			{
				int length = Math.Min(_packetSize - 8, data.Length - offset);
				byte[] packet = new byte[length + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(offset + length >= data.Length ? 0x01 : 0x00);
				packet[2] = (byte)((length + 8) >> 8);
				packet[3] = (byte)(length + 8);
				packet[6] = id++;
				Array.Copy(data, offset, packet, 8, length);
				_stream.Write(packet, 0, packet.Length);
			}
		}

		#endregion
	}
}
