// Stand-in for MvvmCross (Messenger plugin): IMvxMessenger and its hub. A published message goes to each live
// subscriber of its type until that subscriber unsubscribes. A weak subscription lives as long as its token is
// referenced; the main-thread variant delivers through MvxMainThreadDispatcher, which runs it on the main thread
// (one delivery at a time where the host has none) and keeps a failing subscriber's exception from the publisher.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _unsubscribe;
        // keeps the delivery action of a weak subscription alive as long as the token is held
        private readonly object _dependent;

        internal MvxSubscriptionToken(Guid id, Action unsubscribe, object dependent)
        {
            Id = id;
            _unsubscribe = unsubscribe;
            _dependent = dependent;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            _unsubscribe();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;

        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken)
            where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message, bool async = false)
            where TMessage : MvxMessage;

        bool HasSubscriptionsFor<TMessage>()
            where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Type, Dictionary<Guid, Subscription>> _subscriptions = new Dictionary<Type, Dictionary<Guid, Subscription>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, false);
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, true);
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, string tag, bool onMainThread)
            where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));

            var id = Guid.NewGuid();
            var subscription = new Subscription(deliveryAction, reference, tag, onMainThread);
            lock (_sync)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var ofType))
                    _subscriptions[typeof(TMessage)] = ofType = new Dictionary<Guid, Subscription>();
                ofType[id] = subscription;
            }
            return new MvxSubscriptionToken(id, () => Unsubscribe(typeof(TMessage), id), deliveryAction);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken)
            where TMessage : MvxMessage
        {
            if (subscriptionToken != null)
                Unsubscribe(typeof(TMessage), subscriptionToken.Id);
        }

        /// <summary>Delivers the message to the subscribers of TMessage, on the calling thread or, with async, on the thread pool.</summary>
        public void Publish<TMessage>(TMessage message, bool async = false)
            where TMessage : MvxMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            foreach (var subscription in LiveSubscriptions(typeof(TMessage)))
            {
                var action = (Action<TMessage>)subscription.Action;
                if (action == null)
                    continue;
                Action deliver = subscription.OnMainThread
                    ? () => MvxMainThreadDispatcher.ExecuteOnMainThread(() => action(message))
                    : () => action(message);
                if (async)
                    System.Threading.Tasks.Task.Run(deliver);
                else
                    deliver();
            }
        }

        public bool HasSubscriptionsFor<TMessage>()
            where TMessage : MvxMessage
        {
            return LiveSubscriptions(typeof(TMessage)).Count > 0;
        }

        private void Unsubscribe(Type messageType, Guid id)
        {
            lock (_sync)
                if (_subscriptions.TryGetValue(messageType, out var ofType))
                    ofType.Remove(id);
        }

        private List<Subscription> LiveSubscriptions(Type messageType)
        {
            lock (_sync)
            {
                if (!_subscriptions.TryGetValue(messageType, out var ofType))
                    return new List<Subscription>();

                foreach (var dead in ofType.Where(s => s.Value.Action == null).Select(s => s.Key).ToList())
                    ofType.Remove(dead);
                return ofType.Values.ToList();
            }
        }

        private sealed class Subscription
        {
            private readonly Delegate _strong;
            private readonly WeakReference<Delegate> _weak;

            public Subscription(Delegate action, MvxReference reference, string tag, bool onMainThread)
            {
                OnMainThread = onMainThread;
                if (reference == MvxReference.Strong)
                    _strong = action;
                else
                    _weak = new WeakReference<Delegate>(action);
                Tag = tag;
            }

            public string Tag { get; }

            public bool OnMainThread { get; }

            public Delegate Action => _strong ?? (_weak.TryGetTarget(out var action) ? action : null);
        }
    }
}
