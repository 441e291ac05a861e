using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Pridabex.Desktop.Icons
{
    // Puts the icons of files into a pair of image lists, one small and one large.
    public class IconManager
    {
        private readonly ImageList smallList;
        private readonly ImageList largeList;

        public IconManager(ImageList smallList, ImageList largeList)
        {
            this.smallList = smallList;
            this.largeList = largeList;
        }

        // The index of the file's icon in both lists, or -1 (no image) for a file that is not there.
        public int AddFileIcon(string path)
        {
            if (!File.Exists(path))
            {
                return -1;
            }

            using (Icon icon = Icon.ExtractAssociatedIcon(path))
            {
                this.smallList.Images.Add(icon);
                this.largeList.Images.Add(icon);
            }

            return this.largeList.Images.Count - 1;
        }
    }
}
