using Csla.Data;
using System.Data.SqlClient;

namespace MultiChild
{
  /// <summary>
  /// What a data access method is working with at the point it builds these arguments: the command,
  /// the criteria or the reader.
  /// </summary>
  public class DataPortalHookArgs
  {
    public DataPortalHookArgs()
    {
    }

    public DataPortalHookArgs(SqlCommand cmd)
    {
      Command = cmd;
    }

    public DataPortalHookArgs(SqlCommand cmd, object crit)
    {
      Command = cmd;
      Criteria = crit;
    }

    public DataPortalHookArgs(SafeDataReader dr)
    {
      DataReader = dr;
    }

    public SqlCommand Command { get; }

    public object Criteria { get; }

    public SafeDataReader DataReader { get; }
  }
}
