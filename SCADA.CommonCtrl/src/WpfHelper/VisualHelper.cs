using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SCADA.CommonCtrl.WpfHelper
{
    /// <summary>
    /// 可视元素的复制、图片转换与父级查找
    /// </summary>
    public static class VisualHelper
    {
        /// <summary>
        /// 经 XAML 深复制一个元素(一个元素只能有一个父级, 要在多处显示时用副本)
        /// </summary>
        public static T ControlCopy<T>(this object source) where T : class
        {
            if (source == null)
            {
                return null;
            }
            return XamlReader.Parse(XamlWriter.Save(source)) as T;
        }

        /// <summary>
        /// 图片文件(相对路径按程序目录)转为 ImageSource; 文件不存在时返回 null
        /// </summary>
        public static ImageSource ImageToImageSource(this string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath))
            {
                return null;
            }
            var path = Path.IsPathRooted(imagePath) ? imagePath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imagePath);
            if (!File.Exists(path))
            {
                return null;
            }
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the file now, so it is not kept locked and can be replaced.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(path);
            image.EndInit();
            image.Freeze();
            return image;
        }

        public static ImageSource ImageToImageSource(this Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// 向上查找第一个指定类型的父级(可视树, 其次逻辑树)
        /// </summary>
        public static T GetParentObject<T>(this DependencyObject obj) where T : DependencyObject
        {
            var parent = obj == null ? null : GetParent(obj);
            while (parent != null)
            {
                if (parent is T t)
                {
                    return t;
                }
                parent = GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// element 上 point 处(相对 element)的元素, 或其最近的指定类型的父级; 没有时为 null
        /// </summary>
        public static T GetElementFromPoint<T>(this UIElement element, System.Windows.Point point) where T : DependencyObject
        {
            var hit = element.InputHitTest(point) as DependencyObject;
            return hit as T ?? hit.GetParentObject<T>();
        }

        private static DependencyObject GetParent(DependencyObject obj)
        {
            return (obj is Visual || obj is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(obj) : null)
                ?? LogicalTreeHelper.GetParent(obj);
        }
    }
}
