/*
 * Holds the Child objects that belong to one parent, identified by a parent ID and a parent
 * number. The public GetChildCollection goes through the data portal with a Criteria pair, runs
 * the GetChildCollection procedure and builds one Child per returned row. The internal overload
 * builds the list from a reader the caller has already opened. Either way the list is marked as a
 * child, so it is saved through its parent.
 */
using System;
using Csla;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Csla.Data;

namespace MultiChild
{
  #region ChildCollection

  [
  Serializable()
  ]
  public class ChildCollection : BusinessBindingListBase<ChildCollection, Child>
  {
    #region Business Methods

    internal static ChildCollection GetChildCollection(SafeDataReader dr)
    {
      ChildCollection coll = new ChildCollection();
      coll.MarkAsChild();
      coll.Fetch(dr);
      return coll;
    }

    #endregion

    #region Constructor

    /// <summary>
    /// List-changed events are off while the flags are set, so construction fires no change
    /// notifications.
    /// </summary>
    private ChildCollection()
    {
      this.RaiseListChangedEvents = false;

      this.AllowNew = true;
      this.AllowEdit = true;
      this.AllowRemove = true;

      this.RaiseListChangedEvents = true;
    }

    #endregion

    #region Data Access routines

    [Serializable()]
    protected class Criteria
    {
      private Int32 _parentID;public Int32 ParentID
      {
        get { return _parentID; }
        set { _parentID = value; }
      }

      private Int32 _parentNumber;public Int32 ParentNumber
      {
        get { return _parentNumber; }
        set { _parentNumber = value; }
      }
public Criteria(Int32 parentID, Int32 parentNumber)
      {
        ParentID = parentID;
        ParentNumber = parentNumber;
      }

      /// <summary>
      /// Two criteria are equal when both ParentID and ParentNumber match. The hash joins both
      /// numbers into one string, so ParentID 12 with ParentNumber 3 hashes "Criteria123".
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj is Criteria)
        {
          Criteria c = (Criteria)obj;
          if (!ParentID.Equals(c.ParentID))
            return false;
          if (!ParentNumber.Equals(c.ParentNumber))
            return false;

          return true;

        }
        else
          return false;
      }

      public override int GetHashCode()
      {
        return ("Criteria" + this.ParentID.ToString() + this.ParentNumber.ToString()).GetHashCode();
      }

    }

    /// <summary>
    /// Uses a plain connection manager without a transaction, since it only reads.
    /// </summary>
    protected void DataPortal_Fetch(Criteria crit)
    {
      using (var ctx = ConnectionManager<SqlConnection>.GetManager(Database.MyDatabaseConnection, false))
      {
        using (var cmd = new SqlCommand("GetChildCollection", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@ParentID", crit.ParentID);
          cmd.Parameters.AddWithValue("@ParentNumber", crit.ParentNumber);
          LoadCollection(cmd);
        }
      }
    }

    private void LoadCollection(SqlCommand cmd)
    {
      using (var dr = new SafeDataReader(cmd.ExecuteReader()))
      {
        Fetch(dr);
      }
    }

    /// <summary>
    /// Notifications are paused for the bulk add and are turned back on only after the reader runs
    /// out of rows.
    /// </summary>
    private void Fetch(SafeDataReader dr)
    {
      this.RaiseListChangedEvents = false;
      while (dr.Read())
      {
        // Load data in collection
        this.Add(Child.GetChild(dr));
      }
      this.RaiseListChangedEvents = true;
    }

    

    public static ChildCollection GetChildCollection(Int32 ParentID, Int32 ParentNumber)
    {
      ChildCollection coll = DataPortal.Fetch<ChildCollection>(new Criteria(ParentID, ParentNumber));
      coll.MarkAsChild();
      return coll;
    }


    #endregion

  }

  #endregion

}
