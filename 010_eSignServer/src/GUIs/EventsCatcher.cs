/*
 * Collects events raised by an IEventCommonGenerator and raises them again through EventReceived;
 * as a MarshalByRefObject it can be called back by reference from a generator in another
 * AppDomain.
 */
using System;
using eSign.Server.Abstraction;

namespace eSign.Server.GUIs
{
    [Serializable]
    class EventsCatcher : MarshalByRefObject, IEventCommonCatcher
    {
        public event EventReceivedHandler EventReceived;

        public EventsCatcher()
        {
        }

        public void Subscribe(IEventCommonGenerator commonGenerator)
        {
            // A null generator is ignored without error.
            if (commonGenerator != null)
            {
                commonGenerator.EventFired += OnEventReceived;
            }
        }

        protected virtual void OnEventReceived(string name, object args)
        {
            EventReceived?.Invoke(name, args);
        }
    }
}
