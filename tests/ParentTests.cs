/*
 * Integration tests that make their own Parent1 and Parent2 rows through the business objects,
 * then read them back by a fresh fetch or by ChildCollection.GetChildCollection. They check names,
 * child IDs and the ParentID and ParentNumber pair on every child, with number 1 for Parent1
 * children and 2 for Parent2. One test forces a Parent1 and a Parent2 with equal IDs to show that
 * the number keeps their children apart. Rename writes to a table directly, past the objects.
 */
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace MultiChild
{
  // Runs against the database that stubs/mariadb.sh starts; each test makes its own rows.
  public class ParentTests
  {
    /// <summary>
    /// Builds the parent with the given number of new children and stores all of it in one Save.
    /// Zero children gives a childless parent, which the equal-ID test relies on.
    /// </summary>
    private static Parent1 NewParent1(string name, int children)
    {
      Parent1 p = Parent1.NewParent1();
      p.Name = name;
      for (int i = 0; i < children; i++)
        p.Children.AddNew();
      return p.Save();
    }

    private static Parent2 NewParent2(string name, int children)
    {
      Parent2 p = Parent2.NewParent2();
      p.Name = name;
      for (int i = 0; i < children; i++)
        p.Children.AddNew();
      return p.Save();
    }

    /// <summary>
    /// Both ID lists are sorted before they are compared, so children may come back in any order.
    /// Every child must also carry exactly the expected pair. An empty childIDs passes only for an
    /// empty collection.
    /// </summary>
    private static void AssertChildren(ChildCollection children, int parentID, int parentNumber, params int[] childIDs)
    {
      Assert.Equal(childIDs.OrderBy(id => id), children.Select(c => c.ChildID).OrderBy(id => id));
      Assert.All(children, c => Assert.Equal((parentID, parentNumber), (c.ParentID, c.ParentNumber)));
    }

    // Renames a row behind the objects' back.
    private static void Rename(string table, int id, string name)
    {
      using (var cn = new SqlConnection { ConnectionString = ConfigurationManager.ConnectionStrings["MyDatabase"].ConnectionString })
      {
        cn.Open();
        // The table name goes into the SQL text, and its key column is that name plus ID, so
        // "Parent1" updates by Parent1ID. The name and the ID are passed as parameters.
        using (var cmd = new SqlCommand($"UPDATE {table} SET Name = @Name WHERE {table}ID = @ID", cn))
        {
          cmd.Parameters.AddWithValue("@Name", name);
          cmd.Parameters.AddWithValue("@ID", id);
          cmd.ExecuteNonQuery();
        }
      }
    }

    [Fact]
    public void NewParent1WithChildrenIsSaved()
    {
      Parent1 p = NewParent1("new 1", 2);
      Assert.NotEqual(0, p.Parent1ID);
      Parent1 read = Parent1.GetParent1(p.Parent1ID);
      Assert.Equal("new 1", read.Name);
      AssertChildren(read.Children, p.Parent1ID, 1, p.Children.Select(c => c.ChildID).ToArray());
    }

    [Fact]
    public void NewParent2WithChildrenIsSaved()
    {
      Parent2 p = NewParent2("new 2", 2);
      Assert.NotEqual(0, p.Parent2ID);
      Parent2 read = Parent2.GetParent2(p.Parent2ID);
      Assert.Equal("new 2", read.Name);
      AssertChildren(read.Children, p.Parent2ID, 2, p.Children.Select(c => c.ChildID).ToArray());
    }

    [Fact]
    public void FetchedParent1IsOldAndUnchanged()
    {
      Parent1 read = Parent1.GetParent1(NewParent1("fetch 1", 1).Parent1ID);
      Assert.False(read.IsNew);
      Assert.False(read.IsDirty);
      Assert.Single(read.Children);
    }

    [Fact]
    public void FetchedParent2IsOldAndUnchanged()
    {
      Parent2 read = Parent2.GetParent2(NewParent2("fetch 2", 1).Parent2ID);
      Assert.False(read.IsNew);
      Assert.False(read.IsDirty);
      Assert.Single(read.Children);
    }

    [Fact]
    public void AnIDWithNoRowGivesANewEmptyParent()
    {
      Parent1 p1 = Parent1.GetParent1(-1);
      Parent2 p2 = Parent2.GetParent2(-1);
      Assert.True(p1.IsNew && p2.IsNew);
      Assert.Empty(p1.Children);
      Assert.Empty(p2.Children);
    }

    [Fact]
    public void EditedParent1IsSaved()
    {
      Parent1 p = Parent1.GetParent1(NewParent1("edit 1", 2).Parent1ID);
      // Child 0 is removed below, so the stored set should be this child plus the one added next.
      int kept = p.Children[1].ChildID;
      p.Name = "edited 1";
      Child added = p.Children.AddNew();
      p.Children.Remove(p.Children[0]);
      p.Save();
      Parent1 read = Parent1.GetParent1(p.Parent1ID);
      Assert.Equal("edited 1", read.Name);
      AssertChildren(read.Children, p.Parent1ID, 1, kept, added.ChildID);

      // An unchanged object makes no database call, so a change made behind it stays.
      Rename("Parent1", p.Parent1ID, "renamed 1");
      p.Save();
      Assert.Equal("renamed 1", Parent1.GetParent1(p.Parent1ID).Name);
    }

    [Fact]
    public void EditedParent2IsSaved()
    {
      Parent2 p = Parent2.GetParent2(NewParent2("edit 2", 2).Parent2ID);
      int kept = p.Children[1].ChildID;
      p.Name = "edited 2";
      Child added = p.Children.AddNew();
      p.Children.Remove(p.Children[0]);
      p.Save();
      Parent2 read = Parent2.GetParent2(p.Parent2ID);
      Assert.Equal("edited 2", read.Name);
      AssertChildren(read.Children, p.Parent2ID, 2, kept, added.ChildID);

      Rename("Parent2", p.Parent2ID, "renamed 2");
      p.Save();
      Assert.Equal("renamed 2", Parent2.GetParent2(p.Parent2ID).Name);
    }

    [Fact]
    public void AChildAddedAndRemovedBeforeTheSaveIsNeverStored()
    {
      Parent1 p = Parent1.NewParent1();
      p.Children.AddNew();
      // AddNew returns the child it added, so this second child is removed before it is ever
      // saved. Only the first child should reach the database.
      p.Children.Remove(p.Children.AddNew());
      p.Save();
      AssertChildren(ChildCollection.GetChildCollection(p.Parent1ID, 1), p.Parent1ID, 1, p.Children[0].ChildID);
    }

    [Fact]
    public void Parent1DeletedByIDIsGone()
    {
      int id = NewParent1("delete 1", 2).Parent1ID;
      Parent1.DeleteParent1(id);
      // A new object from the fetch means no row was found for the deleted ID.
      Assert.True(Parent1.GetParent1(id).IsNew);
      // The children stored under this ID and parent number 1 must be gone as well.
      Assert.Empty(ChildCollection.GetChildCollection(id, 1));
    }

    [Fact]
    public void Parent2DeletedByIDIsGone()
    {
      int id = NewParent2("delete 2", 2).Parent2ID;
      Parent2.DeleteParent2(id);
      Assert.True(Parent2.GetParent2(id).IsNew);
      Assert.Empty(ChildCollection.GetChildCollection(id, 2));
    }

    [Fact]
    public void FetchedParent1DeletedIsGone()
    {
      Parent1 p = Parent1.GetParent1(NewParent1("delete self 1", 2).Parent1ID);
      p.Delete();
      p.Save();
      Assert.True(Parent1.GetParent1(p.Parent1ID).IsNew);
      Assert.Empty(ChildCollection.GetChildCollection(p.Parent1ID, 1));
    }

    [Fact]
    public void FetchedParent2DeletedIsGone()
    {
      Parent2 p = Parent2.GetParent2(NewParent2("delete self 2", 2).Parent2ID);
      p.Delete();
      p.Save();
      Assert.True(Parent2.GetParent2(p.Parent2ID).IsNew);
      Assert.Empty(ChildCollection.GetChildCollection(p.Parent2ID, 2));
    }

    [Fact]
    public void Parent1AndParent2OfOneIDKeepTheirChildrenApart()
    {
      Parent1 p1 = NewParent1("apart 1", 0);
      Parent2 p2 = NewParent2("apart 2", 0);
      // Saves more childless parents of whichever kind has the lower ID until both IDs match. For
      // example, with Parent1 at 7 and Parent2 at 5, it saves two more Parent2 rows, which reach 6
      // and then 7 if IDs rise by one.
      while (p1.Parent1ID != p2.Parent2ID)
        if (p1.Parent1ID < p2.Parent2ID)
          p1 = NewParent1("apart 1", 0);
        else
          p2 = NewParent2("apart 2", 0);
      p1.Children.AddNew();
      p1.Save();
      p2.Children.AddNew();
      p2.Children.AddNew();
      p2.Save();
      int id = p1.Parent1ID;
      // The IDs are the same and only the parent number differs, so the lookup for number 1 must
      // see just Parent1's one child and the lookup for number 2 just Parent2's two.
      AssertChildren(ChildCollection.GetChildCollection(id, 1), id, 1, p1.Children[0].ChildID);
      AssertChildren(ChildCollection.GetChildCollection(id, 2), id, 2, p2.Children.Select(c => c.ChildID).ToArray());
    }
  }
}
