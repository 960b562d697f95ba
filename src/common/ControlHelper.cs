/*
 * Walks the WPF visual tree below a given element using VisualTreeHelper. One walk collects every
 * descendant of the requested element type whose Name matches, or all of them when no name is
 * given. The other walk returns the first ScrollViewer it finds, depth-first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BririRia.common
{
    public static class ControlHelper
    {
        /// <summary>
        /// 根据对象名称和类型名称来获取可视化树下级所有同名的对象
        /// </summary>
        /// <typeparam name="T">指定的获取的可视化对象类型名称</typeparam>
        /// <param name="obj">指定的父节点DependencyObject</param>
        /// <param name="name">可视化对象的名称</param>
        /// <returns>以T类型为列表的可视化对象集合</returns>
        public static List<T> GetChildObjects<T>(DependencyObject obj, string name = "") where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();

            // The loop runs from zero to the child count minus one inclusive, so a node with no
            // children returns an empty list.
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                if (child is T)
                {
                    T s = (T)child;
                    // A null, empty or whitespace name matches every element of type T; otherwise
                    // Name must equal it exactly.
                    if ((s.Name == name) || (string.IsNullOrWhiteSpace(name)))
                    {
                        childList.Add((T)child);
                    }
                }

                // Recursion continues below every child, matched or not, so nested matches are
                // included and results come in depth-first pre-order.
                childList.AddRange(GetChildObjects<T>(child, name));
            }
            return childList;
        }

        public static ScrollViewer GetScrollViewer(DependencyObject o)
        {
            // The argument itself is checked first, so passing a ScrollViewer returns it
            // unchanged.
            if (o is ScrollViewer)
            {
                return o as ScrollViewer;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                // The first child subtree that contains a ScrollViewer wins, and later siblings
                // are not visited.
                var result = GetScrollViewer(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
