/*
 * A CSLA editable business object for one parent record with an ID and a name, which owns a child
 * collection keyed by that ID together with the fixed parent number 2. The static factories go
 * through DataPortal, which invokes the matching DataPortal_ methods. Fetch runs the GetParent2
 * stored procedure and then loads the children. Insert, update and delete each run a stored
 * procedure and then save the children inside one transaction, committing only after both steps
 * succeed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
namespace MultiChild
{
  [Serializable()]
  public class Parent2 : BusinessBase<Parent2>, IMultiParent
  {
    public int ParentID => Parent2ID;
    /// <summary>
    /// Always 2 for this type and passed with ParentID when loading children, so children of
    /// different parent kinds can share ID values.
    /// </summary>
    public int ParentNumber => 2;
    public static PropertyInfo<int> Parent2IDProperty = RegisterProperty<int>(p => p.Parent2ID, "Parent2 ID");
    public int Parent2ID
    {
      get {return GetProperty(Parent2IDProperty);}
      set {SetProperty(Parent2IDProperty,value);}
    }
    public static PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, "Name");
    public string Name
    {
      get {return GetProperty(NameProperty);}
      set {SetProperty(NameProperty,value);}
    }
    /// <summary>
    /// Registered as a child relationship, so FieldManager.UpdateChildren saves the collection and
    /// its changes make this object dirty.
    /// </summary>
    public static PropertyInfo<ChildCollection> ChildrenProperty
      = RegisterProperty<ChildCollection>(p => p.Children, "Children", RelationshipTypes.Child);
    public ChildCollection Children => GetProperty(ChildrenProperty);

    public static Parent2 NewParent2()
    {
      return DataPortal.Create<Parent2>();
    }

    public static Parent2 GetParent2(int parent2ID)
    {
      return DataPortal.Fetch<Parent2>(parent2ID);
    }

    public static void DeleteParent2(int parent2ID)
    {
      DataPortal.Delete<Parent2>(parent2ID);
    }

    /// <summary>
    /// Private, so instances come only from the DataPortal factories.
    /// </summary>
    private Parent2()
    {
    }

    [RunLocal()]
    protected override void DataPortal_Create()
    {
      // An empty collection is loaded here so that Children is never null on a new object;
      // RunLocal keeps this on the caller's side.
      LoadProperty(ChildrenProperty, DataPortal.CreateChild<ChildCollection>());
      BusinessRules.CheckRules();
      base.DataPortal_Create();
    }

    protected void DataPortal_Fetch(int parent2ID)
    {
      using (var ctx = ConnectionManager<SqlConnection>.GetManager(Database.MyDatabaseConnection, false))
      {
        using (var cmd = new SqlCommand("GetParent2", ctx.Connection))
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Parent2ID", parent2ID);
          Fetch(cmd);
        }
      }
      FetchChildren(parent2ID);
    }

    private void Fetch(SqlCommand cmd)
    {
      using (var dr = new SafeDataReader(cmd.ExecuteReader()))
      {
        // With no matching row, MarkOld is skipped and the object stays new with default values,
        // yet its rules are still checked.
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
      LoadProperty(Parent2IDProperty, dr.GetInt32("Parent2ID"));
      LoadProperty(NameProperty, dr.GetString("Name"));
    }
    
    private void FetchChildren(int parent2ID)
    {
      // Reads ParentID, which is only set once Fetch has loaded the row, so this must run after
      // Fetch.
      LoadProperty(ChildrenProperty, ChildCollection.GetChildCollection(ParentID, ParentNumber));
    }

    protected override void DataPortal_Insert()
    {
      using (var ctx = TransactionManager<SqlConnection, SqlTransaction>.GetManager(Database.MyDatabaseConnection, false))
      {
        using (var cmd = new SqlCommand("AddParent2", ctx.Connection))
        {
          cmd.Transaction = ctx.Transaction;
          cmd.CommandType = CommandType.StoredProcedure;
          DoInsertUpdate(cmd);
          // DoInsertUpdate has already added this parameter, so only its direction changes here,
          // and the procedure writes the generated key into it.
          cmd.Parameters["@Parent2ID"].Direction = ParameterDirection.Output;
          cmd.ExecuteNonQuery();
          // LoadProperty stores the new key without running rules or marking the object dirty.
          LoadProperty(Parent2IDProperty, (int)cmd.Parameters["@Parent2ID"].Value);
        }
        // Children are saved after the parent row so that they see the new key, and an exception
        // before Commit leaves all of the work uncommitted.
        FieldManager.UpdateChildren(this);
        ctx.Commit();
      }
    }

    protected override void DataPortal_Update()
    {
      // IsDirty is also true when only the children changed, and in that case UpdateParent2 still
      // runs.
      if (IsDirty)
      {
        using (var ctx = TransactionManager<SqlConnection, SqlTransaction>.GetManager(Database.MyDatabaseConnection, false))
        {
          using (var cmd = new SqlCommand("UpdateParent2", ctx.Connection))
          {
            cmd.Transaction = ctx.Transaction;
            cmd.CommandType = CommandType.StoredProcedure;
            DoInsertUpdate(cmd);
            cmd.ExecuteNonQuery();
          }
          FieldManager.UpdateChildren(this);
          ctx.Commit();
        }
      }
    }

    private void DoInsertUpdate(SqlCommand cmd)
    {
      cmd.Parameters.AddWithValue("@Parent2ID", ReadProperty(Parent2IDProperty)).DbType = DbType.Int32;
      cmd.Parameters.AddWithValue("@Name", ReadProperty(NameProperty)).DbType = DbType.String;
    }

    protected override void DataPortal_DeleteSelf()
    {
      // Deletes by the current Parent2ID, using the same path as the static delete.
      DataPortal_Delete(Parent2ID);
    }

    protected void DataPortal_Delete(int parent2ID)
    {
      using (var ctx = TransactionManager<SqlConnection, SqlTransaction>.GetManager(Database.MyDatabaseConnection, false))
      {
        using (var cmd = new SqlCommand("DeleteParent2", ctx.Connection))
        {
          cmd.Transaction = ctx.Transaction;
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Parent2ID", parent2ID);
          cmd.ExecuteNonQuery();
        }
        FieldManager.UpdateChildren(this);
        ctx.Commit();
      }
    }
  }
}
