// Stands in for Xamarin.Mac ObjCRuntime.Selector, ObjCRuntime (Xamarin.Mac Objective-C bridge): a selector is kept as its name; target/action calls find the [Export]ed method of that name.
using System;
using Foundation;

namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
        public override bool Equals(object obj) => obj is Selector other && other.Name == Name;
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
        /// <summary>Calls the method of target exported under this selector (or named like it); false when there is none.</summary>
        internal bool TryInvoke(object target, params object[] args) => TryInvoke(target, out _, args);
        /// <summary>The same, with what the method returns.</summary>
        internal bool TryInvoke(object target, out object result, params object[] args)
        {
            result = null;
            if (target == null || Name == null) return false;
            var plain = Name.TrimEnd(':');
            foreach (var method in target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                var export = (ExportAttribute)Attribute.GetCustomAttribute(method, typeof(ExportAttribute));
                if ((export?.Selector == Name) || (export == null && method.Name == plain) || (export?.Selector?.TrimEnd(':') == plain))
                {
                    var parameters = method.GetParameters();
                    var values = new object[parameters.Length];
                    for (var i = 0; i < parameters.Length && i < args.Length; i++) values[i] = args[i];
                    result = method.Invoke(target, values);
                    return true;
                }
            }
            return false;
        }
    }
}
