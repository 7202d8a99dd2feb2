/*
 * Bridges WPF's ICommand to Rx. Each Execute call pushes its parameter into the OnExecute stream.
 * CanExecute reports the latest value seen on an optional boolean stream, and reports true until
 * that stream delivers a value.
 */
using System;
using System.Reactive.Subjects;
using System.Windows.Input;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DraviDor.ReactiveModelView
{
    public class FRPCommand : ICommand
    {
        private readonly Subject<object> onExecute = new Subject<object>();

        public IObservable<object> OnExecute
        {
            get { return onExecute; }
        }

        private bool latestCanExecute = true;


        public event EventHandler CanExecuteChanged;

        public FRPCommand()
        {
        }

        public FRPCommand(IObservable<bool> canExecute)
        {
            // Each value is stored before CanExecuteChanged fires, so a listener that calls
            // CanExecute from its handler already sees the new value. The event args passed are
            // null.
            canExecute.Subscribe(x =>
                {
                    latestCanExecute = x;
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, null);
                    }
                });
        }


        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {

            return latestCanExecute;
        }

        public void Execute(object parameter)
        {
            onExecute.OnNext(parameter);
        }
    }
}
