/*
 * Contract for a component that subscribes to a given IEventCommonGenerator.
 */
namespace eSign.Server.Interfaces
{
    public interface IEventCommonCatcher
    {
        void Subscribe(IEventCommonGenerator commonGenerator);
    }
}
