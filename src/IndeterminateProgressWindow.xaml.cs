/*
 * Shows a busy window with a message and a row of nine ellipses in which one highlighted ellipse
 * steps along every 0.4 seconds. A DispatcherTimer started in the constructor drives
 * AnimateProgress, which restyles the ellipses and advances loopVar, and Window_Closed stops the
 * timer. The Cancel button hides itself and kills the process held by the owner MainWindow's
 * selected target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Interrogator
{
    /// <summary>
    /// Interaction logic for IndeterminateProgressWindow.xaml
    /// </summary>
    public partial class IndeterminateProgressWindow : Window
    {

        /// <summary>
        /// DispatcherTimer ticks on the window's dispatcher thread, so the tick handler can restyle
        /// the ellipses directly.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        private string _message = "";

        public string Message
        {
            set
            {
                _message = value;
                // Setting the property also refreshes the visible text at once.
                _messageTextBlock.Text = _message;
            }
            get
            {
                return _message;
            }
        }
        
        public IndeterminateProgressWindow()
        {
            InitializeComponent();

            ellipses = new Shape[9];
            ellipses[0] = _ellipse0;
            ellipses[1] = _ellipse1;
            ellipses[2] = _ellipse2;
            ellipses[3] = _ellipse3;
            ellipses[4] = _ellipse4;
            ellipses[5] = _ellipse5;
            ellipses[6] = _ellipse6;
            ellipses[7] = _ellipse7;
            ellipses[8] = _ellipse8;

            timer.Interval = TimeSpan.FromSeconds(.4);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();

            _messageTextBlock.Text = _message;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the timer is already running when this
        /// message is shown.
        /// </summary>
        public IndeterminateProgressWindow(string message)
            : this()
        {
            _message = message;
            _messageTextBlock.Text = _message;
        }

        void CloseInBackground()
        {
            #region Classic Delegate

            // Queues Close at Background priority so it runs after pending higher-priority
            // dispatcher work rather than immediately.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback(delegate
            {
                Close();
            }), null);

            #endregion

        }

        #region Events

        void timer_Tick(object sender, EventArgs e)
        {
            AnimateProgress();
        }

        #endregion

        #region Functions

        void AnimateProgress()
        {
            EnableEllipse(loopVar);

            // loopVar runs 0 through 8: once index 8 is highlighted it exceeds Length - 2, which
            // is 7, and wraps to 0, so one sweep takes nine ticks, 3.6 seconds.
            if (loopVar > ellipses.Length - 2)
            {
                loopVar = 0;
            }
            else
            {
                loopVar++;
            }
        }

        void EnableEllipse(int i)
        {
            for (int j = 0; j < ellipses.Length; j++)
            {
                ellipses[j].Style = (Style)FindResource("EllipseGrayStyle");
            }
            // Every ellipse is reset to gray first, so exactly one is orange at a time.
            ellipses[i].Style = (Style)FindResource("EllipseOrangeStyle");
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            timer.Stop();
        }

        #endregion

        private Shape[] ellipses;

        int loopVar;

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Button buttonSender = (Button)sender;
            buttonSender.Visibility = Visibility.Hidden;
            
            _messageTextBlock.Text = "Cancelling...";

            MainWindow mainWin = (MainWindow)Owner;
            // Requires Owner to be a MainWindow; any exception thrown by Kill is ignored.
            if (mainWin._targets[mainWin._selectedTarget].ctProcess != null)
            {
                try
                {
                    mainWin._targets[mainWin._selectedTarget].ctProcess.Kill();
                }
                catch
                {

                }

            }
        }
    }
}
