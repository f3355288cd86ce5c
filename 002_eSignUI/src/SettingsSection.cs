/*
 * Lists the settings areas: general, signature placement and signature management.
 */
namespace eSign.UI
{
    public enum SettingsSection
    {
        General, SignaturePlacement, SignatureManagement
    }
}
