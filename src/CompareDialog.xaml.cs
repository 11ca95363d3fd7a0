/*
 * Runs a modal picker for choosing one item to compare against. A combo box picks the category
 * (platform, target or API level), and a list box shows the entries for that category. Changing
 * the combo box stores the category in _compareToItem and rebuilds the list from PlatformManager's
 * platforms, from the keys of the dictionary given to the constructor, or from one fixed API
 * level. Pressing Add copies the chosen list entry into SelectedItem and sets DialogResult, so
 * callers read SelectedItem and Compare2Item after the dialog returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using PlatformManagement.Core;
using Interrogator;

namespace Interrogator
{
    /// <summary>
    /// Platform is 0, so it is what _compareToItem holds before any combo selection, and the list
    /// first shows platforms.
    /// </summary>
    public enum CompareToItem
    {
        Platform = 0,
        Target,
        APILevel
    };
    /// <summary>
    /// Interaction logic for CompareDialog.xaml
    /// </summary>
    public partial class CompareDialog : Window
    {
        /// <summary>
        /// Stays null until Add is pressed while a list entry is selected.
        /// </summary>
        string _selectedItem;
        public string SelectedItem
        {
            get
            {
                return _selectedItem;
            }
        }
        CompareToItem _compareToItem;
        public CompareToItem Compare2Item
        {
            get
            {
                return _compareToItem;
            }
        }

        /// <summary>
        /// Starts empty so the parameterless constructor lists no targets instead of failing on
        /// null; the other constructor replaces it with the caller's dictionary.
        /// </summary>
        private SortedDictionary<String, Target> _targetsDictionary = new SortedDictionary<string, Target>();

        public CompareDialog()
        {
            InitializeComponent();
            PopulateCompareToListBox();
        }

        public CompareDialog(SortedDictionary<String, Target> targets)
        {
            InitializeComponent();
            
            //This is my way of finding the list of available Targets. It seems awkward
            //to pass a map of Platform Name strings to Platforms each of which hold
            //redundant strings of the name in the hold. A better way is to handle
            //this within Target.cs itself or to find a way not to have to pass data this way.
            _targetsDictionary = targets;
            // Runs after the dictionary is stored, so the Target category would list the caller's
            // keys.
            PopulateCompareToListBox();
        }

        private void Cancel_Pressed(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Add_Pressed(object sender, RoutedEventArgs e)
        {
            bool dialog_result = false;
            ComboBoxItem selected = _compareToComboBox.SelectedItem as ComboBoxItem;
            string selectedCompareType = selected.Content as string;
            if (_compareToListBox != null && _compareToListBox.Items.Count > 0 &&
                !string.IsNullOrEmpty(selectedCompareType))
            {
                string selectedListBoxItem = _compareToListBox.SelectedItem as string;
                if (!string.IsNullOrEmpty(selectedListBoxItem))
                {
                    _selectedItem = selectedListBoxItem;
                    dialog_result = true;

                }

            }

            // Set on every press, so a modal dialog ends with true only when an entry was chosen
            // and with false otherwise.
            DialogResult = dialog_result;
        }



        private void CompareToComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selected = _compareToComboBox.SelectedItem as ComboBoxItem;
            if (selected != null)
            {
                string selectedItem = selected.Content as string;
                // Matches the item's text exactly; any other text keeps the previous category but
                // still rebuilds the list.
                if (selectedItem == "Platform")
                {
                    _compareToItem = CompareToItem.Platform;
                }
                else if (selectedItem == "Target")
                {
                    _compareToItem = CompareToItem.Target;
                }
                else if (selectedItem == "API Level")
                {
                    _compareToItem = CompareToItem.APILevel;
                }

                PopulateCompareToListBox();
            }
        }

        private void PopulateCompareToListBox()
        {
            // Skips the rebuild if the list box field is not yet assigned.
            if (_compareToListBox != null)
            {
                _compareToListBox.Items.Clear();

                if (_compareToItem == CompareToItem.Platform)
                {
                    Platform[] platforms = PlatformManager.GetPlatforms();
                    foreach (Platform platform in platforms)
                    {
                        _compareToListBox.Items.Add(platform.Name);
                    }

                }
                else if (_compareToItem == CompareToItem.Target)
                {
                    // SortedDictionary yields its keys sorted by its comparer, so targets appear
                    // in that order.
                    foreach (string key in _targetsDictionary.Keys)
                    {
                        _compareToListBox.Items.Add(key);
                    }

                }

                else if (_compareToItem == CompareToItem.APILevel)
                {
                    // The API level category always offers this single fixed entry.
                    _compareToListBox.Items.Add("Level 1");
                }
            }
        }


    }
}
