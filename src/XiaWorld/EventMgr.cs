/*
 * Passes each event to the handlers registered for it, in the order they were registered; an event
 * that no one registered for is ignored.
 */
using System;
using System.Collections.Generic;

namespace XiaWorld
{
    public class EventMgr
    {
        public static EventMgr Instance { get; private set; }
        private readonly Dictionary<g_emEvent, List<Action<object[]>>> handlers = new Dictionary<g_emEvent, List<Action<object[]>>>();

        public EventMgr()
        {
            Instance = this;
        }

        public void RegisterEvent(g_emEvent e, Action<object[]> handler)
        {
            if (!handlers.ContainsKey(e))
                handlers[e] = new List<Action<object[]>>();
            handlers[e].Add(handler);
        }

        public void EventTrigger(g_emEvent e, params object[] objs)
        {
            // Iterating over a copy lets a handler register more handlers without breaking the
            // loop; handlers added this way run from the next trigger on.
            if (handlers.ContainsKey(e))
                foreach (var h in handlers[e].ToArray())
                    h(objs);
        }
    }
}
