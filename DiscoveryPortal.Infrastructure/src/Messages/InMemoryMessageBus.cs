/*
 * Delivers messages in memory to listeners registered per message type, using the type's full name
 * as the key. Subscribe records a weak reference to each listener, so the bus does not keep
 * listeners alive. SendMessage looks up the list for the message's static type, prunes
 * subscriptions whose listener has been collected, and hands the live listeners to
 * DispatchMessages. DispatchMessage applies the optional filter match before calling Handle.
 */
using DiscoveryPortal.Domain.Messages;
using VELMELIA.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DiscoveryPortal.Infrastructure.Messages
{
	internal sealed class InMemoryMessageBus :
		IMessageBus
	{
		/// <summary>
		/// Pairs a message type name with a weak reference to one listener.
		/// </summary>
		private class Subscription
		{
			public Subscription(string name, IMessageListener messageListener)
			{
				Name = name;
				Reference = new WeakReference<IMessageListener>(messageListener);
			}

			public string Name { get; }

			public WeakReference<IMessageListener> Reference { get; }

			/// <summary>
			/// Returns active false with a null listener once the target has been garbage
			/// collected.
			/// </summary>
			public (bool active, IMessageListener listener) GetListener()
			{
				if(Reference.TryGetTarget(out IMessageListener messageListener))
				{
					return (true, messageListener);
				}

				return (false, null);
			}
		}

		public InMemoryMessageBus()
		{
		}

		/// <summary>
		/// Dispatch is keyed on typeof(T), the compile-time type, so a message sent through a base
		/// or interface type reaches only subscribers of that exact type. Any exception, including
		/// one thrown by a listener's Handle, ends the send and is logged rather than rethrown, so
		/// later listeners in that send are not called.
		/// </summary>
		public void SendMessage<T>
		(
			T message
		)
			where T: IMessage
		{
			try
			{
				var typeName = typeof(T).FullName;

				if (!subscriptions.TryGetValue(typeName, out List<Subscription> subscriptionList))
				{
					return;
				}

				// Dead subscriptions are gathered first and removed afterwards, because removing
				// from subscriptionList inside the foreach would invalidate its enumerator.
				var removalList = new List<Subscription>();
				var listenerList = new List<IMessageListener>();

				foreach (Subscription subscription in subscriptionList.Where(n => n.Name == typeName))
				{
					(bool active, IMessageListener listener) = subscription.GetListener();
					if (active)
					{
						listenerList.Add(listener);
					}
					else
					{
						removalList.Add(subscription);
					}
				}

				foreach (Subscription subscription in removalList)
				{
					subscriptionList.Remove(subscription);
				}

				DispatchMessages(listenerList, message);
			}
			catch (Exception ex)
			{
				Log.Error($"Failed to send message {ex.ToLogMessage()}");
			}
		}

		/// <summary>
		/// Subscribes the handler once for each closed IMessageListener&lt;&gt; it implements; a
		/// class implementing listeners for two message types gets two subscriptions. Calling it
		/// twice for the same handler adds duplicates, and the message is then delivered twice.
		/// </summary>
		public void Subscribe
		(
			IMessageListener handler
		)
		{
			List<Type> interfaceList = handler.GetType().GetInterfaces()
				.Where(i => i.IsGenericType)
				.Where(i => i.GetGenericTypeDefinition() == typeof(IMessageListener<>))
				.ToList();

			foreach (Type type in interfaceList)
			{

				Type messageType = type.GenericTypeArguments.FirstOrDefault();
				if (messageType is object)
				{
					SubscribeType(messageType, handler);
				}
			}
		}

		public void Subscribe<T>(IMessageListener<T> handler) where T: IMessage
		{
			Type genericType = typeof(T);
			SubscribeType(genericType, handler);
		}

		private void SubscribeType(Type type, IMessageListener handler)
		{
			string fullName = type.FullName;

			if (!subscriptions.TryGetValue(fullName, out List<Subscription> subscriptionList))
			{
				subscriptionList = new List<Subscription>();
				subscriptions.Add(fullName, subscriptionList);
			}

			subscriptionList.Add(new Subscription(fullName, handler));
		}

		/// <summary>
		/// Removes only the first subscription whose live listener is this handler; any duplicates
		/// stay. Collected listeners yield null and so never match.
		/// </summary>
		public void Unsubscribe<T>(IMessageListener<T> handler) where T : IMessage
		{
			string fullName = typeof(T).FullName;

			if (!subscriptions.TryGetValue(fullName, out List<Subscription> subscriptionList))
			{
				return;
			}

			Subscription subscription = subscriptionList.FirstOrDefault(l => l.GetListener().listener == handler);

			if(subscription is null)
			{
				return;
			}

			subscriptionList.Remove(subscription);
		}

		private void DispatchMessage<T>
		(
			IMessageListener listener,
			T message
		) where T: IMessage
		{
			// Filtering applies only when both the listener and the message opt in; otherwise
			// every message of the type is delivered.
			if (listener is IFilteredMessageListener filteredMessageListener)
			{
				if (message is IFilterableMessage filterableMessage)
				{
					if (!ShouldPublishFiltered(filterableMessage, filteredMessageListener))
					{
						return;
					}
				}
			}

			(listener as IMessageListener<T>).Handle(message);
		}

		private void DispatchMessages<T>
		(
			IEnumerable<IMessageListener> messageListeners,
			T message
		) where T: IMessage
		{
			foreach (IMessageListener listener in messageListeners)
			{
				DispatchMessage(listener, message);
			}
		}

		/// <summary>
		/// A null filter value on either side blocks delivery. For example, a listener filter of
		/// type object accepts any non-null message value and then matches by Equals, while a
		/// listener filter of type string rejects a message value of type int before comparing.
		/// </summary>
		private bool ShouldPublishFiltered
		(
			IFilterableMessage filterableMessage,
			IFilteredMessageListener filteredMessageListener
		)
		{
			if (filterableMessage.FilterValue is null)
			{
				return false;
			}

			if (filteredMessageListener.FilterValue is null)
			{
				return false;
			}

			if(!filteredMessageListener.FilterValue.GetType().IsAssignableFrom(filterableMessage.FilterValue.GetType()))
			{
				// Unable to match on the lister value to the message value
				return false;
			}

			return filterableMessage.FilterValue.Equals(filteredMessageListener.FilterValue);
		}

		/// <summary>
		/// Maps a message type's full name to its subscriptions; entries are created on first
		/// subscribe and are never removed, even when their lists become empty.
		/// </summary>
		private Dictionary<string, List<Subscription>> subscriptions = new Dictionary<string, List<Subscription>>();
	}
}
