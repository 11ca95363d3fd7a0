namespace Interrogator
{
    /// <summary>
    /// The code behind the main Interrogator window.
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Constructor for MainWindow
        /// Initializes components
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.LoadConnectAL();

            this._progressWindow = new IndeterminateProgressWindow("Collecting target details...");
            this._progressWindow.Owner = UIHelper.FindVisualElementParent<System.Windows.Window>(this);
            this._progressWindow.Hide();

            this.mainWindowWorker = new System.ComponentModel.BackgroundWorker();
            this.mainWindowWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.mainWindowWorker_DoWork);
            this.mainWindowWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.mainWindowWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Creates a new thread to call Target.InterrogateTargetDetails
        /// </summary>
        private void mainWindowWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // This runs on the worker thread. The agent's status text is written to the shared
            // output field, which the completion handler reads back on the UI thread.
            Target target = e.Argument as Target;
            e.Result = target.InterrogateTargetDetails(out this.output);
        }

        /// <summary>
        /// Handles when the above thread is completed.
        /// Updates UI content accordingly.
        /// </summary>
        private void mainWindowWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // If DoWork threw, e.Result rethrows and its error is shown. If the result is null or
            // not a bool, the cast throws. In both cases resultBool stays false, and the output is
            // then read through AnalyseOutput.
            object result = new object();
            bool resultBool = false;
            try
            {
                result = e.Result;
                resultBool = (bool)result;
            }
            catch (System.Exception)
            {
                // A worker that threw reports its own error, not the output of an earlier run.
                if (e.Error != null)
                {
                    this.output = string.Empty;
                    System.Windows.MessageBox.Show(e.Error.Message, "Interrogation Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
            }

            // The work area is disabled during interrogation, so the user cannot change the
            // selection in the combo box while it runs. The selected item should still be the
            // target that was interrogated.
            string selectedTarget = (string)this._targetsComboBox.SelectedItem;
            Target target = this._targets[selectedTarget];

            if (resultBool && target.InterrogationData != null && target.InterrogationData.Count > 0)
            {
                // Success needs all three conditions: a true result and at least one property.
                // Anything else is treated as a failure and shown from the output text.
                UpdateDevicePropertiesListBox(target.InterrogationData);
                // A missing agent hides the Classes tab, so a successful run shows it again here.
                if (this._classesTabItem.Visibility == System.Windows.Visibility.Hidden)
                {
                    this._classesTabItem.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                AnalyseOutput(this.output);
            }
            System.Threading.Thread.Sleep(100);

            ClassIdDataBase cidDB = null;

            // Both build keys must be present to pick a class id database for this exact platform
            // build. Otherwise the default database is used.
            if (target.InterrogationData.Count > 0 && 
                target.InterrogationData.ContainsKey("/bmpversion/platform/BuildInfo/Version") &&
                target.InterrogationData.ContainsKey("/bmpversion/platform/BuildInfo/BuildID"))
            {
                string ver = target.InterrogationData[@"/bmpversion/platform/BuildInfo/Version"];
                string buildID = target.InterrogationData[@"/bmpversion/platform/BuildInfo/BuildID"];
                // The database key is "Version.BuildID". For example, Version "1.0" with BuildID
                // "42" gives "1.0.42".
                string key = string.Format("{0}.{1}", ver, buildID);
                if (key != null && Target.BMPIdsFileExists(key))
                {
                    cidDB = new ClassIdDataBase(key);
                }
                else
                {
                    cidDB = new ClassIdDataBase();
                }
            }
            else
            {
                cidDB = new ClassIdDataBase();
            }
            
            this._compareClassIdsControl.ClassId_DataBase = cidDB;
            this._compareClassIdsControl.SelectedTarget = target;
            this._compareClassIdsControl.Targets = this._targets;
            
            this._workAreaGrid.IsEnabled = true;
            // The interrogation flag is cleared only here, so no new interrogation can start until
            // the worker has finished.
            this._isInterrogating = false;
            this._compareClassIdsControl.LoadData(new System.Collections.Generic.Dictionary<string, string>()); // force update of fields on classes tab
            if (null != this._progressWindow)
            {
                this._progressWindow.Hide();
            }
        }

        /// <summary>
        /// Loads ConnectAL.dll
        /// And initializes CAL
        /// </summary>
        private void LoadConnectAL()
        {
            System.IntPtr calHandle = Kernel32.LoadLibrary("ConnectAL.dll");
            if (System.IntPtr.Zero == calHandle)
            {
                // Fallback when the DLL is not on the search path: the bin folder under the
                // BREWMP_TOOLSET machine environment variable.
                string calPath = System.Environment.GetEnvironmentVariable("BREWMP_TOOLSET", System.EnvironmentVariableTarget.Machine);
                calPath = System.IO.Path.Combine(calPath ?? string.Empty, @"bin\ConnectAL.dll");
                calHandle = Kernel32.LoadLibrary(calPath);
                if (System.IntPtr.Zero == calHandle)
                {
                    System.Windows.MessageBox.Show("Failed to load " + calPath + ".");
                    this.Close();
                }
            }

            // initialize CAL
            CALWorker calWorker = new CALWorker();
            // CAL is initialised on a separate thread, so a hang inside Initialize cannot block
            // the UI thread forever.
            System.Threading.Thread calWorkerThread = new System.Threading.Thread(calWorker.DoWork);

            calWorker.m_bCalStarted = false;
            calWorker.m_pMain = this;
            calWorkerThread.Start();
            // Polls once a second for up to 15 seconds, waiting for the worker to report that CAL
            // has started.
            for (int i = 0; (!calWorker.m_bCalStarted) && (i < 15); ++i)
            {
                System.Threading.Thread.Sleep(1000);
            }
            if (!calWorker.m_bCalStarted) // timed out
            {
                calWorkerThread.Abort();
                System.Windows.MessageBox.Show("CalFunctions.Initialize() Timed Out.", "Unable To Startup CAL", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                this.Close();
                return;
            }

            //register for target status update
            // The delegate is kept in a field, so it lives as long as the native side may call it.
            this._targetStatusCallback = new ConnectAL.Interop.CalFunctions.ConnectAL_TargetStatusCallback(TargetStatusUpdatedCallback);
            ConnectAL.Interop.CalFunctions.RegisterTargetStatusCallback(this._targetStatusCallback, ref this._targetStatusListenerHandle);

            // Load the previously saved target information
            SimTargetManagement.Core.SimTargetManager.LoadSettings();
            // Settings are loaded before subscribing, so the handler sees changes made after the
            // initial load.
            SimTargetManagement.Core.SimTargetManager.GetRepositoryMonitor().AvailableTargetsChanged += AvailableTargetsChanged;
        }
        #region Window Event Handlers

        /// <summary>
        /// Window loaded event handler:
        /// Checks for any command line arguments, and processes if there are any.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Targets are populated, and possibly preselected, from the command line before the
            // window is used.
            this.ProcessCommandLineArguments();
            this.StartTargetComboBoxUpdateTimer();
        }

        /// <summary>
        /// Window closing event handler.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Unregistering comes before Uninitialize, so no callback can arrive after CAL has
                // shut down.
                ConnectAL.Interop.CalFunctions.UnregisterTargetStatusCallback(this._targetStatusListenerHandle);
                ConnectAL.Interop.CalFunctions.Uninitialize();
            }
            catch (System.UnauthorizedAccessException exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
            }
            this._progressWindow.Close();
            e.Cancel = false;
        }
        #endregion Window Event Handlers

        /// <summary>
        /// Processes the command line argument to add the target to the 
        /// targets combo box and also make it the selected target.
        /// </summary>
        private void ProcessCommandLineArguments()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                string targetName = string.Empty;
                // GetTargetName returns an empty string for an unknown id or any enumeration
                // error. That empty string is how the check below detects failure.
                targetName = this.GetTargetName(args[1]);

                if (targetName != string.Empty)
                {
                    PopulateTargets(targetName);
                }
                else
                {
                    System.Windows.MessageBox.Show("Target Name From Unique Id could not be retrived.", "Target Unique Id Does Not Exist", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
            }
            else
            {
                PopulateTargets(null);
            }
        }

        /// <summary>
        /// No timer anymore... 
        /// Here for deeper UI refactoring
        /// </summary>
        private void StartTargetComboBoxUpdateTimer()
        {
            // no timer anymore.  Here for deeper UI refactoring
        }

        /// <summary>
        /// No timer anymore...
        /// Here for deeper UI refactoring
        /// </summary>
        private void TargetsComboBoxUpdater_Tick(object sender, System.EventArgs e)
        {
            // no timer anymore.  Here for deeper UI refactoring
            if (!this._isInterrogating)
            {
                try
                {
                    this.PopulateTargets(null);
                }
                catch (System.UnauthorizedAccessException exception)
                {
                    System.Diagnostics.Trace.WriteLine(exception.Message);
                }
            }
        }

        /// <summary>
        /// Delegate providing proper function to GUI asynchronously
        /// </summary>
        /// <param name="target_name">Name of target</param>
        private delegate void PopulateTargetsDelegate(string target_name);

        /// <summary>
        /// Gets a list of targets connected to QXDM and adds them to the targets combo box.
        /// If a target name is not specified it selects the currently selected target 
        /// from the targets combo box. 
        /// If not the first target is selected.
        /// Populates the targets dictionary, key = target name, value = target handle.
        /// Will also update target unique id if succesful.
        /// </summary>
        /// <param name="target_name">Name of the target to populate targets for, otherwise will populate for currently selected target</param>
        private void PopulateTargets(string target_name)
        {
            // Reentrancy guard. PopulateTargets runs from the constructor path, the command line,
            // the native status callback and the repository monitor. Rebuilding the combo box
            // raises SelectionChanged, which can start another interrogation. Every exit path must
            // reset this flag, or target updates stop for good.
            if (this.m_bInTick) { return; }
            this.m_bInTick = true;

            try
            {
                uint length = 0;
                System.IntPtr handles = System.IntPtr.Zero;
                // The first call passes an empty buffer and only asks how many handles there are.
                // The buffer is then allocated and the call is repeated to fill it.
                int rc = ConnectAL.Interop.CalFunctions.GetConnectedTargets(ref handles, ref length);

                if (rc == 0)
                {
                    // The buffer holds one pointer-sized slot per handle. For example, 3 handles
                    // in a 32-bit process need 3 * 4 = 12 bytes.
                    int sizeOfIntPtr = (int)(System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)) * length);
                    handles = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeOfIntPtr);

                    rc = ConnectAL.Interop.CalFunctions.GetConnectedTargets(ref handles, ref length);
                    // The count is checked after the second call, because the number of targets
                    // can change between the two calls.
                    if (length == 0)
                    {
                        // This early return skips the flag reset and the buffer release at the end
                        // of the method, so both are done here.
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(handles);
                        this.m_bInTick = false;
                        return;
                    }
                    if (rc == 0)
                    {
                        for (int i = 0; i < (int)length; ++i)
                        {
                            // Each slot is addressed as base + i * pointer size, and its first 32
                            // bits are read as the handle. For example, slot 2 in a 32-bit process
                            // starts at base + 8.
                            System.IntPtr handlePointer = new System.IntPtr(handles.ToInt32() + i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)));
                            uint targetHandle = (uint)System.Runtime.InteropServices.Marshal.ReadInt32(handlePointer);

                            if (targetHandle != 0) // because we could have gotten 128 null handles for 128 disconnected targets
                            {
                                System.IntPtr targetNameBuff = System.IntPtr.Zero;
                                System.IntPtr targetLocalIdBuff = System.IntPtr.Zero;
                                uint size = 0;

                                string targetName = null;
                                // The name uses the same two-call pattern. A zero-size call
                                // returns the length, then a buffer is allocated and the call is
                                // repeated to copy the text.
                                rc = ConnectAL.Interop.CalFunctions.GetTargetName(targetHandle, targetNameBuff, ref size);
                                if (rc == 0)
                                {
                                    // there should be a trailing null, so allocate 1 more character
                                    targetNameBuff = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)(size + 1));
                                    rc = ConnectAL.Interop.CalFunctions.GetTargetName(targetHandle, targetNameBuff, ref size);
                                    if (rc == 0)
                                    {
                                        targetName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(targetNameBuff);
                                    }
                                    System.Runtime.InteropServices.Marshal.FreeHGlobal(targetNameBuff);
                                }

                                size = 0;
                                //get target unique id
                                rc = ConnectAL.Interop.CalFunctions.GetTargetUniqueIdentifier(targetHandle, targetLocalIdBuff, ref size);
                                if (rc == 0)
                                {
                                    // One extra byte is allocated so the ANSI string read below
                                    // always finds its terminating null.
                                    targetLocalIdBuff = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)(size + 1));
                                    rc = ConnectAL.Interop.CalFunctions.GetTargetUniqueIdentifier(targetHandle, targetLocalIdBuff, ref size);
                                    // A target whose name could not be read is left out.
                                    if (rc == 0 && targetName != null)
                                    {
                                        string localId = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(targetLocalIdBuff);
                                        // Targets are keyed by name. A known name keeps its
                                        // existing Target object and only gets a new handle and
                                        // unique id. Entries are never removed here, so targets
                                        // that have disconnected stay in the list.
                                        if (this._targets.ContainsKey(targetName))
                                        {
                                            Target target = this._targets[targetName];
                                            target.UniqueId = localId;
                                            target.TargetHandle = targetHandle;
                                        }
                                        else
                                        {
                                            this._targets.Add(targetName, new Target(targetName, targetHandle, localId, this));
                                        }
                                    }
                                    System.Runtime.InteropServices.Marshal.FreeHGlobal(targetLocalIdBuff);
                                }
                            }
                        }
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(handles);
                    }
                    else
                    {
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(handles);
                        System.Windows.MessageBox.Show("Target list could not be retrieved.", "Target Enumeration Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Target list count could not be retrieved.", "Target Enumeration Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
            }
            catch (System.Exception exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
            }
            // The name passed in wins. Otherwise the current combo selection is kept, so
            // refreshing the list does not move the user to another target.
            string selectedTarget = null;
            if (string.IsNullOrEmpty(target_name))
            {
                try
                {
                    if (this._targetsComboBox.Items.Count > 0)
                    {
                        selectedTarget = this._targetsComboBox.SelectedItem as string;
                    }
                }
                catch (System.Exception exception)
                {
                    selectedTarget = target_name;
                    System.Diagnostics.Trace.WriteLine(exception.Message);
                }
            }
            else
            {
                selectedTarget = target_name;
            }

            // The list is rebuilt from the sorted dictionary keys, so the entries always appear in
            // name order. Clearing the items raises SelectionChanged, which is why the guard above
            // is needed.
            if (this._targetsComboBox.Items.Count > 0)
            {
                this._targetsComboBox.Items.Clear();
            }
            foreach (string targetName in this._targets.Keys)
            {
                this._targetsComboBox.Items.Add(targetName);
            }

            if (this._targetsComboBox.Items.Count > 0)
            {
                this._detailsTabControl.IsEnabled = true;
                // The previous or requested target is selected again only if it still exists.
                // Otherwise the first entry is selected, and that selection starts an
                // interrogation.
                if (null != selectedTarget && this._targets.ContainsKey(selectedTarget))
                {
                    this._targetsComboBox.SelectedItem = selectedTarget;
                }
                else
                {
                    this._targetsComboBox.SelectedIndex = 0;
                }
            }

            this.m_bInTick = false;
        }

        /// <summary>
        /// Gets the target name associated with the target unique id.
        /// </summary>
        /// <param name="uniqueIdentifier">Target unique id</param>
        /// <returns>Target name</returns>
        private string GetTargetName(string uniqueIdentifier)
        {
            string targetName = string.Empty;
            uint length = 0;
            System.IntPtr targetLocalIdPointer = System.IntPtr.Zero;
            System.IntPtr handles = System.IntPtr.Zero;
            string localIdentifier = string.Empty;

            // This uses GetTargets rather than GetConnectedTargets, so the unique id search covers
            // every known target, not only the connected ones.
            int rc = ConnectAL.Interop.CalFunctions.GetTargets(ref handles, ref length);
            if (rc == 0)
            {
                int sizeOfIntPtrType = (int)(System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)) * length);
                handles = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeOfIntPtrType);

                rc = ConnectAL.Interop.CalFunctions.GetTargets(ref handles, ref length);
                if (rc == 0)
                {
                    for (int i = 0; i < (int)length; ++i)
                    {
                        System.IntPtr handlePointer = new System.IntPtr(handles.ToInt32() + i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)));
                        uint targetHandle = (uint)System.Runtime.InteropServices.Marshal.ReadInt32(handlePointer);

                        uint size = 0;

                        rc = ConnectAL.Interop.CalFunctions.GetTargetUniqueIdentifier(targetHandle, targetLocalIdPointer, ref size);
                        if (rc == 0)
                        {
                            targetLocalIdPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)(size + 1));
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Target unique Identifier length could not be retrived.", "RC Target Enumeration Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(handles);
                            return targetName;
                        }

                        rc = ConnectAL.Interop.CalFunctions.GetTargetUniqueIdentifier(targetHandle, targetLocalIdPointer, ref size);
                        if (rc == 0)
                        {
                            localIdentifier = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(targetLocalIdPointer);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Target unique Identifier could not be retrieved.", "RC Target Enumeration Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(targetLocalIdPointer);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(handles);
                            return targetName;
                        }
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(targetLocalIdPointer);

                        System.IntPtr targetNameBuff = System.IntPtr.Zero;
                        size = 0;

                        // getting target names
                        if (localIdentifier == uniqueIdentifier)
                        {
                            rc = ConnectAL.Interop.CalFunctions.GetTargetName(targetHandle, targetNameBuff, ref size);
                            if (rc == 0)
                            {
                                // there should be a trailing null, so allocate 1 more character
                                targetNameBuff = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)(size + 1));
                                rc = ConnectAL.Interop.CalFunctions.GetTargetName(targetHandle, targetNameBuff, ref size);
                                if (rc == 0)
                                {
                                    targetName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(targetNameBuff);
                                    System.Runtime.InteropServices.Marshal.FreeHGlobal(targetNameBuff);
                                    break;
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Target Name could not be retrieved.", "RC Target Enumeration Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                                    System.Runtime.InteropServices.Marshal.FreeHGlobal(targetNameBuff);
                                }
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Failed to get length of target name.", "RC Target Enumeration Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            }
                        }
                    }
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(handles);
                }
                else
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(handles);
                    System.Windows.MessageBox.Show("Target list handles could not be retrieved.", "RC Target Enumeration Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Target list for count could not retrived.", "RC Target Enumeration Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            return targetName;
        }

        #region Target Selection Handling

        /// <summary>
        /// Interrogates the target details if and only if the target is enabled.
        /// </summary>
        private void TargetsComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.InterrogateTargetDetails(true);
        }

        /// <summary>
        /// Interrogates the target details
        /// Checks if the target has changed only when asked to.
        /// Calls Target.InterrogateTargetDetails in a seprate thread
        /// </summary>
        public void InterrogateTargetDetails(bool checkIfSameTarget)
        {
            if (!this._isInterrogating)
            {
                string selectedTarget = (string)this._targetsComboBox.SelectedItem;
                bool runInterrogation = false;
                if (checkIfSameTarget)
                {
                    // With the check on, choosing the target that is already selected does
                    // nothing. The comparison is ordinal and case-sensitive.
                    runInterrogation = !string.IsNullOrEmpty(selectedTarget)
                                            && string.Compare(selectedTarget, this._selectedTarget, false) != 0;
                }
                else
                {
                    runInterrogation = !string.IsNullOrEmpty(selectedTarget);
                }
                if (runInterrogation)
                {
                    this._compareClassIdsControl._comparison = false;
                    this._compareClassIdsControl._showOnlyDiffsButton.IsEnabled = false;
                    this._selectedTarget = selectedTarget;
                    this._workAreaGrid.IsEnabled = false;
                    // added try since _progressWindow is supposed to be Child Window of "these"(unused) but when model dependency opens first, then Owner cannot be assigned.
                    try
                    {
                        // Setting the owner throws InvalidOperationException when the owner cannot
                        // be assigned. The exception is swallowed so the progress window still
                        // shows.
                        this._progressWindow.Owner = this;
                    }
                    catch (System.InvalidOperationException) { }
                    this._progressWindow.Message = string.Format("Interrogating {0} for details", selectedTarget);
                    this._progressWindow.Show();
                    this._isInterrogating = true;
                    Target target = this._targets[selectedTarget];
                    // A target that is not DES enabled makes AnalyseOutput show a dialog and close
                    // the main window, and no interrogation starts.
                    if (!Target.isDesEnabled(target, this))
                    {
                        this.output = "enablement";
                        this.AnalyseOutput(this.output);
                        return;
                    }
                    this.mainWindowWorker.RunWorkerAsync(target);
                }
                else
                {
                    if (null != this._progressWindow)
                    {
                        this._progressWindow.Hide();
                    }
                    this._workAreaGrid.IsEnabled = true;
                }
            }
        }
        #endregion Target Selection Handling

        /// <summary>
        /// Delegate providing proper function to GUI asynchronously
        /// </summary>
        /// <param name="message">Text to change progress to</param>
        private delegate void UpdateMessageDelegate(string message);

        /// <summary>
        /// Update the progress window message.
        /// </summary>
        /// <param name="message">The message to show.</param>
        private void UpdateProgressMessage(string message)
        {
            if (null != this._progressWindow)
            {
                // The worker thread cannot touch WPF elements, so the update is marshalled to the
                // progress window's dispatcher.
                if (!this._progressWindow.Dispatcher.CheckAccess())
                {
                    this._progressWindow.Dispatcher.Invoke(new UpdateMessageDelegate(this.SafeUpdateProgressMessage), new object[] { message });
                }
                else
                {
                    this.SafeUpdateProgressMessage(message);
                }
            }
        }

        /// <summary>
        /// Safely updates the progress window message.
        /// </summary>
        /// <param name="message">The message to show.</param>
        private void SafeUpdateProgressMessage(string message)
        {
            this._progressWindow.Message = message;
        }

        /// <summary>
        /// Delegate providing proper function to GUI asynchronously
        /// </summary>
        /// <param name="properties">Dictionary of props to update</param>
        private delegate void UpdateProperties(System.Collections.Generic.Dictionary<string, string> properties);

        /// <summary>
        /// Fill the device properties listbox.
        /// </summary>
        private void UpdateDevicePropertiesListBox(System.Collections.Generic.Dictionary<string, string> properties)
        {
            // Called from the completion handler, which already runs on the UI thread, so normally
            // the direct branch runs.
            if (!this._devicePropertiesListBox.Dispatcher.CheckAccess())
            {
                this._devicePropertiesListBox.Dispatcher.Invoke(new UpdateProperties(this.SafeUpdateDevicePropertiesListBox), new object[] { properties });
            }
            else
            {
                this.SafeUpdateDevicePropertiesListBox(properties);
            }
        }

        private void SafeUpdateMIMETypesListBox(System.Collections.Generic.Dictionary<string, string> properties)
        {
            this._deviceMIMETypesListBox.Items.Clear();
            this._deviceMIMETypesListBox.SelectionMode = System.Windows.Controls.SelectionMode.Single;

            UIHelper.AddBlankLine(this._deviceMIMETypesListBox);
            UIHelper.AddGroupTitle(this._deviceMIMETypesListBox, "Supported Image Formats");
            UIHelper.AddGroupItem(this._deviceMIMETypesListBox, properties, "Supported image formats", "Image");
            UIHelper.AddBlankLine(this._deviceMIMETypesListBox);

            UIHelper.AddGroupTitle(this._deviceMIMETypesListBox, "Supported Audio Formats");
            UIHelper.AddGroupItem(this._deviceMIMETypesListBox, properties, "Supported audio formats", "Audio");
            UIHelper.AddBlankLine(this._deviceMIMETypesListBox);

            UIHelper.AddGroupTitle(this._deviceMIMETypesListBox, "Supported Video Formats");
            UIHelper.AddGroupItem(this._deviceMIMETypesListBox, properties, "Supported video formats", "Video");
        }

        /// <summary>
        /// Fill device properties listbox using dictionary of properties.
        /// </summary>
        /// <param name="properties"></param>
        private void SafeUpdateDevicePropertiesListBox(System.Collections.Generic.Dictionary<string, string> properties)
        {
            // Hides the agent-missing overlay shown by AnalyseOutput, so fresh results are not
            // covered by it.
            this._agentMissingControl1.Visibility = System.Windows.Visibility.Collapsed;
            if (properties.Count > 0)
            {
                // The MIME types tab is filled from the same property dictionary, so both tabs
                // always come from one interrogation.
                this.SafeUpdateMIMETypesListBox(properties);

                #region properties
                this._devicePropertiesListBox.Items.Clear();
                this._devicePropertiesListBox.SelectionMode = System.Windows.Controls.SelectionMode.Single;

                UIHelper.AddBlankLine(this._devicePropertiesListBox);

                UIHelper.AddGroupTitle(this._devicePropertiesListBox, "Device Information");
                UIHelper.AddBlankLine(this._devicePropertiesListBox);
                
                if (properties.ContainsKey(@"/InterrogatorNew/Hardware/Manufacturer") && properties.ContainsKey(@"/InterrogatorNew/Hardware/Model"))
                {
                    // A key that is present but holds an empty value is shown as Unknown, the same
                    // as a missing key.
                    if (properties[@"/InterrogatorNew/Hardware/Manufacturer"].Length == 0 || properties[@"/InterrogatorNew/Hardware/Model"].Length == 0)
                    {
                        this._devicePropertiesListBox.Items.Add(string.Format("     Manufacturer & Model: Unknown"));
                    }
                    else
                    {
                        this._devicePropertiesListBox.Items.Add(string.Format("     Manufacturer & Model: {0}, {1}", properties[@"/InterrogatorNew/Hardware/Manufacturer"], properties[@"/InterrogatorNew/Hardware/Model"]));
                    }
                }
                else
                {
                    this._devicePropertiesListBox.Items.Add(string.Format("     Manufacturer & Model:Unknown"));
                }
                this._devicePropertiesListBox.Items.Add(string.Format("     Device Name : {0}", this._selectedTarget));
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "MDN", "DeviceMDN");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "RUIM ID", "RUIMID");
                UIHelper.AddBlankLine(this._devicePropertiesListBox);

                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "Chip ID", "ChipID");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "Firmware Version", "Firmware");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "Platform ID", "PlatformID");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "Mobile ID", "MobileID");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "AEE Version", "AEEVersion");

                UIHelper.AddBlankLine(this._devicePropertiesListBox);
                if (properties.ContainsKey(@"/bmpversion/platform/BuildInfo/Version") && properties.ContainsKey(@"/bmpversion/platform/BuildInfo/BuildID"))
                {
                    this._devicePropertiesListBox.Items.Add(
                        string.Format("     Brew MP Platform: {0}.{1}",
                                        properties[@"/bmpversion/platform/BuildInfo/Version"],
                                        properties[@"/bmpversion/platform/BuildInfo/BuildID"])
                                        );
                }
                else
                {
                    this._devicePropertiesListBox.Items.Add(
                        string.Format("     Brew MP Platform:Unkown")
                                        );
                }
                if (properties.ContainsKey(@"/bmpversion/cs/VUList/CS_PK/version"))
                {
                    this._devicePropertiesListBox.Items.Add(
                        string.Format("     CS Version: {0}",
                                        properties[@"/bmpversion/cs/VUList/CS_PK/version"])
                                        );
                }
                else
                {
                    this._devicePropertiesListBox.Items.Add(
                        string.Format("     CS Version: Unknown")
                                        );
                }
                UIHelper.AddBlankLine(this._devicePropertiesListBox);





                UIHelper.AddGroupTitle(this._devicePropertiesListBox, "Physical Features and Memory");
                UIHelper.AddBlankLine(this._devicePropertiesListBox);
                if (properties.ContainsKey(@"/InterrogatorNew/Hardware/cxScreen") && properties.ContainsKey(@"/InterrogatorNew/Hardware/cyScreen"))
                {
                    this._devicePropertiesListBox.Items.Add(
                        string.Format("     Screen size: {0} x {1}",
                                      properties[@"/InterrogatorNew/Hardware/cxScreen"],
                                      properties[@"/InterrogatorNew/Hardware/cyScreen"])
                                      );
                }
                else
                {
                    this._devicePropertiesListBox.Items.Add(
                        string.Format("     Screen size: Unknown")
                        );
                }
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "Color depth", "ColorDepth");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "GPS", "LocationSupport");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "Flip Phone", "FlipPhone");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "Pen support", "PenSupport");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "Touch support", "TouchSupport");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "Vibrate", "Vibrate");
                UIHelper.AddSubItem(this._devicePropertiesListBox, properties, "FM Radio Frequency Range", "FMRadioFrequencyRange");
                UIHelper.AddBlankLine(this._devicePropertiesListBox);
                UIHelper.AddMemoryInfo(this._devicePropertiesListBox, properties, "EFS Total", "FSTotal");
                UIHelper.AddMemoryInfo(this._devicePropertiesListBox, properties, "EFS Available", "FSAvail");
                UIHelper.AddMemoryInfo(this._devicePropertiesListBox, properties, "Heap Total", "HeapMemory");
                UIHelper.AddMemoryInfo(this._devicePropertiesListBox, properties, "Heap Available", "HeapFree");
                UIHelper.AddBlankLine(this._devicePropertiesListBox);
                #endregion

                this._compareClassIdsControl.Targets = this._targets;
                // The indexer throws if the selected name is no longer in the dictionary. Entries
                // are never removed in PopulateTargets, so a name seen once stays valid.
                this._compareClassIdsControl.SelectedTarget = this._targets[this._selectedTarget];
            }
        }

        /// <summary>
        /// Analyzes Interrogation Process ouput or applet status responses.
        /// </summary>
        /// <param name="output">Status of the interrogation process or status from applet running on target</param>
        private void AnalyseOutput(string output)
        {
            if (!string.IsNullOrEmpty(output))
            {
                this._workAreaGrid.IsEnabled = true;
                if (null != this._progressWindow)
                {
                    this._progressWindow.Hide();
                }
                // The checks run in order and only the first matching phrase is handled. Output
                // that contains none of them is silently ignored.
                if (output.Contains("enablement"))
                {
                    MessageBoxWindow notEnabledBox = new MessageBoxWindow("Interrogator",
                      "Interrogator cannot be started because the target is not DES enabled" + "\n"
                    + "Please enable using target Manager.", System.Windows.MessageBoxButton.OK) { Owner = this };

                    notEnabledBox.ShowDialog();
                    this.InterrogatorMainWindow.Close();
                }
                // because the interrogation agent has not been installed on the target
                else if (output.Contains("error 3"))
                {
                    this._targetInformationTabItem.IsSelected = true;
                    this._platformDetailsGrid.IsEnabled = true;
                    this._devicePropertiesGrid.IsEnabled = true;
                    this._classesTabItem.Visibility = System.Windows.Visibility.Hidden;
                    this._devicePropertiesListBox.Items.Clear();
                    this._agentMissingControl1.Visibility = System.Windows.Visibility.Visible;
                }
                // because interrogation agent could not be started
                else if (output.Contains("Applet failed to start"))
                {
                    MessageBoxWindow failedToStartAgent = new MessageBoxWindow("Interrogator",
                      "The interrogation agent failed to start. Reboot target and try again.",
                       System.Windows.MessageBoxButton.OK) { Owner = this};

                    failedToStartAgent.ShowDialog();
                }
                // only happens when some issue with interrogation being not able to gather all data 
                else if (output.Contains("Timed out waiting for applet"))
                {
                    MessageBoxWindow missingData = new MessageBoxWindow("Interrogator",
                       "Timed out waiting for interrogation agent to exit. Interrogation data"+"\n"
                    + "might not be complete. Showing information gathered so far.",
                        System.Windows.MessageBoxButton.OK) { Owner = this};

                    missingData.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Exits the MainWindow 
        /// Cancels all interrogations and sets target back to Non-DEBUG SRV mode.
        /// </summary>
        private void Exit_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // In the case the window was opened as Dialog within another application,
            // the dialog result is true to indicate that the user selected something within
            // the dialog
            if (null != this.Owner)
            {
                // set dialog result 
                this.DialogResult = true;
            }
            // The owned progress window is closed explicitly so it does not outlive the main
            // window.
            this._progressWindow.Close();
            this.Close(); // Close the MainWindow
        }

        #region MenuBar
        /// <summary>
        /// Help menu item handler
        /// </summary>
        private void Help_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            string exePath = System.Windows.Forms.Application.ExecutablePath;
            string path = Common.FileSystemUtilities.FileSystem.ResolvePath(exePath, "../../documentation/InterrogatorHelp.chm");

            // Two relative locations for the help file are tried, two levels and then one level
            // above the executable.
            if (!System.IO.File.Exists(path))
            {
                path = Common.FileSystemUtilities.FileSystem.ResolvePath(exePath, "../documentation/InterrogatorHelp.chm");
            }

            try
            {
                // A missing file or a missing .chm handler surfaces as a Win32Exception.
                System.Diagnostics.Process.Start(path);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                System.Windows.MessageBox.Show("        InterrogatorHelp.chm not found.        "); //so that the message doesn't look so squished
            }
        }

        /// <summary>
        /// Show Differences menu item handler
        /// </summary>
        private void ShowDifferencesOnly_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does what the Show Differences Only button does, where the classes grid can show
            // differences: toggles the filter, refreshes the grid and its count. The check mark,
            // already toggled by the click, then follows the filter.
            CompareClassIdsControl.ShowDifferencesOnly.Execute(null, this._compareClassIdsControl);
            this._showDiffsOnlyMenuItem.IsChecked = this._compareClassIdsControl._differencesOnly;
        }

        /// <summary>
        /// Controls interrogation of classIDs as well as singleton classIDs.
        /// </summary>
        private void AdvancedInterrogation_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this._advancedInterrogation.IsChecked)
            {
                this._compareClassIdsControl._advanceInterrogation = true;
            }
            else
            {
                this._compareClassIdsControl._advanceInterrogation = false;
            }
        }

        #endregion Menubar

        /// <summary>
        /// Deselects items on selection.
        /// </summary>
        private void PropertiesSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selection is cleared immediately, so the list acts as read-only text.
            if (this._devicePropertiesListBox.SelectedIndex != -1)
            {
                this._devicePropertiesListBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Temporary Click Handler for File Menu
        /// This is so the file menu drop down does not close when the Exit menu option is clicked    
        /// </summary>
        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //to keep blank handler for file so that tabcontrol doesn't get disabled on click
        }

        /// <summary>
        /// Temporary blank SelectionChanged handler for device MIME types list box.
        /// This it to keep MIMETypes tab from being enabled on click
        /// </summary>
        private void _deviceMIMETypesListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //to keep blank handler for file so that tabcontrol doesn't get disabled on click
        }

        public uint _targetStatusListenerHandle;
        private ConnectAL.Interop.CalFunctions.ConnectAL_TargetStatusCallback _targetStatusCallback;

        /// <summary>
        /// Call back to target connection status.
        /// </summary>
        public void TargetStatusUpdatedCallback(uint targetId)
        {
            // Update the list of available targets.
            string target_name = null;
            try
            {
                // The native callback arrives off the UI thread. Invoke runs PopulateTargets on
                // the progress window's dispatcher, which is the UI thread, and waits for it. The
                // null name keeps the current selection.
                this._progressWindow.Dispatcher.Invoke(new PopulateTargetsDelegate(this.PopulateTargets), new object[] { target_name });
            }
            catch (System.IO.IOException exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// AvailableTarget changed CallBack.
        /// </summary>
        /// <param name="sender">AvailableTarget Changed</param>
        /// <param name="e">AvailableTarget args</param>
        public void AvailableTargetsChanged(object sender, System.EventArgs e)
        {
            // Update the list of available targets.
            string target_name = null;
            try
            {
                // Same marshalling as the status callback. Repository changes also refresh the
                // list while keeping the current selection.
                this._progressWindow.Dispatcher.Invoke(new PopulateTargetsDelegate(this.PopulateTargets), new object[] { target_name });
            }
            catch (System.IO.IOException exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
            }
        }

        public bool m_bInTick;
        /// <summary>
        /// A sorted dictionary keeps the combo box entries in name order.
        /// </summary>
        public System.Collections.Generic.SortedDictionary<string, Target> _targets = new System.Collections.Generic.SortedDictionary<string, Target>();
        public string output = "";
        public string _selectedTarget;

        private bool _isInterrogating;
        private IndeterminateProgressWindow _progressWindow;
        private System.ComponentModel.BackgroundWorker mainWindowWorker;
    }
}
