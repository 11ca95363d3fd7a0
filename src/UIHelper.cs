/*
 * Extension and static helpers for WPF. They walk up from an element through logical and visual
 * parents to find an ancestor of a given type, search the visual tree downward for a descendant of
 * an exact type, and add formatted rows to a ListView. The row helpers read a settings dictionary
 * whose keys are paths under "/InterrogatorNew/", formatting hardware values, byte sizes, and
 * groups of settings set to "Yes".
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Documents;

namespace Interrogator
{
    
    public static class UIHelper
    {
        public static T FindVisualElementParent<T>(this DependencyObject child)
            where T : DependencyObject
        {
            // The search starts at the parent, so child itself is never returned even if it is a
            // T; the loop climbs through GetParentItem until a T is found or the chain ends in
            // null.
            DependencyObject targetedParentObject = child.GetParentItem();
            T parentElement = targetedParentObject as T;
            while (parentElement == null && targetedParentObject != null)
            {
                targetedParentObject = targetedParentObject.GetParentItem();
                parentElement = targetedParentObject as T;
            }

            if (parentElement != null)
            {
                return parentElement;
            }
            else
                return null;
        }

        public static DependencyObject GetParentItem(this DependencyObject child)
        {
            DependencyObject dependencyObject = null;
            // A null child yields null; otherwise parents are tried as content parent,
            // FrameworkContentElement.Parent, FrameworkElement.Parent, then visual parent, so a
            // logical parent wins over a visual one.
            if (child != null)
            {
                ContentElement contentElement = child as ContentElement;
                if (contentElement != null)
                {
                    dependencyObject = ContentOperations.GetParent(contentElement);
                    if (dependencyObject == null)
                    {
                        FrameworkContentElement fce = contentElement as FrameworkContentElement;
                        if (fce != null)
                        {
                            dependencyObject = fce.Parent;
                        }
                    }
                }
                if (dependencyObject == null)
                {
                    FrameworkElement frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null)
                    {
                        dependencyObject = frameworkElement.Parent;
                    }
                }

                // at transition between logical and visual parenting --  i.e -- first call  using a textblock  to a border 
                // Only a Visual or Visual3D has a visual parent; for any other object the walk
                // ends here with null.
                if (dependencyObject == null && (child is Visual || child is System.Windows.Media.Media3D.Visual3D))
                {
                    dependencyObject = VisualTreeHelper.GetParent(child);
                }





            }
            return dependencyObject;
        }

        public static T GetFrameworkElementByName<T>(FrameworkElement parent) where T : FrameworkElement
        {

            FrameworkElement child = null;

            // Depth-first search that matches the exact runtime type, so subclasses of T do not
            // match and names are not compared. The loop stops at the first child that is, or
            // whose subtree yields, a T; a subtree with no match sets child to null and the scan
            // moves on, so the result is null when nothing matches.
            for (Int32 i = 0, Count = VisualTreeHelper.GetChildrenCount(parent); (child == null || child.GetType() != typeof(T)) && (i < Count); i++)
            {
                child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (child != null && child.GetType() != typeof(T))
                {
                    child = GetFrameworkElementByName<T>(child);
                }
            }

            return child as T;
        }

        public static void AddGroupTitle(ListView listView, string title)
        {
            TextBlock item = new TextBlock();

            // The title is padded with two leading spaces and one trailing space, in bold at size
            // 14.
            item.Text = string.Format("  {0} ", title);
            item.FontWeight = FontWeights.Bold;
            item.FontSize = 14;

            listView.Items.Add(item);
        }

        public static void AddSubItem(ListView listView, Dictionary<string, string> settingsDictionary, string label, string key)
        {
            // With a key, the value under "/InterrogatorNew/Hardware/" + key is shown, or
            // "Unknown" when that value is empty, and nothing is added when the key is missing;
            // without a key only "label :" is added.
            if (!string.IsNullOrEmpty(key))
            {
                try
                {
                    if (settingsDictionary["/InterrogatorNew/Hardware/" + key].Length == 0)
                        listView.Items.Add(string.Format("     {0} : {1}", label, "Unknown"));
                    else
                        listView.Items.Add(string.Format("     {0} : {1}", label, settingsDictionary["/InterrogatorNew/Hardware/" + key]));
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {

                    //Don't add to the list box if the key isn't found.
                }
            }
            else
                listView.Items.Add(string.Format("     {0} :", label));
        }

        public static void AddMemoryInfo(ListView listView, Dictionary<string, string> settingsDictionary, string label, string key)
        {
            string currMemInfo = "/InterrogatorNew/Hardware/" + key;
            // Adds no row when key is empty or has no entry.
            if (!string.IsNullOrEmpty(key) && settingsDictionary.ContainsKey(currMemInfo))
            {
                string memSize = settingsDictionary[currMemInfo];

                //Add actual result 
                float memSizeF = (float)long.Parse(memSize);

                float GB = 0x40000000;
                float MB = 0x100000;
                float KB = 0x400;
                string sRetVal = null;

                // Picks the largest unit whose quotient is strictly greater than 1, shown with two
                // decimals: 3221225472 gives "3.00 GB", but exactly 1073741824 gives a quotient of
                // 1 and falls through to "1024.00 MB".
                if ((memSizeF / GB) > 1)
                {

                    sRetVal = string.Format("{0} GB", (memSizeF / GB).ToString("f2"));
                }
                else if ((memSizeF / MB) > 1)
                {
                    sRetVal = string.Format("{0} MB", (memSizeF / MB).ToString("f2"));

                }
                else if ((memSizeF / KB) > 1)
                {
                    sRetVal = string.Format("{0} KB", (memSizeF / KB).ToString("f2"));
                }
                else
                {
                    sRetVal = string.Format("{0} bytes", (memSizeF).ToString("f2"));

                }

                listView.Items.Add(string.Format("     {0} : {1}", label, sRetVal));
            }
        }

        public static void AddGroupItem(ListView listView, Dictionary<string, string> settingsDictionary, string label, string subkey)
        {
            StringBuilder strBuilder = new StringBuilder(256);

            foreach (string key in settingsDictionary.Keys)
            {
                string subv = "/InterrogatorNew/" + subkey;
                // Matches every key containing "/InterrogatorNew/" + subkey whose value is "Yes"
                // in any case, and keeps the text after that prefix and the next separator; key
                // "/InterrogatorNew/Net/Wifi" with subkey "Net" contributes "Wifi".
                if (key.Contains(subv))
                {
                    if (string.Compare(settingsDictionary[key], "Yes", true) == 0)
                    {
                        strBuilder.Append(key.Substring(subv.Length + 1));
                        strBuilder.Append(", ");
                    }
                }
            }

            if (strBuilder.Length > 0)
            {
                // Drops the trailing ", " after the last name; with no matching key no row is
                // added at all.
                strBuilder.Remove(strBuilder.Length - 2, 2);

                listView.Items.Add(string.Format("     {0} : {1}", label, strBuilder.ToString()));
            }
        }

        public static void AddBlankLine(ListView listView)
        {
            TextBlock item = new TextBlock();


            // Uses the same font settings as a group title but with empty text, giving a blank
            // spacer row.
            item.Text = string.Format("");
            item.FontWeight = FontWeights.Bold;
            item.FontSize = 14;

            listView.Items.Add(item);
        }

    }
}
