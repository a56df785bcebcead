// 占位图片：联动继电器页的开关图片（该页已隐藏），在代码中生成空白图片，没有图片文件
using System.Drawing;

namespace JalsaTo.Properties
{
    internal class Resources
    {
        /// <summary>
        /// Each get allocates a new blank 32x32 bitmap, so every caller receives a separate
        /// instance.
        /// </summary>
        internal static Bitmap switch_open1
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap switch_close
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
