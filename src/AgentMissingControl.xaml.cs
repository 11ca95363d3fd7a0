/*
 * A user control with two button handlers. One starts TargetManager.exe from the toolset bin
 * folder, using that folder as its working directory. The other finds the hosting MainWindow and
 * TabControl and repeats the work for the selected tab: target details on the first tab, and
 * target details followed by the class-id comparison on the second.
 */
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Windows.Media.Animation;

namespace Interrogator
{
    /// <summary>
    /// Interaction logic for AgentMissingControl.xaml
    /// </summary>
    public partial class AgentMissingControl : UserControl
    {
        public AgentMissingControl()
        {
            InitializeComponent();
        }

        private void OpenTargetManager_Clicked(object sender, RoutedEventArgs e)
        {
            string toolsDirPath = Utilities.ExpandEnvironmentVariables("%BREWMP_TOOLSET%\\bin");
            Process myProcess = new Process();
            myProcess.StartInfo = new ProcessStartInfo(Path.Combine(toolsDirPath, "TargetManager.exe"));
            myProcess.StartInfo.WorkingDirectory = toolsDirPath;
            myProcess.Start();
            // Disposing only releases this Process object; the program it started keeps running.
            myProcess.Dispose();
        }
        
        private void RetryInterrogation_Clicked(object sender, RoutedEventArgs e)
        {
            MainWindow window = UIHelper.FindVisualElementParent<Window>(this) as MainWindow;
            TabControl tabControl = UIHelper.FindVisualElementParent<TabControl>(this);
            // If the control is not inside both a TabControl and a MainWindow, the click does
            // nothing; tabs past the second are also ignored.
            if ((tabControl != null) && (window != null))
            {
                if (tabControl.SelectedIndex == 0)
                {
                    window.InterrogateTargetDetails(false);
                }
                else if (tabControl.SelectedIndex == 1)
                {
                    window.InterrogateTargetDetails(false);
                    window._compareClassIdsControl.InterrogatePlatform_Clicked(sender, e);
                }
            }   
        }
    }
}
