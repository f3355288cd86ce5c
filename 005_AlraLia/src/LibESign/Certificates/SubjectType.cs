/*
 * Names of distinguished-name attributes that can serve as subject field keys.
 */
namespace LibESign.Certificates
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
