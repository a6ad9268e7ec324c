/*
 * Maps per-phase progress of 0 to 100 onto one overall percentage; callers call PhaseDone between
 * phases and Done at the end.
 */
using System;

namespace dalneRel
{
    public class MultiProgress
    {
        public MultiProgress(int count,  IProgress<uint>? globalProgress)
        {
            _phaseCount = count;
            this.globalProgress = globalProgress;
        }
        
        public void OnProgress(uint prg)
        {
            if (this.globalProgress != null)
            {
                // Each phase gets an equal share: with 4 phases, phase index 1 at 50 gives
                // 100/400*150 = 37.5, which is reported as 38.
                double gp = 100.0/(_phaseCount*100.0)*((_currentPhase*100)+prg);
                globalProgress.Report(Convert.ToUInt32(gp));
            }
        }

        public void Done()
        {
            if (this.globalProgress != null)
            {
                globalProgress.Report(100);
            }
        }

        public void PhaseDone()
        {
            _currentPhase++;
        }

        IProgress<uint>? globalProgress;
        uint _currentPhase = 0;
        int _phaseCount = 0;
    }
}
