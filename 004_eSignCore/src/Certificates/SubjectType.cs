/*
 * Names the attribute types that can appear in a certificate subject name, written as upper-case
 * short or long keys.
 */
namespace eSign.Core.Certificates
{
    public enum SubjectType
    {
        C,
        E,
        L,
        O,
        T,
        CN,
        DC,
        OU,
        ST,
        UID,
        STREET,
        PSEUDONYM,
        NAME,
        EMAILADDRESS,
        SERIALNUMBER,
        SURNAME,
        GIVENNAME,
        INITIALS
    }
}
