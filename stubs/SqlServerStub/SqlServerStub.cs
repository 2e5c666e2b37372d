// A stand-in for Microsoft SQL Server, which can't run here: a small server that speaks TDS 7.4
// on localhost (no encryption) and answers, from its own state, the two queries the program runs:
// the sessions of master.dbo.sysprocesses (one per open client connection, optionally filtered by
// @dbid) and the databases of master.dbo.sysdatabases. Any other statement gets an error. Local
// transactions are begun, committed and rolled back, and change nothing the queries show.
// Usage: SqlServerStub.exe [--port N] [--login NAME:PASSWORD]... [--database NAME]...
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
	public class Server
	{
		class Session
		{
			public short Spid, DbId;
			public string DbName, Program, Login, Host;
			public DateTime LoginTime;
		}

		const int PacketSize = 4096;
		readonly TcpListener listener;
		readonly Dictionary<string, string> logins;
		readonly List<string> databases = new List<string> { "master", "tempdb", "model", "msdb" };
		readonly List<Session> sessions = new List<Session>();
		short nextSpid = 51;
		long transactions = 0;

		public Server(int port, Dictionary<string, string> logins, IEnumerable<string> extraDatabases)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			this.logins = logins;
			databases.AddRange(extraDatabases);
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public void Start()
		{
			listener.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient client = listener.AcceptTcpClient();
						new Thread(() => Serve(client)) { IsBackground = true }.Start();
					}
				}
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
			}) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		static void Main(string[] args)
		{
			int port = 1433;
			var logins = new Dictionary<string, string>();
			var extra = new List<string>();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port") port = int.Parse(args[i + 1]);
				else if (args[i] == "--database") extra.Add(args[i + 1]);
				else if (args[i] == "--login")
				{
					int colon = args[i + 1].IndexOf(':');
					logins[args[i + 1].Substring(0, colon)] = args[i + 1].Substring(colon + 1);
				}
			}
			var server = new Server(port, logins, extra);
			server.Start();
			Console.WriteLine("SqlServerStub listening on 127.0.0.1:{0}", server.Port);
			Thread.Sleep(Timeout.Infinite);
		}

		void Serve(TcpClient client)
		{
			Session session = null;
			try
			{
				using (client)
				{
					NetworkStream stream = client.GetStream();
					byte type;
					byte[] msg;
					while ((msg = ReadMessage(stream, out type)) != null)
					{
						var reply = new BinaryWriter(new MemoryStream());
						if (type == 0x12)
							WritePrelogin(reply);
						else if (type == 0x10)
							session = Login(reply, msg);
						else if (session == null)
							WriteError(reply, 4002, 16, "The login has not been sent.");
						else
							Request(reply, session, type, msg);
						Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
						if (type == 0x10 && session == null)
							break;
					}
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			finally
			{
				lock (sessions) sessions.Remove(session);
			}
		}

		// A message may span several packets; the last one has bit 0x01 in its status.
		static byte[] ReadMessage(Stream stream, out byte type)
		{
			var msg = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do
			{
				if (!ReadFull(stream, header, 8))
					return null;
				type = header[0];
				byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFull(stream, body, body.Length))
					return null;
				msg.Write(body, 0, body.Length);
			} while ((header[1] & 0x01) == 0);
			return msg.ToArray();
		}

		static bool ReadFull(Stream stream, byte[] buffer, int count)
		{
			for (int read = 0, n; read < count; read += n)
				if ((n = stream.Read(buffer, read, count - read)) <= 0)
					return false;
			return true;
		}

		static void Send(Stream stream, byte[] data)
		{
			byte packetId = 1;
			for (int pos = 0; ; pos += PacketSize - 8)
			{
				int len = Math.Min(PacketSize - 8, data.Length - pos);
				bool last = pos + len >= data.Length;
				byte[] packet = new byte[len + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)((len + 8) >> 8);
				packet[3] = (byte)(len + 8);
				packet[6] = packetId++;
				Array.Copy(data, pos, packet, 8, len);
				stream.Write(packet, 0, packet.Length);
				if (last) break;
			}
		}

		/// <summary>
		/// This stub offers no encryption, while SQL Server can negotiate it.
		/// </summary>
		static void WritePrelogin(BinaryWriter w)
		{
			// Options: token, offset and length (big-endian), then FF and the data.
			byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
			int offset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
				offset += options[i].Length;
			}
			w.Write((byte)0xFF);
			foreach (byte[] option in options)
				w.Write(option);
		}

		Session Login(BinaryWriter w, byte[] msg)
		{
			string user = Field(msg, 40);
			byte[] password = Encoding.Unicode.GetBytes(Field(msg, 44));
			for (int i = 0; i < password.Length; i++)
			{
				int b = password[i] ^ 0xA5;
				password[i] = (byte)((b << 4) | (b >> 4));
			}
			string expected;
			// Only the user names and passwords given to the constructor are accepted. A Windows
			// (integrated) login, which SQL Server accepts, carries no user name and so is refused
			// here unless an empty name was registered.
			if (!logins.TryGetValue(user, out expected) || expected != Encoding.Unicode.GetString(password))
			{
				WriteError(w, 18456, 14, string.Format("Login failed for user '{0}'.", user));
				return null;
			}
			string database = Field(msg, 68);
			// An empty database name opens master here, whereas SQL Server opens the login's
			// default database.
			int index = databases.FindIndex(d => string.Equals(d, database.Length == 0 ? "master" : database, StringComparison.OrdinalIgnoreCase));
			if (index < 0)
			{
				WriteError(w, 4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database));
				return null;
			}
			var session = new Session { DbId = (short)(index + 1), DbName = databases[index], Host = Field(msg, 36),
				Program = Field(msg, 48), Login = user, LoginTime = DateTime.Now };
			lock (sessions)
			{
				session.Spid = nextSpid++;
				sessions.Add(session);
			}

			var ack = new BinaryWriter(new MemoryStream());
			ack.Write((byte)1);
			ack.Write(new byte[] { 0x74, 0, 0, 4 });
			WriteBVarChar(ack, "SqlServerStub");
			ack.Write(new byte[] { 16, 0, 0, 0 });
			WriteToken(w, 0xAD, ack);
			WriteEnvChange(w, 1, session.DbName, "master");
			var collation = new BinaryWriter(new MemoryStream());
			collation.Write(new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
			WriteToken(w, 0xE3, collation);
			WriteEnvChange(w, 4, PacketSize.ToString(), PacketSize.ToString());
			WriteDone(w, 0, 0);
			return session;
		}

		// LOGIN7 names a field by its offset and its length in characters, both 2 bytes.
		static string Field(byte[] msg, int at)
		{
			return Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, at), BitConverter.ToUInt16(msg, at + 2) * 2);
		}

		void Request(BinaryWriter w, Session session, byte type, byte[] msg)
		{
			int pos = BitConverter.ToInt32(msg, 0);	// ALL_HEADERS, led by its total length
			var parameters = new Dictionary<string, object>();
			if (type == 0x01)
			{
				Execute(w, session, Encoding.Unicode.GetString(msg, pos, msg.Length - pos), parameters);
				return;
			}
			// Transaction begin (5), commit (7) or rollback (8): ENVCHANGE 8, 9 or 10, with the descriptor.
			if (type == 0x0E)
			{
				ushort request = BitConverter.ToUInt16(msg, pos);
				var change = new BinaryWriter(new MemoryStream());
				if (request == 5)
				{
					change.Write(new byte[] { 8, 8 });
					change.Write(Interlocked.Increment(ref transactions));
					change.Write((byte)0);
				}
				else
				{
					change.Write(new byte[] { (byte)(request + 2), 0, 8 });
					change.Write(BitConverter.ToInt64(msg, 10));
				}
				WriteToken(w, 0xE3, change);
				WriteDone(w, 0, 0);
				return;
			}
			// RPC: only sp_executesql (proc id 10) with @stmt, @params and the values.
			if (type != 0x03 || BitConverter.ToUInt16(msg, pos) != 0xFFFF || BitConverter.ToUInt16(msg, pos + 2) != 10)
			{
				WriteError(w, 2812, 16, "Only sp_executesql can be called.");
				return;
			}
			pos += 6;
			var values = new List<object>();
			while (pos < msg.Length)
			{
				string name = Encoding.Unicode.GetString(msg, pos + 1, msg[pos] * 2);
				pos += 1 + msg[pos] * 2 + 1;
				byte paramType = msg[pos++];
				object value;
				if (paramType == 0xE7 && BitConverter.ToUInt16(msg, pos) != 0xFFFF)
				{
					int len = BitConverter.ToUInt16(msg, pos + 7);
					value = len == 0xFFFF ? null : Encoding.Unicode.GetString(msg, pos + 9, len);
					pos += 9 + (len == 0xFFFF ? 0 : len);
				}
				else if (paramType == 0x26)
				{
					int len = msg[pos + 1];
					value = len == 0 ? null : (object)(len == 1 ? msg[pos + 2] : len == 2 ? BitConverter.ToInt16(msg, pos + 2)
						: len == 4 ? BitConverter.ToInt32(msg, pos + 2) : BitConverter.ToInt64(msg, pos + 2));
					pos += 2 + len;
				}
				else
				{
					WriteError(w, 8016, 16, string.Format("Parameter {0}: type 0x{1:X2} is not supported.", name, paramType));
					return;
				}
				if (values.Count >= 2)
					parameters[name.ToLowerInvariant()] = value;
				values.Add(value);
			}
			Execute(w, session, values.Count > 0 ? values[0] as string : null, parameters);
		}

		void Execute(BinaryWriter w, Session session, string sql, Dictionary<string, object> parameters)
		{
			string text = string.Join(" ", (sql ?? string.Empty).ToLowerInvariant().Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
			var rows = new List<object[]>();
			// The rest of the statement is ignored. Every database comes back sorted by name, with
			// only dbid and name, whatever the select list, where or order by clause says; SQL
			// Server runs the statement as written.
			if (text.Contains("from master.dbo.sysdatabases"))
			{
				var names = new List<string>(databases);
				names.Sort(StringComparer.OrdinalIgnoreCase);
				foreach (string name in names)
					rows.Add(new object[] { (short)(databases.IndexOf(name) + 1), name });
				WriteResult(w, new[] { "dbid", "name" }, new object[] { (short)0, "" }, rows);
			}
			else if (text.Contains("from master.dbo.sysprocesses"))
			{
				object dbid = null;
				if (text.Contains("@dbid") && !parameters.TryGetValue("@dbid", out dbid))
				{
					WriteError(w, 137, 15, "Must declare the scalar variable \"@dbid\".");
					return;
				}
				// Only the sessions of client connections are listed, numbered from 51. SQL Server
				// also lists its own system sessions and returns the columns the statement
				// selects, not these fixed eight.
				lock (sessions)
				{
					foreach (Session s in sessions)
						if (dbid == null || Convert.ToInt32(dbid) == s.DbId)
							rows.Add(new object[] { s.Spid, s.DbId, s.DbName, s.Program, s.Login, s.LoginTime, s.Host,
								s == session ? "runnable" : "sleeping" });
				}
				WriteResult(w, new[] { "spid", "dbid", "dbname", "program_name", "loginame", "login_time", "hostname", "status" },
					new object[] { (short)0, (short)0, "", "", "", DateTime.MinValue, "", "" }, rows);
			}
			else
				WriteError(w, 208, 16, "Only master.dbo.sysprocesses and master.dbo.sysdatabases can be queried.");
		}

		// COLMETADATA, a ROW per row and DONE; the column types follow the values of the sample row.
		static void WriteResult(BinaryWriter w, string[] columns, object[] sample, List<object[]> rows)
		{
			w.Write((byte)0x81);
			w.Write((ushort)columns.Length);
			for (int i = 0; i < columns.Length; i++)
			{
				w.Write(0);
				w.Write((ushort)0x0001);	// nullable
				if (sample[i] is short)
					w.Write(new byte[] { 0x26, 2 });
				else if (sample[i] is DateTime)
					w.Write(new byte[] { 0x6F, 8 });
				else
					w.Write(new byte[] { 0xE7, 0x00, 0x01, 0x09, 0x04, 0xD0, 0x00, 0x34 });
				WriteBVarChar(w, columns[i]);
			}
			foreach (object[] row in rows)
			{
				w.Write((byte)0xD1);
				foreach (object value in row)
				{
					if (value is short)
					{
						w.Write((byte)2);
						w.Write((short)value);
					}
					else if (value is DateTime)
					{
						DateTime time = (DateTime)value;
						w.Write((byte)8);
						w.Write((time.Date - new DateTime(1900, 1, 1)).Days);
						w.Write((uint)(time.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
					}
					else if (value == null)
						w.Write((ushort)0xFFFF);
					else
					{
						byte[] bytes = Encoding.Unicode.GetBytes((string)value);
						w.Write((ushort)bytes.Length);
						w.Write(bytes);
					}
				}
			}
			WriteDone(w, 0x10, rows.Count);
		}

		static void WriteError(BinaryWriter w, int number, byte severity, string message)
		{
			var error = new BinaryWriter(new MemoryStream());
			error.Write(number);
			error.Write((byte)1);
			error.Write(severity);
			error.Write((ushort)message.Length);
			error.Write(Encoding.Unicode.GetBytes(message));
			WriteBVarChar(error, "SqlServerStub");
			WriteBVarChar(error, string.Empty);
			error.Write(1);
			WriteToken(w, 0xAA, error);
			WriteDone(w, 0x02, 0);
		}

		static void WriteEnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
		{
			var change = new BinaryWriter(new MemoryStream());
			change.Write(type);
			WriteBVarChar(change, newValue);
			WriteBVarChar(change, oldValue);
			WriteToken(w, 0xE3, change);
		}

		static void WriteToken(BinaryWriter w, byte token, BinaryWriter data)
		{
			byte[] bytes = ((MemoryStream)data.BaseStream).ToArray();
			w.Write(token);
			w.Write((ushort)bytes.Length);
			w.Write(bytes);
		}

		static void WriteDone(BinaryWriter w, ushort status, long rows)
		{
			w.Write((byte)0xFD);
			w.Write(status);
			w.Write((ushort)0);
			w.Write(rows);
		}

		static void WriteBVarChar(BinaryWriter w, string text)
		{
			w.Write((byte)text.Length);
			w.Write(Encoding.Unicode.GetBytes(text));
		}
	}
}
