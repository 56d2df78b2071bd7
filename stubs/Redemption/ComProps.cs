// Part of the Redemption stand-in: late-bound reads of Outlook objects (the stand-in does not reference the Outlook
// interop stand-in); members are looked up on the object's class and on its interfaces.
using System;
using System.Linq;
using System.Reflection;

namespace Redemption
{
    internal static class ComProps
    {
        public static bool Has(object target, string name) => Find(target, t => t.GetProperty(name)) != null;

        public static object Get(object target, string name)
        {
            return target == null ? null : Find(target, t => t.GetProperty(name))?.GetValue(target);
        }

        public static object Invoke(object target, string name, params object[] args)
        {
            var method = Find(target, t => t.GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length >= args.Length))
                ?? throw new MissingMethodException(target.GetType().FullName, name);
            var parameters = method.GetParameters();
            var all = parameters.Select((p, i) => i < args.Length ? args[i] : Type.Missing).ToArray();
            return method.Invoke(target, all);
        }

        private static T Find<T>(object target, Func<Type, T> lookup) where T : MemberInfo
        {
            var type = target.GetType();
            return lookup(type) ?? type.GetInterfaces().Select(lookup).FirstOrDefault(m => m != null);
        }
    }
}
