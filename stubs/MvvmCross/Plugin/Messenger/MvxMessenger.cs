// Stand-in for the MvvmCross messenger plug-in: typed publish/subscribe, delivered synchronously on the
// publishing thread. A weak subscription (the default) lasts while its token is referenced; the
// messenger holds the token weakly and the token holds the delivery action.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MvvmCross.Plugin.Messenger
{
    public enum MvxReference
    {
        Weak,
        Strong
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionId) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message, bool isSticky = false) where TMessage : MvxMessage;
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action<object> deliver;
        private Action<MvxSubscriptionToken> unsubscribe;

        internal MvxSubscriptionToken(Action<object> deliver, string tag, Action<MvxSubscriptionToken> unsubscribe)
        {
            this.deliver = deliver;
            this.unsubscribe = unsubscribe;
            Tag = tag;
        }

        public string Tag { get; }

        internal bool IsActive => Volatile.Read(ref unsubscribe) != null;

        internal void Deliver(object message) => deliver(message);

        public void Dispose() => Interlocked.Exchange(ref unsubscribe, null)?.Invoke(this);
    }

    public class MvxMessenger : IMvxMessenger
    {
        private readonly object gate = new object();
        // Per message type: the token, held weakly, and (for a strong subscription) held strongly as well.
        private readonly Dictionary<Type, List<(WeakReference<MvxSubscriptionToken> Token, MvxSubscriptionToken Keep)>> subscriptions =
            new Dictionary<Type, List<(WeakReference<MvxSubscriptionToken>, MvxSubscriptionToken)>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            if (deliveryAction == null) throw new ArgumentNullException(nameof(deliveryAction));
            var token = new MvxSubscriptionToken(m => deliveryAction((TMessage)m), tag, t => Remove(typeof(TMessage), t));
            lock (gate)
            {
                if (!subscriptions.TryGetValue(typeof(TMessage), out var list)) subscriptions[typeof(TMessage)] = list = new List<(WeakReference<MvxSubscriptionToken>, MvxSubscriptionToken)>();
                list.Add((new WeakReference<MvxSubscriptionToken>(token), reference == MvxReference.Strong ? token : null));
            }
            return token;
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionId) where TMessage : MvxMessage => subscriptionId?.Dispose();

        // Delivered to the subscribers of the message's own type, in subscription order.
        public void Publish<TMessage>(TMessage message, bool isSticky = false) where TMessage : MvxMessage
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (isSticky) throw new NotSupportedException("Sticky messages are not kept by this messenger.");
            List<MvxSubscriptionToken> live;
            lock (gate)
            {
                // Subscribers are always looked up by the message's runtime type. MvvmCross uses
                // TMessage instead, and falls back to the runtime type only when TMessage is
                // MvxMessage itself.
                if (!subscriptions.TryGetValue(message.GetType(), out var list)) return;
                list.RemoveAll(s => !s.Token.TryGetTarget(out _));
                live = list.Select(s => s.Token.TryGetTarget(out var t) ? t : null).Where(t => t != null).ToList();
            }
            foreach (var token in live)
            {
                if (token.IsActive) token.Deliver(message);
            }
        }

        private void Remove(Type messageType, MvxSubscriptionToken token)
        {
            lock (gate)
            {
                if (subscriptions.TryGetValue(messageType, out var list)) list.RemoveAll(s => !s.Token.TryGetTarget(out var t) || t == token);
            }
        }
    }
}
