using System.Drawing;
using System.Resources;

namespace Pridabex.LIMS.Properties
{
    // The images of Resources.resx (blank placeholders in Resources\).
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on first use, without locking.
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Pridabex.LIMS.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Each read fetches the image again, and a name missing from the resources gives null.
        /// </summary>
        internal static Bitmap _lock { get { return (Bitmap)ResourceManager.GetObject("_lock"); } }
        internal static Bitmap set { get { return (Bitmap)ResourceManager.GetObject("set"); } }
        internal static Bitmap exit { get { return (Bitmap)ResourceManager.GetObject("exit"); } }
        internal static Bitmap bg0 { get { return (Bitmap)ResourceManager.GetObject("bg0"); } }
        internal static Bitmap del { get { return (Bitmap)ResourceManager.GetObject("del"); } }
    }
}
