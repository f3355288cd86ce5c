namespace eSign.Server.Abstraction;

/// <summary>
/// Stores licence data and checks requests by origin.
/// </summary>
public interface ILicenseService
{
	/// <summary>
	/// Set license data from JSON format
	/// </summary>
	void SetLicense(string licJson);

	/// <summary>
	/// Validate license request by given origin
	/// </summary>
	/// <param name="origin">The originating address. This should be a URL.</param>
	LicenseStatus VerifyOigin(string origin);
}

/// <summary>
/// Result of checking an origin's licence.
/// </summary>
public enum LicenseStatus
{
	Unlicensed,
	NotRequired,
	Valid,
	Invalid,
	Expired
}
