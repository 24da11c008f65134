/*
 * Looks things up in the WPF visual tree: one search goes down to the first descendant of a type,
 * the other climbs through visual parents.
 */
using System.Windows;
using System.Windows.Media;

namespace TimelineLib
{
    internal static class Helpers
    {
        /// <summary>
        /// The search is depth-first and pre-order, so each child is tested before its own subtree
        /// and the first match wins; it returns null when the subtree has none.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// The starting object itself counts, so passing a T returns it unchanged; null comes back
        /// when no ancestor matches.
        /// </summary>
        public static T FindVisualAncestor<T>(DependencyObject current)
           where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }
    }
}
