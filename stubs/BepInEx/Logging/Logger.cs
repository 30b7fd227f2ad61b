// Stand-in for BepInEx.Logging.Logger (the BepInEx loader is not available here).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BepInEx.Logging
{
    /// <summary>
    /// The hub of the log: every message of a source in Sources goes to every listener in
    /// Listeners. A host adds its own listener (a console writer, say) to Listeners.
    /// </summary>
    public static class Logger
    {
        private static readonly object gate = new object();
        private static readonly List<ILogListener> listeners = new List<ILogListener>();
        private static readonly SourceCollection sources = new SourceCollection();
        private static readonly ListenerCollection listenerView = new ListenerCollection();

        public static ICollection<ILogListener> Listeners
        {
            get { return listenerView; }
        }

        public static ICollection<ILogSource> Sources
        {
            get { return sources; }
        }

        /// <summary>Makes a source with the given name and adds it to Sources.</summary>
        public static ManualLogSource CreateLogSource(string sourceName)
        {
            ManualLogSource source = new ManualLogSource(sourceName);
            Sources.Add(source);
            return source;
        }

        private static void Dispatch(object sender, LogEventArgs eventArgs)
        {
            ILogListener[] current;
            lock (gate) current = listeners.ToArray();
            foreach (ILogListener listener in current)
            {
                try { listener.LogEvent(sender, eventArgs); }
                catch (Exception) { }
            }
        }

        /// <summary>Subscribes the hub to each source added and unsubscribes it from each removed.</summary>
        private sealed class SourceCollection : Collection<ILogSource>
        {
            protected override void InsertItem(int index, ILogSource item)
            {
                if (item == null) throw new ArgumentNullException(nameof(item));
                lock (gate) base.InsertItem(index, item);
                item.LogEvent += Dispatch;
            }

            protected override void SetItem(int index, ILogSource item)
            {
                if (item == null) throw new ArgumentNullException(nameof(item));
                ILogSource old;
                lock (gate) { old = this[index]; base.SetItem(index, item); }
                old.LogEvent -= Dispatch;
                item.LogEvent += Dispatch;
            }

            protected override void RemoveItem(int index)
            {
                ILogSource old;
                lock (gate) { old = this[index]; base.RemoveItem(index); }
                old.LogEvent -= Dispatch;
            }

            protected override void ClearItems()
            {
                ILogSource[] old;
                lock (gate) { old = new ILogSource[Count]; CopyTo(old, 0); base.ClearItems(); }
                foreach (ILogSource source in old) source.LogEvent -= Dispatch;
            }
        }

        /// <summary>A locked view of the listener list.</summary>
        private sealed class ListenerCollection : ICollection<ILogListener>
        {
            public int Count { get { lock (gate) return listeners.Count; } }

            public bool IsReadOnly { get { return false; } }

            public void Add(ILogListener item)
            {
                if (item == null) throw new ArgumentNullException(nameof(item));
                lock (gate) listeners.Add(item);
            }

            public void Clear() { lock (gate) listeners.Clear(); }

            public bool Contains(ILogListener item) { lock (gate) return listeners.Contains(item); }

            public void CopyTo(ILogListener[] array, int arrayIndex) { lock (gate) listeners.CopyTo(array, arrayIndex); }

            public bool Remove(ILogListener item) { lock (gate) return listeners.Remove(item); }

            public IEnumerator<ILogListener> GetEnumerator()
            {
                ILogListener[] current;
                lock (gate) current = listeners.ToArray();
                return ((IEnumerable<ILogListener>)current).GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }
}
