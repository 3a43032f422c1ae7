using System.Windows;
using System.Windows.Media;

namespace CTIWPFControls.Helper
{
    /// <summary>
    /// Internal parent-child search helper for WPF.
    /// </summary>
    public static class WPFHelper
    {
        #region Methods
        /// <summary>
        /// Find window that contains child
        /// </summary>
        /// <param name="child">The child widget we look for the parent</param>
        /// <returns>DependencyObject</returns>
        public static Window FindParentWindow(DependencyObject child)
        {
            // VisualTreeHelper.GetParent throws for objects that are not a Visual or Visual3D,
            // such as a Run inside a TextBlock.
            var parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
                {
                return null;
                }

            if (parent is Window)
                {
                return parent as Window;
            }

            // This recurses once per level up to the root. A detached element returns null.
            return FindParentWindow(parent);
        }

        /// <summary>
        /// Try to find parent by type within object hierarchy
        /// </summary>
        /// <typeparam name="T">Desired parent type</typeparam>
        /// <param name="child">The widget</param>
        /// <returns>T-Instance or null</returns>
        public static T TryFindParent<T>(this DependencyObject child)
            where T : DependencyObject
                    {
            var parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
                {
                return null;
            }

            // The search starts at the parent, so the child itself never matches, even when it is
            // of type T.
            if (parent is T)
                {
                return parent as T;
            }

            return TryFindParent<T>(parent);
        }

        /// <summary>
        /// Helper to get a widget of type x from child-Structure by name
        /// </summary>
        /// <typeparam name="T">Type of widget to find</typeparam>
        /// <param name="parent">Parent to search in (parent of parent and so on...)</param>
        /// <param name="childName">name of widget</param>
        /// <returns>T instance or null</returns>
        public static T FindChild<T>(DependencyObject parent, string childName)
            where T : DependencyObject
        {
            // Confirm parent and childName are valid.
            if (parent == null)
                {
                return null;
            }

            T foundChild = null;

            // This is a depth-first search. A child of type T is not descended into, so a matching
            // element nested inside another T is never found.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                if (!(child is T))
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child.
                    if (foundChild != null)
                    {
                        break;
                    }
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // If the child's name is set for search
                    if (child is FrameworkElement frameworkElement && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
        #endregion
    }
}
