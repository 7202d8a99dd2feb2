/*
 * Pairs two Rx subjects of SetDelta values: one is exposed as an observable the UI watches, and
 * the other as an observer the UI pushes into.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;

using DraviDor.ReactiveModel;
using System.Windows;

namespace DraviDor.ReactiveModelView
{
    public class FRPCollectionPipe : ISelectionPipe
    {
        public Subject<SetDelta> toUI = new Subject<SetDelta>();
        public Subject<SetDelta> fromUI = new Subject<SetDelta>();

        public IObservable<SetDelta> ToUI
        {
            get { return toUI; }
        }

        public IObserver<SetDelta> FromUI
        {
            get { return fromUI; }
        }

        public FRPCollectionPipe()
        {
        }
    }
}
