/*
 * Base for view models that raises PropertyChanged by name or from a property expression.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;

namespace CalraLix
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> expression)
        {
            // For () => Title the body is a member access and the name is "Title"; any other body
            // shape makes the cast throw.
            var memberExpr = (MemberExpression)expression.Body;
            OnPropertyChanged(memberExpr.Member.Name);
        }
    }
}
