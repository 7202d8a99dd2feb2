/*
 * Filters a key event stream down to presses that match any of the given combos. The modifiers
 * must be exactly equal to Keyboard.Modifiers at that moment, so Ctrl+S does not match
 * Ctrl+Shift+S. Matching events are marked handled.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Reactive.Linq;

namespace DraviDor.ViewModel
{
    public static class KeyBindingExtensions
    {
        public static IObservable<KeyEventArgs> KeyBinding(this IObservable<KeyEventArgs> source, params KeyCombo[] keys)
        {
            return source
                .Where(x => keys.Any(combo => (x.Key == combo.Key) && Keyboard.Modifiers == combo.Modifiers))
                .Do(x => {
                    x.Handled = true;
                });
        }
    }
}
