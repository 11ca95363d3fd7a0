/*
 * A WPF user control that interrogates a selected target on a background worker and builds one
 * grid row for each known class id found in the results. It then lets the user add comparison
 * columns from an id file, an API-level list or another target. A command or click starts the
 * worker with a Target, and worker_DoWork picks a class-id database and runs the remote
 * interrogation. worker_RunWorkerCompleted then rebuilds the rows through LoadData and
 * CreateItemsSource for the selected target, appends a column through SafeUpdateCompareDataGrid
 * for any other target, or passes an error string to AnalyseOutput. In _platformClassIdList, each
 * row's Values holds entry 0 for the selected target and entry k for the k-th comparison column,
 * _additionalColumnCount counts those columns, and each column binds to Values[k]. The default
 * collection view applies SearchFilter and a Name sort, and the item count and CSV export follow
 * what that view accepts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Collections;
using Microsoft.Win32;

namespace Interrogator
{
    public partial class CompareClassIdsControl : UserControl
    {
        /// <summary>
        /// Targets keyed by name; the second constructor and AddToCompare index this dictionary
        /// directly, so a name that is not a key throws KeyNotFoundException.
        /// </summary>
        private SortedDictionary<string, Target> _targetsDictionary = new SortedDictionary<string, Target>();
        /// <summary>
        /// The target whose interrogation fills the rows; a finished run is matched to it by Name
        /// and UniqueId to choose between rebuilding the rows and adding a comparison column.
        /// </summary>
        private Target _selectedTarget = null;
        /// <summary>
        /// Replaced by worker_DoWork on the worker thread before each remote interrogation;
        /// CreateItemsSource reads it afterwards on the UI thread to map ids to names and families.
        /// </summary>
        private ClassIdDataBase _classIdDataBase = null;
        /// <summary>
        /// Serves as the grid's ItemsSource. Each row's Values holds entry 0 for the selected
        /// target's enabled state plus one entry per comparison column, so with two comparisons
        /// every row has three values, bound as Values[0], Values[1] and Values[2].
        /// </summary>
        private List<PlatformClassId> _platformClassIdList = new List<PlatformClassId>();
        private SolidColorBrush _highlightBrush;
        private SolidColorBrush _whiteBrush;
        /// <summary>
        /// Counts the comparison columns and is also the Values index of the newest one; LoadData
        /// resets it to 0 because rebuilt rows hold a single value.
        /// </summary>
        private Int32 _additionalColumnCount;
        /// <summary>
        /// When set, SearchFilter hides rows without differences, and LoadData keeps one extra
        /// column. It is toggled by ShowOnlyDiffs_Clicked and cleared by worker_DoWork,
        /// AddToCompare and removal of the last comparison column.
        /// </summary>
        public bool _differencesOnly = false;
        /// <summary>
        /// Set when the compare dialog opens and cleared at the start of every worker run.
        /// </summary>
        public bool _comparison = false;
        /// <summary>
        /// When set, CreateItemsSource fills each row's serviceValue from service and applet
        /// results, LoadData keeps one extra column, and the flag is passed on to the remote
        /// interrogation.
        /// </summary>
        public bool _advanceInterrogation = false;
        /// <summary>
        /// The five commands are created once, in the static constructor, and are shared by every
        /// instance.
        /// </summary>
        private static RoutedUICommand _saveAsCommand;
        private static RoutedUICommand _compareCommand;
        private static RoutedUICommand _showDifferencesOnlyCommand;
        private static RoutedUICommand _interrogatePlatformCommand;
        private static RoutedUICommand _advancedInterrogationCommand;
        /// <summary>
        /// The progress window of the latest run. A new run closes and replaces it, while a
        /// finished run only hides it.
        /// </summary>
        private IndeterminateProgressWindow _progressWindow;
        /// <summary>
        /// A single worker serves both the selected-target interrogation and target comparisons;
        /// every RunWorkerAsync call here is guarded by IsBusy, since starting a busy
        /// BackgroundWorker throws.
        /// </summary>
        public MyBackgroundWorker worker;
        /// <summary>
        /// Written on the worker thread just before each ReportProgress and read by
        /// worker_ProgressChanged on the UI thread, which shows whatever value the field holds when
        /// the handler runs.
        /// </summary>
        public String _progressMessage = String.Empty;
        
        private delegate void LoadDataDelegate();
        /// <summary>
        /// Lets UpdateCompareDataGrid pass SafeUpdateCompareDataGrid to Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateGridDelegate(Target target);

        #region Properties
        public SortedDictionary<string, Target> Targets
        {
            get
            {
                return _targetsDictionary;
            }
            set
            {
                _targetsDictionary = value;
            }
        }

        public Target SelectedTarget
        {
            get
            {
                return _selectedTarget;
            }
            set
            {
                _selectedTarget = value;
            }
        }

        /// <summary>
        /// This is the same field worker_DoWork replaces, so a database set through this property
        /// lasts only until the next interrogation run.
        /// </summary>
        public ClassIdDataBase ClassId_DataBase
        {
            get
            {
                return _classIdDataBase;
            }
            set
            {
                _classIdDataBase = value;
            }
        }

        public static RoutedUICommand SaveAs
        {
            get
            {
                return _saveAsCommand;
            }
        }


        public static RoutedUICommand Compare
        {
            get
            {
                return _compareCommand;
            }
        }

        public static RoutedUICommand ShowDifferencesOnly
        {
            get
            {
                return _showDifferencesOnlyCommand;
            }
        }


        public static RoutedUICommand InterrogatePlatform
        {
            get
            {
                return _interrogatePlatformCommand;
            }
        }

        public static RoutedUICommand AdvancedInterrogation
        {
            get
            {
                return _advancedInterrogationCommand;
            }
        }
        #endregion        
        
        /// <summary>
        /// Initialize commands
        /// </summary>
        static CompareClassIdsControl()
        {
            // Ctrl+S is attached to Save As as its input gesture.
            InputGestureCollection saveAsGestureCollection = new InputGestureCollection();
            saveAsGestureCollection.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            _saveAsCommand = new RoutedUICommand("Save As", "SaveAs", typeof(CompareClassIdsControl),saveAsGestureCollection);
            // Save As and Compare share Command_CanExecute, so both need the same conditions.
            SetCommandBindings(_saveAsCommand, SaveAs_Executed, Command_CanExecute);

            _compareCommand = new RoutedUICommand("Compare", "Compare", typeof(CompareClassIdsControl));
            SetCommandBindings(_compareCommand, Compare_Executed, Command_CanExecute);

            _showDifferencesOnlyCommand = new RoutedUICommand("Show Differences Only", "ShowDifferencesOnly", typeof(CompareClassIdsControl));
            // Show Differences Only has its own check, because it also needs a comparison column
            // to exist.
            SetCommandBindings(_showDifferencesOnlyCommand, ShowDifferencesOnly_Executed, ShowDifferencesOnly_CanExecute);

            _interrogatePlatformCommand = new RoutedUICommand("Interrogate Platform", "InterrogatePlatform", typeof(CompareClassIdsControl));
            SetCommandBindings(_interrogatePlatformCommand, InterrogatePlatform_Executed, InterrogatePlatform_CanExecute);

            _advancedInterrogationCommand = new RoutedUICommand("Advanced Interrogation", "AdvancedInterrogation", typeof(CompareClassIdsControl));
            SetCommandBindings(_advancedInterrogationCommand, AdvancedInterrogation_Executed, AdvancedInterrogation_CanExecute);

        }
       
        /// <summary>
        /// Handles the CanExecute event for all commands except showdifferencesonly, interrogate platform and advance interrogation
        /// </summary>
        private static void Command_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Bindings are registered on the class, so the sender is the control instance the
            // routed command reached.
            CompareClassIdsControl tabcontrol = (CompareClassIdsControl)sender;

            // Both Save As and Compare stay disabled while the control is hidden, and until a run
            // has produced at least one row.
            if (tabcontrol.IsVisible && tabcontrol._platformClassIdList.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
       
        /// <summary>
        /// Executed event handler for Save As command
        /// </summary>
        private static void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CompareClassIdsControl tabcontrol = (CompareClassIdsControl)sender;
            // The null event args are not read by SaveAs_Clicked.
            tabcontrol.SaveAs_Clicked(sender, null);
        }
        
        /// <summary>
        /// Executed event hanlder for Compare command
        /// </summary>
        private static void Compare_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CompareClassIdsControl tabcontrol = (CompareClassIdsControl)sender;
            tabcontrol.Compare_Clicked(sender, null);
        }
        
        /// <summary>
        /// Handles CanExecute event for ShowDifferencesOnly command
        /// </summary>
        private static void ShowDifferencesOnly_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CompareClassIdsControl tabcontrol = (CompareClassIdsControl)sender;
            // A fresh row holds only Values[0], so a count above 1 on the first row means at least
            // one comparison column exists; every row's Values grows and shrinks together, so the
            // first row stands for all of them.
            if (tabcontrol.IsVisible && tabcontrol._platformClassIdList.Count > 0 && tabcontrol._platformClassIdList[0].Values.Count > 1)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Hanldes Executed event of ShowDifferencesOnly command
        /// </summary>
        private static void ShowDifferencesOnly_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CompareClassIdsControl tabcontrol = (CompareClassIdsControl)sender;
            tabcontrol.ShowOnlyDiffs_Clicked(sender, null);
        }

        /// <summary>
        /// Handles CanExecute event for InterrogatePlatform command
        /// </summary>
        private static void InterrogatePlatform_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CompareClassIdsControl tabcontrol = (CompareClassIdsControl)sender;
            // Interrogation needs only a visible control and no rows, since it is the step that
            // creates them.
            if (tabcontrol.IsVisible)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Handles Executed event of InterrogatePlatform command
        /// </summary>
        private static void InterrogatePlatform_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CompareClassIdsControl tabcontrol = (CompareClassIdsControl)sender;
            tabcontrol.InterrogatePlatform_Clicked(sender, null);
        }

        /// <summary>
        /// Handles CanExecute event of AdvancedInterrogation Command
        /// </summary>
        private static void AdvancedInterrogation_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
             CompareClassIdsControl tabcontrol = (CompareClassIdsControl)sender;
             if (tabcontrol.IsVisible)
             {
                 e.CanExecute = true;
             }
             else
             {
                 e.CanExecute = false;
             }
         }

        /// <summary>
        /// Handles Executed event of AdvancedInterrogation Command
        /// </summary>
        private static void AdvancedInterrogation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CompareClassIdsControl tabcontrol = (CompareClassIdsControl)sender;
            tabcontrol.AdvancedInterrogation_Clicked(sender, null);
        }

        /// <summary>
        /// Set routed command bindings
        /// </summary>
        private static void SetCommandBindings(
            RoutedUICommand command, 
            ExecutedRoutedEventHandler executedHandler, 
            CanExecuteRoutedEventHandler canExecuteHandler)
        {
            CommandBinding commandBinding = new CommandBinding();
            commandBinding.Command = command;
            commandBinding.Executed += new ExecutedRoutedEventHandler(executedHandler);
            commandBinding.CanExecute += new CanExecuteRoutedEventHandler(canExecuteHandler);

            // A class binding applies to every instance of the control, which is why the handlers
            // are static and cast the sender.
            CommandManager.RegisterClassCommandBinding(typeof(CompareClassIdsControl), commandBinding);
        }

        /// <summary>
        /// Constructor for the CompareClassId control. Sets the highlight
        /// brush for all changed rows in the DataGrid and white as default.
        /// </summary>
        public CompareClassIdsControl()
        {
            InitializeComponent();
            // FindResource throws if no HighlightBrush resource is found; rows with differences
            // are painted with this brush in ComparisonDataGrid_LoadingRow.
            _highlightBrush = (SolidColorBrush)FindResource("HighlightBrush");
            _whiteBrush = new SolidColorBrush(Colors.White);
            // The worker's events are wired once here. ProgressChanged and RunWorkerCompleted run
            // on the UI thread when RunWorkerAsync is called from it, so those handlers may touch
            // controls.
            worker = new MyBackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            // Whether the cancel button shows is decided separately, through m_bCancelEnabled in
            // worker_ProgressChanged.
            worker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Constructor for user control to be used as a tabpage in the main window.
        /// </summary>
        /// <param name="targets">
        /// Dictionary of target. The key is name of ip address of target and value
        /// is the Target object.
        /// </param>
        /// <param name="selectedTargetName">
        /// Selected target name.
        /// </param>
        public CompareClassIdsControl(SortedDictionary<string, Target> targets, string selectedTargetName)
            : this()
        {
            InitializeComponent();
            _targetsDictionary = targets;
            // Throws KeyNotFoundException when selectedTargetName is not a key in targets.
            _selectedTarget = _targetsDictionary[selectedTargetName];
        }

        /// <summary>
        /// The function is used to update various UI properties besides loading values into
        /// the datagrid.
        /// </summary>
        public void LoadData(Dictionary<string, string> interrogatedClassIdData)
        {
            //BAMS-51: To reset Data
            _comparisonDataGrid.ItemsSource = null;

            // CreateItemsSource rebuilds every row with one value, so earlier comparison columns
            // have no data left and the count restarts.
            _additionalColumnCount = 0;
            // Six base columns are kept, plus one for each set flag. For example, with both flags
            // set eight are kept, and a grid of ten columns loses indices 9 and 8.
            int numberofcolumns = 6;
            if (_differencesOnly)
            {
                numberofcolumns++;
            }
            if (_advanceInterrogation)
            {
                numberofcolumns++;
            }
            if (_comparisonDataGrid.Columns.Count > numberofcolumns)
            {
                // Removing from the end keeps the remaining lower indices valid while the loop
                // runs.
                for (int i = _comparisonDataGrid.Columns.Count - 1; i >= numberofcolumns; i--)
                {
                   _comparisonDataGrid.Columns.RemoveAt(i);
                }
            }
            // Show Value Column 5.
            if (_comparisonDataGrid.ItemsSource == null)
            {   
                // The ItemsSource was cleared just above, so this branch always runs and column 5
                // is made visible on each load.
                _comparisonDataGrid.Columns[5].Visibility = Visibility.Visible;
            }

            // The same list object is refilled in place and then attached again below.
            CreateItemsSource(interrogatedClassIdData);

            _comparisonDataGrid.ItemsSource = _platformClassIdList;
            if (_progressWindow != null)
            {
                _progressWindow.Hide();
            }
            // Clears any selection left over from the previous rows.
            _comparisonDataGrid.SelectedIndex = -1;
            // Updates the number of items displayed in the UI
            _countTextBlock.Text = String.Format("{0} items.", _platformClassIdList.Count);
            // Filter and sort are set again because the list was detached and reattached. The
            // count written just before is the unfiltered row total, and later changes go through
            // UpdateItemsCount.
            ICollectionView viewSource =  CollectionViewSource.GetDefaultView(_comparisonDataGrid.ItemsSource);
            viewSource.Filter = SearchFilter;
            viewSource.SortDescriptions.Clear();
            viewSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        /// <summary>
        /// The function is used to populate the values in the DataSource for the Datagrid. 
        /// The Datasource consists of ClassId, Family, Subfamily etc.
        /// </summary>
        /// <param name="interrogatedClassIdData">
        /// Key value pair consisting of the ClassIds and values.
        /// </param>
        private void CreateItemsSource(Dictionary<string,string> interrogatedClassIdData)
        {
            // Rows are rebuilt from scratch, and each new row starts with a single Values entry.
            _platformClassIdList.Clear();
            int i = 0;
            // If either the interrogation data or the database is empty, the list stays empty, and
            // the commands that need rows stay disabled.
            if (interrogatedClassIdData.Count > 0 && _classIdDataBase.ClassIdDictionary.Count > 0)
            {
                // Only keys holding the appletqi path create rows; the related service,
                // applet-starter, module and enablement keys are looked up from each of them.
                foreach (string key in interrogatedClassIdData.Keys)
                {
                    i++;
                    String appletQI = "/InterrogatorNew/appletqi/";
                    String enablementValue = "";
                    String serviceValue = "";
                    String appletValue = "";
                    String appletCI = "";
                    String advancedValue = "";
                    String appletstarterValue = "";
                    if (key.Contains(appletQI))
                    {
                        // the id value for which data is going to be inserted.
                        string id = key.Substring(appletQI.Length).ToUpper();
                        if(id.Length!=0)
                        {
                            string lowerCaseId = key.Substring(appletQI.Length).ToLower();
                        StringBuilder value = new StringBuilder(id);
                        // Only the second character is forced to lower case, with the rest upper
                        // case. For example, suffix "0x01a2" gives id "0X01A2", mixedCaseId
                        // "0x01A2" and lowerCaseId "0x01a2". The database is tried with the mixed
                        // form first, then the all-lower form.
                        value[1] = 'x';
                        string mixedCaseId = value.ToString();
                       
                        // All four lookup keys are built from the mixed-case id, not from the
                        // key's original text.
                        serviceValue = "/InterrogatorNew/ServiceCI/" + mixedCaseId;
                        appletCI = "/InterrogatorNew/appletci/" + mixedCaseId;
                        appletValue = "/InterrogatorNew/modules/" + mixedCaseId;

                        enablementValue = "/InterrogatorNew/appletqi/" + mixedCaseId;
                       
                        // A placeholder that is either replaced by the database entry or abandoned
                        // when the key is skipped.
                        ClassId classIdFromLatestClassIdBase = new ClassId("", "", "", "", "");
                        try
                        {
                            // The mixed-case id is tried first, then the all-lower form. When
                            // neither is found, continue skips the key, so ids missing from the
                            // database never get a row.
                            if (_classIdDataBase.ClassIdDictionary.ContainsKey(mixedCaseId))
                            {
                                classIdFromLatestClassIdBase = _classIdDataBase.ClassIdDictionary[mixedCaseId];
                                
                            }
                            else if (_classIdDataBase.ClassIdDictionary.ContainsKey(lowerCaseId))
                            {
                                classIdFromLatestClassIdBase = _classIdDataBase.ClassIdDictionary[lowerCaseId];
                            }
                            else
                            {
                                continue;
                            }

                            // Families and SubFamilies are single-entry lists taken from the
                            // database entry.
                            List<string> familiesList = new List<string>();
                            familiesList.Add(classIdFromLatestClassIdBase.Family);
                            List<string> subFamilyList = new List<string>();
                            subFamilyList.Add(classIdFromLatestClassIdBase.SubFamily);
                            List<string> enabledList = new List<string>();

                            // The enabled state becomes Values[0]. A value of "1" gives Yes, any
                            // other present value gives No, and a missing key gives Unknown.
                            if (interrogatedClassIdData.ContainsKey(enablementValue))
                            {
                                if (interrogatedClassIdData[enablementValue] == "1")
                                {
                                    enabledList.Add("Yes");
                                }
                                else
                                {
                                    enabledList.Add("No");
                                }
                            }
                            else
                            {
                                enabledList.Add("Unknown");
                            }

                            List<string> serviceList = new List<string>();
                            // In advanced mode the service and applet-starter results each map "0"
                            // to success, "-3" to a crash, any other non-empty value to an error
                            // carrying that raw value, and an empty or missing value to nothing.
                            if (_advanceInterrogation)
                            {
                                if (interrogatedClassIdData.ContainsKey(serviceValue))
                                {
                                    if (interrogatedClassIdData[serviceValue] == "0")
                                    {
                                        advancedValue = "Service Success";
                                    }
                                    else if (interrogatedClassIdData[serviceValue] == "-3")
                                    {
                                        advancedValue = "Service Crash";
                                    }
                                    else if (interrogatedClassIdData[serviceValue].Length != 0)
                                    {
                                        advancedValue = "Service Error:" + interrogatedClassIdData[serviceValue];
                                    }
                                }
                                else
                                {
                                    advancedValue = "";
                                }
                                if (interrogatedClassIdData.ContainsKey(appletCI))
                                {
                                    if (interrogatedClassIdData[appletCI] == "0")
                                    {
                                        appletstarterValue = "Applet Success";
                                    }
                                    else if (interrogatedClassIdData[appletCI] == "-3")
                                    {
                                        appletstarterValue = "Applet Crash";
                                    }
                                    else if (interrogatedClassIdData[appletCI].Length != 0)
                                    {
                                        appletstarterValue = "Applet Error:" + interrogatedClassIdData[appletCI];
                                    }
                                }
                                else
                                {
                                    appletstarterValue = "";
                                }
                                // For example, service "0" with applet "-3" gives "Service Success
                                // \n Applet Crash". When only one is set it is used alone, and
                                // when neither is set the result is Unknown.
                                if (String.IsNullOrEmpty(appletstarterValue) && String.IsNullOrEmpty(advancedValue))
                                {
                                    serviceList.Add("Unknown");
                                }
                                else if (!String.IsNullOrEmpty(appletstarterValue) && !String.IsNullOrEmpty(advancedValue))
                                {
                                    serviceList.Add(advancedValue + " \n " + appletstarterValue);
                                }
                                else
                                {
                                    serviceList.Add(advancedValue + appletstarterValue);
                                }
                            }
                            else
                            {
                                // Without advanced mode, every row's serviceValue is Unknown.
                                serviceList.Add("Unknown");
                            }
                            // The module name comes from the modules key; a missing or empty value
                            // becomes Unknown.
                            classIdFromLatestClassIdBase.ModuleName = "Unknown";
                            if(interrogatedClassIdData.ContainsKey(appletValue))
                            {
                                classIdFromLatestClassIdBase.ModuleName = interrogatedClassIdData[appletValue];
                            }
                            if(String.IsNullOrEmpty(classIdFromLatestClassIdBase.ModuleName))
                            {
                                classIdFromLatestClassIdBase.ModuleName = "Unknown";
                            }
                            // serviceValue holds a single entry, which the advanced column reads
                            // through the binding serviceValue[0].
                            PlatformClassId platformClassId = new PlatformClassId() 
                            { 
                                Name = classIdFromLatestClassIdBase.Name, 
                                ClassId = classIdFromLatestClassIdBase.Id, 
                                Families = familiesList, 
                                SubFamilies = subFamilyList, 
                                ModuleName = classIdFromLatestClassIdBase.ModuleName,
                                Values = enabledList,
                                serviceValue = serviceList
                            };
                            _platformClassIdList.Add(platformClassId);
                           
                            }
                            catch (Exception e)
                            {
                                // An exception while building one row skips only that row, and the
                                // loop goes on with the next key.
                                Console.WriteLine(e.Message);
                                continue;
                            }
                        }
                    }

                }
            }

        }

        /// <summary>
        /// The function is the filter callback for the source collection.
        /// It performs filtering wrt Utility Filter and Difference Filter. It filters the
        /// the items that are satisfying both the filters.
        /// </summary>
        /// <param name="sender">
        /// sender is the source passed to the filter (dependent on the type of collection).
        /// </param>
        /// <returns>
        /// Returns the boolean value true if the item needs to be added to show in the DataGrid
        /// else return false.
        /// </returns>
        private bool SearchFilter(object sender)
        {
            // Until the filter box exists, every item passes.
            if (_filterTextBox == null)
            { 
                return true; 
            }

            bool contains = false;
            String filter = _filterTextBox.Text;
            // Items that are not PlatformClassId are hidden, because contains stays false.
            PlatformClassId platformClassId = sender as PlatformClassId;
            if (platformClassId != null)
            {
                // With no text, every row is shown, or only rows with differences when that flag
                // is set. With text, a row must match it, and must also have a difference when the
                // flag is set.
                if (String.IsNullOrEmpty(filter))
                {
                    if (!_differencesOnly)
                    {
                        contains = true;
                    }
                    else if (_differencesOnly && platformClassId.HasDifference())
                    {
                        contains = true;
                    }

                }
                else
                {
                    if (_differencesOnly)
                    {
                        if (platformClassId.Contains(filter) && platformClassId.HasDifference())
                        {
                            contains = true;
                        }
                    }
                    else
                    {
                        if (platformClassId.Contains(filter))
                        {
                            contains = true;
                        }
                    }
                }
            }
            return contains;
        }

        /// <summary>
        /// Fired when the filter text changes.
        /// </summary>
        private void FilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // The re-sort and Refresh run SearchFilter again over every row with the new text.
            ICollectionView viewSource = CollectionViewSource.GetDefaultView(_comparisonDataGrid.ItemsSource);
            viewSource.SortDescriptions.Clear();
            viewSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            viewSource.Refresh();
            UpdateItemsCount(viewSource);
        }

        /// <summary>
        /// Updates that number of columns display based on the fitered result.
        /// </summary>
        private void UpdateItemsCount(ICollectionView view)
        {
            uint itemCount = 0;
            // The backing list is walked and the view is asked about each row, so the count
            // reflects the filter.
            foreach (PlatformClassId item in _platformClassIdList)
            {
                if (view.Contains(item))
                {
                    itemCount++;
                }
            }
            _countTextBlock.Text = String.Format("{0} items.", itemCount);
        }

        /// <summary>
        /// Handles the Show only differences event
        /// </summary>
        private void ShowOnlyDiffs_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cast requires the host window to be a MainWindow; any other window type throws
            // InvalidCastException.
            MainWindow window = ((MainWindow)(UIHelper.FindVisualElementParent<Window>(this)));
            
            //To filter the Revisions and only show the changes
            if (_differencesOnly)
            {
                // The flag and the menu check mark are flipped together, so the menu mirrors the
                // filter.
                _differencesOnly = false;
                window._showDiffsOnlyMenuItem.IsChecked = false;
            }
            else
            {
                _differencesOnly = true;
                window._showDiffsOnlyMenuItem.IsChecked = true;
            }
            ICollectionView viewSource = CollectionViewSource.GetDefaultView(_comparisonDataGrid.ItemsSource);
            viewSource.SortDescriptions.Clear();
            viewSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            // Refresh applies SearchFilter again with the new flag and updates the row count.
            viewSource.Refresh();
            UpdateItemsCount(viewSource);
        }

        /// <summary>
        /// Saves the data shown in the datagrid in the CSV format.
        /// </summary>
        private void SaveAs_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            ///To get data from the DataGrid and print it in CSV Format
            //To get the path and filename to save the file as from the Save File Dialog BOX
            SaveFileDialog saveAsDialog = new SaveFileDialog();
            // The default file name is the target's name; after confirmation, FileName holds the
            // path the user chose.
            saveAsDialog.FileName = _selectedTarget.Name;
            saveAsDialog.DefaultExt = ".csv";
            saveAsDialog.Filter = "CSV (Comma delimited)|*.csv";
            bool? result = saveAsDialog.ShowDialog();
            // ShowDialog returns true only when the user confirms a path; a cancel writes nothing.
            if ((bool)result)
            {
                string fileName = saveAsDialog.FileName;
                ICollectionView viewSource = CollectionViewSource.GetDefaultView(_comparisonDataGrid.ItemsSource);
                IEnumerable collection = viewSource.SourceCollection;

                // FileMode.Create overwrites any existing file at that path.
                using (FileStream file = new FileStream(fileName, FileMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(file,Encoding.UTF8))
                    {
                        // Every header is written followed by a comma, including the last one. A
                        // comparison column with a Remove button writes the name it was added with.
                        foreach (DataGridColumn column in _comparisonDataGrid.Columns)
                        {
                            StackPanel panel = column.Header as StackPanel;
                            writer.Write("{0},", panel != null ? panel.DataContext : column.Header);
                        }
                        writer.WriteLine();
                        // Rows are written in backing-list order and only when the view contains
                        // them, so the file follows the filter but not the Name sort shown in the
                        // grid.
                        foreach (PlatformClassId item in collection)
                        {
                            if (viewSource.Contains(item))
                            {
                                // Each row's CSV text comes from PlatformClassId.ToString.
                                writer.WriteLine(item.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the Compare Dialog to compare the classids on the target.
        /// </summary>
        private void Compare_Clicked(object sender, RoutedEventArgs e)
        {
            // The dialog is offered every known target.
            CompareDialog compareDialog = new CompareDialog(_targetsDictionary);
            compareDialog.Owner = UIHelper.FindVisualElementParent<Window>(this);
            // The flag is set before the dialog is shown, so it stays set even when the user
            // cancels.
            this._comparison = true;
            bool? result = compareDialog.ShowDialog();
            if ((bool)result)
            {
                // For a target comparison, AddToCompare only starts a run; the column appears when
                // the worker finishes.
                AddToCompare(compareDialog.Compare2Item, compareDialog.SelectedItem);
                // The differences button is enabled as soon as a comparison is accepted.
                this._showOnlyDiffsButton.IsEnabled = true;

            }

        }

        #region Column Button Click Event Handlers

        /// <summary>
        /// Resets the column count and stops the item from reordering.
        /// </summary>
        /// <param name="tItem"></param>
        public void CloseColumnItem(DataGridTextColumn tItem)
        {
            // Only the column is removed. Unlike RemoveButton_Click, this leaves every row's
            // Values and the other columns' bindings as they were.
            _comparisonDataGrid.Columns.Remove(tItem);
            _additionalColumnCount--;
        }


        /// <summary>
        /// Gets called when the remove button is clicked.
        /// </summary>
        /// <param name="sender">
        /// Represents the source class of the event.
        /// </param>
        /// <param name="e">
        /// e represents the data when the event is fired.
        /// </param>
        public void RemoveButton_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            // AddToCompare sets both the button's DataContext and its header panel's DataContext
            // to the compared name, which is how the matching column is found.
            string headerName = (string)button.DataContext;
            int currentIndex = _additionalColumnCount;
            for (int i = 0; i < _comparisonDataGrid.Columns.Count; i++) 
            {
                DataGridTextColumn tItem = (DataGridTextColumn)_comparisonDataGrid.Columns[i];

                // The check relies on a StackPanel header's text containing its type name, which
                // singles out the columns AddToCompare builds; target columns with plain text
                // headers do not pass it.
                String name = _comparisonDataGrid.Columns[i].Header.ToString();
                if (name.Contains("StackPanel"))
                {        
                    StackPanel panel = (StackPanel)tItem.Header;
                    string columnName = (string)panel.DataContext;
                    if (columnName == headerName)
                    {
                        Binding b = (Binding)tItem.Binding;
                        String path = b.Path.Path.ToString();
                        // Reads the one character after '[' and subtracts 48, the code of '0'; for
                        // example, "Values[2]" gives 2.
                        for (int j = 0; j < path.Length; j++)
                        {
                            if (path[j] == '[')
                            {
                                currentIndex = path[j + 1] - 48;
                                break;
                            }
                        }
                        // Remove the item from the list
                        foreach (PlatformClassId item in _platformClassIdList)
                        {
                            // The entry is removed from every row, so later entries shift down by
                            // one and all rows stay the same length.
                            item.Values.RemoveAt(currentIndex);
                        }

                        _comparisonDataGrid.Columns.Remove(tItem);
                        _additionalColumnCount--;
                        // There are no additional items, so remove the setting and
                        // disable changed button
                        if (_additionalColumnCount == 0)
                        {
                            // With no comparison columns left, the differences option is switched
                            // off, its button is disabled and its menu item is unchecked.
                            MainWindow window = ((MainWindow)(UIHelper.FindVisualElementParent<Window>(this)));
                            _showOnlyDiffsButton.IsEnabled = false;
                            _differencesOnly = false;
                            window._showDiffsOnlyMenuItem.IsChecked = false;
                        }
                        else
                        {
                            // Rebind the data
                            int index = 0;
                            // After the removal, position i holds the column that followed the
                            // removed one, and each column from there on is rebound one index
                            // lower. For example, removing Values[2] from columns [1], [2] and [3]
                            // leaves [3] at i, which is rebound to Values[2].
                            for (int j = i; j < _comparisonDataGrid.Columns.Count; j++)
                            {
                                DataGridTextColumn dataGridItem = (DataGridTextColumn)_comparisonDataGrid.Columns[j];
                                Binding binding = (Binding)dataGridItem.Binding;
                                String bindingPath = binding.Path.Path.ToString();
                                for (int k = 0; k < bindingPath.Length; k++)
                                {
                                    if (bindingPath[k] == '[')
                                    {
                                        index = bindingPath[k + 1] - 48;
                                        break;
                                    }
                                }
                                dataGridItem.Binding = new Binding(String.Format("Values[{0}]", index -1));
                            }
                        }
                        break;
                    }
                }
            }

            ICollectionView viewSource = CollectionViewSource.GetDefaultView(_comparisonDataGrid.ItemsSource);
            // Only the sort is cleared, so rows appear in list order until a later step adds the
            // Name sort again.
            viewSource.SortDescriptions.Clear();
        }
        #endregion

        /// <summary>
        /// Adds to the compare list in the datagrid based on whether the user selected
        /// classids from file or classids from target.
        /// </summary>
        /// <param name="i">
        /// CompareToItem:
        /// 0 - ClassIds from BMPIds.xml
        /// 1 - ClassIds from target
        /// </param>
        /// <param name="s">
        /// This string data represents either the file name or the name of the target
        /// depending on the value of CompareToItem.
        /// </param>
        /// 
        private void  AddToCompare(CompareToItem i, String s)
        {
            // A null or empty name adds nothing.
            if (String.IsNullOrEmpty(s) == true)
            {
                return;
            }

            //  Check the items with the exact same value is present in the grid or not.
            if (_additionalColumnCount != 0)
            {
                // A name already used by a comparison column, through a panel's DataContext or a
                // plain header's text, is ignored, so each name gets one column. The check runs
                // only when at least one comparison exists.
                for (int iterator = 0; iterator < _comparisonDataGrid.Columns.Count; iterator++)
                {
                    String header = _comparisonDataGrid.Columns[iterator].Header.ToString();
                    if (header.Contains("StackPanel"))
                    {
                        StackPanel sP = (StackPanel)_comparisonDataGrid.Columns[iterator].Header;
                        if ((String)sP.DataContext == s)
                        {
                            return;
                        }
                    }

                    else if (header == s)
                    {
                        return;
                    }
                }
            }
            if (i == CompareToItem.Platform)
            {
                // s is passed to the ClassIdDataBase constructor, and the ids it yields become
                // this column's Yes entries.
                ClassIdDataBase classIdDataBase = new ClassIdDataBase(s);
                // Compare logic.
                Dictionary<string, ClassId> uploadedClassIds = classIdDataBase.ClassIdDictionary;
                // The count is raised first so that it equals the new column's index, and each row
                // gets "No" appended there. For example, with one earlier comparison the count
                // becomes 2 and every row grows from two to three values.
                _additionalColumnCount++;
                foreach (PlatformClassId item in _platformClassIdList)
                {
                    item.Values.Add("No");
                }

                // Every loaded id is compared with every row's ClassId as an exact string, and
                // matches are set to Yes.
                foreach (String uploadedClassId in uploadedClassIds.Keys)
                {
                    foreach (PlatformClassId item in _platformClassIdList)
                    {
                        if (item.ClassId == uploadedClassId)
                        {
                            item.Values[_additionalColumnCount] = "Yes";
                        }
                    }
                }
            }
            // A target comparison is not started while another run is busy.
            else if (i == CompareToItem.Target && !worker.IsBusy)
            {
                // The window of an earlier run is closed before a new one takes its place.
                if (_progressWindow != null)
                {
                    // A new target run closes the old progress window before replacing it.
                    _progressWindow.Close();
                }
                _progressWindow = new IndeterminateProgressWindow(String.Format("Interrogating {0}...", s));
                _progressWindow.Owner = UIHelper.FindVisualElementParent<Window>(this);
                _progressWindow.Show();
                // The actions stay disabled until worker_RunWorkerCompleted enables them again.
                _actionsStackPanel.IsEnabled = false;
                Target target = _targetsDictionary[s];
                // This target differs from the selected one, so on completion its values go
                // through UpdateCompareDataGrid as a new column.
                worker.RunWorkerAsync(target);
            }
            else if (i == CompareToItem.APILevel)
            {
                // Follows the same append-then-mark steps as the id-file branch, using BrewLevel's
                // dictionary.
                BrewLevel classIdDataBase = new BrewLevel();
                // Compare logic.
                Dictionary<string, ClassId> uploadedClassIds = classIdDataBase.ClassIdDictionary;
                _additionalColumnCount++;
                foreach (PlatformClassId item in _platformClassIdList)
                {
                    item.Values.Add("No");
                }

                foreach (String uploadedClassId in uploadedClassIds.Keys)
                {
                    foreach (PlatformClassId item in _platformClassIdList)
                    {
                        if (item.ClassId == uploadedClassId)
                        {
                            item.Values[_additionalColumnCount] = "Yes";
                        }
                    }
                }
            }


            // Target comparisons skip this block, because their column is built when the run
            // finishes.
            if (i != CompareToItem.Target)
            {
                DataGridTextColumn tItem = new DataGridTextColumn();
                // A hack to get the button to look right
                string header = s + "   ";
                // The header panel holds the name and a Remove button. Both the panel's and the
                // button's DataContext are s, which the duplicate check, SaveAs_Clicked and
                // RemoveButton_Click read.
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;
                // Add header's text
                panel.Children.Add(new TextBlock(new Run(header)));
                // add the remove button
                Button button = new Button();
                button.Click += RemoveButton_Click;
                button.Content = "<Remove>";
                button.DataContext = s;
                panel.Children.Add(button);

                // Add header name as the panels data context
                panel.DataContext = s;
                tItem.Header = panel;
                // The column binds to the newest Values entry, whose index equals the current
                // count.
                tItem.Binding = new Binding(String.Format("Values[{0}]", _additionalColumnCount));
                tItem.CellStyle = (Style)FindResource("CenterAlignedCellStyle");

                // RemoveButton_Click rebinds columns by position from the removed one onward, so
                // column positions must keep following the order of Values.
                _comparisonDataGrid.CanUserReorderColumns = false;
                _comparisonDataGrid.Columns.Add(tItem);

                // The view is attached again with the filter and the Name sort, and
                // differences-only is cleared so the new column first shows every row.
                _comparisonDataGrid.ItemsSource = _platformClassIdList;
                _comparisonDataGrid.SelectedIndex = -1;
                ICollectionView viewSource = CollectionViewSource.GetDefaultView(_comparisonDataGrid.ItemsSource);
                viewSource.Filter = SearchFilter;
                viewSource.SortDescriptions.Clear();
                viewSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                this._differencesOnly = false;
            }


        }

        /// <summary>
        /// Following function checks if multiple threads are trying to update the same DataGrid.
        /// In that case, the invoke function is used to update the DataGrid sequentially. 
        /// The function is used to update the datagrid when the classId value is 
        /// loaded from a target.
        /// </summary>
        /// <param name="target">
        /// Target from which value we need to load in the DataSource of the DataGrid.
        /// </param>
        private void UpdateCompareDataGrid(Target target)
        {
            if (_comparisonDataGrid.Dispatcher.CheckAccess() == false)
            {
                // Called from another thread, the update runs synchronously on the grid's
                // dispatcher; on the UI thread it runs directly.
                _comparisonDataGrid.Dispatcher.Invoke(new UpdateGridDelegate(SafeUpdateCompareDataGrid), target);
            }
            else
            {
                SafeUpdateCompareDataGrid(target);
            }
        }

        /// <summary>
        /// Updates the data store with the latest value and updates the new column with value from the target.
        /// </summary>
        private void SafeUpdateCompareDataGrid(Target target)
        {
            Dictionary<string, string> interrogatedClassIdData = target.InterrogationData;
            // Uses the same append-then-fill steps as AddToCompare, with Unknown as the default
            // for every row.
            _additionalColumnCount++;
            foreach (PlatformClassId item in _platformClassIdList)
            {
                item.Values.Add("Unknown");
            }

            foreach (String classId in interrogatedClassIdData.Keys)
            {
                foreach (PlatformClassId item in _platformClassIdList)
                {
                    // Only the row's appletqi key, the one behind the selected target's Enabled
                    // column, gives the value.
                    if (classId == "/InterrogatorNew/appletqi/" + item.ClassId)
                    {
                        // The code is mapped as 0 to No, 1 to Yes, 2 to Privilege Failure and 3 to
                        // Crashed; any other code leaves Unknown. The key must match the row's
                        // ClassId exactly after the appletqi path.
                        string value = interrogatedClassIdData[classId];
                        switch (value)
                        {
                            case "0":
                                item.Values[_additionalColumnCount] = "No";
                                break;
                            case "1":
                                item.Values[_additionalColumnCount] = "Yes";
                                break;
                            case "2":
                                item.Values[_additionalColumnCount] = "Privilege Failure";
                                break;
                            case "3":
                                item.Values[_additionalColumnCount] = "Crashed";
                                break;
                        }
                    }
                }
            }
            if (_progressWindow != null)
            {
                _progressWindow.Hide();
            }

            DataGridTextColumn tItem = new DataGridTextColumn();
            // A plain text header has no Remove button, so RemoveButton_Click skips this column,
            // and the duplicate check compares the header text directly.
            tItem.Header = target.Name;
            tItem.Binding = new Binding(String.Format("Values[{0}]", _additionalColumnCount));
            tItem.CellStyle = (Style)FindResource("CenterAlignedCellStyle");
            _comparisonDataGrid.Columns.Add(tItem);

            _comparisonDataGrid.ItemsSource = _platformClassIdList;
            _comparisonDataGrid.SelectedIndex = -1;
            ICollectionView viewSource = CollectionViewSource.GetDefaultView(_comparisonDataGrid.ItemsSource);
            viewSource.Filter = SearchFilter;
            viewSource.SortDescriptions.Clear();
            viewSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        /// <summary>
        /// On loading row. Specifies about the color of the row.
        /// </summary>
        private void ComparisonDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Rows can be reused, so both branches set a background and a reused row never keeps
            // its earlier color.
            PlatformClassId datacontext = e.Row.DataContext as PlatformClassId;
            if (datacontext != null && datacontext.HasDifference() == true)
            {
                e.Row.Background = _highlightBrush;
            }
            else
            {
                e.Row.Background = _whiteBrush;
            }
        }

        /// <summary>
        /// Event handler for the interrogate platform button
        /// </summary>
        public void InterrogatePlatform_Clicked(object sender, RoutedEventArgs e)
        {
            // While a run is busy, its own window stays and this click does nothing.
            if (worker.IsBusy)
            {
                return;
            }
            // The window of an earlier run is closed before a new one takes its place.
            if (_progressWindow != null)
            {
                _progressWindow.Close();
            }
            // The message names the selected target.
            _progressWindow = new IndeterminateProgressWindow(String.Format("Interrogating {0} for class-ids...", _selectedTarget.Name));
            _progressWindow.Owner = UIHelper.FindVisualElementParent<Window>(this);
            _progressWindow.Show();
            // The actions and the whole main window stay disabled until worker_RunWorkerCompleted
            // enables them again.
            _actionsStackPanel.IsEnabled = false;
            MainWindow window = ((MainWindow)(UIHelper.FindVisualElementParent<Window>(this)));
            window.IsEnabled = false;
            worker.RunWorkerAsync(_selectedTarget);
        }

        /// <summary>
        /// Event handler for the advanced interrogation button
        /// </summary>
        public void AdvancedInterrogation_Clicked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Event handler for the worker thread that interrogates the
        /// target for the load the classid data.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after worker_DoWork ends, however it ends.
            if (_progressWindow != null)
            {
                _progressWindow.Hide();
            }
            MainWindow window = ((MainWindow)(UIHelper.FindVisualElementParent<Window>(this)));
            // Undoes the disabling done by InterrogatePlatform_Clicked.
            window.IsEnabled = true;
            // The run cleared differences-only on the worker thread; the menu's check mark follows.
            window._showDiffsOnlyMenuItem.IsChecked = _differencesOnly;
           
            // Reading e.Result throws when DoWork threw, wrapping the error in a
            // TargetInvocationException, or when the run was cancelled. Such failures land in the
            // catch below, which is why it shows InnerException.
            try
            {
                // e.Result is the Target on success, an error string on failure, and null when the
                // worker's argument was not a Target.
                Target dataTarget = e.Result as Target;
                //There should not be any exception during the process.
                // Data has already has been loaded in the target.
                if (dataTarget != null)
                {
                    // In advanced mode, when the selected target is reloaded, every column past the
                    // six base ones is removed, and the advanced column goes in as the seventh.
                    // LoadData counts that column among the columns it keeps. A comparison with
                    // another target keeps the columns whose values the rows still hold.
                    if (_advanceInterrogation && dataTarget.Name == _selectedTarget.Name && dataTarget.UniqueId == _selectedTarget.UniqueId)
                    {
                        if (_progressWindow != null)
                        {
                            _progressWindow.Hide();
                        }
                        if (_comparisonDataGrid.Columns.Count > 6)
                        {
                            for (int i = _comparisonDataGrid.Columns.Count - 1; i >= 6; i--)
                            {
                                _comparisonDataGrid.Columns.RemoveAt(i);
                            }
                        }
                        DataGridTextColumn tItem = new DataGridTextColumn();
                        tItem.Header = "Advanced Interrogation";
                        tItem.Width = 180;
                        tItem.Binding = new Binding("serviceValue[0]");
                        tItem.CellStyle = (Style)FindResource("CenterAlignedCellStyle");
                        _comparisonDataGrid.Columns.Add(tItem);
                    }
                    // A result for the selected target rebuilds all rows; any other target adds
                    // one comparison column.
                    if (dataTarget.Name == _selectedTarget.Name && dataTarget.UniqueId == _selectedTarget.UniqueId)
                    {
                        LoadData(_selectedTarget.InterrogationData);
                    }
                    else
                    {
                        UpdateCompareDataGrid(dataTarget);
                    }
                   
                }
                // Data has not been loaded in the target.
                else
                {
                    // A result that is neither a Target nor a string becomes null here, and
                    // AnalyseOutput then returns at once.
                    String output = e.Result as String;
                    AnalyseOutput(output);
                }
                _actionsStackPanel.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // After any exception the actions come back, the error is shown, and the grid is
                // rebuilt from whatever data the selected target holds.
                _actionsStackPanel.IsEnabled = true;
                new MessageBoxWindow("Interrogator", (ex.InnerException ?? ex).Message, MessageBoxButton.OK)
                {
                    Owner = window
                }.ShowDialog();
                LoadData(_selectedTarget.InterrogationData);
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// This function is called from the Background worker run 
        /// worker async function created for this case. The function
        /// calls the function to interrogate the target.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread and touches no controls, only fields, the target and
            // ReportProgress.
            Target target = e.Argument as Target;
            // Both flags are cleared at the start of every run; worker_RunWorkerCompleted later
            // brings the menu's check mark in line with them.
            _differencesOnly = false;
            _comparison = false;
            if (target != null)
            {
                Boolean isSuccess;
                // Target details are interrogated only when the target lacks them, and a failure
                // there ends the run with the error string as the result.
                if (target.FoundTargetDetailsData() == false)
                {
                    this._progressMessage =  "Detecting platform version...";
                    worker.ReportProgress(1);
                    String detailsError;
                    isSuccess = target.InterrogateTargetDetails(out detailsError);
                    if (isSuccess == false)
                    {
                        e.Result = detailsError;
                        return;
                    }
                }

                Dictionary<String, String> data = target.InterrogationData;
                // The id file is named "Version.BuildID"; for example, Version "1.2" and BuildID
                // "345" give "1.2.345". When either key is missing or the file does not exist, the
                // parameterless ClassIdDataBase constructor is used.
                if (data.Count > 0 && data.ContainsKey("/bmpversion/platform/BuildInfo/Version") == true
                    && data.ContainsKey("/bmpversion/platform/BuildInfo/BuildID") == true)
                {
                    string version = data["/bmpversion/platform/BuildInfo/Version"];
                    string buildId = data["/bmpversion/platform/BuildInfo/BuildID"];
                    String bmpIdsFileName = String.Format("{0}.{1}", version, buildId);
                    if (bmpIdsFileName == null || Target.BMPIdsFileExists(bmpIdsFileName) == false)
                    {
                        this._progressMessage = "Could not find platform. Using AllBMPIds.xml for interrogation...";
                        worker.ReportProgress(1);
                        _classIdDataBase = new ClassIdDataBase();
                    }
                    else
                    {
                        this._progressMessage = String.Format("Found platform {0}. Using BMPIds.xml for interrogation...", bmpIdsFileName);
                        worker.ReportProgress(1);
                        _classIdDataBase = new ClassIdDataBase(bmpIdsFileName);
                    }
                }
                else
                {
                    this._progressMessage = "Could not find platform. Using AllBMPIds.xml for interrogation...";
                    worker.ReportProgress(1);
                    _classIdDataBase = new ClassIdDataBase();

                }
                // Cancel is enabled only around the remote interrogation, and the report after
                // each change lets worker_ProgressChanged show or hide the button.
                worker.m_bCancelEnabled = true;
                worker.ReportProgress(1);
                Boolean loadedFromTarget;
                String errorOutput;
                // The chosen database and the advanced flag are passed in; loadedFromTarget
                // reports whether existing interrogation data was used.
                isSuccess = target.RunRemotedInterrogation(_classIdDataBase, out loadedFromTarget, out errorOutput,_advanceInterrogation);
                worker.m_bCancelEnabled = false;
                worker.ReportProgress(1);
                if (isSuccess == true)
                {
                    if (loadedFromTarget == true)
                    {
                        this._progressMessage = "Found already interrogated data. Preparing data for display...";
                        worker.ReportProgress(100);
                    }
                    else
                    {
                        this._progressMessage = "Finished interrogation. Preparing data for display...";
                        worker.ReportProgress(100);
                    }
                }
               
                else
                {
                    // On failure, the error string becomes the result that AnalyseOutput inspects.
                    e.Result = errorOutput;
                    return;
                }
                // On success, the result is the target itself, whose InterrogationData holds the
                // values read on completion.
                e.Result = target;
            }
        }
        /// <summary>
        /// This function is called to display the intermediate progress 
        /// of the function the background worker async method is running.
        /// </summary>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The message is updated only when a progress window exists.
            if (_progressWindow != null)
            {
                _progressWindow.Message = _progressMessage;
            }
            // The cancel button is visible exactly while m_bCancelEnabled is set.
            if (worker.m_bCancelEnabled == true)
            {
                _progressWindow._CancelButtonName.Visibility = Visibility.Visible;
            }
            else
            {
                _progressWindow._CancelButtonName.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// This function sets the interrogation data for the current selected
        /// target and updates the datagrid.
        /// </summary>
        private void AdvancedInterrogationFunction()
        {          
            // Starts a run for the selected target only when the worker is idle, without opening a
            // progress window or disabling the main window.
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync(_selectedTarget);
            }
        }

        /// <summary>
        /// Analyses the error message generated when the interrogation did 
        /// not successfully ended. Also performs corrective action where 
        /// possible.
        /// </summary>
        private void AnalyseOutput(String output)
        {
            // A null or empty output does nothing.
            if (String.IsNullOrEmpty(output) == true)
            {
                return;
            }
            // The substrings are tested in order, and the first match decides how the output is
            // handled.
            if (output.Contains("error 3") == true)
            {
                bool? result = new MessageBoxWindow("Interrogator",
                        "The interrogation agent failed to start. The agent may not be installed.\n\n" +
                        "Would you like to install the interrogation agent now?",
                        MessageBoxButton.YesNo)
                    {
                        Owner = UIHelper.FindVisualElementParent<Window>(this)
                    }.ShowDialog();
                if ((bool)result == true)
                {
                    // On Yes, TargetManager.exe is started from the bin folder under the
                    // BREWMP_TOOLSET environment variable, with that folder as its working
                    // directory.
                    String brewInstallPath = Utilities.ExpandEnvironmentVariables(@"%BREWMP_TOOLSET%\bin");
                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    proc.StartInfo = new System.Diagnostics.ProcessStartInfo(System.IO.Path.Combine(brewInstallPath,"TargetManager.exe"));
                    proc.StartInfo.WorkingDirectory = brewInstallPath;
                    proc.Start();
                    // Dispose releases this process handle; the started program keeps running.
                    proc.Dispose();
                }
            }
            else if (output.Contains("Applet failed to start") == true)
            {

                if (_advanceInterrogation == true)
                {
                    MainWindow window = ((MainWindow)(UIHelper.FindVisualElementParent<Window>(this)));
                    // The advanced interrogation menu item is unchecked after this failure.
                    window._advancedInterrogation.IsChecked = false;
                }
                new MessageBoxWindow("Interrogator",
                        "Interrogation could not be completed. Reboot target and try again.",
                        MessageBoxButton.OK)
                {
                    Owner = UIHelper.FindVisualElementParent<Window>(this)
                }.ShowDialog();
            }
            else if (output.Contains("Timed out waiting for applet") == true)
            {
                new MessageBoxWindow("Interrogator",
                        "Timed out waiting for interrogation agent to exit. Interrogation data\n" +
                        "might not be complete. Showing information gathered so far.",
                        MessageBoxButton.OK)
                {
                    Owner = UIHelper.FindVisualElementParent<Window>(this)
                }.ShowDialog();
                if (_advanceInterrogation == true)
                {
                    // The advanced column is added before LoadData runs, and LoadData counts it
                    // among the columns it keeps. For example, with only the advanced flag set it
                    // keeps seven columns, so this column at index 6 stays.
                    DataGridTextColumn tItem = new DataGridTextColumn();
                    tItem.Header = "Advanced Interrogation";
                    tItem.Width = 180;
                    tItem.Binding = new Binding("serviceValue[0]");
                    tItem.CellStyle = (Style)FindResource("CenterAlignedCellStyle");
                    _comparisonDataGrid.Columns.Add(tItem);
                }
                // The partial data is loaded only when the worker is idle.
                if (!worker.IsBusy)
                    LoadData(_selectedTarget.InterrogationData);
            }
            else if (output.Contains("UtilityConsole") == true)
            {
                new MessageBoxWindow("Interrogator",
                     "UtilityConsole not found on target. Please install and re-try interrogation",
                     MessageBoxButton.OK)
                 {
                     Owner = UIHelper.FindVisualElementParent<Window>(this)
                 }.ShowDialog();
                MainWindow window = ((MainWindow)(UIHelper.FindVisualElementParent<Window>(this)));
                // After the message, the main window is closed.
                window.Close();
            }
            else if (output.Contains("targetnotconnected") == true)
            {
                new MessageBoxWindow("Interrogator",
                              "The target does not appear to be connected.",
                              MessageBoxButton.OK)
                {
                    Owner = UIHelper.FindVisualElementParent<Window>(this)
                }.ShowDialog();
            }
            else if (output.Contains("createinstancetester"))
            {   
                bool? result = new MessageBoxWindow("Interrogator",
                        "The createinstancetester service does not exist on the device.\n\n" +
                        "Would you like to install the service now?",
                        MessageBoxButton.YesNo)
                    {
                        Owner = UIHelper.FindVisualElementParent<Window>(this)
                    }.ShowDialog();
                // On Yes, the same TargetManager.exe is started as in the "error 3" case.
                if ((bool)result == true)
                {
                    String brewInstallPath = Utilities.ExpandEnvironmentVariables(@"%BREWMP_TOOLSET%\bin");
                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    proc.StartInfo = new System.Diagnostics.ProcessStartInfo(System.IO.Path.Combine(brewInstallPath, "TargetManager.exe"));
                    proc.StartInfo.WorkingDirectory = brewInstallPath;
                    proc.Start();
                    proc.Dispose();
                }

            }
        }
    }
}
