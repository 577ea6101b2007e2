// Stands in for the Csla framework, which no registry here serves: the reader and the connection and
// transaction managers of Csla.Data. A manager is shared by the nested GetManager calls of one thread
// for the same connection string, and the last Dispose closes it.
using System;
using System.Collections.Generic;
using System.Data;

namespace Csla.Data
{
  public class SafeDataReader : IDisposable
  {
    private readonly IDataReader _dataReader;

    public SafeDataReader(IDataReader dataReader)
    {
      _dataReader = dataReader;
    }

    public bool Read() => _dataReader.Read();

    // A null column gives 0 or "".
    public int GetInt32(string name)
    {
      int i = _dataReader.GetOrdinal(name);
      return _dataReader.IsDBNull(i) ? 0 : _dataReader.GetInt32(i);
    }

    public string GetString(string name)
    {
      int i = _dataReader.GetOrdinal(name);
      return _dataReader.IsDBNull(i) ? string.Empty : _dataReader.GetString(i);
    }

    public void Dispose() => _dataReader.Dispose();
  }

  public class ConnectionManager<C> : IDisposable where C : IDbConnection, new()
  {
    [ThreadStatic] private static Dictionary<string, ConnectionManager<C>> _open;
    private readonly string _connectionString;
    private int _refCount;

    private ConnectionManager(string connectionString)
    {
      _connectionString = connectionString;
      Connection = new C { ConnectionString = connectionString };
      Connection.Open();
    }

    public C Connection { get; }

    /// <summary>The callers pass false: the string is the connection string itself.</summary>
    public static ConnectionManager<C> GetManager(string database, bool isDatabaseName)
    {
      _open ??= new Dictionary<string, ConnectionManager<C>>();
      if (!_open.TryGetValue(database, out var manager))
        _open[database] = manager = new ConnectionManager<C>(database);
      manager._refCount++;
      return manager;
    }

    public void Dispose()
    {
      if (--_refCount > 0)
        return;
      _open.Remove(_connectionString);
      Connection.Dispose();
    }
  }

  public class TransactionManager<C, T> : IDisposable where C : IDbConnection, new() where T : IDbTransaction
  {
    [ThreadStatic] private static Dictionary<string, TransactionManager<C, T>> _open;
    private readonly string _connectionString;
    private int _refCount;

    private TransactionManager(string connectionString)
    {
      _connectionString = connectionString;
      Connection = new C { ConnectionString = connectionString };
      Connection.Open();
      Transaction = (T)Connection.BeginTransaction();
    }

    public C Connection { get; }

    public T Transaction { get; }

    /// <summary>The callers pass false: the string is the connection string itself.</summary>
    public static TransactionManager<C, T> GetManager(string database, bool isDatabaseName)
    {
      _open ??= new Dictionary<string, TransactionManager<C, T>>();
      if (!_open.TryGetValue(database, out var manager))
        _open[database] = manager = new TransactionManager<C, T>(database);
      manager._refCount++;
      return manager;
    }

    public void Commit() => Transaction.Commit();

    // The last Dispose rolls back what was not committed and closes the connection.
    public void Dispose()
    {
      if (--_refCount > 0)
        return;
      _open.Remove(_connectionString);
      Transaction.Dispose();
      Connection.Dispose();
    }
  }
}
