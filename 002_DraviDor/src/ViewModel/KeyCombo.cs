/*
 * Pairs a key with the exact modifiers it requires. The implicit conversion lets a bare Key stand
 * for that key with ModifierKeys.None.
 */
using System.Windows.Input;

namespace DraviDor.ViewModel
{
    public class KeyCombo
    {
        public Key Key { get; private set; }
        public ModifierKeys Modifiers { get; private set; }

        public KeyCombo(Key key, ModifierKeys modifiers)
        {
            this.Key = key;
            this.Modifiers = modifiers;
        }

		public static implicit operator KeyCombo(Key key)
		{
			return new KeyCombo(key, ModifierKeys.None);
		}
    }
}
