using ReactiveUI;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.UI.Helpers
{
    public static class ReactiveObjectExtensions
    {
        public static IObservable<TValue> ObservableForPropertyValue<TViewModel, TValue>(this TViewModel source, Expression<Func<TViewModel, TValue>> property)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            // Both flags false (after the change, skipInitial false): the current value is emitted
            // at once on subscribe, then each later change.
            return source.ObservableForProperty(property, false, false).Select(c => c.Value);
        }

        /// <summary>
        /// Emits on every later property change of the source, whichever the property.
        /// </summary>
        public static IObservable<PropertyChangedEventArgs> ObservableForAnyProperty<TViewModel>(this TViewModel source) where TViewModel : INotifyPropertyChanged
        {
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => source.PropertyChanged += h, h => source.PropertyChanged -= h)
                .Select(e => e.EventArgs);
        }
    }
}
