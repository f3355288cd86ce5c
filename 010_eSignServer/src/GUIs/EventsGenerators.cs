/*
 * Raises EventFired with a name and payload; FireEvent does nothing while no handler is attached.
 */
using System;
using eSign.Server.Abstraction;

namespace eSign.Server.GUIs
{
    class EventsGenerators : MarshalByRefObject, IEventCommonGenerator
    {
        public void FireEvent(string name, object args)
        {
            EventFired?.Invoke(name, args);
        }

        public event Action<string, object> EventFired;
    }
}
