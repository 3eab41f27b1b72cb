// Stand-in for Prism 6 (Prism.Events): written from this project's callers; does the real work.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    /// <summary>
    /// Thread on which a subscriber is called.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>The publisher's thread, synchronously.</summary>
        PublisherThread,
        /// <summary>Posted to the synchronization context the aggregator was created on.</summary>
        UIThread,
        /// <summary>A thread-pool thread.</summary>
        BackgroundThread
    }

    /// <summary>
    /// Hands out one event instance per event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// The application's event aggregator, shared through MEF.
    /// </summary>
    [Export(typeof(IEventAggregator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        // Captured here: UIThread subscribers are posted to the context that created the aggregator.
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType { SynchronizationContext = _context };
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Identifies one subscription, for Unsubscribe.
    /// </summary>
    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>
    {
        private readonly Guid _id = Guid.NewGuid();

        public bool Equals(SubscriptionToken other) => other != null && other._id == _id;
    }

    /// <summary>
    /// Keeps the subscriptions of one event and delivers its payloads.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// Context that UIThread subscribers are posted to; without one they run on the publisher's
        /// thread.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>
        /// Adds a subscription. <paramref name="action"/> is held weakly unless
        /// <paramref name="keepSubscriberReferenceAlive"/> is set; a subscriber that has been
        /// collected is dropped.
        /// </summary>
        protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption,
            bool keepSubscriberReferenceAlive, Func<object, bool> filter)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            var subscription = new Subscription(action, keepSubscriberReferenceAlive, threadOption, filter);
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        /// <summary>
        /// Calls each live subscriber whose filter accepts the payload, on its chosen thread.
        /// <paramref name="invoke"/> calls the subscriber's delegate with the payload.
        /// </summary>
        protected void InternalPublish(object payload, Action<Delegate, object> invoke)
        {
            var targets = new List<KeyValuePair<Subscription, Delegate>>();
            lock (_subscriptions)
            {
                for (int i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    Delegate action = _subscriptions[i].GetAction();
                    if (action == null)
                    {
                        _subscriptions.RemoveAt(i);
                    }
                    else
                    {
                        targets.Insert(0, new KeyValuePair<Subscription, Delegate>(_subscriptions[i], action));
                    }
                }
            }
            foreach (var target in targets)
            {
                Subscription subscription = target.Key;
                Delegate action = target.Value;
                if (subscription.Filter != null && !subscription.Filter(payload))
                {
                    continue;
                }
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => invoke(action, payload), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => invoke(action, payload));
                        break;
                    default:
                        invoke(action, payload);
                        break;
                }
            }
        }

        /// <summary>
        /// Removes the first subscription made with this delegate.
        /// </summary>
        protected void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions)
            {
                int index = _subscriptions.FindIndex(s => s.Matches(action));
                if (index >= 0)
                {
                    _subscriptions.RemoveAt(index);
                }
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Token.Equals(token));
            }
        }

        private sealed class Subscription
        {
            private readonly Delegate _strong;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly Type _delegateType;

            public Subscription(Delegate action, bool keepAlive, ThreadOption threadOption, Func<object, bool> filter)
            {
                // A static method has no subscriber to keep alive, so it is held as it is.
                if (keepAlive || action.Target == null)
                {
                    _strong = action;
                }
                else
                {
                    _target = new WeakReference(action.Target);
                    _method = action.Method;
                    _delegateType = action.GetType();
                }
                ThreadOption = threadOption;
                Filter = filter;
            }

            public SubscriptionToken Token { get; } = new SubscriptionToken();

            public ThreadOption ThreadOption { get; }

            public Func<object, bool> Filter { get; }

            /// <summary>
            /// The delegate to call, or null once a weakly held subscriber is gone.
            /// </summary>
            public Delegate GetAction()
            {
                if (_strong != null)
                {
                    return _strong;
                }
                object target = _target.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }

            public bool Matches(Delegate action)
            {
                if (_strong != null)
                {
                    return _strong.Equals(action);
                }
                return action != null && _method == action.Method && ReferenceEquals(_target.Target, action.Target);
            }
        }
    }
}
