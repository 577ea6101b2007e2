// Stands in for the Csla framework, which no registry here serves: its editable child list, with the
// members that src/ and a caller use.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Csla
{
  public abstract class BusinessBindingListBase<T, C> : BindingList<C>, IChildList
    where T : BusinessBindingListBase<T, C>
    where C : BusinessBase<C>
  {
    // Removed items that have a row, kept until the owner's save deletes it.
    private readonly List<C> _deletedList = new List<C>();

    public bool IsDirty => _deletedList.Count > 0 || this.Any(item => item.IsDirty);

    // The list has no Save of its own: it is saved only through its owner's FieldManager.
    protected internal void MarkAsChild() { }

    protected internal virtual void Child_Create() { }

    protected override object AddNewCore()
    {
      var item = DataPortal.CreateChild<C>();
      Add(item);
      return item;
    }

    protected override void RemoveItem(int index)
    {
      C item = this[index];
      if (!item.IsNew)
      {
        item.MarkDeleted();
        _deletedList.Add(item);
      }
      base.RemoveItem(index);
    }

    void IChildList.Update(object[] parameters)
    {
      foreach (C item in _deletedList)
        DataPortal.UpdateChild(item, parameters);
      _deletedList.Clear();
      foreach (C item in this)
        DataPortal.UpdateChild(item, parameters);
    }
  }
}
