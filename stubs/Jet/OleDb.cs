// Stand-in for Jet through System.Data.OleDb, which Mono does not implement: only the members that
// the keymap editor calls, handing the work on to SQLite through Mono.Data.Sqlite. It is compiled
// into Keymap.exe, where its types win over System.Data's (warning CS0436).
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		Integer = 3,
		Variant = 12,
		VarWChar = 202
	}

	public class OleDbConnection
	{
		private SqliteConnection connection = new SqliteConnection();
		private string connectionString;

		static OleDbConnection()
		{
			SqliteFunction.RegisterFunction(typeof(StrCompFunction));
			SqliteFunction.RegisterFunction(typeof(LenFunction));
			SqliteFunction.RegisterFunction(typeof(ValFunction));
		}

		/// <summary>
		/// Only the Data Source, the database file, is taken from the Jet connection string.
		/// </summary>
		public string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value;
				foreach (string part in value.Split(';'))
				{
					string[] pair = part.Split(new char[] {'='}, 2);
					if (pair.Length == 2 && pair[0].Trim() == "Data Source")
					{
						connection.ConnectionString = "Data Source=" + pair[1].Trim() + ";FailIfMissing=True";
					}
				}
			}
		}

		internal SqliteConnection Connection
		{
			get { return connection; }
		}

		public void Open()
		{
			connection.Open();
		}

		public void Close()
		{
			connection.Close();
		}
	}

	public class OleDbParameter
	{
		private string parameterName;
		public object Value;

		public OleDbParameter(string name, OleDbType dataType)
		{
			parameterName = name;
		}

		public OleDbParameter(string name, OleDbType dataType, int size, string srcColumn)
		{
			parameterName = name;
		}

		public OleDbParameter(string parameterName, OleDbType dbType, int size, ParameterDirection direction, bool isNullable,
			byte precision, byte scale, string srcColumn, DataRowVersion srcVersion, object value)
		{
			this.parameterName = parameterName;
			Value = value;
		}

		public string ParameterName
		{
			get { return parameterName; }
		}
	}

	/// <summary>
	/// Jet binds the ? placeholders in the order the parameters were added.
	/// </summary>
	public class OleDbParameterCollection : CollectionBase
	{
		public OleDbParameter Add(OleDbParameter value)
		{
			List.Add(value);
			return value;
		}

		public OleDbParameter this[string parameterName]
		{
			get
			{
				foreach (OleDbParameter parameter in List)
				{
					if (parameter.ParameterName == parameterName)
					{
						return parameter;
					}
				}
				throw new IndexOutOfRangeException("No parameter named " + parameterName);
			}
		}
	}

	public class OleDbCommand
	{
		public string CommandText;
		public OleDbConnection Connection;
		private OleDbParameterCollection parameters = new OleDbParameterCollection();

		public OleDbParameterCollection Parameters
		{
			get { return parameters; }
		}

		private SqliteCommand sqliteCommand()
		{
			SqliteCommand command = new SqliteCommand(CommandText, Connection.Connection);
			foreach (OleDbParameter parameter in parameters)
			{
				command.Parameters.Add(new SqliteParameter { Value = parameter.Value ?? DBNull.Value });
			}
			return command;
		}

		public OleDbDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		public OleDbDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new OleDbDataReader(sqliteCommand().ExecuteReader(behavior));
		}

		public int ExecuteNonQuery()
		{
			return sqliteCommand().ExecuteNonQuery();
		}
	}

	public class OleDbDataReader
	{
		private SqliteDataReader reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		/// <summary>
		/// Jet's Long Integer columns come back as Int32, where SQLite gives Int64.
		/// </summary>
		public object this[string name]
		{
			get
			{
				object value = reader[name];
				return value is long ? (object) Convert.ToInt32(value) : value;
			}
		}

		public void Close()
		{
			reader.Close();
		}
	}

	/// <summary>
	/// StrComp(a, b, 0): a binary comparison giving -1, 0 or 1; Null when either side is Null.
	/// </summary>
	[SqliteFunction(Name = "StrComp", Arguments = 3, FuncType = FunctionType.Scalar)]
	internal class StrCompFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[0] is DBNull || args[1] is DBNull)
			{
				return DBNull.Value;
			}
			return Math.Sign(string.CompareOrdinal(args[0].ToString(), args[1].ToString()));
		}
	}

	[SqliteFunction(Name = "Len", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal class LenFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			return args[0] is DBNull ? (object) DBNull.Value : Convert.ToString(args[0], CultureInfo.InvariantCulture).Length;
		}
	}

	/// <summary>
	/// Val(s): the number at the start of s, 0 when there is none.
	/// </summary>
	[SqliteFunction(Name = "Val", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal class ValFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			string number = Regex.Match(Convert.ToString(args[0], CultureInfo.InvariantCulture).Trim(), @"^[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?").Value;
			return number.Length == 0 ? 0.0 : double.Parse(number, CultureInfo.InvariantCulture);
		}
	}
}
