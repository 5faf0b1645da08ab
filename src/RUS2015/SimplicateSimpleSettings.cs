/*
 * Holds only the shared connection settings, since every endpoint is read.
 */
namespace BravaLor.Datasources.Simplicate.RUS2015
{
    public class SimplicateSimpleSettings : SimplicateSettingsBase
    {
    }
}
