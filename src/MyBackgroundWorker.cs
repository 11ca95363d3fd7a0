/*
 * Extends BackgroundWorker only by adding the public boolean field m_bCancelEnabled.
 */
using System.ComponentModel;

namespace Interrogator
{
    public class MyBackgroundWorker : BackgroundWorker
    {
        public MyBackgroundWorker()
            : base()
        {
        }

        public bool m_bCancelEnabled;


    }
}
