/*
 * Exposes the configuration entry an object takes its settings from.
 */
namespace eSign.Core.INI
{
    public interface IConfigurable
    {
        IConfigEntry Configs {get;}
    }
}
