/*
 * Maps key presses to actions. KeyBindingSet holds two tables: strokes of key plus modifiers, each
 * with an action and a guard, and state keys whose callback gets true on press and false on
 * release. The caller feeds it KeyPressed and KeyReleased. ICAKeyBindings fills a global set with
 * paste, undo and redo, and an editor set with onion-skin, frame capture, tab switching and frame
 * duplication.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DraviDor.Model;

namespace DraviDor.View2
{
	public class KeyBindingSet
	{
		/// <summary>
		/// A lookup needs the key and modifiers to match exactly, so a binding for Ctrl+V does not
		/// fire on Ctrl+Shift+V. Adding the same stroke twice makes Dictionary.Add throw.
		/// </summary>
		private Dictionary<KeyStroke, Tuple<Action, Func<bool>>> bindings = new Dictionary<KeyStroke, Tuple<Action, Func<bool>>>();
		private Dictionary<Key, Action<bool>> stateButtons = new Dictionary<Key, Action<bool>>();
		
		private class KeyStroke
		{
            public Key Key { get; private set; }
            public ModifierKeys Modifiers { get; private set; }

            public KeyStroke(Key key, ModifierKeys modifiers)
            {
                Key = key;
                Modifiers = modifiers;
            }

            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is KeyStroke))
                {
                    return false;
                }
                else
                {
                    KeyStroke ks = (KeyStroke)obj;
                    return ks.Key == Key && ks.Modifiers == Modifiers;
                }
            }

            /// <summary>
            /// Equals and GetHashCode give value equality on key and modifiers. The lookup in
            /// KeyPressed depends on this, because it builds a new KeyStroke each time.
            /// </summary>
            public override int GetHashCode()
            {
                return Key.GetHashCode() ^ Modifiers.GetHashCode();
            }

            public static implicit operator KeyStroke(Key key)
            {
                return new KeyStroke(key, ModifierKeys.None);
            }
		}
		
		public void Add(Key key, Action handler)
		{
			Add(key, handler, () => true);
		}
		
		public void Add(Key key, Action handler, Func<bool> canFire)
		{
            bindings.Add(new KeyStroke(key, ModifierKeys.None), Tuple.Create(handler, canFire));
		}
		
		public void Add(Key key, ModifierKeys modifiers, Action handler)
		{
			Add(key, modifiers, handler, () => true);
		}
		
		public void Add(Key key, ModifierKeys modifiers, Action handler, Func<bool> canFire)
		{
			bindings.Add(new KeyStroke(key, modifiers), Tuple.Create(handler, canFire));
		}
		
		public void AddStateKey(Key key, Action<bool> stateChanged)
		{
			stateButtons.Add(key, stateChanged);
		}
		
		/// <summary>
		/// Process the given key event. Returns true if it was handled.
		/// </summary>
		public bool KeyPressed(Key key, ModifierKeys modifiers)
		{
			// State keys are notified before the stroke lookup and do not affect the return value,
			// so a key can be both a state key and a bound stroke.
			if (stateButtons.ContainsKey(key))
			{
				stateButtons[key](true);
			}

            Tuple<Action, Func<bool>> handlers;
            if (bindings.TryGetValue(new KeyStroke(key, modifiers), out handlers))
            {
                // A binding whose guard returns false reports the key as unhandled, so the caller
                // can let the event pass on.
                if (handlers.Item2())
                {
                    handlers.Item1();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
		}
		
		public void KeyReleased(Key key)
		{
			if (stateButtons.ContainsKey(key))
			{
				stateButtons[key](false);
			}
		}
	}
	
	public class ICAKeyBindings
	{
		public readonly KeyBindingSet GlobalBindings = new KeyBindingSet();
		public readonly KeyBindingSet EditorScreenBindings = new KeyBindingSet();
		
		public ICAKeyBindings(ApplicationModel appModel, AppCommands appCommands)
		{
			ScreenState ss = appModel.ScreenState;
			GlobalBindings.Add(Key.V,	ModifierKeys.Control,	() => ss.Paste());
			GlobalBindings.Add(Key.Z,	ModifierKeys.Control,	() => ss.Undo());
			GlobalBindings.Add(Key.Y,	ModifierKeys.Control,	() => ss.Redo());
			// Q is a hold key: the onion-skin override stays on from press until release.
			EditorScreenBindings.AddStateKey(Key.Q,	state => ss.ViewState.OnionSkinOverride.Current = state);

			for (int i = 1; i <= 9; i++)
			{
                // numFrames is a fresh copy on each pass, so each lambda captures its own count.
                // The for variable i is shared across passes and would read 10 in every lambda.
                int numFrames = i;
                // Key.D0 + numFrames depends on D1 to D9 (and NumPad1 to NumPad9) following D0
                // (NumPad0) in the Key enum. Pressing 3 or NumPad 3 on the Capture tab asks for
                // three frames.
                EditorScreenBindings.Add(Key.D0 + numFrames, () => CaptureFrames(appModel, appCommands, numFrames), () => ss.TabController.TabState.Current.SelectedTab == EditorTab.Capture);
                EditorScreenBindings.Add(Key.NumPad0 + numFrames, () => CaptureFrames(appModel, appCommands, numFrames), () => ss.TabController.TabState.Current.SelectedTab == EditorTab.Capture);
			}

			EditorScreenBindings.Add(Key.F1,			() => appModel.ScreenState.ChangeToTab(EditorTab.Capture));
			EditorScreenBindings.Add(Key.F2,			() => appModel.ScreenState.ChangeToTab(EditorTab.Timeline));
			EditorScreenBindings.Add(Key.F3,			() => appModel.ScreenState.ChangeToTab(EditorTab.Context));
			EditorScreenBindings.Add(Key.F4,			() => appModel.ScreenState.ChangeToTab(EditorTab.Audio));
			EditorScreenBindings.Add(Key.D, ModifierKeys.Control, () =>
			{
				// Ctrl+D acts only on the clip-editing screen, yet it still reports handled
				// elsewhere because its guard is the default true.
				if (appModel.ScreenState.ScreenType.Current == AppScreenType.EditClip)
				{
					appCommands.DuplicateSelectedFramesAfterSelection(
						appModel.ScreenState.CurrentProject,
						appModel.ScreenState.CurrentClip);
				}
			});
		}

		private void CaptureFrames(ApplicationModel appModel, AppCommands commands, int count)
		{
			ScreenState ss = appModel.ScreenState;
			// Capture also needs the clip-editing screen; the Capture tab is already checked by
			// the binding's guard.
			if (ss.ScreenType.Current == AppScreenType.EditClip)
			{
				commands.CaptureFrames(ss.CurrentProject, ss.CurrentClip, count);
			}
		}
	}
}
