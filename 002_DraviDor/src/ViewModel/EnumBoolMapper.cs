/*
 * Presents an enum value of type T as dynamic bool properties, one per enum member name, with each
 * reading true only when it matches CurrentValue. Setting a member to true makes it the current
 * value and raises change events. Setting it to false, or to a non-bool value, is accepted and has
 * no effect.
 */
using System;
using System.Linq;
using System.Dynamic;
using System.ComponentModel;

namespace DraviDor.ViewModel
{
    public class EnumBoolMapper<T> : DynamicObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Assigning this property directly raises no events.
        /// </summary>
        public T CurrentValue { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler CurrentValueChanged;

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            string name = Enum.GetName(typeof(T), CurrentValue);
            // A name outside the enum reads as false instead of failing.
            result = (name==binder.Name);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (value is bool )
            {
                if ((bool)value)
                {
                    // Returning false here makes the dynamic assignment fail for unknown names.
                    if (!Enum.GetNames(typeof(T)).Contains(binder.Name))
                        return false;
                    CurrentValue = (T)Enum.Parse(typeof(T), binder.Name);
                    if (PropertyChanged != null)
                    {
                        // Every name is notified because switching the value flips two members at
                        // once, the old one to false and the new one to true.
                        string[] names = Enum.GetNames(typeof(T));
                        foreach (string memberName in names)
                            PropertyChanged(this, new PropertyChangedEventArgs(memberName));
                    }
                    if (CurrentValueChanged != null)
                        CurrentValueChanged(this, null);
                }
            }
            return true;
        }
    }
}
