using System.Resources;

namespace Brivoto.App.Setup.Properties
{
    /// <summary>
    /// Typed access to Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get { return resourceManager ?? (resourceManager = new ResourceManager("Brivoto.App.Setup.Properties.Resources", typeof(Resources).Assembly)); }
        }

        /// <summary>
        /// The licence agreement, as RTF.
        /// </summary>
        internal static string license_pt_br
        {
            get { return ResourceManager.GetString("license_pt_br"); }
        }
    }
}
