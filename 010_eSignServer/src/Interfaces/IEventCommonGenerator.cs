/*
 * Contract for raising events by name with an untyped payload, delivered through EventFired.
 */
using System;

namespace eSign.Server.Interfaces
{
    public interface IEventCommonGenerator
    {
        //事件名 事件的数据
        event Action<string,object> EventFired;
        void FireEvent(string name,object args);
    }
}
