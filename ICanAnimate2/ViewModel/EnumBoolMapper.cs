/*
 * Exposes each name of enum T as a dynamic bool property that reads true only when CurrentValue
 * has that name. Assigning true to such a property selects that member and raises PropertyChanged
 * for every enum name, then CurrentValueChanged; assigning false changes nothing.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;

namespace ICanAnimate2.ViewModel
{
    // Used for radio buttons bound to a enum.
    // Only works as target of binding.
    public class EnumBoolMapper<T> : DynamicObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler CurrentValueChanged;
        public T CurrentValue { get; set; }
        public EnumBoolMapper() { }
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // GetName yields null for a value with no named member, so every property then reads
            // false.
            string name = Enum.GetName(typeof(T),CurrentValue);
            result = name == binder.Name;
            return true;
        }
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (value is bool)
            {
                if ((bool)value)
                {
                    // Returning false makes the dynamic assignment throw a binder exception for
                    // unknown names.
                    if (!Enum.GetNames(typeof(T)).Contains(binder.Name)) return false;
                    CurrentValue = (T)Enum.Parse(typeof(T),binder.Name);
                    if (PropertyChanged != null)
                    {
                        // Notifying every name lets the previously selected property refresh to
                        // false.
                        foreach (string name in Enum.GetNames(typeof(T)))
                        {
                            PropertyChanged(this, new PropertyChangedEventArgs(name));
                        }
                    }
                    if (CurrentValueChanged != null)
                    {
                        CurrentValueChanged(this, null);
                    }
                }

                return true;

            }
            // Non-bool values are accepted without effect.
            return true;
        }
    }
    
}
