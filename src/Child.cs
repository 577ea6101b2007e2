/*
 * Represents one child row and reads, inserts, updates and deletes it through stored procedures.
 * Instances come from NewChild through the data portal's child create, or from GetChild reading
 * the current row of a reader that ChildCollection supplies. Insert, update and delete run only
 * when a parent saves its child list. Each opens its transaction manager with the same connection
 * string, so it joins the parent's open transaction and leaves the commit to the parent.
 */
using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace MultiChild
{
  #region Child

  [
  Serializable()
  ]
  public class Child : BusinessBase<Child>
  {
    #region Business Methods

    public static PropertyInfo<Int32> ChildIDProperty = RegisterProperty<Int32>(p => p.ChildID, "Child ID");public Int32 ChildID
    {
      get { return GetProperty<Int32>(ChildIDProperty); }
      set { SetProperty<Int32>(ChildIDProperty, value); }
    }

    public static PropertyInfo<Int32> ParentIDProperty = RegisterProperty<Int32>(p => p.ParentID, "Parent ID");public Int32 ParentID
    {
      get { return GetProperty<Int32>(ParentIDProperty); }
      set { SetProperty<Int32>(ParentIDProperty, value); }
    }

    public static PropertyInfo<Int32> ParentNumberProperty = RegisterProperty<Int32>(p => p.ParentNumber, "Parent Number");public Int32 ParentNumber
    {
      get { return GetProperty<Int32>(ParentNumberProperty); }
      set { SetProperty<Int32>(ParentNumberProperty, value); }
    }

    #endregion

    #region Factory Methods

    internal static Child NewChild()
    {
      return Csla.DataPortal.CreateChild<Child>();
    }

    /// <summary>
    /// The reader must already be positioned on a row. The object is marked old after loading, so a
    /// freshly read row is neither new nor dirty, and then the rules run against the loaded values.
    /// </summary>
    internal static Child GetChild(SafeDataReader dr)
    {
      Child obj = new Child();
      obj.MarkAsChild();
      obj.Fetch(dr);
      obj.MarkOld();
      obj.BusinessRules.CheckRules();
      return obj;
    }

    private Child()
    {
      /* require use of factory methods */
    }

    #endregion

    #region Data Access

    /// <summary>
    /// RunLocal keeps creation on the calling side, since no database work is done here; checking
    /// rules first means a new child starts with its broken rules already known.
    /// </summary>
    [RunLocal]
    protected override void Child_Create()
    {
      BusinessRules.CheckRules();
      base.Child_Create();
    }

        private void Fetch(SafeDataReader dr)
    {
      // Value properties
      LoadProperty<Int32>(ChildIDProperty, dr.GetInt32("ChildID"));
      LoadProperty<Int32>(ParentIDProperty, dr.GetInt32("ParentID"));
      LoadProperty<Int32>(ParentNumberProperty, dr.GetInt32("ParentNumber"));
    }

    internal void Child_Insert(IMultiParent parent)
    {
      using (var ctx = TransactionManager<SqlConnection, SqlTransaction>.GetManager(Database.MyDatabaseConnection, false))
      {
        using (var cmd = new SqlCommand("AddChild", ctx.Connection))
        {
          cmd.Transaction = ctx.Transaction;
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@ParentID", parent.ParentID);
          cmd.Parameters.AddWithValue("@ParentNumber", parent.ParentNumber);
          DoInsertUpdate(cmd);
          cmd.Parameters["@ChildID"].Direction = System.Data.ParameterDirection.Output;
          cmd.ExecuteNonQuery();
          LoadProperty<Int32>(ChildIDProperty, (Int32)(cmd.Parameters["@ChildID"].Value));
          MarkOld();
        }
      }
    }

    internal void Child_Update()
    {
      if (base.IsDirty )
      {
        using (var ctx = TransactionManager<SqlConnection, SqlTransaction>.GetManager(Database.MyDatabaseConnection, false))
        {
          using (var cmd = new SqlCommand("UpdateChild", ctx.Connection))
          {
            cmd.Transaction = ctx.Transaction;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            DoInsertUpdate(cmd);
            cmd.ExecuteNonQuery();
            MarkOld();
          }
        }
      }
    }

    private void DoInsertUpdate(SqlCommand cmd)
    {
        cmd.Parameters.AddWithValue("@ChildID", ReadProperty<Int32>(ChildIDProperty)).DbType = System.Data.DbType.Int32;
    }

    /// <summary>
    /// A new child has no stored row yet, so nothing is sent for it.
    /// </summary>
    internal void Child_DeleteSelf()
    {
      if (!this.IsNew )
      {
        using (var ctx = TransactionManager<SqlConnection, SqlTransaction>.GetManager(Database.MyDatabaseConnection, false))
        {
          using (var cmd = new SqlCommand("DeleteChild", ctx.Connection))
          {
            cmd.Transaction = ctx.Transaction;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@ChildID", ReadProperty<Int32>(ChildIDProperty));
            cmd.ExecuteNonQuery();
          }
        }
      }
    }
    #endregion
  }

  #endregion
}
