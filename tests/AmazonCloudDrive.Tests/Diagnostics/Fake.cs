using System;
using System.Collections.Generic;
using System.Reflection;

namespace AmazonCloudDrive.Tests.Diagnostics
{
    /// <summary>
    /// An interface answered from a table: a property or method found there gives its value (a
    /// Func&lt;object[], object&gt; is called with the arguments), a setter stores into it, anything
    /// else gives its type's default. Calls are recorded.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private IDictionary<string, object> _values;

        public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

        public static T Of(IDictionary<string, object> values = null)
        {
            var fake = Create<T, Fake<T>>();
            ((Fake<T>)(object)fake)._values = values ?? new Dictionary<string, object>();
            return fake;
        }

        public static Fake<T> Of(T fake) => (Fake<T>)(object)fake;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var accessor = method.IsSpecialName && (method.Name.StartsWith("get_") || method.Name.StartsWith("set_"));
            var name = accessor ? method.Name.Substring(4) : method.Name;
            if (accessor && method.Name.StartsWith("set_"))
            {
                _values[name] = args[0];
                return null;
            }

            lock (Calls)
            {
                Calls.Add((name, args));
            }

            if (_values.TryGetValue(name, out var value))
            {
                return value is Func<object[], object> answer ? answer(args) : value;
            }

            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
