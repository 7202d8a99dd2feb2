/*
 * OnUserChange returns an IDisposable registration for an action; Set assigns an untyped object
 * value.
 */
using System;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;

namespace DraviDor.View2
{
    public interface IUIValue
    {
        IDisposable OnUserChange(Action action);
        void Set(object value);
    }
}
