// Stands in for the Csla framework, which no registry here serves: its data portal, run locally. It
// makes each object through its private constructor and finds the data access methods by name.
using System;
using System.Linq;
using System.Reflection;

namespace Csla
{
  public static class DataPortal
  {
    public static T Create<T>()
    {
      T obj = New<T>();
      Call(obj, "DataPortal_Create");
      return obj;
    }

    /// <summary>The fetch code marks the object old when it finds its row.</summary>
    public static T Fetch<T>(object criteria)
    {
      T obj = New<T>();
      Call(obj, "DataPortal_Fetch", criteria);
      return obj;
    }

    public static void Delete<T>(object criteria)
    {
      Call(New<T>(), "DataPortal_Delete", criteria);
    }

    public static T CreateChild<T>()
    {
      T obj = New<T>();
      Call(obj, "MarkAsChild");
      Call(obj, "Child_Create");
      return obj;
    }

    internal static void UpdateChild<C>(C child, object[] parameters) where C : BusinessBase<C>
    {
      if (child.IsDeleted)
        Call(child, "Child_DeleteSelf", parameters);
      else if (child.IsNew)
        Call(child, "Child_Insert", parameters);
      else if (child.IsDirty)
        Call(child, "Child_Update", parameters);
    }

    private static T New<T>() => (T)Activator.CreateInstance(typeof(T), nonPublic: true);

    // Runs the method of that name whose parameters take the arguments, else the one that takes none.
    private static void Call(object obj, string name, params object[] args)
    {
      var methods = obj.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(m => m.Name == name).ToList();
      MethodInfo method = methods.FirstOrDefault(m => Takes(m, args))
        ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0)
        ?? throw new MissingMethodException(obj.GetType().Name, name);
      method.Invoke(obj, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
    }

    private static bool Takes(MethodInfo method, object[] args)
    {
      var parameters = method.GetParameters();
      return parameters.Length == args.Length
        && parameters.Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])).All(fits => fits);
    }
  }
}
