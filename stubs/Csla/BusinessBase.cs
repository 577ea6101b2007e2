// Stands in for the Csla framework, which no registry here serves: the members of its business
// base class that src/ calls, and Delete and Save for a caller.
using System;
using System.Linq.Expressions;

namespace Csla
{
  public abstract class BusinessBase<T> where T : BusinessBase<T>
  {
    private bool _isNew = true;
    private bool _isDirty = true;
    private bool _isDeleted;
    private bool _isChild;

    protected FieldDataManager FieldManager { get; } = new FieldDataManager();

    protected BusinessRules BusinessRules { get; } = new BusinessRules();

    /// <summary>
    /// The expression and friendly name are ignored in this stub, and only the relationship is
    /// kept, whereas Csla uses them to name the property.
    /// </summary>
    protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> property, string friendlyName,
      RelationshipTypes relationship = RelationshipTypes.None)
    {
      return new PropertyInfo<P>(relationship);
    }

    protected P GetProperty<P>(PropertyInfo<P> property) => ReadProperty(property);

    protected P ReadProperty<P>(PropertyInfo<P> property)
    {
      return FieldManager.Values.TryGetValue(property, out var value) ? (P)value : default;
    }

    protected void SetProperty<P>(PropertyInfo<P> property, P value)
    {
      if (!Equals(ReadProperty(property), value))
      {
        LoadProperty(property, value);
        _isDirty = true;
      }
    }

    protected void LoadProperty<P>(PropertyInfo<P> property, P value)
    {
      FieldManager.Values[property] = value;
    }

    public bool IsNew => _isNew;

    public bool IsDeleted => _isDeleted;

    /// <summary>Its own change, or a change in one of its child lists.</summary>
    public bool IsDirty => _isDirty || FieldManager.IsDirty;

    protected internal void MarkAsChild() => _isChild = true;

    protected internal void MarkOld()
    {
      _isNew = false;
      _isDirty = false;
    }

    internal void MarkDeleted()
    {
      _isDeleted = true;
      _isDirty = true;
    }

    public void Delete() => MarkDeleted();

    /// <summary>
    /// This stub checks no validation rules, whereas Csla's Save refuses an invalid object.
    /// </summary>
    public T Save()
    {
      if (_isChild)
        throw new NotSupportedException("A child object is saved through its parent.");
      if (!IsDirty)
        return (T)this;
      if (_isDeleted)
      {
        if (!_isNew)
          DataPortal_DeleteSelf();
        _isNew = true;
        _isDeleted = false;
      }
      else
      {
        if (_isNew)
          DataPortal_Insert();
        else
          DataPortal_Update();
        MarkOld();
      }
      return (T)this;
    }

    protected internal virtual void DataPortal_Create() { }

    protected internal virtual void DataPortal_Insert() { }

    protected internal virtual void DataPortal_Update() { }

    protected internal virtual void DataPortal_DeleteSelf() { }

    protected internal virtual void Child_Create() { }
  }
}
