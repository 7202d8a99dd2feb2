/*
 * ToUI streams SetDelta changes outward; FromUI receives changes coming back from the UI.
 */
using DraviDor.ReactiveModel;
using System;

namespace DraviDor.ReactiveModelView
{
    public interface ISelectionPipe
    {
        IObservable<SetDelta> ToUI { get; }
        IObserver<SetDelta> FromUI { get; }
    }
}
