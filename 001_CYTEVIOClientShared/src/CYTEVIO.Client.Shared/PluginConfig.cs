/*
 * One named plugin configuration, read from each Config element by PluginXmlParser.
 */
namespace CYTEVIO.Client.Shared
{
    public class PluginConfig
    {
        #region Properties

        public string Name { get; set; }
        #endregion Properties
    }
}
