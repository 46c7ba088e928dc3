/*
 * Plays a cycle of Spine animations on one skeleton. Each aniNames entry loops for the number of
 * completions given at the same index of aniCnt before the cycle moves to the next entry. An empty
 * name sends the cycle back to the first entry.
 */
using Spine;
using Spine.Unity;
using System.Collections.Generic;

namespace App.UI
{
    public class UIAnimationCtrl
    {
        private SkeletonAnimation ani;
        private List<string> aniNames;
        private List<int> aniCnt;
        private int nowNum;
        private int nowAni = 0;
        private AnimationState.TrackEntryDelegate aniComplete;
        public bool isAning = false;

        public UIAnimationCtrl(SkeletonAnimation ani, List<string> aniNames, List<int> aniCnt)
        {
            this.ani = ani;
            this.aniNames = aniNames;
            this.aniCnt = aniCnt;
        }

        public void SetTimeScale(float speed)
        {
            if (ani.timeScale == speed)
                return;
            ani.timeScale = speed;
        }

        public void OnStart()
        {
            // Removing the old handler first stops repeated OnStart calls from counting each
            // completion more than once.
            ani.state.Complete -= aniComplete;
            aniComplete = new AnimationState.TrackEntryDelegate(OnAniComplete);
            ani.state.Complete += aniComplete;

            SetAni();

            isAning = true;
        }

        public void OnStop()
        {
        }

        public void OnChange(List<string> aniNames, List<int> aniCnt)
        {
            // The new lists take effect at the next SetAni, and nowAni and nowNum keep their
            // current values.
            this.aniNames = aniNames;
            this.aniCnt = aniCnt;
        }

        private void OnAniComplete(TrackEntry track)
        {
            // With names {"a", "b", ""} and counts {2, 1, 0}, "a" completes twice and "b" once.
            // The empty name then sends SetAni back to index 0.
            if ((nowNum -= 1) == 0)
            {
                nowAni += 1;
                SetAni();
            }
        }

        private void SetAni()
        {
            if (aniNames[nowAni] == string.Empty)
                nowAni = 0;

            ani.loop = true;
            ani.AnimationName = aniNames[nowAni];
            nowNum = aniCnt[nowAni];
        }
    }
}
