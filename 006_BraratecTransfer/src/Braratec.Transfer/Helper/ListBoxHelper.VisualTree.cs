using System.Windows;
using System.Windows.Media;

namespace Braratec.Transfer.Helper
{
    public static partial class ListBoxHelper
    {
        /// <summary>
        /// 在可视树中向下查找第一个 T 类型的子元素
        /// </summary>
        public static T FindDescendant<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;
                var descendant = FindDescendant<T>(child);
                if (descendant != null)
                    return descendant;
            }
            return null;
        }

        /// <summary>
        /// 在可视树（或逻辑树）中向上查找第一个 T 类型的父元素
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = child == null ? null : VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            while (parent != null && parent is not T)
            {
                parent = VisualTreeHelper.GetParent(parent) ?? LogicalTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}
