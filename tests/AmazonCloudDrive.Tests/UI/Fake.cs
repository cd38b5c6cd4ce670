using System;
using System.Collections.Generic;
using System.Reflection;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// An interface stand-in for the tests: property getters answer what was set (or the type's
    /// default), setters record, methods answer the default.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static T Create(Action<Fake<T>> setup = null)
        {
            var proxy = DispatchProxy.Create<T, Fake<T>>();
            setup?.Invoke((Fake<T>)(object)proxy);
            return proxy;
        }

        public static Fake<T> Of(T proxy) => (Fake<T>)(object)proxy;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name;
            if (name.StartsWith("set_", StringComparison.Ordinal))
            {
                Values[name.Substring(4)] = args[0];
                return null;
            }

            var key = name.StartsWith("get_", StringComparison.Ordinal) ? name.Substring(4) : name;
            if (Values.TryGetValue(key, out var value))
            {
                return value;
            }

            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
