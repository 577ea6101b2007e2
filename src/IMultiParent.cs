/*
 * Exposes a parent's key and a fixed number identifying its kind.
 */
namespace MultiChild
{
  internal interface IMultiParent
  {
    int ParentID { get; }
    int ParentNumber { get; }
  }
}
