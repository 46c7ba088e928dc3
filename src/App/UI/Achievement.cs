/*
 * Sends a claim request for one achievement reward. On the reply, it applies the rewards, stores
 * the updated achievement and passes the reward list to the caller's callback. A connecting panel
 * is shown while the request is pending and closed when the reply arrives.
 */
using App.Net;

namespace App.UI
{
    public class Achievement
    {
        public delegate void nextDelegate(RewardList rewardList);
        private event nextDelegate nextdel;
        private bool isReq;
        private System.Action next;

        public Achievement() { }

        public void GetAchiReward(int idx, nextDelegate next)
        {
            // Blocks a second claim while one is in flight. isReq is cleared once any
            // reply arrives.
            if (isReq)
                return;
            isReq = true;
            // Replaces any earlier callback, and RewardResp invokes whichever one was stored last.
            nextdel = next;
            AchieveReward.Req send = new AchieveReward.Req();
            send.idx = idx;
            Core.Utils.Singleton<ApiTrans>.Inst.Push(send, RewardResp);
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
        }

        private void RewardResp(string result, string reply, ReqBase reqBase)
        {
            var m = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
            var panel_base = m.GetComponent<SubBasePanel>();
            panel_base.EndPanel();
            // isReq is cleared before the error check. A reply that makes IfErrorThrowException
            // throw therefore still unlocks further claims, but the callback is not run.
            isReq = false;
            // For these two result codes the method returns without applying any rewards.
            if (result == "__achieve_max" || result == "__achieve_value")
                return;

            Core.Utils.Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

            var ack = Core.Utils.NJson.Decode<AchieveReward.Ack>(reply);
            Global.Box.Arms.ApplyRewardList(ack.rewards);
            Global.Data.User.Achievements[ack.achieve.idx] = ack.achieve;
            nextdel(ack.rewards);
            isReq = false;
            next = null;
        }
    }
}
