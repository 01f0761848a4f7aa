// Stand-in for the maker's SharedResources library: only the members TallaNix calls.
using System.Drawing;
using System.Drawing.Imaging;

namespace SharedResources
{
    /// <summary>Shared images; here blank transparent 24x24 placeholders.</summary>
    public class SharedImageCollectionComponent
    {
        private static readonly SharedImageCollectionComponent _instance = new SharedImageCollectionComponent();

        private SharedImageCollectionComponent()
        {
            BoxAdd24 = new Bitmap(24, 24, PixelFormat.Format32bppArgb);
            BoxDel24 = new Bitmap(24, 24, PixelFormat.Format32bppArgb);
        }

        public static SharedImageCollectionComponent Instance
        {
            get { return _instance; }
        }

        public Image BoxAdd24 { get; private set; }
        public Image BoxDel24 { get; private set; }
    }
}
