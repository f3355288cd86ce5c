/*
 * Defines integer error codes: zero means no error, and the key and activation codes start at 16.
 */
namespace AlraLia.Security
{   
    public enum ErrorCode
    {
        ERR_NOERROR = 0,
        ERR_NOT_VERIFIED = 1,
        ERR_EXPIRED = 2,
        ERR_BINARY_MODIFIED = 3,

        ERR_NOT_ACTIVATED = 16,
        ERR_INVALID_KEY = 17,
        ERR_EXPIRED_KEY = 17,
    }
}
