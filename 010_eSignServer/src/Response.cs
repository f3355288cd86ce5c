/*
 * Non-generic name for a Result whose data is an untyped object.
 */
namespace eSign.Server
{
    public class Response : Result<object>
    {
        public Response()
        {
        }
    }
}
