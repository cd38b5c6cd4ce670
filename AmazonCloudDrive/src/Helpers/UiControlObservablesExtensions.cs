/*
 * Turns AppKit control events into Rx observables so view models can compose them, for example
 * with PublishIntent. Each method uses Observable.FromEventPattern, which adds the handler when
 * the observable is subscribed and removes it when the subscription is disposed. Nothing is
 * attached to the control until someone subscribes. Buttons, button cells and text fields emit
 * Unit, so subscribers read any state from the control themselves; the slider emits its integer
 * value instead.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using AppKit;
using NullGuard;

namespace Amazon.CloudDrive.Helpers
{
    public static class UiControlObservablesExtensions
    {
        public static IObservable<Unit> AsObservable(this NSButton source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // Each subscription attaches its own Activated handler, so two subscribers mean two
            // handlers on the button.
            return Observable.FromEventPattern(
                       (EventHandler h) => source.Activated += h,
                       (EventHandler h) => source.Activated -= h)
                       .Select(_ => Unit.Default)
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(IObservable<Unit>)} {nameof(UiControlObservablesExtensions)}::{nameof(AsObservable)}({nameof(NSButton)})' is null.");
        }
        
        public static IObservable<Unit> TextChangedAsObservable(this NSTextField source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // Emits once for each Changed event; the payload carries no text, so subscribers must
            // read the field's value themselves.
            return Observable.FromEventPattern(
                    (EventHandler h) => source.Changed += h,
                    (EventHandler h) => source.Changed -= h)
                .Select(_ => Unit.Default)
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(IObservable<Unit>)} {nameof(UiControlObservablesExtensions)}::{nameof(TextChangedAsObservable)}({nameof(NSTextField)})' is null.");
        }
        
        public static IObservable<Unit> EditingEndedAsObservable(this NSTextField source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // Unlike TextChangedAsObservable, this emits only when the field raises EditingEnded,
            // not for each edit.
            return Observable.FromEventPattern(
                    (EventHandler h) => source.EditingEnded += h,
                    (EventHandler h) => source.EditingEnded -= h)
                .Select(_ => Unit.Default)
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(IObservable<Unit>)} {nameof(UiControlObservablesExtensions)}::{nameof(EditingEndedAsObservable)}({nameof(NSTextField)})' is null.");
        }
        
        /// <summary>
        /// The same pattern as the NSButton overload, for a standalone button cell's Activated
        /// event.
        /// </summary>
        public static IObservable<Unit> AsObservable(this NSButtonCell source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return Observable.FromEventPattern(
                        (EventHandler h) => source.Activated += h,
                        (EventHandler h) => source.Activated -= h)
                       .Select(_ => Unit.Default)
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(IObservable<Unit>)} {nameof(UiControlObservablesExtensions)}::{nameof(AsObservable)}({nameof(NSButtonCell)})' is null.");
        }
        
        public static IObservable<int> AsObservable(this NSSlider source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // IntValue is read when each event is delivered, not captured from the event
            // arguments. Example: a slider set to 42 when Activated fires emits 42.
            return Observable.FromEventPattern(
                        (EventHandler h) => source.Activated += h,
                        (EventHandler h) => source.Activated -= h)
                       .Select(_ => source.IntValue)
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(IObservable<int>)} {nameof(UiControlObservablesExtensions)}::{nameof(AsObservable)}({nameof(NSSlider)})' is null.");
        }
    }
}
