/*
 * Represents one connected device and collects interrogation data from it into InterrogationData.
 * Target details come from the device's settings tree, which GetSettingsSubTree walks recursively;
 * when none are found, InterrogateTargetDetails runs ct.exe and walks the tree again. Class
 * interrogation in RunRemotedInterrogation syncs a classes.ini list between the device and a
 * per-target local folder, runs a console batch through StartInterrogatorConsole, then loads the
 * INI sections under /InterrogatorNew/<section>/ keys. The shared t_output field carries a status
 * marker from these steps back to callers through output parameters. Further helpers read the
 * device's info XML to check whether it is a simulator and whether developer mode is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;


namespace Interrogator
{
    public class Target
    {
        /// <summary>
        /// A set high bit (0x8000) in the returned value means the key is down at the time of the
        /// call.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern short GetKeyState(int virtualKeyCode);
        public string Name{ get; set; }
        /// <summary>
        /// The handle passed to every CalFunctions call for this device.
        /// </summary>
        public UInt32 TargetHandle { get; set; }    // aka, client id     
        public string UniqueId { get; set; }

        /// <summary>
        /// GetSettingsSubTree fills this with full settings paths as keys, and
        /// IniListToInterrogationData adds /InterrogatorNew/&lt;section&gt;/&lt;name&gt; keys.
        /// Writes go through the indexer, so a repeated key keeps its last value.
        /// </summary>
        private Dictionary<string, string> _interrogationData = new Dictionary<string, string>();
        public Dictionary<string, string> InterrogationData
        {
            get { return _interrogationData; }
        }

        /// <summary>
        /// The process that startUtilityConsole starts and ReadStatus may kill.
        /// </summary>
        private Process utilProcess = null;
        /// <summary>
        /// The last process launched by InterrogateTargetDetails, StartInterrogatorConsole or
        /// StartInterrogatorAgent; each launch replaces the previous reference.
        /// </summary>
        public Process ctProcess = null;
        
        /// <summary>
        /// The latest non-empty stderr line from the utility process; ReadStatus parses its
        /// progress percentage.
        /// </summary>
        private string xmlOutput = "";
        /// <summary>
        /// A status marker handed back as output: empty, or one of targetnotconnected,
        /// createinstancetester, partialresults, the ReadStatus timeout text, or the last line the
        /// ct agent printed.
        /// </summary>
        private string t_output = "";
        /// <summary>
        /// The next slot to write in percentageValues, cycling from 0 through 19.
        /// </summary>
        int percentageValuesArrayIndex;
        /// <summary>
        /// The owning window, used for the _targets lookup and to drive the comparison control's
        /// progress display.
        /// </summary>
        MainWindow m_pMain = null;
        /// <summary>
        /// A ring holding the last 20 progress readings taken by ReadStatus.
        /// </summary>
        int[] percentageValues = new int[20];

        public Target(string name, UInt32 targetHandle, string uniqueId, MainWindow pMain)
        {
            this.Name = name;
            this.TargetHandle = targetHandle;
            this.UniqueId = uniqueId;
            this.m_pMain = pMain;
        }

        /// <summary>
        /// Returns false when the value holds whitespace, a control character, or any of " &amp; |
        /// &lt; &gt; ^ % !, which would split the argument or be acted on by a command shell. Null
        /// or empty passes.
        /// </summary>
        private static bool IsSafeArgument(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return true;
            }
            foreach (char c in value)
            {
                if (Char.IsWhiteSpace(c) || Char.IsControl(c) || "\"&|<>^%!".IndexOf(c) >= 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void ClearInterrogationData()
        {
            _interrogationData.Clear();
        }

        /// <summary>
        /// Recursively copies the settings tree under key into _interrogationData. Child names are
        /// appended to key with no separator, so callers pass keys ending in '/', and a child whose
        /// name ends in '/' is walked as a folder in turn.
        /// </summary>
        public void GetSettingsSubTree(uint gatewayHandle, string key)
        {   
            int status = 0;
            int numOfChildren = 0;
            status = ConnectGWFunctions.SettingsGetNumChildren(gatewayHandle, key, ref numOfChildren);
            StringBuilder value = new StringBuilder(256);
            int size = 0;
            if (numOfChildren == 0)
            {
                status = ConnectGWFunctions.SettingsGet(gatewayHandle, key, value, 256, ref size);
                if (256 < size)
                {
                    value = new StringBuilder(size);
                    status = ConnectGWFunctions.SettingsGet(gatewayHandle, key, value, size, ref size);

                    if (status == 0)
                    {
                        _interrogationData[key] = value.ToString();
                    }
                    return;
                }
                
            }
            // Child indexes are 1-based, running from 1 to numOfChildren.
            for (int i = 0; i < numOfChildren; i++)
            {
                StringBuilder childName = new StringBuilder(256);
                value = new StringBuilder(256);
                status = ConnectGWFunctions.SettingsGetChildName(gatewayHandle, key, i + 1, childName, 256, ref size);

                // size reports the length the name needs; above 256 the name is read again into a
                // buffer of that size.
                if (256 < size)
                {
                    childName = new StringBuilder(size);
                    status = ConnectGWFunctions.SettingsGetChildName(gatewayHandle, key, i + 1, childName, size, ref size);
                }
                
                // A failed name read skips the child entirely.
                if (status == 0)
                {
                    // Example: under "/InterrogatorNew/Audio/", a child "Codecs/" recurses into
                    // "/InterrogatorNew/Audio/Codecs/" before its own value is read below.
                    if (childName[childName.Length - 1] == '/')
                    {
                        string nextLevelKey=key + childName;
                        GetSettingsSubTree(gatewayHandle, nextLevelKey);
                    }
                    
                    // Every child's value is read, including folder children after their subtree
                    // has been walked.
                    status = ConnectGWFunctions.SettingsGet(gatewayHandle, key + childName, value, 256, ref size);

                    if (256 < size)
                    {
                        value = new StringBuilder(size);
                        status = ConnectGWFunctions.SettingsGet(gatewayHandle, key + childName, value, size, ref size);
                    }
                    
                    if (status == 0)
                    {
                        // Stored only when the read succeeds; a failed read leaves any earlier
                        // value for that key in place.
                        _interrogationData[key + childName] = value.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the device already holds target-details settings, and loads them if it
        /// does.
        /// </summary>
        public bool FoundTargetDetailsData()
        {
            bool returnValue = false;
            UInt32 gatewayHandle = 0;
            // Only what the device holds now counts, not entries left from an earlier readout.
            ClearInterrogationData();
            // The connection is set up before asking for the gateway handle that the settings
            // reads use.
            ConnectAL.Interop.CalFunctions.EstablishConnection(TargetHandle);
            ConnectAL.Interop.CalFunctions.GetGatewayHandle(TargetHandle, ref gatewayHandle);
            GetSettingsSubTree(gatewayHandle, "/InterrogatorNew/Audio/");
            GetSettingsSubTree(gatewayHandle, "/InterrogatorNew/Hardware/");
            GetSettingsSubTree(gatewayHandle, "/InterrogatorNew/Image/");
            GetSettingsSubTree(gatewayHandle, "/InterrogatorNew/Video/");
            // Only the four /InterrogatorNew/ subtrees decide the result; /bmpversion/ is read
            // after a hit and does not count.
            if (InterrogationData.Count > 0)
            {
                returnValue = true;
                GetSettingsSubTree(gatewayHandle, "/bmpversion/");
            }
            return returnValue;
        }

        /// <summary>
        /// Fills InterrogationData with target details, running ct.exe on the device first when
        /// none are present yet. On failure, output holds the tool's stderr text or the id refusal
        /// message; on success it is empty.
        /// </summary>
        public bool InterrogateTargetDetails(out string output)
        {
            bool successfulInterrogation = false;
             
            if (FoundTargetDetailsData())
            {
                successfulInterrogation = true;
                output = string.Empty;
            }
            else
            {
                // run ct tool to interrogate the target details
                string targetUniqueId = UniqueId;
                // The id is inserted into the tool's command line, so an id that IsSafeArgument
                // refuses ends the attempt before anything is launched.
                if (!IsSafeArgument(targetUniqueId))
                {
                    output = "Invalid target unique id";
                    return false;
                }
                string toolsDirPath = Utilities.ExpandEnvironmentVariables("%BREWMP_TOOLSET%\\bin");
                ctProcess = new Process();
                ctProcess.StartInfo = new ProcessStartInfo(Path.Combine(toolsDirPath, "ct.exe"));
                ctProcess.StartInfo.WorkingDirectory = toolsDirPath;
                ctProcess.StartInfo.Arguments = String.Format(" -p {0} start 0x010d44b1 -w -t 180 1", targetUniqueId);
                ctProcess.StartInfo.RedirectStandardOutput = true;
                ctProcess.StartInfo.RedirectStandardError = true;
                ctProcess.StartInfo.UseShellExecute = false;
                ctProcess.StartInfo.CreateNoWindow = true;

                ctProcess.Start();
                // Stderr is read on another thread while stdout is read here, so a child that
                // fills either pipe is never left waiting.
                System.Threading.Tasks.Task<string> errorRead = ctProcess.StandardError.ReadToEndAsync();

                StreamReader reader = ctProcess.StandardOutput;
                output = reader.ReadToEnd();

                // Stdout has already been read to the end and is discarded here. output keeps only
                // the stderr text, and empty stderr is taken as success below.
                output = errorRead.Result;
                // Both streams have reached end of file by now, so this wait only collects the
                // exit.
                ctProcess.WaitForExit();

                if (string.IsNullOrEmpty(output))
                { 
                    successfulInterrogation = true;

                    // fetch the interrogated target details data
                    UInt32 gatewayHandle = 0;
                    // After a successful run the settings tree is read afresh, this time including
                    // /bmpversion/ unconditionally.
                    ConnectAL.Interop.CalFunctions.GetGatewayHandle(TargetHandle, ref gatewayHandle);
                    ConnectAL.Interop.CalFunctions.EstablishConnection(TargetHandle);
                    ClearInterrogationData();
                    GetSettingsSubTree(gatewayHandle, "/InterrogatorNew/Audio/");
                    GetSettingsSubTree(gatewayHandle, "/InterrogatorNew/Hardware/");
                    GetSettingsSubTree(gatewayHandle, "/InterrogatorNew/Image/");
                    GetSettingsSubTree(gatewayHandle, "/InterrogatorNew/Video/");
                    GetSettingsSubTree(gatewayHandle, "/bmpversion/");
                }
            }
            return successfulInterrogation;
        }

        /// <summary>
        /// Maps each INI key of a section to an InterrogationData entry. Example: section "classes"
        /// and key "abc" become "/InterrogatorNew/classes/abc", holding inif.Read("classes",
        /// "abc"). The empty last entry from ReadList is mapped too.
        /// </summary>
        public void IniListToInterrogationData(INIFile inif, StringBuilder[] strIniData, string section)
        {
            for (int i = 0; i < strIniData.Length; i++)
            {
                string key = strIniData[i].ToString();
                string ikey = "/InterrogatorNew/" + section + "/" + key;
                string data = inif.Read(section, key);
                _interrogationData[ikey] = data;
            }
        }

        /// <summary>
        /// Runs class interrogation for this target: it syncs classes.ini between the device and a
        /// local per-target folder, runs the console, then loads the INI sections into
        /// InterrogationData. Early failures return false with a marker in output. A run that
        /// reaches the loading step returns true even when the console failed, and output may then
        /// hold partialresults.
        /// </summary>
        public bool RunRemotedInterrogation(ClassIdDataBase inputClassIdDataBase, out bool alreadyInterrogatedData, out string output, bool advanceInterrogation)
        {
            bool readOutputFile = true;
            alreadyInterrogatedData = false;
            // A marker from an earlier run is not handed on with this one.
            t_output = "";
            Target target;

            // The window's registry of targets must still hold this name; otherwise output is
            // empty and the call fails.
            if (m_pMain._targets.ContainsKey(Name))
            {
                target = m_pMain._targets[Name];
                // The registered entry's unique id replaces this one's, since the console and tool
                // command lines use it.
                UniqueId = target.UniqueId;
            }
            else
            { 
                output = t_output;
                return false;
            }
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\TALVAVAN\\Brew MP\\Interrogator";
            // The local list lives in a folder named after the target under the common
            // application-data directory, ending in Interrogator\<Name>\classes.ini.
            string createdClassesIniPath = folderPath + "\\" + Name + "\\classes.ini";

            // fetch full ids
            bool fullClassesExist = true;
            int status = ConnectAL.Interop.CalFunctions.FileExists(
                TargetHandle,
                 @"fs:/~0x010d44b1/classes.ini",
                 ref fullClassesExist
             );

            // A nonzero status from the existence check is treated as a lost connection.
            if (status != 0) 
            {
                t_output = "targetnotconnected";
                output = t_output;
                return false;
            }

            // When the device reports a list, it is copied from the device to the local path.
            if (fullClassesExist)
            {
                // use this full class id list
                status = ConnectAL.Interop.CalFunctions.CopyFileFromTarget(
                    TargetHandle,
                    @"fs:/usermods/interrogationagent/classes.ini",
                    createdClassesIniPath,
                    true,
                    null,
                    IntPtr.Zero
                );

                // The device's list is deleted only after the copy has succeeded.
                if (status == 0)
                {
                    //  remove full id list from target
                    status = ConnectAL.Interop.CalFunctions.DeleteFile(
                        TargetHandle,
                        @"fs:/~0x010d44b1/classes.ini"
                    );
                    readOutputFile = true;
                }
            }           
            

            if (!alreadyInterrogatedData)
            {
                try
                {
                    // An existing local file, whether freshly copied or left from an earlier run,
                    // is kept as is; only a missing one is seeded from the database.
                    if (!File.Exists(createdClassesIniPath))
                    {
                        // no local class list yet, create the initial file
                        var classesFile = createdClassesIniPath;
                        var targetDir = Path.GetDirectoryName(classesFile);
                        if (!Directory.Exists(targetDir))
                        {
                            Directory.CreateDirectory(targetDir);
                        }

                        System.IO.StreamWriter classesStreamFile = new System.IO.StreamWriter(createdClassesIniPath, false);
                        classesStreamFile.Write("[classes]\r\n");
                        int numberOfClasses = 0;
                        foreach (string classIdValue in inputClassIdDataBase.ClassIdDictionary.Keys)
                        {
                            ClassId classId = inputClassIdDataBase.ClassIdDictionary[classIdValue];
                            // Every known id starts at -1; for an id "abc" the line reads "abc =
                            // -1".
                            string classLine = string.Format("{0} = -1\r\n", classId.Id);

                            classesStreamFile.Write(classLine);
                            numberOfClasses++;
                        }
                        classesStreamFile.Close();
                       
                    }
                }
                catch (Exception e)
                {
                    // Any failure creating the folder or file is shown to the user and ends the
                    // run with the current marker.
                    MessageBox.Show(e.Message);
                    output = t_output;
                    return false;
                }
               
                //check whether the app present or not
                bool appExists = false;
              
                // If the device has no createinstancetester folder, the run stops with that
                // folder's name as the marker.
                ConnectAL.Interop.CalFunctions.DirExists(TargetHandle, "fs:/usermods/createinstancetester", ref appExists);
                if (!appExists)
                {
                    t_output = "createinstancetester";
                    output = t_output;
                    return false;
                }

                bool consoleSucceeded = StartInterrogatorConsole(advanceInterrogation, createdClassesIniPath);
                if (consoleSucceeded)
                {
                    // After a successful console run, the updated local list replaces the device's
                    // copy: the old one is deleted first, then the new one is copied.
                    ConnectAL.Interop.CalFunctions.DeleteFile(
                        TargetHandle,
                        @"fs:/~0x010d44b1/classes.ini" );

                    ConnectAL.Interop.CalFunctions.CopyFileToTarget(
                        TargetHandle,
                        createdClassesIniPath,
                        @"fs:/~0x010d44b1/classes.ini",
                        true,
                        null,
                        IntPtr.Zero);
                }

                // check for interrogation data
                _interrogationData.Clear();
                // Sections are loaded whatever the console result, so a partial file still yields
                // data; advanced mode adds the ServiceCI and appletci sections.
                INIFile inif = new INIFile(createdClassesIniPath);
                StringBuilder[] strIni1 = inif.ReadList("classes");
                IniListToInterrogationData(inif, strIni1, "classes");
                StringBuilder[] strIni2 = inif.ReadList("modules");
                IniListToInterrogationData(inif, strIni2, "modules");
                StringBuilder[] strIni3 = inif.ReadList("appletqi");
                IniListToInterrogationData(inif, strIni3, "appletqi");
                if (advanceInterrogation)
                {
                    strIni3 = inif.ReadList("ServiceCI");
                    IniListToInterrogationData(inif, strIni3, "ServiceCI");


                    strIni3 = inif.ReadList("appletci");
                    IniListToInterrogationData(inif, strIni3, "appletci");
                }
                readOutputFile = true;
            }

            output = t_output;

            return readOutputFile;
        }

        /// <summary>
        /// Runs intconsole.bat on the local list and waits for it to finish. Returns false on a
        /// refused id, a start error, a nonzero exit code or a timeout.
        /// </summary>
        bool StartInterrogatorConsole(bool advanceInterrogation, string IniFileLocation)
        {
            bool retValue = true;

            string utilsDirPath = Utilities.ExpandEnvironmentVariables("%BREWMP_TOOLSET%\\bin\\Interrogator\\InterrogatorConsole");
            ctProcess = new Process();
            ctProcess.StartInfo = new ProcessStartInfo("intconsole.bat");
            ctProcess.StartInfo.WorkingDirectory = utilsDirPath;

            string targetUniqueId = UniqueId;
            // The id check comes after ctProcess has been replaced; a refusal returns false
            // without changing t_output.
            if (!IsSafeArgument(targetUniqueId))
            {
                return false;
            }
            if (advanceInterrogation)
            {
                // Example: id "T1", path C:\d\classes.ini and advanced mode give the arguments T1
                // "C:\d\classes.ini" 1. The quotes keep a path containing spaces as one argument.
                ctProcess.StartInfo.Arguments = String.Format("{0} \"{1}\" 1", targetUniqueId, IniFileLocation);
            }
            else
            {
                ctProcess.StartInfo.Arguments = String.Format("{0} \"{1}\" 0", targetUniqueId, IniFileLocation);            
            }
            // With shell execution, the batch file is found by name in the working directory.
            ctProcess.StartInfo.UseShellExecute = true;
            // Holding down the key with virtual-key code 0x10 at start shows the console window;
            // otherwise it runs hidden.
            if (Convert.ToBoolean(GetKeyState(0x10) & 0x8000))
            {
                ctProcess.StartInfo.CreateNoWindow = false;
                ctProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            }
            else
            {
                ctProcess.StartInfo.CreateNoWindow = true;
                ctProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }

            try
            {
                if (ctProcess.Start())
                {
                    // Waits at most 300000 ms, which is five minutes.
                    bool exitArg = ctProcess.WaitForExit(300000);

                    // A run still going at the time limit is stopped, so its exit code can be read.
                    if (exitArg == false)
                    {
                        ctProcess.Kill();
                        ctProcess.WaitForExit();
                    }
                    if ((ctProcess.ExitCode != 0) || (exitArg == false))
                    {
                        retValue = false;
                        string message = "Class Interrogation did not complete successfully, error : " + ctProcess.ExitCode.ToString();
                        // Message choice: exit code 135 reports a disconnected target, a timeout
                        // reports the limit, and anything else shows the raw code; for example,
                        // exit 3 gives "... error : 3".
                        if (ctProcess.ExitCode == 135)
                        {
                            message = "Class Interrogation did not complete successfully, target disconnected";
                        }
                        else if (exitArg == false)
                        {
                            message = "Class Interrogation did not complete successfully, timeout reached.";
                        }
                        // A timeout or any failure other than exit code -1 (a cancelled run)
                        // switches the progress UI to partial results and sets the "partialresults"
                        // marker.
                        if ((ctProcess.ExitCode != -1) || (exitArg == false))
                        {
                            m_pMain._compareClassIdsControl._progressMessage = "Loading Partial Results...";
                            m_pMain._compareClassIdsControl.worker.m_bCancelEnabled = false;
                            m_pMain._compareClassIdsControl.worker.ReportProgress(99);

                            MessageBox.Show(message, "Class Interrogation Failed", MessageBoxButton.OK);
                            t_output = "partialresults";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A start failure, such as a missing batch file, is shown and returns false
                // without setting a marker.
                MessageBox.Show(e.Message);
                return false;
            }

            return retValue;
        }

        /// <summary>
        /// Starts ct.exe on the device with section arguments chosen by the advanced flag, and
        /// returns at once; output arrives through the two handlers below.
        /// </summary>
        void StartInterrogatorAgent(bool advanceInterrogation, string targetUniqueId)
        {
            if (!IsSafeArgument(targetUniqueId))
            {
                return;
            }
            string toolsDirPath = Utilities.ExpandEnvironmentVariables("%BREWMP_TOOLSET%\\bin");

            ctProcess = new Process();
            ctProcess.StartInfo = new ProcessStartInfo(Path.Combine(toolsDirPath, "ct.exe"));
            ctProcess.StartInfo.WorkingDirectory = toolsDirPath;
            if (advanceInterrogation)
            {
                ctProcess.StartInfo.Arguments = String.Format(" -p {0} start 0x010d44b1 -w -t 720 2 serviceci appletci", targetUniqueId);
            }
            else
            {
                ctProcess.StartInfo.Arguments = String.Format(" -p {0} start 0x010d44b1 -w -t 720  2 appletqi", targetUniqueId);
            }
            ctProcess.StartInfo.RedirectStandardOutput = true;
            ctProcess.StartInfo.RedirectStandardError = true;
            ctProcess.StartInfo.UseShellExecute = false;
            ctProcess.StartInfo.CreateNoWindow = true;
            
            ctProcess.OutputDataReceived += new DataReceivedEventHandler(ctProcess_OutputDataReceived);
            ctProcess.ErrorDataReceived += new DataReceivedEventHandler(ctProcess_ErrorDataReceived);

            // The process is not waited on, so t_output changes whenever the tool prints.
            ctProcess.Start();
            ctProcess.BeginOutputReadLine();
            ctProcess.BeginErrorReadLine();
        }

        /// <summary>
        /// Runs for each stdout line on a background thread. A non-empty line overwrites t_output,
        /// so the marker is the latest line from either stream.
        /// </summary>
        void ctProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                t_output = e.Data;
            }            
        }

        void ctProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                t_output = e.Data;
            }
        }

        /// <summary>
        /// Records one progress reading from xmlOutput and kills utilProcess when progress has
        /// stalled or reached 99 or 100 percent. A stall means the reading equals the one taken 15
        /// calls earlier, is below 99 and is nonzero.
        /// </summary>
        void ReadStatus()
        {
            int idx = 0;
            // idx is the slot written 15 calls earlier in the 20-slot ring: index 3 gives 3+5 = 8,
            // and index 17 gives 17-15 = 2.
            if ((percentageValuesArrayIndex - 15) < 0)
            {
                idx = percentageValuesArrayIndex + 5;
            }
            else
            {
                idx = percentageValuesArrayIndex - 15;
            }
            
            percentageValues[percentageValuesArrayIndex] = Utilities.GetPercentageValue(xmlOutput);
            
            // Example: a reading of 40 now and 40 fifteen calls ago stops the process with the
            // timeout text. A 0 in the old slot, including a slot not yet filled, never triggers
            // this.
            if ((percentageValues[idx] != 0) && ((percentageValues[percentageValuesArrayIndex] < 99) && (percentageValues[percentageValuesArrayIndex] == percentageValues[idx])))
            {
                if (utilProcess.HasExited == false)
                    utilProcess.Kill();
                t_output = "Timed out waiting for applet";
                
            }

            // Wraps from 19 back to 0.
            percentageValuesArrayIndex++;
            if (percentageValuesArrayIndex == 20)
                percentageValuesArrayIndex = 0;

            // Completion markers in the raw text stop the utility even without a stall.
            if (xmlOutput.Contains("Percentage='99'") || xmlOutput.Contains("Percentage='100'"))
            {
                if (utilProcess.HasExited == false)
                    utilProcess.Kill();
            }
        }
        
        /// <summary>
        /// Keeps the latest non-empty stderr line for ReadStatus and echoes it to the console; any
        /// exception is swallowed.
        /// </summary>
        void utilProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(e.Data))
                {
                    xmlOutput = e.Data;
                    Console.WriteLine(xmlOutput);
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Starts utilProcess with both streams read asynchronously. Returns false when Start
        /// returns false, when starting throws, or when utilProcess is null.
        /// </summary>
        public bool startUtilityConsole()
        {
            bool retValue = true;
            try
            {
                // Reads begun by an earlier start are cancelled first; the exception thrown when
                // none are active is ignored.
                if (utilProcess != null)
                {
                    try
                    {
                        utilProcess.CancelOutputRead();
                        utilProcess.CancelErrorRead();
                    }
                    catch (Exception)
                    {
                    }
                }
                         
               
                try
                {   
                    // A false return from Start sets the result to false, but the stream reads
                    // below are still begun.
                    if (utilProcess.Start() == false)
                        retValue = false;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                // If Start threw, these calls throw too, and the outer handlers set the result to
                // false.
                utilProcess.BeginOutputReadLine();
                utilProcess.BeginErrorReadLine();
            }
            catch (NullReferenceException)
            {
                // Reached when utilProcess is null: the inner catch logs Start's exception, then
                // BeginOutputReadLine throws, so the file name shown is empty.
                string message = "Unable to find UtilityConsole tool: " + (utilProcess != null ? utilProcess.StartInfo.FileName : String.Empty);
                MessageBox.Show(message, "UtilityConsole not found", MessageBoxButton.OK);
                Console.WriteLine(message);
                retValue = false;
            }
            catch (Exception)
            {
                Console.WriteLine("Error in starting UtilityConsole");
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Checks the same two locations that ClassIdDataBase's versioned constructor reads:
        /// "&lt;version&gt;" first, then "&lt;version&gt; Pro".
        /// </summary>
        public static bool BMPIdsFileExists(string platformVersion)
        {
            string platformBMPIdsLocation = String.Format("%BREWMP_PLATFORMS_ALL%\\{0}\\documentation\\BMPIds.xml", platformVersion);
            string path = Utilities.ExpandEnvironmentVariables(platformBMPIdsLocation);
            FileInfo fileInfo = new FileInfo(path);

            bool fileExists=fileInfo.Exists;

            if (!fileInfo.Exists)
            {
                platformBMPIdsLocation = String.Format("%BREWMP_PLATFORMS_ALL%\\{0} Pro\\documentation\\BMPIds.xml", platformVersion);
                path = Utilities.ExpandEnvironmentVariables(platformBMPIdsLocation);
                fileInfo = new FileInfo(path);
                fileExists = fileInfo.Exists;
            }
            return fileExists;
        }

        // This function checks if target is sim target or not.
        public bool isTargetSimTarget()
        {
            // Returns the IsSimTarget value from the device's info XML, defaulting to true when
            // the query or the parse fails.
            IntPtr BufferPointer = IntPtr.Zero;
            string TargetInfoXML = String.Empty;
            UInt32 RequiredLength = 0;
            bool retVal = true;
            // The first call, with a null buffer, only fetches the required length; a nonzero
            // status skips everything and keeps the default.
            int nRet = ConnectAL.Interop.CalFunctions.GetTargetInfo(TargetHandle, BufferPointer, ref RequiredLength);
            if (nRet == 0)
            {
                // One byte is allocated beyond the reported length, leaving room for a terminating
                // zero.
                BufferPointer = Marshal.AllocHGlobal((Int32)(RequiredLength + 1));
                nRet = ConnectAL.Interop.CalFunctions.GetTargetInfo(TargetHandle, BufferPointer, ref RequiredLength);
                if (nRet == 0)
                {
                    TargetInfoXML = Marshal.PtrToStringAnsi(BufferPointer);
                    try
                    {
                        using (XmlReader reader = XmlReader.Create(new StringReader(TargetInfoXML)))
                        {
                            reader.ReadToFollowing("IsSimTarget");
                            string result = reader.ReadElementContentAsString();

                            // Convert.ToBoolean accepts True or False in any case; other text
                            // throws and is swallowed, leaving the result true.
                            retVal = Convert.ToBoolean(result);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Freed on both inner outcomes; nothing is allocated when the first call fails.
                Marshal.FreeHGlobal(BufferPointer);
            }
            return retVal;
        }

        // If the target is not sim target, this checks whether it is DES enabled.
        // If not, it asks the user for confirmation whether to try interrogating it anyway.
        // If the user selects YES then the interrogator will continue doing Interrogation on the non-DES target.
        public static bool isDesEnabled(Target target, MainWindow pMain)
        {
            // Uses the same two-step info query as isTargetSimTarget. Returns false only when the
            // target is not a simulator, reports developer mode as exactly "false", and the user
            // does not answer Yes; every other case, including failures, returns true.
            IntPtr BufferPointer = IntPtr.Zero;
            string TargetInfoXML = String.Empty;
            UInt32 RequiredLength = 0;
            bool retVal = true;
            int nRet = ConnectAL.Interop.CalFunctions.GetTargetInfo(target.TargetHandle, BufferPointer, ref RequiredLength);
            if (nRet == 0)
            {
                BufferPointer = Marshal.AllocHGlobal((Int32)(RequiredLength + 1));
                nRet = ConnectAL.Interop.CalFunctions.GetTargetInfo(target.TargetHandle, BufferPointer, ref RequiredLength);
                if (nRet == 0)
                {
                    TargetInfoXML = Marshal.PtrToStringAnsi(BufferPointer);
                    try
                    {
                        using (XmlReader reader = XmlReader.Create(new StringReader(TargetInfoXML)))
                        {
                            reader.ReadToFollowing("IsSimTarget");
                            string result = reader.ReadElementContentAsString();
                            bool isSimTarget = Convert.ToBoolean(result);

                            if (!isSimTarget)
                            {
                                // The reader only moves forward, so DeveloperModeEnabled is found
                                // only if it comes after IsSimTarget in the XML.
                                reader.ReadToFollowing("DeveloperModeEnabled");
                                result = reader.ReadElementContentAsString();
                                // The comparison is case-sensitive, so "False" does not bring up
                                // the prompt.
                                if (string.Compare(result, "false") == 0)
                                {
                                    var msgBox = new MessageBoxWindow("Interrogator", "Target is not DES enabled, try To Interrogate anyway?", MessageBoxButton.YesNo);
                                    msgBox.Owner = pMain;
                                    msgBox.ShowActivated = true;
                                    var dialogResult = msgBox.ShowDialog();

                                    // GetValueOrDefault is true only when a true value is present,
                                    // so closing the dialog counts as No.
                                    if (dialogResult.GetValueOrDefault() == true && dialogResult.HasValue == true)
                                    {
                                        retVal = true;
                                    }
                                      
                                    else
                                    {
                                        retVal = false;
                                    }
                                        
                                }
                            }

                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                Marshal.FreeHGlobal(BufferPointer);
            }

            return retVal;
        }

}
}
