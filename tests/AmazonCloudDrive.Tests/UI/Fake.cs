using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// An interface stand-in for the tests: property getters answer what was set (or a default),
    /// setters record, methods answer the default.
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

            var type = method.ReturnType;
            if (type == typeof(void))
            {
                return null;
            }

            // Streams never fire, schedulers run at once, tasks are done, and an interface is
            // answered by a fake of its own, kept so the same one comes back.
            object answer = type.IsValueType ? Activator.CreateInstance(type)
                : type == typeof(IScheduler) ? ImmediateScheduler.Instance
                : type == typeof(Task) ? Task.CompletedTask
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) ? typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, new object[] { null })
                : Of(type);
            if (answer != null && !type.IsValueType)
            {
                Values[key] = answer;
            }

            return answer;
        }

        /// <summary>
        /// What stands for an interface nothing else gives: a stream that never fires, or a fake.
        /// </summary>
        public static object Of(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IObservable<>))
            {
                return typeof(Observable).GetMethod(nameof(Observable.Never), Type.EmptyTypes).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, null);
            }

            return type.IsInterface && !type.IsGenericType
                ? typeof(Fake<>).MakeGenericType(type).GetMethod(nameof(Create)).Invoke(null, new object[] { null })
                : null;
        }
    }
}
