/**
 * KVObservable
 * This object is designed to have important properties exposed to observers.
 * It is meant to be a singleton that every object will search when trying to
 * observe an important property.
 * For this class to be able to track your observable property (key), your class has
 * to call the method <code>will_change_key</code> before you any changes in the value
 * of the property and <code>did_change_key</code> right after you change the value of the
 * property.
 */
using System;
using System.Collections.Generic;

namespace RenleRia
{
    /// <summary>
    /// KVOCentral will provide observatory functionalities like
    /// add_observer, remove_observer, broadcast_message and alert
    /// that a key value has changed.
    /// When adding a class with the intention of observing a key the class
    /// should immediately remove itself from the observatory list.
    /// The key argument is a string that is specified by the User.  For 
    /// example "next_score_id" or "lib_boards".
    /// </summary>

    public class KVOCentral
	{
		/// <summary>
		/// All state is static, so instances carry nothing and every method works on the shared
		/// s_observers table.
		/// </summary>
		public KVOCentral() {}

		/// <summary>
		/// When adding an observable choose between WillChange if you care only about 
		/// event notification prior to the change and between DidChange for only
		/// event notification after the change.
		/// </summary>
		/// <param name="notification">Notification.</param>
		public enum NotificationTypes
		{
			/// <summary>
			/// The type is fixed when add_observer is called. It decides which of will_change_key,
			/// did_change_key or broadcast_message reaches the callback.
			/// </summary>
			WillChange,
			DidChange,
			MessageBroadcast,
		}

		/// <summary>
		/// Observer is the internal container for an observer
		/// We keep the action as well as the type in which we need to
		/// notify the observable.
		/// </summary>
		private struct Observer
		{
			/// <summary>
			/// The same delegate that serves as this entry's dictionary key. It is invoked with the
			/// key or message, then the value or data.
			/// </summary>
			public Action<string, object> m_action;
			public NotificationTypes m_notification_type;
		}
		/// <summary>
		/// This dictionary holds all the observers for every object that
		/// implements the observatory.
		/// The hierarchy follows the following order:
		/// Dictionary<instance, Dictionary<key, Dictionary<instance, action type>>>
		/// Therefore in order to access an action you need to know two things
		/// how that action was registered the instance and the key.
		/// </summary>
		private static Dictionary<object, Dictionary<string, Dictionary<Action<string, object>, Observer>>> s_observers = new Dictionary<object, Dictionary<string, Dictionary<Action<string, object>, Observer>>>();

		/// <summary>
		/// Instances an observer to watch an object. The required parameters are the instance and the key.
		/// In addition you can choose what type of observer to use and what method to call when an observation has been made. 
		/// </summary>
		/// <returns><c>true</c> if this instance add observer the specified obj key notification observer; otherwise, <c>false</c>.</returns>
		/// <param name="obj">The instance of the observable that we are looking to add an observer to.</param>
		/// <param name="key">The key in which we would like to observe.</param>
		/// <param name="notification">Notification, this is the type of observer we would like to use</param>
		/// <param name="observer">The method in which we would like to call once the observable/instance has changed.</param>
		public static bool add_observer(object obj, string key, NotificationTypes notification, Action<string, object> observer)
		{
			// A null object, an empty key or a null callback is refused with false, and nothing is
			// registered.
			if(obj == null)
			{
				return false;
			}
			
			if(string.IsNullOrEmpty(key) || observer == null)
			{
				return false;
			}
			
			Observer container = new Observer();
			container.m_action = observer;
			container.m_notification_type = notification;
			
			// If the object is not registered fornotifications we need to register it and set the state.
			if(!s_observers.ContainsKey(obj))
			{
				// The object and key levels are created on first use. remove_observer drops them
				// again once they are empty.
				s_observers[obj] = new Dictionary<string, Dictionary<Action<string, object>, Observer>>();
			}

			// If the key is not registered for notifications we need to register it and set the state.
			if(!s_observers[obj].ContainsKey(key))
			{
				s_observers[obj][key] = new Dictionary<Action<string, object>, Observer>();
			}

			// Make sure we are not registing the same observer twice.
			if(s_observers[obj][key].ContainsKey(observer))
			{
				// A delegate already registered for this object and key returns true and keeps its
				// first notification type, so changing the type means removing it and adding it
				// again. Delegates on the same method and target compare equal, so they count as
				// duplicates.
				return true;
			}
			
			s_observers[obj][key].Add(observer, container);
			return true;
		}

		/// <summary>
		/// Removes the observer for an instance. 
		/// This method will remove the observer in several ways: If we pass the expicity instance we will be able to 
		/// make sure that we remove the observer for that instance. However, if instance is set to null, we will do
		/// a search for all observers of the given key.
		/// </summary>
		/// <param name="obj">The instance of the remove observer, if this is null, we will to a search for all observers with this key.</param>
		/// <param name="key">The key in which the observer was listening.</param>
		/// <param name="observer">The method/action in which the observer was listening.</param>
		public static void remove_observer(object obj, string key, Action<string, object> observer)
		{
			// Key is required always, we can't observe anything without knowing what key to observe
			if(string.IsNullOrEmpty(key) || observer == null)
			{
				// Invalid arguments are ignored silently, since there is no return value to report
				// them.
				return;
			}
			
			// Mock behavior, we need to search through the whole thing since we don't 
			// have an instance, then we have to find from the key
			if(obj == null)
			{
				// Needs to iterate through each instance
				foreach(KeyValuePair<object, Dictionary<string, Dictionary<Action<string, object>, Observer>>> kvp in new List<KeyValuePair<object, Dictionary<string, Dictionary<Action<string, object>, Observer>>>>(s_observers))
				{
					// The key was not registered for notification by this instance, we can skip it
					if(!kvp.Value.ContainsKey(key))
					{
						// Instances that never registered this key are skipped.
						continue;
					}

					// Only instances holding this exact delegate under the key are passed on.
					if(!kvp.Value[key].ContainsKey(observer))
					{
						continue;
					}

					// The recursive call with a concrete object does the real removal and may
					// delete the instance from s_observers. That is why the loop walks a List copy
					// of the table: enumerating a Dictionary while it changes throws.
					remove_observer(kvp.Key, key, observer);
				}

				// we are done with removing the observer
				return;
			}

			// Nothing is done when the object or key was never registered.
			if(!s_observers.ContainsKey(obj) || !s_observers[obj].ContainsKey(key))
			{
				return;
			}

			if(s_observers[obj][key].ContainsKey(observer))
			{
				s_observers[obj][key].Remove(observer);
			}

			// Empty levels are pruned bottom-up, first the key table and then the object entry.
			// This keeps later ContainsKey checks accurate and stops the object being held as a
			// dictionary key.
			if(s_observers[obj][key].Count == 0)
			{
				s_observers[obj].Remove(key);
			}

			// The instance has no more observers left, lets clear it from the array
			if(s_observers[obj].Count == 0)
			{
				s_observers.Remove(obj);
			}
		}
		
		/// <summary>
		/// This method notifies all observers that an observable has a value updated.
		/// Use this notificiation to really tight clock actions on the observable. It means that we are about to notify
		/// the observer for a value update, if you want to notify the observer once the property has its value updated, use
		/// <code>did_change_key</code> instead.
		/// </summary>
		/// <param name="obj">The instance of the observer that have its value updated.</param>
		/// <param name="key">The key id of the value that was updated. This has to be unique specific string.</param>
		/// <param name="value">The value that was updated, this can be just any type of pointer or object.</param>
		public static void will_change_key(object obj, string key, object value)
		{
			// A null object or empty key does nothing, as does an object or key that nobody
			// observes.
			if(obj == null || string.IsNullOrEmpty(key))
			{
				return;
			}

			if(!s_observers.ContainsKey(obj) || !s_observers[obj].ContainsKey(key))
			{
				return; // no one observing obj with key
			}
			
			// Iterate over and perform the actions
			foreach(KeyValuePair<Action<string, object>, Observer> action in new List<KeyValuePair<Action<string, object>, Observer>>(s_observers[obj][key]))
			{
				if(action.Value.m_notification_type == NotificationTypes.WillChange)
				{
					// Only WillChange entries fire; DidChange and MessageBroadcast entries under
					// the same key are skipped. Callbacks run over a List snapshot, so a callback
					// can add or remove observers for this key without breaking the loop, and a
					// callback removed mid-loop still receives this call.
					action.Key(key, value);
				}
			}
		}

		/// <summary>
		/// This method notifies all observers that am observable property has been update
		/// as well it provided the new value that was assigned to that property. 
		/// </summary>
		/// <param name="obj">The instance of the observable that was just updated.</param>
		/// <param name="key">The key/identifer for the data that was changed.</param>
		/// <param name="value">The new value that was given to the observable property</param>
		public static void did_change_key(object obj, string key, object value)
		{
			if(obj == null || string.IsNullOrEmpty(key))
			{
				return;
			}
			
			if(!s_observers.ContainsKey(obj) || !s_observers[obj].ContainsKey(key))
			{
				return; // no one observing obj with key
			}
			
			// Iterate over and perform the actions
			foreach(KeyValuePair<Action<string, object>, Observer> action in new List<KeyValuePair<Action<string, object>, Observer>>(s_observers[obj][key]))
			{
				if(action.Value.m_notification_type == NotificationTypes.DidChange)
				{
					// Uses the same snapshot approach as will_change_key, but fires only DidChange
					// entries.
					action.Key(key, value);
				}
			}
		}

		/// <summary>
		/// This method allows the user to broadcast any event (message) through the observer controller.
		/// If any observer is observing that object for the given message, the observer will be notified
		/// as well it will notified with the data provided in the broadcast.
		/// </summary>
		/// <param name="obj">The instance that the observers are observing.</param>
		/// <param name="message">The event key that the observer is observing.</param>
		/// <param name="data">Data that can be passed as a reference/value for the observers to use.</param>		
		public static void broadcast_message(object obj, string message, object data = null)
		{
			// A null object or empty message is ignored. The data may be null and is passed on as
			// it is.
			if(obj == null || string.IsNullOrEmpty(message))
			{
				return;
			}
			
			if(!s_observers.ContainsKey(obj) || !s_observers[obj].ContainsKey(message))
			{
				return; // no one observing obj with key
			}
			
			// Matching callbacks are gathered first and invoked afterwards, so they can change
			// registrations without disturbing the dictionary enumeration.
			List<Action<string, object>> observers_to_notify = new List<Action<string, object>>();
			
			// Iterate over and perform the actions
			foreach(KeyValuePair<Action<string, object>, Observer> action in s_observers[obj][message])
			{
				if(action.Value.m_notification_type == NotificationTypes.MessageBroadcast)
				{
					observers_to_notify.Add(action.Key);
				}
			}
			
			// Perform the actions on the TEMP copy
			foreach(Action<string, object> act in observers_to_notify)
			{
				// Each callback receives the message as its first argument, in the dictionary's
				// enumeration order.
				act(message, data);
			}
		}
	}
}
