/*
 * Runs a guild weapon-donation screen. DonationGrp builds the panel, hosts the character and
 * weapon lists and shows today's donation total against the daily limit; picking a weapon calls
 * DonationDetailGrp.Init, which finds the per-grade point and stone rates, caps the count that can
 * be donated and wires the slider, plus/minus, hold-to-repeat and close controls. Every count
 * change goes through SetDonationValue, which updates the labels, the slider, the donate button,
 * the reward figures and the parent's preview bar through SetDonationProgress2. Confirming sends a
 * request, and a successful reply updates user, inventory, guild gold and stone data before the
 * parent refreshes, plays an effect and the detail view hides. The isClickEvent flag is shared by
 * the slider handler and the code that sets the count, so a slider write made by code is not
 * handled as user input.
 */
using Table;
using App.Enum;
using App.Net;
using Core.Utils;
using System.Collections;
using System.Collections.Generic;
using TBL.Data;
using System;
using UnityEngine;
using App.UI;
using Core;
using System.Linq;
using static Global;

#pragma warning restore 0219 // recover the warning: The variable is assigned but its value is never used

/// <summary>
/// Detail view for one weapon, in which the player picks how many copies to donate; DonationGrp
/// creates it once and re-runs Init for each weapon chosen.
/// </summary>
public class DonationDetailGrp : MonoBehaviour {
	/// <summary>
	/// Child lookup by name, built on the first Init and reused by later calls.
	/// </summary>
	private Dictionary<string, UnityNode> nodes;
    private DonationGrp donationGrp;
    private int weaponIdx;
    private int currentWeaponCount;
    private int maxWeaponCount;
    /// <summary>
    /// Guild points per donated weapon, taken from the GuildGold row of type 4 whose option equals
    /// the arm's RealGrade; reset to 0 on each Init, so it stays 0 when no row matches.
    /// </summary>
    private int pointPerPoint;
    private int stonePerPoint;
    private UIAtlas atlas = null;

    /// <summary>
    /// True while code sets the count itself, so OnChangeDonationProgress ignores slider callbacks
    /// raised during that window.
    /// </summary>
    private bool isClickEvent = false;


    /// <summary>
    /// Seconds held since the last repeat step; Update moves the count each time this passes 0.2.
    /// </summary>
    private float time = 0;
    /// <summary>
    /// Number of repeat steps taken in the current hold; once it passes 3, multiValue grows by one
    /// each step.
    /// </summary>
    private int timeCount = 0;
    private float multiValue;
    private bool isPress; // 누르고있나
    private bool isUpPress; // 위버튼인가

	/// <summary>
	/// Order matters: the rates must be found before GetWeaponMaxCount, which returns 0 while
	/// pointPerPoint is 0, and maxWeaponCount must be set before DonationProgressCount, which
	/// starts the selection at that maximum.
	/// </summary>
	public void Init(DonationGrp parentPanel, int weaponIdx){
        gameObject.SetActive(true);
        donationGrp = parentPanel;
        this.weaponIdx = weaponIdx;
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(gameObject.transform);
        }

        pointPerPoint = 0;

        CArms armTable = Table.Manager.Inst.Reader.Arms[weaponIdx];

        // Scans every GuildGold row; if several type-4 rows match the grade, the last one read
        // wins.
        foreach (var guildGoldInfo in Table.Manager.Inst.Reader.GuildGold)
        {
            if (guildGoldInfo.Value.GuildGoldType != 4)
            {
                continue;
            }
            
            if(guildGoldInfo.Value.GuildGoldOpt == armTable.RealGrade)
            {
                pointPerPoint = guildGoldInfo.Value.GuildGoldValue;
                stonePerPoint = guildGoldInfo.Value.StoneValue;
            }
        }

        maxWeaponCount = GetWeaponMaxCount();

        SetTitle(armTable);
        SetWeaponIcon(armTable);
        ActiveIcon(armTable);
        DonationProgressCount();
        SetEvent();
        SetDonationBtn();
        
    }

    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
    }

	private void SetTitle(CArms arm){
        nodes["LBTitle"].Label.text = arm.Name;
    }

    private void SetWeaponIcon(CArms arm)
    {
        bool isHolyWeapon = false;
        // Grade 6 marks a holy weapon, which adds the season badge below.
        isHolyWeapon = arm.Grade == 6 ? true : false;

        // Reloads the atlas only when none is cached or the cached one's name differs from this
        // arm's atlas name.
        if (atlas == null || (atlas != null && atlas.name != Table.Manager.Inst.Reader.Arms[weaponIdx].AtlasName))
        {
            atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + Table.Manager.Inst.Reader.Arms[weaponIdx].AtlasName);
        }

        if (arm.Guild == 1)
        {
            nodes["GOGuildFlagGrp"].GameObject.SetActive(true);
        }
        else
        {
            nodes["GOGuildFlagGrp"].GameObject.SetActive(false);
        }
        nodes["SPWeaponIcon"].GameObject.transform.localScale = new Vector3(arm.SelectIconSize, arm.SelectIconSize, 0);
        nodes["SPWeaponIcon"].Sprite.atlas = atlas;
        nodes["SPWeaponIcon"].Sprite.spriteName = arm.ArmIcon;
        if (isHolyWeapon)
        {
            nodes["GOHolySeasonGrp"].GameObject.SetActive(true);

            // HolySeason counts from 1, so season 2 takes color index 1 and sprite "Icon_HolyS02".
            nodes["SPHolySeasonBG"].Sprite.color = Global.Manager.UI.Data.UIDatabaseInst.holySeasonColor[arm.HolySeason - 1];
            nodes["SPHolySeason"].Sprite.spriteName = "Icon_HolyS0" + arm.HolySeason;
        }
        else
        {
            nodes["GOHolySeasonGrp"].GameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows owned count against the count needed for the next level, plus grade, level and
    /// transmigration marks.
    /// </summary>
    private void ActiveIcon(CArms arm)
    {
        SetTransMark();
        var armItem = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base;
        App.UI.WeaponItem item = Global.Manager.UI.Data.Weapon.items[weaponIdx];

        int maxCount;
        string maxCountStr;

        // At max level the requirement is 0 and the label shows "-" instead of a number.
        if (item.IsMaxLv())
        {
            maxCount = 0;
            maxCountStr = "-";
        }
        else
        {
            maxCount = item.GetLevelUpItemCount();
            maxCountStr = maxCount.ToString();
        }

        // Example: 3 owned with 5 needed gives 0.6; 7 owned gives 1.4, which the next line clamps
        // to a full bar of 1.
        float processWeight = armItem.Count / (float)maxCount;
        processWeight = processWeight > 1 ? 1 : processWeight;

        nodes["GOProcessFront"].GameObject.transform.localScale = new Vector3(processWeight, 1, 0);
        nodes["LBMax"].GameObject.SetActive(false);

        nodes["SPWeaponeIconBg"].Sprite.color = Global.Manager.UI.Data.GradeInfo[arm.Grade].icon;

        // Builds a label such as "3/5", or "3/-" at max level.
        nodes["LBProcess"].Label.text = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Add(StringBuilderManager.Str(armItem.Count.ToString()), "/"), maxCountStr.ToString()));
        nodes["SPWeaponeIcon"].Sprite.spriteName = WeaponUtil.GetGradeIconName(arm.Grade);

        nodes["GOLevelLabelGrp"].GameObject.SetActive(true);
        nodes["LBWeaponLevel"].Label.text = armItem.Level.ToString();

        // Max level hides the up arrow and level label and shows the max marker instead.
        if (item.IsMaxLv())
        {
            nodes["GOUpIcon"].GameObject.SetActive(false);
            nodes["LBMax"].GameObject.SetActive(true);

            nodes["GOLevelLabelGrp"].GameObject.SetActive(false);
        }
        else
        {
            // The up arrow shows once the owned count meets the level-up requirement.
            if (armItem.Count >= maxCount)
            {
                nodes["GOUpIcon"].GameObject.SetActive(true);
            }
            else
            {
                nodes["GOUpIcon"].GameObject.SetActive(false);
            }
            nodes["GOLevelLabelGrp"].GameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the 0 and max range labels and starts the selection at the maximum; the flag stops the
    /// slider write inside SetDonationValue from being handled as user input.
    /// </summary>
    private void DonationProgressCount()
    {
        nodes["LBNumMin"].Label.text = "0";
        nodes["LBNumMax"].Label.text = maxWeaponCount.ToString();
        isClickEvent = true;
        SetDonationValue(maxWeaponCount);
        isClickEvent = false;
    }

    // 초월 수치 표시 mark
    private void SetTransMark()
    {
        // Reads the weapon's Base.Grade as the transmigration count; zero or less hides the mark.
        int TransmigrateCount = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;
        if (TransmigrateCount <= 0)
        {
            nodes["SPTransMark"].GameObject.SetActive(false);
            return;
        }

        nodes["SPTransMark"].GameObject.SetActive(true);
        nodes["SPTransMark"].Sprite.spriteName = Global.Manager.UI.Data.GetTransGradeFrameName(TransmigrateCount);
    }

    /// <summary>
    /// Example: 3 weapons at 10 points and 2 stones each show 30 points with the suffix text, 6
    /// stones and 30 guild coins; the coin figure always equals the point figure.
    /// </summary>
    private void SetReward()
    {
        int pointValue = currentWeaponCount * pointPerPoint;
        nodes["LBGuildPointValue"].Label.text = pointValue.ToString() + Global.Manager.UI.Util.UIText("UI_GUILD_167");

        int stoneValue = stonePerPoint * currentWeaponCount;
        int coinValue = pointValue;

        nodes["LBSStoneValue"].Label.text = stoneValue.ToString();
        nodes["LBGuildCoinValue"].Label.text = coinValue.ToString();
    }

    /// <summary>
    /// Each handler list is cleared before adding, so repeated Init calls do not stack duplicate
    /// handlers; the onPress assignments replace any earlier handler.
    /// </summary>
    private void SetEvent()
    {
        nodes["GODonationSlider"].GameObject.GetComponent<UISlider>().onChange.Clear();
        EventDelegate.Add(nodes["GODonationSlider"].GameObject.GetComponent<UISlider>().onChange, OnChangeDonationProgress);
        nodes["GOPlusBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOPlusBtn"].GameObject.GetComponent<UIButton>().onClick, () => OnClickWeaponCountBtn(true));
        nodes["GOMinusBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOMinusBtn"].GameObject.GetComponent<UIButton>().onClick, () => OnClickWeaponCountBtn(false));
        nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, () => OnClickClose());


        UIEventListener.Get(nodes["GOPlusBtn"].GameObject).onPress = OnPressPlusBtn;
        UIEventListener.Get(nodes["GOMinusBtn"].GameObject).onPress = OnPressMinusBtn; 
    }

    /// <summary>
    /// Handles only user slider moves; while isClickEvent is set the change came from code and is
    /// ignored.
    /// </summary>
    private void OnChangeDonationProgress()
    {
        if (isClickEvent)
        {
            return;
        }

        float sliderValue = nodes["GODonationSlider"].GameObject.GetComponent<UISlider>().value;

        // Truncates toward zero. With a max of 10, sliderValue = 0.99 gives 9, and only sliderValue = 1 reaches the
        // max.
        int donationValue = (int)(sliderValue * maxWeaponCount);
        // Passes true so SetDonationValue leaves the slider where the user put it instead of
        // rewriting it to count / max.
        SetDonationValue(donationValue, true);
    }

    #region 버튼

    /// <summary>
    /// Returns the smaller of the owned count and the daily points left divided by points per
    /// weapon. Example: limit 100, 40 used today and 15 points each give 60 / 15 = 4; owning 3
    /// copies caps it at 3.
    /// </summary>
    private int GetWeaponMaxCount()
    {
        var armItem = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base;
        if(armItem.Count <= 0)
        {
            return 0;
        }

        float maxPoint = Table.Manager.Inst.Reader.CONST["WeaponDonation"].Value;
        float donationValue = Global.Data.User.GetTodayArmsDonationCount();

        float leftDonationValue = maxPoint - donationValue;

        // A grade without a rate row allows no donation.
        if (pointPerPoint == 0)
        {
            return 0;
        }

        // The remaining points are cast to int before dividing, so the division truncates; 60 / 15
        // gives 4 and 50 / 15 gives 3.
        int maxCount = (int)leftDonationValue / pointPerPoint;

        if(armItem.Count < maxCount)
        {
            maxCount = armItem.Count;
        }

        return maxCount;
    }

	/// <summary>
	/// Plus and minus move the count by one and set the flag so the slider write inside
	/// SetDonationValue is not handled as user input.
	/// </summary>
	private void OnClickWeaponCountBtn(bool isUp){
        isClickEvent = true;

        if (isUp)
        {
            // 무기수 증가
            SetDonationValue(currentWeaponCount + 1);
        }
        else
        {
            SetDonationValue(currentWeaponCount - 1);
        }

        isClickEvent = false;
    }

    /// <summary>
    /// Values below 0 or above the maximum are ignored and leave the count unchanged, so pressing
    /// minus at 0 or plus at the maximum does nothing.
    /// </summary>
    private void SetDonationValue(int donationValue, bool isChangeEvent = false)
    {
        if(donationValue < 0 || donationValue > maxWeaponCount)
        {
            return;
        }
        
        currentWeaponCount = donationValue;
        nodes["LBDonationNum"].Label.text = donationValue.ToString();

        if (!isChangeEvent)
        {
            float sliderValue = 0;
            // When the maximum is 0 the slider is set to 0 directly rather than dividing by zero.
            if (donationValue <= 0 && maxWeaponCount <= 0)
            {
                nodes["GODonationSlider"].GameObject.GetComponent<UISlider>().value = 0;
            }
            else
            {
                // Example: 2 of a maximum of 4 puts the slider at 0.5.
                sliderValue = (float)donationValue / maxWeaponCount;
                nodes["GODonationSlider"].GameObject.GetComponent<UISlider>().value = sliderValue;
            }
        }

        SetDonationBtn();
        // Sends the point total of the current selection to the parent's preview bar; the bool it
        // returns is not used here.
        donationGrp.SetDonationProgress2(pointPerPoint * currentWeaponCount);

        SetReward();
    }

    /// <summary>
    /// With a count of 0 or less the donate button loses its handler and a cover is shown;
    /// otherwise the handler list is cleared and one handler is added back.
    /// </summary>
    private void SetDonationBtn()
    {
        if (currentWeaponCount <= 0)
        {
            nodes["GODonationBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
            nodes["GOCoverDesable"].GameObject.SetActive(true);
        }
        else
        {
            nodes["GOCoverDesable"].GameObject.SetActive(false);
            nodes["GODonationBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(nodes["GODonationBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickDonationBtn);
        }
    }

    /// <summary>
    /// Opens a confirmation dialog whose text shows the weapon name and count; its yes callback
    /// shows the connecting panel and sends the arm index and current count, with ResponseDonation
    /// receiving the reply.
    /// </summary>
    private void OnClickDonationBtn()
    {
        CArms armTable = Table.Manager.Inst.Reader.Arms[weaponIdx];

        string content = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_277"), armTable.Name, currentWeaponCount);

        System.Action YesCallback = delegate ()
        {
            GuildArmDonation.Req req = new GuildArmDonation.Req();
            req.armIdx = weaponIdx;
            req.count = currentWeaponCount;
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
            ApiTrans.Inst.Push(req, ResponseDonation);
        };

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONFRIM_PANEL, 
            new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), content, YesCallback, null, true });
    }

    /// <summary>
    /// Closes the connecting panel before anything else, so it goes away on failure as well as on
    /// success.
    /// </summary>
    private void ResponseDonation(string result, string reply, ReqBase reqBase)
    {
        GameObject uiObj = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
        uiObj.GetComponent<SubBasePanel>().EndPanel();

        if (result != "success")
        {
            // On failure the result string is used as a UI text key for the error popup, and no
            // local data changes.
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) });
            return;
        }

        var msg = NJson.Decode<GuildArmDonation.Ack>(reply);
        // The server's donation count and date replace the local ones; SetDonationProgress2 uses
        // that date to decide whether the count belongs to today.
        Global.Data.User.ArmsDonation.count = msg.donation;
        Global.Data.User.ArmsDonation.date = msg.date;
        // Removes the donated copies from the inventory and adds the same point total as the
        // preview to guild gold.
        Global.Data.User.AddWeaponInven(weaponIdx, -1 * currentWeaponCount);
        Global.Data.Guild.GuildGold.Calculator((pointPerPoint * currentWeaponCount).ToString(), string.Empty);
        // Stone is set to the value the server returned rather than adding the local reward
        // figure.
        Global.Data.User.Assets[ASSET.STONE].SetCost(msg.stone.value);

        // SetData rebuilds the parent's lists and totals and also hides this detail view.
        donationGrp.SetData();
        donationGrp.SetAsset();
        // Registers the effect coroutine under "GuildDonation"; PlayEffect removes that key itself
        // when it ends.
        Global.Manager.UI.Panel.CoroutineManager.Add("GuildDonation", donationGrp.PlayEffect());
        Global.Data.Guild.GuildContributionListRefresh = true;

        SetActive(false);
    }

    /// <summary>
    /// Closing resets the parent's preview bar as well as hiding this view.
    /// </summary>
    private void OnClickClose()
    {
        donationGrp.ResetWeaponList();
        SetActive(false);
    }

    /// <summary>
    /// Hold-to-repeat: while a button is held, each 0.2 s step moves the count; subtracting 0.2
    /// keeps the leftover time, so frame timing does not drift.
    /// </summary>
    void Update()
    {
        if (!isPress)
            return;

        time += Time.deltaTime;

        if (time > 0.2f)
        {
            time -= 0.2f;
            // Trace from multiValue 1 and timeCount 0: the first four steps move by 1, then by 2,
            // 3 and so on, one more each step.
            if (timeCount > 3)
                multiValue++;
            timeCount++;
            isClickEvent = true;
            int tempValue;
            if (isUpPress)
            {
                tempValue = currentWeaponCount + (int)multiValue;

                // Clamps to the range so a held button stops at the end; an out-of-range value
                // would be rejected by SetDonationValue and the count would stay short of it.
                if(tempValue > maxWeaponCount)
                {
                    tempValue = maxWeaponCount;
                }
            }
            else
            {
                tempValue = currentWeaponCount - (int)multiValue;

                if (tempValue < 0)
                {
                    tempValue = 0;
                }
            }

            SetDonationValue(tempValue);

            isClickEvent = false;
        }
    }

    /// <summary>
    /// Resets the repeat state only when no press is active, so another press event during a hold
    /// keeps the current speed; a release sets isPress false, which stops Update.
    /// </summary>
    private void OnPressPlusBtn(GameObject go, bool press)
    {
        if (!isPress)
        {
            isUpPress = true;
            time = 0;
            multiValue = 1;
            timeCount = 0;
        }
        isPress = press;
    }

    private void OnPressMinusBtn(GameObject go, bool press)
    {
        if (!isPress)
        {
            isUpPress = false;
            time = 0;
            multiValue = 1;
            timeCount = 0;
        }
        isPress = press;
    }

    #endregion

}

/// <summary>
/// Plain class wrapping the donation panel's GameObject; the guild panel creates it and calls Init,
/// and it owns the lists and the single detail view.
/// </summary>
public class DonationGrp {
    private GameObject gameObject;
    private Dictionary<string, UnityNode> nodes;
    private GuildPanel parentPanel;

	private CharIcon charList;
	private WeaponList weaponList;

	private DonationDetailGrp donationDetailGrp;

    private List<ParticleSystem> effects;

    /// <summary>
    /// Character whose weapons are listed, starting from the Init_Character_ID constant on the
    /// first Init.
    /// </summary>
    public int nowCharIdx; // 현재 캐릭 인덱스

    public DonationGrp(GameObject donationGrp) {
		gameObject = donationGrp;
	}

    /// <summary>
    /// Child lookup, lists and starting character are set up only on the first call; later calls
    /// keep the selected character and only refresh data.
    /// </summary>
    public void Init(GuildPanel guildPanel) {
        
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(gameObject.transform);
            charList = new CharIcon(nodes["GOCharSelecter"].GameObject);
            weaponList = new WeaponList(nodes["GOWeaponSeleter"].GameObject, false);
            nowCharIdx = (int)Table.Manager.Inst.Reader.CONST["Init_Character_ID"].Value;
        }

        Global.Manager.UI.Data.SaveDonationNotifyDate();
        parentPanel = guildPanel;
        
        SetData();
        SetGradePoint();
    }

    /// <summary>
    /// Rebuilds everything after init or a donation; the detail view is hidden, and the preview bar
    /// ends at 0.
    /// </summary>
    public void SetData()
    {
        SetDonationDetailGrp();
        SetCharList();
        SetWeaponList();
        SetDonationInfo();
        UISlider slider = nodes["GOBar02"].GameObject.GetComponent<UISlider>();
        slider.value = 0;
    }

    public void SetAsset()
    {
        parentPanel.SetAsset();
    }

	/// <summary>
	/// Loads and attaches the detail prefab under its slot once, with zero position and unit scale,
	/// then hides it on every call.
	/// </summary>
	private void SetDonationDetailGrp()
    {
        if(donationDetailGrp == null)
        {
            GameObject detailGrp = Global.Manager.Resource.LoadUiResource("UI/Guild/DonationDetailGrp");
            donationDetailGrp = detailGrp.GetComponent<DonationDetailGrp>();

            detailGrp.transform.SetParent(nodes["GOSlotDonationPanel"].GameObject.transform);
            detailGrp.transform.localPosition = Vector3.zero;
            detailGrp.transform.localScale = Vector3.one;
        }
        donationDetailGrp.SetActive(false);
    }

    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
    }

    #region 캐릭터 리스트

    private void SetCharList()
    {
        int targetIdx = nowCharIdx;

        Action<int> listItemClickAction = 
            (int idx) => OnClickCharListItem(idx);
        charList.SetListItemClickAction(listItemClickAction);
        charList.SelectIcon(targetIdx);
        charList.RefrashIcon();
    }

    private void SetWeaponList()
    {
        Action<int> listItemClickAction = 
            (int idx) => OnClickWeaponListItem(idx);

        // Passes the unit's helper flag to the weapon list for the selected character.
        bool IsHelperModeOn = Global.Manager.UI.Data.Unit[nowCharIdx].isHelper;

        weaponList.Init(nowCharIdx, listItemClickAction, IsHelperModeOn);
    }

    /// <summary>
    /// Clicking the current character or one not owned does nothing; a switch hides the detail
    /// view, resets the preview and reloads the weapon list.
    /// </summary>
    private void OnClickCharListItem(int charIdx)
    {
        if (nowCharIdx == charIdx)
        {
            return;
        }

        if (!Global.Manager.UI.Data.Unit[charIdx].isHave)
        {
            return;
        }

        nowCharIdx = charIdx;

        charList.SelectIcon(nowCharIdx);
        ResetWeaponList();
        SetWeaponList();
    }

    #endregion

    #region 무기리스트

    /// <summary>
    /// Hides the detail view and clears the preview bar; the close button and character switches
    /// both use this.
    /// </summary>
    public void ResetWeaponList()
    {
        donationDetailGrp.SetActive(false);
        UISlider slider = nodes["GOBar02"].GameObject.GetComponent<UISlider>();
        slider.value = 0;
    }

	private void OnClickWeaponListItem(int weaponIdx){
        donationDetailGrp.Init(this, weaponIdx);
	}


    #endregion

    #region 우측 갯수 표시

    /// <summary>
    /// Example: 40 points used of a daily 100 fills the bar to 0.4 and shows "40 / 100" with the
    /// points suffix.
    /// </summary>
    private void SetDonationInfo()
    {
        float maxPoint = Table.Manager.Inst.Reader.CONST["WeaponDonation"].Value;
        float donationValue = Global.Data.User.GetTodayArmsDonationCount();
        float fillPoint = donationValue / maxPoint;

        UISlider slider = nodes["GOBar01"].GameObject.GetComponent<UISlider>();
        slider.value = fillPoint;

        string labelText = donationValue + " / " + maxPoint + Global.Manager.UI.Util.UIText("UI_GUILD_167");
        nodes["LBDonationNum"].Label.text = labelText;
        UISlider slider2 = nodes["GOBar02"].GameObject.GetComponent<UISlider>();
        slider2.value = 0;
    }

    /// <summary>
    /// Starts from the stored count, treats it as 0 when its stored date is not today in local
    /// time, then adds the preview points. Example: 90 stored today plus 20 gives a fill of 1.1 and
    /// returns false because it is over 100.
    /// </summary>
    public bool SetDonationProgress2(float addPoint)
    {
        float maxPoint = Table.Manager.Inst.Reader.CONST["WeaponDonation"].Value;
        float donationValue = Global.Data.User.ArmsDonation.count;
        System.DateTime now = Global.Utils.ToLocalTime();
        System.DateTime donationDate = Global.Utils.ToLocalTime(Global.Data.User.ArmsDonation.date);

        if (now.Year != donationDate.Year || now.Month != donationDate.Month || now.Day != donationDate.Day)
        {
            donationValue = 0;
        }
        donationValue += addPoint;
        float fillPoint = donationValue / maxPoint;

        UISlider slider = nodes["GOBar02"].GameObject.GetComponent<UISlider>();
        slider.value = fillPoint;

        if (donationValue > maxPoint)
            return false;

        return true;
    }

    #endregion

    #region 하단 정보 표시

    /// <summary>
    /// GuildGold rows 6 to 12 feed seven fixed tiers, each showing points, stones and guild coins,
    /// with coins equal to points.
    /// </summary>
    private void SetGradePoint()
    {
        string pointStr = Global.Manager.UI.Util.UIText("UI_GUILD_167");

        nodes["LBNormalValue"].Label.text = Table.Manager.Inst.Reader.GuildGold[6].GuildGoldValue.ToString() + pointStr;
        nodes["LBNormalWupNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[6].StoneValue.ToString();
        nodes["LBNormalGCNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[6].GuildGoldValue.ToString();

        nodes["LBRareValue"].Label.text = Table.Manager.Inst.Reader.GuildGold[7].GuildGoldValue.ToString() + pointStr;
        nodes["LBRareWupNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[7].StoneValue.ToString();
        nodes["LBRareGCNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[7].GuildGoldValue.ToString();

        nodes["LBEpicValue"].Label.text = Table.Manager.Inst.Reader.GuildGold[8].GuildGoldValue.ToString() + pointStr;
        nodes["LBEpicWupNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[8].StoneValue.ToString();
        nodes["LBEpicGCNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[8].GuildGoldValue.ToString();

        nodes["LBLegendValue"].Label.text = Table.Manager.Inst.Reader.GuildGold[9].GuildGoldValue.ToString() + pointStr;
        nodes["LBLegnedWupNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[9].StoneValue.ToString();
        nodes["LBLegendGCNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[9].GuildGoldValue.ToString();

        nodes["LBArtifactValue"].Label.text = Table.Manager.Inst.Reader.GuildGold[10].GuildGoldValue.ToString() + pointStr;
        nodes["LBArtifactWupNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[10].StoneValue.ToString();
        nodes["LBArtifactGCNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[10].GuildGoldValue.ToString();

        nodes["LBArtifactGuildValue"].Label.text = Table.Manager.Inst.Reader.GuildGold[11].GuildGoldValue.ToString() + pointStr;
        nodes["LBArtifactGuildWupNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[11].StoneValue.ToString();
        nodes["LBArtifactGuildGCNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[11].GuildGoldValue.ToString();

        nodes["LBHolyValue"].Label.text = Table.Manager.Inst.Reader.GuildGold[12].GuildGoldValue.ToString() + pointStr;
        nodes["LBHolyWupNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[12].StoneValue.ToString();
        nodes["LBHolyGCNum"].Label.text = Table.Manager.Inst.Reader.GuildGold[12].GuildGoldValue.ToString();
    }

    /// <summary>
    /// Waits half a second, builds the effect once and collects the ParticleSystem from each direct
    /// child, then plays them all on this and later calls.
    /// </summary>
    public IEnumerator PlayEffect()
    {
        yield return new WaitForSeconds(0.5f);

        if (effects == null)
        {
            effects = new List<ParticleSystem>();

            Transform effect = NGUITools.AddChild(nodes["GOEffectGrp"].GameObject, Global.Manager.Resource.LoadUiResource("Effects/UI/eff_Donation")).transform;
            effect.name = "DonationEffect";
            for(int i=0;i<effect.childCount;i++)
            {
                effects.Add(effect.GetChild(i).GetComponent<ParticleSystem>());
            }
        }

        for(int i=0;i< effects.Count;i++)
        {
            effects[i].Play();
        }

        // Removes the "GuildDonation" registration added by ResponseDonation, so the next donation
        // can register it again.
        Global.Manager.UI.Panel.CoroutineManager.Del("GuildDonation");
        
    }

    #endregion
}
