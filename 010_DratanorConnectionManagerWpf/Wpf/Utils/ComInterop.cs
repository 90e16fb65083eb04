using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    /// <summary>COM helpers that .NET Framework had in Marshal and .NET (Core) has not.</summary>
    public static class ComInterop
    {
        /// <summary>
        /// The vtable slot of a method of an imported COM interface: after the 3 IUnknown methods (7 with IDispatch's),
        /// the interface's methods and accessors in declaration order, as Marshal.GetComSlotForMethodInfo counted them.
        /// </summary>
        public static int GetComSlotForMethodInfo(MethodInfo method)
        {
            var type = method.DeclaringType;
            var interfaceType = type.GetCustomAttribute<InterfaceTypeAttribute>()?.Value ?? ComInterfaceType.InterfaceIsDual;
            var firstSlot = interfaceType == ComInterfaceType.InterfaceIsIUnknown ? 3 : 7;
            var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderBy(m => m.MetadataToken)
                .ToList();
            return firstSlot + methods.IndexOf(method);
        }
    }
}
