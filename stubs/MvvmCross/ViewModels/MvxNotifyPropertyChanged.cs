// Stand-in for MvvmCross: property-change notification base (SetProperty, RaisePropertyChanged), raised synchronously.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged
    {
    }

    public abstract class MvxNotifyPropertyChanged : IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // Assigns and raises only when the value differs; returns whether it did.
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged(PropertyNames.Of(property));

        public Task RaisePropertyChanged(string whichProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
            return Task.CompletedTask;
        }

        // An empty name means every property changed.
        public Task RaiseAllPropertiesChanged() => RaisePropertyChanged(string.Empty);
    }

    internal static class PropertyNames
    {
        // The member name of () => X or () => this.X (a conversion around it is looked through).
        public static string Of(LambdaExpression property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return body is MemberExpression member ? member.Member.Name : throw new ArgumentException("Expected a property expression such as () => Property.", nameof(property));
        }
    }
}
