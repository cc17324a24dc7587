// Stand-in for the host program's messages between modules: a message published by one part
// (or by the host for its command line and for other programs) reaches every subscriber on the
// sender's thread; a query reaches the function subscribed under a name and returns its answer.
using System;
using System.Collections.Generic;

namespace VAIOCareToolkit.PubSub
{
    public enum DispatchThread
    {
        Sender
    }

    public static class CrossModuleCommunication<T>
    {
        private static readonly List<Action<T>> _subscribers = new List<Action<T>>();
        private static readonly Dictionary<string, Func<T, object>> _queries = new Dictionary<string, Func<T, object>>();

        static CrossModuleCommunication()
        {
            MessageBus.Resets += () =>
            {
                lock (_subscribers)
                {
                    _subscribers.Clear();
                    _queries.Clear();
                }
            };
        }

        public static void Subscribe(Action<T> handler, DispatchThread thread)
        {
            lock (_subscribers)
            {
                _subscribers.Add(handler);
            }
        }

        public static void SubscribeForQuery(string name, Func<T, object> query)
        {
            lock (_subscribers)
            {
                _queries[name] = query;
            }
        }

        public static void Publish(T message)
        {
            Action<T>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach (Action<T> subscriber in subscribers)
            {
                subscriber(message);
            }
        }

        /// <summary>
        /// Asks the function subscribed under name; null when there is none.
        /// </summary>
        public static object Query(string name, T message)
        {
            Func<T, object> query;
            lock (_subscribers)
            {
                _queries.TryGetValue(name, out query);
            }
            return query == null ? null : query(message);
        }
    }

    /// <summary>
    /// Drops every subscription when the host starts its modules again.
    /// </summary>
    public static class MessageBus
    {
        internal static event Action Resets;

        public static void Reset()
        {
            Resets?.Invoke();
        }
    }

    public class CommandLineParametersXME
    {
        public string[] CommandLineParameters { get; set; }
    }

    public class MessageInfoXME
    {
        public string EventTarget { get; set; }

        public List<UpdateSoftware> SoftwareList { get; set; } = new List<UpdateSoftware>();
    }

    public class UpdateSoftware
    {
        public string SMID { get; set; }
        public string XSMDFPath { get; set; }
        public string IconPath { get; set; }
        public bool UpdateFlag { get; set; }
    }

    public class QueryDataBaseStatusXME
    {
        public string EventTarget { get; set; }
    }
}
