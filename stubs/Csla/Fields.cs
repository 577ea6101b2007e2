// Stands in for the Csla framework, which no registry here serves: property registration, field
// storage and the rule check of its business objects, as src/ calls them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Csla
{
  public enum RelationshipTypes
  {
    None,
    Child
  }

  public interface IPropertyInfo
  {
    RelationshipTypes Relationship { get; }
  }

  public class PropertyInfo<T> : IPropertyInfo
  {
    internal PropertyInfo(RelationshipTypes relationship)
    {
      Relationship = relationship;
    }

    public RelationshipTypes Relationship { get; }
  }

  internal interface IChildList
  {
    bool IsDirty { get; }

    void Update(object[] parameters);
  }

  public class FieldDataManager
  {
    internal readonly Dictionary<IPropertyInfo, object> Values = new Dictionary<IPropertyInfo, object>();

    private IEnumerable<IChildList> Children => Values
      .Where(entry => entry.Key.Relationship == RelationshipTypes.Child).Select(entry => entry.Value).OfType<IChildList>();

    internal bool IsDirty => Children.Any(child => child.IsDirty);

    /// <summary>Saves each child list with the parameters given, which its items' Child_Insert takes.</summary>
    public void UpdateChildren(params object[] parameters)
    {
      foreach (IChildList child in Children)
        child.Update(parameters);
    }
  }

  public class BusinessRules
  {
    // The business objects register no rules, so there is nothing to check.
    public void CheckRules() { }
  }

  /// <summary>Everything runs locally here, so this only marks the method.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class RunLocalAttribute : Attribute
  {
  }
}
