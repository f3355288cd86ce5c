/*
 * States an item can take during a migration import, including asking first.
 */
namespace eSign.Core.Migrations
{
    public enum ImportState
    {
        NotImported,

        Imported,

        Ignored,

        NotNeeded,

        AskForImport
    }
}
