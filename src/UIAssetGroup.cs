/*
 * Displays the amount of one asset type in a label, optionally as amount over maximum, with an
 * optional timer label and plus button. The first Init call wires the plus button and stores the
 * maximum, and every call replaces the click callback and then refreshes. Refresh rebuilds the
 * text from the data source that matches the asset type.
 */
using UnityEngine;

public class UIAssetGroup : MonoBehaviour
{
    [SerializeField] private App.Enum.ASSET assetType;
    [SerializeField] private UISprite iconAsset;
    [SerializeField] private UILabel labelAmount;
    [SerializeField] private UILabel labelTimer;
    [SerializeField] private UIButton buttonPlus;

    private System.Action onClickButtonPlus;

    /// <summary>
    /// Stays 0 until the first Init. It ensures the button handler is added once and that maxValue
    /// is stored only on the first call.
    /// </summary>
    private int isInit = 0;
    private float maxValue = 0;

    /// <summary>
    ///	@param	max_value < 0 일 경우, max값을 표시하지 않음
    /// </summary>
    public void Init(float max_value, System.Action callback = null)
    {
        if (isInit.Equals(0))
        {
            isInit = 1;

            maxValue = max_value;

            if (null != buttonPlus)
            {
                EventDelegate.Add(buttonPlus.onClick, OnClickButtonPlus);
            }
        }

        // Set on every call, so the latest callback replaces the earlier one and null disables the
        // click action.
        onClickButtonPlus = callback;

        Refresh();
    }

    public void Refresh()
    {
        if (null == labelAmount)
            return;

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        // The listed asset types use grouped "n0" formatting. For example, 12345 with a maximum of
        // 50 shows as "12,345/50", with the separator depending on culture. Dungeon keys come from
        // their own sources, and the default case uses ToDisplay with an ungrouped maximum.
        switch (assetType)
        {
            case App.Enum.ASSET.GOODNIGHT_TICKET:
            case App.Enum.ASSET.WEAPON_TRANS_TICKET:
            case App.Enum.ASSET.REBORN_TICKET:
            case App.Enum.ASSET.REBORN_KARMA_X10_BUFF_ITEM:
            case App.Enum.ASSET.DIAMOND:
            case App.Enum.ASSET.MINE_TICKET:
            case App.Enum.ASSET.MINE_REVIVAL:
            case App.Enum.ASSET.WEAPON_TRANS_CHANCE_TICKET:
            {
                sb.Append(Global.Data.User.Assets[assetType].Value.ToString("n0"));
                // A maximum of zero or below shows only the amount.
                if (0 < maxValue)
                {
                    sb.Append("/");
                    // The int cast truncates the maximum, so 9.7 is shown as 9.
                    sb.Append(((int)maxValue).ToString("n0"));
                }
            }
            break;

            case App.Enum.ASSET.DUNGEON_KEY:
            {
                sb.Append(Global.Manager.UI.Data.Dungeon.ticket.ToString("n0"));
                if (0 < maxValue)
                {
                    sb.Append("/");
                    sb.Append(((int)maxValue).ToString("n0"));
                }
            }
            break;
            case App.Enum.ASSET.DUNGEON_GOLD_KEY:
            {
                sb.Append(Global.Data.User.GoldDungeonTicket.Count.ToString("n0"));
                if (0 < maxValue)
                {
                    sb.Append("/");
                    sb.Append(((int)maxValue).ToString("n0"));
                }
            }
            break;

            default:
            {
                sb.Append(Global.Data.User.Assets[assetType].Value.ToDisplay(false));
                if (0 < maxValue)
                {
                    sb.Append("/");
                    sb.Append(((int)maxValue).ToString());
                }
            }
            break;
        }

        labelAmount.text = sb.ToString();
    }

    public void UpdateTimer(string str)
    {
        if (null == labelTimer)
            return;

        labelTimer.text = str;
    }

    private void OnClickButtonPlus()
    {
        if (null != onClickButtonPlus)
            onClickButtonPlus();
    }
}
