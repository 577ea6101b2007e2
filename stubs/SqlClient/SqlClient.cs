// Stands in for SQL Server's client (System.Data.SqlClient), with only the members that src/ and
// the stand-in Csla managers call. No SQL Server runs here: each call is handed on to MariaDB
// through MySqlConnector.
using System.Collections.Generic;
using MySqlConnector;

namespace System.Data.SqlClient
{
  public class SqlConnection : IDbConnection
  {
    internal readonly MySqlConnection Inner = new MySqlConnection();

    public string ConnectionString
    {
      get { return Inner.ConnectionString; }
      set { Inner.ConnectionString = value; }
    }

    public int ConnectionTimeout => Inner.ConnectionTimeout;
    public string Database => Inner.Database;
    public ConnectionState State => Inner.State;
    public void Open() => Inner.Open();
    public void Close() => Inner.Close();
    public void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
    public IDbCommand CreateCommand() => Inner.CreateCommand();
    public IDbTransaction BeginTransaction() => new SqlTransaction(this, Inner.BeginTransaction());
    public IDbTransaction BeginTransaction(IsolationLevel il) => new SqlTransaction(this, Inner.BeginTransaction(il));
    public void Dispose() => Inner.Dispose();
  }

  public class SqlTransaction : IDbTransaction
  {
    internal readonly MySqlTransaction Inner;

    internal SqlTransaction(SqlConnection connection, MySqlTransaction inner)
    {
      Connection = connection;
      Inner = inner;
    }

    public IDbConnection Connection { get; }
    public IsolationLevel IsolationLevel => Inner.IsolationLevel;
    public void Commit() => Inner.Commit();
    public void Rollback() => Inner.Rollback();
    // Disposing a transaction that was not committed rolls it back.
    public void Dispose() => Inner.Dispose();
  }

  public class SqlCommand : IDisposable
  {
    private readonly MySqlCommand _inner;

    public SqlCommand(string cmdText, SqlConnection connection)
    {
      _inner = new MySqlCommand(cmdText, connection.Inner);
    }

    public SqlTransaction Transaction { get; set; }

    public CommandType CommandType
    {
      get { return _inner.CommandType; }
      set { _inner.CommandType = value; }
    }

    public MySqlParameterCollection Parameters => _inner.Parameters;

    public int ExecuteNonQuery()
    {
      _inner.Transaction = Transaction?.Inner;
      // As with SQL Server's client, only Output and InputOutput parameters get a value back.
      var sent = new List<(MySqlParameter, object)>();
      foreach (MySqlParameter p in _inner.Parameters)
        if (p.Direction == ParameterDirection.Input)
          sent.Add((p, p.Value));
      int rows = _inner.ExecuteNonQuery();
      foreach (var (p, value) in sent)
        p.Value = value;
      return rows;
    }

    public IDataReader ExecuteReader()
    {
      _inner.Transaction = Transaction?.Inner;
      return _inner.ExecuteReader();
    }

    public void Dispose() => _inner.Dispose();
  }
}
