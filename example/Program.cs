/*
 * Runs one round trip per parent kind with the command-line words as its name: save with two
 * children, reload, drop one child, then delete. Parent1 is deleted by ID through DeleteParent1,
 * while Parent2 is marked with Delete and then saved, so both delete paths run.
 */
using System;

namespace MultiChild
{
  /// <summary>
  /// Saves a Parent1 and a Parent2 of the name given with two children each, fetches them back,
  /// removes a child and deletes them, printing what the database gives back at each step.
  /// </summary>
  public static class Program
  {
    public static void Main(string[] args)
    {
      // Arguments are joined with single spaces, so two words on the command line become one
      // two-word name.
      string name = String.Join(" ", args);

      Parent1 parent1 = Parent1.NewParent1();
      parent1.Name = name;
      parent1.Children.AddNew();
      parent1.Children.AddNew();
      // Only the ID is taken from the object Save returns, and a fresh fetch replaces it, so what
      // is printed comes from the stored rows.
      parent1 = Parent1.GetParent1(parent1.Save().Parent1ID);
      Console.WriteLine("Parent1 {0}: {1}", parent1.Parent1ID, parent1.Name);
      PrintChildren(parent1.Children);
      parent1.Children.Remove(parent1.Children[0]);
      parent1.Save();
      Console.WriteLine("Parent1 {0} after removing a child:", parent1.Parent1ID);
      // The children are read straight from the database by the parent's ParentID and
      // ParentNumber, not from parent1.Children, so the printout shows that the removal was
      // stored.
      PrintChildren(ChildCollection.GetChildCollection(parent1.ParentID, parent1.ParentNumber));
      Parent1.DeleteParent1(parent1.Parent1ID);
      // A fetch of an ID with no row gives a new, empty parent, so this should print IsNew True
      // and 0 children.
      Parent1 deleted1 = Parent1.GetParent1(parent1.Parent1ID);
      Console.WriteLine("Parent1 {0} fetched after the delete: IsNew {1}, Name '{2}', {3} children",
        parent1.Parent1ID, deleted1.IsNew, deleted1.Name, deleted1.Children.Count);

      Parent2 parent2 = Parent2.NewParent2();
      parent2.Name = name;
      parent2.Children.AddNew();
      parent2.Children.AddNew();
      parent2 = Parent2.GetParent2(parent2.Save().Parent2ID);
      Console.WriteLine("Parent2 {0}: {1}", parent2.Parent2ID, parent2.Name);
      PrintChildren(parent2.Children);
      parent2.Children.Remove(parent2.Children[0]);
      parent2.Save();
      Console.WriteLine("Parent2 {0} after removing a child:", parent2.Parent2ID);
      PrintChildren(ChildCollection.GetChildCollection(parent2.ParentID, parent2.ParentNumber));
      // Delete only marks the object; the Save below does the database delete.
      parent2.Delete();
      parent2.Save();
      Parent2 deleted2 = Parent2.GetParent2(parent2.Parent2ID);
      Console.WriteLine("Parent2 {0} fetched after the delete: IsNew {1}, Name '{2}', {3} children",
        parent2.Parent2ID, deleted2.IsNew, deleted2.Name, deleted2.Children.Count);
    }

    private static void PrintChildren(ChildCollection children)
    {
      foreach (Child child in children)
        Console.WriteLine("  Child {0}: ParentID {1}, ParentNumber {2}", child.ChildID, child.ParentID, child.ParentNumber);
    }
  }
}
