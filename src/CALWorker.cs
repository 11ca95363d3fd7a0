namespace Interrogator
{
    /// <summary>
    /// Initializes CAL on the thread that MainWindow.LoadConnectAL starts, so that a hang inside
    /// Initialize cannot block the UI thread; LoadConnectAL polls m_bCalStarted.
    /// </summary>
    public class CALWorker
    {
        public volatile bool m_bCalStarted;
        public MainWindow m_pMain;

        public void DoWork()
        {
            if (ConnectAL.Interop.CalFunctions.Initialize() == 0)
            {
                m_bCalStarted = true;
            }
        }
    }
}
