// Stand-in for MvvmCross: weak PropertyChanged subscriptions. The token holds the handler; the source
// reaches the token only weakly, so the subscription lasts while the token is referenced, or until Dispose.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using MvvmCross.ViewModels;

namespace MvvmCross.WeakSubscription
{
    public class MvxNotifyPropertyChangedEventSubscription : IDisposable
    {
        /// <summary>
        /// This stub holds the handler strongly, so the handler's target lives as long as the token
        /// does. MvvmCross keeps only a weak reference to the handler's target and drops the
        /// subscription once that target is collected.
        /// </summary>
        private readonly EventHandler<PropertyChangedEventArgs> handler;
        private readonly string propertyName;
        private Relay relay;

        public MvxNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
            : this(source, null, handler)
        {
        }

        // With a property name, only changes of that property (or of all, an empty name) are passed on.
        public MvxNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> handler)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            this.handler = handler ?? throw new ArgumentNullException(nameof(handler));
            this.propertyName = propertyName;
            relay = new Relay(source, this);
            source.PropertyChanged += relay.OnPropertyChanged;
        }

        public void Dispose()
        {
            relay?.Detach();
            relay = null;
        }

        private void Deliver(object sender, PropertyChangedEventArgs e)
        {
            if (propertyName == null || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName) handler(sender, e);
        }

        // Held by the source's event; detaches itself once the token has been collected.
        private sealed class Relay
        {
            private readonly WeakReference<INotifyPropertyChanged> source;
            private readonly WeakReference<MvxNotifyPropertyChangedEventSubscription> subscription;

            public Relay(INotifyPropertyChanged source, MvxNotifyPropertyChangedEventSubscription subscription)
            {
                this.source = new WeakReference<INotifyPropertyChanged>(source);
                this.subscription = new WeakReference<MvxNotifyPropertyChangedEventSubscription>(subscription);
            }

            public void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (subscription.TryGetTarget(out var target)) target.Deliver(sender, e);
                else Detach();
            }

            public void Detach()
            {
                if (source.TryGetTarget(out var target)) target.PropertyChanged -= OnPropertyChanged;
            }
        }
    }

    public class MvxNamedNotifyPropertyChangedEventSubscription<T> : MvxNotifyPropertyChangedEventSubscription
    {
        public MvxNamedNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, Expression<Func<T>> property, EventHandler<PropertyChangedEventArgs> handler)
            : base(source, PropertyNames.Of(property), handler)
        {
        }

        public MvxNamedNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> handler)
            : base(source, propertyName, handler)
        {
        }
    }

    public static class MvxWeakSubscriptionExtensions
    {
        public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler) =>
            new MvxNotifyPropertyChangedEventSubscription(source, handler);

        public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> handler) =>
            new MvxNotifyPropertyChangedEventSubscription(source, propertyName, handler);

        public static MvxNamedNotifyPropertyChangedEventSubscription<T> WeakSubscribe<T>(this INotifyPropertyChanged source, Expression<Func<T>> property, EventHandler<PropertyChangedEventArgs> handler) =>
            new MvxNamedNotifyPropertyChangedEventSubscription<T>(source, property, handler);

        public static MvxNamedNotifyPropertyChangedEventSubscription<T> WeakSubscribe<T>(this INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> handler) =>
            new MvxNamedNotifyPropertyChangedEventSubscription<T>(source, propertyName, handler);
    }
}
