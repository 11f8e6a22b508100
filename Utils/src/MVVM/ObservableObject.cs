/*
 * Gives view models a base for property-change notification. Subclasses call either
 * OnPropertyChanged overload; PropertyChanged is raised only when a handler is attached, and any
 * exception a handler throws is logged through LogUtil rather than returned to the setter.
 */
using System.ComponentModel;
using System.Linq.Expressions;

namespace Utils.MVVM
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged<T>(Expression<System.Func<T>> changedProperty)
        {
            if (PropertyChanged != null)
            {
                // The lambda body must be a plain member access such as () => Name; any other
                // expression makes this cast throw, and it sits outside the try.
                var memberName = ((MemberExpression)changedProperty.Body).Member.Name;
                try
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(memberName));
                }
                catch (System.Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
            }
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                try
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (System.Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
            }
        }
    }
}
