using System;
using System.Runtime.InteropServices;

namespace moviecreatormodel
{
    public unsafe partial class CNorbelioSlideshowWindowViewModel
    {
        /// <summary>
        /// Stops and frees the engine, and lets go of the event delegate that Initialize pinned.
        /// The model stays. Safe to call repeatedly.
        /// </summary>
        public void FreeEngine()
        {
            if (m_pEngine != null)
            {
                Module1.FreeSlideshowEngine(m_pEngine);
                m_pEngine = null;
            }
            if (m_gch.IsAllocated)
            {
                m_gch.Free();
            }
        }
    }
}
