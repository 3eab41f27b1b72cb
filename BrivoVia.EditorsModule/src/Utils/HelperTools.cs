/*
 * Extension helpers for WPF tree walking and collection editing. The ancestor searches test the
 * starting element itself first, then climb one parent at a time until a match or the root,
 * returning null when nothing matches. The collection helpers add or remove items one at a time,
 * and GenerateUniqueName picks a free numbered variant of a name.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace BrivoVia.EditorsModule.Utils
{
    public static class HelperTools
    {
        /// <summary>
        /// Walks the visual tree through VisualTreeHelper.GetParent and returns the first element
        /// of type T.
        /// </summary>
        public static T FindAnchestor<T>(this DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                var item = current as T;
                if (item != null)
                    return item;
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Walks the logical tree through FrameworkElement.Parent instead of the visual tree,
        /// stopping at the first parent that is not a FrameworkElement.
        /// </summary>
        public static T FindAnchestorF<T>(FrameworkElement current)
    where T : DependencyObject
        {
            do
            {
                var item = current as T;
                if (item != null)
                    return item;
                current = current.Parent as FrameworkElement;
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Only FrameworkElements of type T with exactly this Name count; other T instances are
        /// passed over.
        /// </summary>
        public static T FindAnchestor<T>(this DependencyObject current, string name)
            where T : DependencyObject
        {
            do
            {
                var item = current as T;
                var element = item as FrameworkElement;
                if (element != null && element.Name == name)
                    return item;
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Returns the level-th match counting from current: level 1 gives the nearest T, level 2
        /// the next one up. A level of zero or less is never reached, so the result is null.
        /// </summary>
        public static T FindAnchestor<T>(this DependencyObject current, int level)
            where T : DependencyObject
        {
            var levelCounter = level;
            do
            {
                var item = current as T;
                if (item != null)
                {
                    levelCounter--;
                    if (levelCounter == 0)
                        return item;
                }
                    
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Removes every item that matches, one at a time, so an observable collection reports
        /// each removal; returns how many were removed.
        /// </summary>
        public static int RemoveAll<T>(this ICollection<T> collection, Func<T, bool> match)
        {
            // Matches are copied first so the collection is not changed while Where enumerates it.
            var removed = collection.Where(match).ToList();
            foreach (var item in removed)
            {
                collection.Remove(item);
            }
            return removed.Count;
        }

        /// <summary>
        /// Adds the items in order, one at a time, so an observable collection reports each one.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Add(item);
            }
        }

        public static string GenerateUniqueName(ICollection<string> names, string desiredName)
        {
            // Example: with Foo and Foo_1 taken, Foo_1 is tried, then Foo_2, which is returned; a
            // desiredName that is free is returned unchanged.
            if(!names.Contains(desiredName)) return desiredName;

            string currentName;
            var intValue = 1;
            do
            {
                currentName = $"{desiredName}_{intValue}";
                intValue += 1;
            } while (names.Contains(currentName));

            return currentName;
        }
    }
}
