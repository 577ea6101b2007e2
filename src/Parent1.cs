/*
 * Represents a parent record with a name and a child list, and saves both together. Creating
 * starts an empty ChildCollection, and fetching reads the parent row with GetParent1 before
 * loading the children. Insert, update and delete each open one transaction, run the parent's
 * procedure, let FieldManager.UpdateChildren save the child list inside that same transaction, and
 * commit at the end. Through IMultiParent it gives children its own ID and the fixed number 1,
 * which key the child rows.
 */
using System;
using System.Text;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace MultiChild
{
  #region Parent1

  [
  Serializable()
  ]
  public class Parent1 : BusinessBase<Parent1>, IMultiParent
  {
    #region Business Methods

    public static PropertyInfo<Int32> Parent1IDProperty = RegisterProperty<Int32>(p => p.Parent1ID, "Parent1 ID");public Int32 Parent1ID
    {
      get { return GetProperty<Int32>(Parent1IDProperty); }
      set { SetProperty<Int32>(Parent1IDProperty, value); }
    }

    public static PropertyInfo<String> NameProperty = RegisterProperty<String>(p => p.Name, "Name");public String Name
    {
      get { return GetProperty<String>(NameProperty); }
      set { SetProperty<String>(NameProperty, value); }
    }

    public static PropertyInfo<ChildCollection> ChildrenProperty = RegisterProperty<ChildCollection>(p => p.Children, "Children", RelationshipTypes.Child);public ChildCollection Children
    {
      get { return GetProperty<ChildCollection>(ChildrenProperty); }
    }
    #endregion

    #region Factory Methods

    public static Parent1 NewParent1()
    {
      return DataPortal.Create<Parent1>();
    }

    public static Parent1 GetParent1(Int32 parent1ID)
    {
      return DataPortal.Fetch<Parent1>(parent1ID);
    }

    public static void DeleteParent1(Int32 parent1ID)
    {
      DataPortal.Delete<Parent1>(parent1ID);
    }

    private Parent1()
    { /* Require use of factory methods */ }

    #endregion

    #region Data Access

    [RunLocal]
    protected override void DataPortal_Create()
    {
      // Loading an empty child list here means Children is never null on a new object.
      LoadProperty<ChildCollection>(ChildrenProperty, DataPortal.CreateChild<ChildCollection>());
      BusinessRules.CheckRules();
      base.DataPortal_Create();
    }

    protected void DataPortal_Fetch(Int32 parent1ID)
    {
      using (var ctx = ConnectionManager<SqlConnection>.GetManager(Database.MyDatabaseConnection, false))
      {
        using (var cmd = new SqlCommand("GetParent1", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Parent1ID", parent1ID);
          Fetch(cmd);
        }
      }
      FetchChildren(parent1ID);
    }

    /// <summary>
    /// If GetParent1 returns no row, MarkOld is skipped and the object stays marked new, but the
    /// rules are still checked.
    /// </summary>
    private void Fetch(SqlCommand cmd)
    {
      using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
      {
        if (dr.Read())
        {
          Fetch(dr);
          MarkOld();
        }
        BusinessRules.CheckRules();
      }
    }

    private void Fetch(SafeDataReader dr)
    {
      // Value properties
      LoadProperty<int>(Parent1IDProperty, dr.GetInt32("Parent1ID"));
      LoadProperty<string>(NameProperty, dr.GetString("Name"));
    }

    /// <summary>
    /// Children are keyed by this object's ParentID and ParentNumber, which come from the Parent1ID
    /// that Fetch has already loaded, so this must run after the parent row is read.
    /// </summary>
    private void FetchChildren(Int32 parent1ID)
    {
      LoadProperty<ChildCollection>(ChildrenProperty, ChildCollection.GetChildCollection(this.ParentID, this.ParentNumber));
    }

    /// <summary>
    /// The new Parent1ID is loaded from the output parameter before the children are saved, because
    /// each child's insert reads parent.ParentID. If anything throws, the manager is disposed
    /// without Commit, so the parent and child writes are rolled back together.
    /// </summary>
    protected override void DataPortal_Insert()
    {
      using (var ctx = TransactionManager<SqlConnection, SqlTransaction>.GetManager(Database.MyDatabaseConnection, false))
      {
        using (var cmd = new SqlCommand("AddParent1", ctx.Connection))
        {
          cmd.Transaction = ctx.Transaction;
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          DoInsertUpdate(cmd);
          cmd.Parameters["@Parent1ID"].Direction = System.Data.ParameterDirection.Output;
          cmd.ExecuteNonQuery();
          LoadProperty<Int32>(Parent1IDProperty, (Int32)(cmd.Parameters["@Parent1ID"].Value));
        }
        // update child objects
        FieldManager.UpdateChildren(this);
        ctx.Commit();
      }
    }
/// <summary>
/// IsDirty also covers the child list, so a change made only to a child still runs UpdateParent1
/// and then saves the children.
/// </summary>
protected override void DataPortal_Update()
    {
      if (base.IsDirty )
      {
        using (var ctx = TransactionManager<SqlConnection, SqlTransaction>.GetManager(Database.MyDatabaseConnection, false))
        {
          using (var cmd = new SqlCommand("UpdateParent1", ctx.Connection))
          {
            cmd.Transaction = ctx.Transaction;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            DoInsertUpdate(cmd);
            cmd.ExecuteNonQuery();
          }
          // update child objects
          FieldManager.UpdateChildren(this);
          ctx.Commit();
        }
      }
    }

    /// <summary>
    /// Parent1ID is sent as an Int32 even on insert, where the caller turns it into an output
    /// parameter afterwards.
    /// </summary>
    private void DoInsertUpdate(SqlCommand cmd)
    {
        cmd.Parameters.AddWithValue("@Parent1ID", ReadProperty<Int32>(Parent1IDProperty)).DbType = System.Data.DbType.Int32;cmd.Parameters.AddWithValue("@Name", ReadProperty<String>(NameProperty)).DbType = System.Data.DbType.String;
    }

    /// <summary>
    /// Forwards this object's own ID, so self-delete and the static DeleteParent1 share one path.
    /// </summary>
    protected override void DataPortal_DeleteSelf()
    {
      DataPortal_Delete(this.Parent1ID);
    }

    /// <summary>
    /// The parent row is deleted first, and then UpdateChildren runs inside the same transaction
    /// before the single commit.
    /// </summary>
    protected void DataPortal_Delete(Int32 parent1ID)
    {
      using (var ctx = TransactionManager<SqlConnection, SqlTransaction>.GetManager(Database.MyDatabaseConnection, false))
      {
        using (var cmd = new SqlCommand("DeleteParent1", ctx.Connection))
        {
          cmd.Transaction = ctx.Transaction;
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Parent1ID", parent1ID);
          cmd.ExecuteNonQuery();
        }
        // remove all child objects
        FieldManager.UpdateChildren(this);
        ctx.Commit();
      }
    }

    #endregion
    /// <summary>
    /// ParentID and ParentNumber are the IMultiParent values that children use to key their rows;
    /// ParentNumber is 1 for every Parent1.
    /// </summary>
    public int ParentID 
    {
      get { return this.Parent1ID; }
    }

    public int ParentNumber 
    {
      get { return 1; }
    }
  }

  #endregion
}
