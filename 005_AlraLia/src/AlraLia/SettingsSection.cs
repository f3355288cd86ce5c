namespace AlraLia
{
    /// <summary>
    /// Setting Section
    /// </summary>
    public enum SettingsSection
    {
        // General
        General = 0,

        // Signature Placement
        SignaturePlacement = 1,

        // Signature Management
        SignatureManagement = 2
    }
}
