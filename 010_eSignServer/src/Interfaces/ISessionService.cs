/*
 * Contract exposing a session identifier as a string.
 */
namespace eSign.Server.Interfaces
{
    public interface ISessionService
    {
        string SessionID { get; }
    }
}
