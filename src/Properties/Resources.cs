// Placeholder for the add-in's image resources: the original arrow images are not in the
// sources, so both are blank 16 × 16 images.
using System.Drawing;

namespace ZW.NET.Properties
{
    internal static class Resources
    {
        private static Bitmap rightDelta;
        private static Bitmap downDelta;

        //分组收起时的箭头
        internal static Bitmap RightDelta => rightDelta ?? (rightDelta = new Bitmap(16, 16));

        //分组展开时的箭头
        internal static Bitmap DownDelta => downDelta ?? (downDelta = new Bitmap(16, 16));
    }
}
