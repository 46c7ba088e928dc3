using UnityEngine;

/// <summary>
/// Helper card on the main screen. Besides the level card it shows how far the helper's gold quest
/// has run, and the reward mark when a quest has just paid out.
/// </summary>
public class HelperItem : BaseCharItem
{
    public UISprite processBar = null;
    public GameObject rewardGrp = null;

    /// <summary>
    /// process is the time run in the current quest, coolTime the length of one quest, both in
    /// seconds; e.g. 15 of 60 fills a quarter of the bar.
    /// </summary>
    public void ProcessBar(float process, float coolTime, bool isReward)
    {
        if (processBar != null)
        {
            processBar.fillAmount = coolTime > 0f ? Mathf.Clamp01(process / coolTime) : 0f;
        }

        if (rewardGrp != null)
        {
            rewardGrp.SetActive(isReward);
        }
    }
}
