using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Drawing.Design;
using System.Text.RegularExpressions;

namespace NeoDataType.MyNeoReport
{
	/// <summary>
	/// Base of the data sources that give a section its rows.
	/// </summary>
	public abstract class DataSourceBase : ObjectBase
	{
		private Section _section;

		/// <summary>Creates a data source.</summary>
		protected DataSourceBase()
		{
		}

		/// <summary>Gets the section that reads the rows.</summary>
		[Browsable(false)]
		public Section Section
		{
			get { return _section; }
			internal set { _section = value; }
		}

		/// <summary>Reads the rows; a failure throws.</summary>
		protected internal abstract DataTable ReadData();

		/// <summary>Text shown in the designer.</summary>
		public override string ToString()
		{
			return this.GetType().Name;
		}
	}

	/// <summary>
	/// A data source whose rows are kept in the report.
	/// </summary>
	public class TableDataSource : DataSourceBase
	{
		private string _columns = "";
		private string _rows = "";

		/// <summary>Creates an empty table.</summary>
		public TableDataSource()
		{
		}

		/// <summary>Names of the columns, separated by ';'.</summary>
		public string Columns
		{
			get { return _columns; }
			set { _columns = value == null ? "" : value; }
		}

		/// <summary>The rows, one a line, their values separated by ';'.</summary>
		[Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design", typeof(UITypeEditor))]
		public string Rows
		{
			get { return _rows; }
			set { _rows = value == null ? "" : value; }
		}

		/// <summary>Builds the table of the rows.</summary>
		protected internal override DataTable ReadData()
		{
			DataTable table = new DataTable();
			foreach (string column in _columns.Split(';'))
			{
				if (column.Trim().Length > 0)
				{
					table.Columns.Add(column.Trim());
				}
			}
			foreach (string line in _rows.Split('\n'))
			{
				if (line.Trim().Length > 0)
				{
					DataRow row = table.NewRow();
					string[] values = line.TrimEnd('\r').Split(';');
					for (int i = 0; i < values.Length && i < table.Columns.Count; i++)
					{
						row[i] = values[i];
					}
					table.Rows.Add(row);
				}
			}
			return table;
		}
	}

	/// <summary>
	/// A data source whose SQL takes parameters.
	/// </summary>
	public interface ISqlParametersSupplied
	{
		/// <summary>Gets the names of the parameters in the SQL.</summary>
		string[] GetParametersName();

		/// <summary>Sets the value of a parameter.</summary>
		void SetParameter(string name, object value);
	}

	/// <summary>
	/// A data source that queries a database through an ADO.NET provider.
	/// </summary>
	public abstract class DbDataSourceBase : DataSourceBase, ISqlParametersSupplied
	{
		private string _connectionString = "";
		private string _sql = "";
		private Hashtable _parameters = new Hashtable();

		/// <summary>Creates the data source.</summary>
		protected DbDataSourceBase()
		{
		}

		/// <summary>Connection string of the database.</summary>
		public string ConnectionString
		{
			get { return _connectionString; }
			set { _connectionString = value == null ? "" : value; }
		}

		/// <summary>The query; its values are parameters written as @name.</summary>
		[Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design", typeof(UITypeEditor))]
		public string Sql
		{
			get { return _sql; }
			set { _sql = value == null ? "" : value; }
		}

		/// <summary>Gets the factory of the provider.</summary>
		protected abstract DbProviderFactory GetFactory();

		/// <summary>Gets the names of the parameters in the SQL, each once, quoted text left out.</summary>
		public string[] GetParametersName()
		{
			ArrayList names = new ArrayList();
			string sql = Regex.Replace(_sql, "'[^']*'", "");
			foreach (Match m in Regex.Matches(sql, @"@\w+"))
			{
				if (!names.Contains(m.Value))
				{
					names.Add(m.Value);
				}
			}
			return (string[])names.ToArray(typeof(string));
		}

		/// <summary>Sets the value of a parameter.</summary>
		public void SetParameter(string name, object value)
		{
			_parameters[name] = value;
		}

		/// <summary>Runs the query with its parameters.</summary>
		protected internal override DataTable ReadData()
		{
			DataTable table = new DataTable();
			if (_sql.Trim().Length == 0)
			{
				return table;
			}
			DbConnection connection = GetFactory().CreateConnection();
			try
			{
				connection.ConnectionString = _connectionString;
				connection.Open();
				DbCommand command = connection.CreateCommand();
				command.CommandText = _sql;
				foreach (string name in GetParametersName())
				{
					DbParameter parameter = command.CreateParameter();
					parameter.ParameterName = name;
					parameter.Value = _parameters.ContainsKey(name) ? _parameters[name] : DBNull.Value;
					command.Parameters.Add(parameter);
				}
				DbDataReader reader = command.ExecuteReader();
				table.Load(reader);
				reader.Close();
			}
			finally
			{
				connection.Close();
			}
			return table;
		}
	}

	/// <summary>
	/// A data source that queries a database through OLE DB.
	/// </summary>
	public class OleDbDataSource : DbDataSourceBase
	{
		/// <summary>Creates the data source.</summary>
		public OleDbDataSource()
		{
		}

		/// <summary>Gets the OLE DB factory.</summary>
		protected override DbProviderFactory GetFactory()
		{
			return OleDbFactory.Instance;
		}
	}

	/// <summary>
	/// A data source that queries a database through an ADO.NET provider named by its invariant name.
	/// </summary>
	public class NativeDataSource : DbDataSourceBase
	{
		private string _provider = "";

		/// <summary>Creates the data source.</summary>
		public NativeDataSource()
		{
		}

		/// <summary>Invariant name of the provider (e.g. System.Data.SqlClient).</summary>
		public string Provider
		{
			get { return _provider; }
			set { _provider = value == null ? "" : value; }
		}

		/// <summary>Gets the provider's factory.</summary>
		protected override DbProviderFactory GetFactory()
		{
			return DbProviderFactories.GetFactory(_provider);
		}
	}
}
