/*
 * Checks the MVVM helpers. Property changes are reported by name, and a throwing handler does not
 * surface in the setter. Commands run their action only when allowed, take their parameter, and
 * reject a null action. Every change to the thread-safe collection raises its event while the
 * collection's lock is held.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Utils.MVVM;
using Xunit;

namespace Tests.Utils
{
    public class MvvmTests
    {
        private class Person : ObservableObject
        {
            private string _name;
            public string Name
            {
                get { return _name; }
                // The lambda names the property without a string literal, and "Name" is expected
                // as the reported name.
                set { _name = value; OnPropertyChanged(() => Name); }
            }
        }

        [Fact]
        public void PropertyChangedNamesThePropertyAndAThrowingHandlerDoesNotReachTheSetter()
        {
            var person = new Person();
            var names = new List<string>();
            person.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            person.Name = "Ann";
            // OnPropertyChanged is called here with an arbitrary name, which needs no matching
            // property.
            person.OnPropertyChanged("Age");

            Assert.Equal(new[] { "Name", "Age" }, names);

            // This handler runs alongside the first one. The Assert below can only be reached if
            // the setter returns without the exception.
            person.PropertyChanged += (s, e) => { throw new InvalidOperationException(); };
            person.Name = "Bob";
            Assert.Equal("Bob", person.Name);
        }

        [Fact]
        public void RelayCommandRunsItsActionWhenAllowed()
        {
            int runs = 0;
            bool allowed = false;
            var command = new RelayCommand(() => runs++, () => allowed);
            int changes = 0;
            // The change count rises only on an explicit OnCanExecuteChanged, so it ends at 1.
            command.CanExecuteChanged += (s, e) => changes++;

            Assert.False(command.CanExecute(null));
            allowed = true;
            command.OnCanExecuteChanged();
            Assert.True(command.CanExecute(null));
            command.Execute(null);

            Assert.Equal(1, runs);
            Assert.Equal(1, changes);
            // With no predicate, a command is always allowed.
            Assert.True(new RelayCommand(() => { }).CanExecute(null));
            Assert.Throws<ArgumentNullException>(() => new RelayCommand(null));

            // The parameterless constructor lets the action be assigned afterwards.
            var later = new RelayCommand();
            later.ExecuteAction = () => runs++;
            later.Execute(null);
            Assert.Equal(2, runs);
        }

        [Fact]
        public void GenericRelayCommandPassesItsParameter()
        {
            var received = new List<string>();
            var command = new RelayCommand<string>(p => received.Add(p), p => p != "no");

            Assert.False(command.CanExecute("no"));
            Assert.True(command.CanExecute("yes"));
            command.Execute("yes");

            Assert.Equal(new[] { "yes" }, received);
            Assert.True(new RelayCommand<int>(p => { }).CanExecute(3));
            Assert.Throws<ArgumentNullException>(() => new RelayCommand<int>(null));
        }

        [Fact]
        public void ThreadSafeCollectionHoldsItsLockForEveryChange()
        {
            var collection = new ThreadSafeObservableCollection<int> { 1, 2 };
            var locked = new List<bool>();
            // The handler records whether the lock object is held while each event is raised. The
            // initializer's two Adds run before this subscription and are not recorded.
            collection.CollectionChanged += (s, e) => locked.Add(Monitor.IsEntered(((IThreadSafe)collection).ObjectForLock));

            collection.Add(3);
            collection[0] = 4;
            // The list goes from [4, 2, 3] to [2, 3, 4]. RemoveAt then leaves [3, 4] and Clear
            // empties it, five recorded changes in all.
            collection.Move(0, 2);
            collection.RemoveAt(0);
            collection.Clear();

            Assert.Equal(new[] { true, true, true, true, true }, locked);
            // The lock must be released once the changes are done.
            Assert.False(Monitor.IsEntered(collection.ObjectForLock));
        }
    }
}
