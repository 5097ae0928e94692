using System.Windows;
using System.Windows.Media;

namespace Braratec.Controls
{
    public static class VisualHelper
    {
        /// <summary>
        /// 在可视树中查找第一个指定类型的子元素（深度优先）
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found) return found;
                var result = FindVisualChild<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
