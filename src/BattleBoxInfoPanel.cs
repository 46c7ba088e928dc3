/*
 * Shows the user's highest-priority unopened box, opens it through a server request on click, and
 * scrolls the names of the received rewards through a label. SetBoxList copies positive counts
 * from the user's box inventory into rewards, GetBoxIcon picks which box to show, and SetBoxIcon
 * draws its icon, count and background effect. After a successful reply, reward strings are queued
 * in msgs, and Update calls BoradcostPanel every boradcostTime seconds until no message has time
 * left. isSender blocks a second open request until the reply, and any opening animation, has
 * finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.UI;
using Core.Utils;
using TBL.Data;
using Core;

public class BattleBoxInfoPanel : BasePanel {

    private Dictionary<string, UnityNode> nodes;
    private Dictionary<int,int> rewards;
    private List<BroadcastItem> broadcostItems;
    private List<StrRow> msgs;
    private int nowBoxIdx;
    private bool isBroadcost;
    private float totalCnt;
    private Dictionary<string,EFUIPartclePlay> partclePaly;
    private Dictionary<string, GameObject> bgEff;

    private float broadcostTick = 0.3f;
    private float boradcostTime = 0.3f;

    public GameObject leftAnchorPivotObject;

    private bool isSender;
    public void OnEnable()
    {
        isSender = false;
    }
    /// <summary>
    /// Adds frame time to broadcostTick and redraws once more than one interval has built up. It
    /// subtracts one interval rather than resetting, so leftover time carries over: with a 0.3
    /// interval, a tick of 0.32 triggers a redraw and keeps 0.02 plus this frame's delta.
    /// </summary>
    public void Update()
    {
        if (!isBroadcost)
            return;

        else if (broadcostTick > boradcostTime)
        {
            // totalCnt caps how many lines show at once. It is back at 0 after a finished
            // broadcast, so the first redraw shows one line, the next two, and so on up to four.
            if(totalCnt < 4)
                ++totalCnt;

            var isContinue = BoradcostPanel();
            broadcostTick -= boradcostTime;

            if(!isContinue)
            {
                totalCnt = 0;
                isBroadcost = false;
            }
        }

        broadcostTick += Time.deltaTime;
    }

    /// <summary>
    /// Pairs an index with its own RewardItem, which is filled from the passed reward's count,
    /// value and type.
    /// </summary>
    class BroadcastItem
    {
        public int idx;
        public App.Net.RewardItem item;
        public BroadcastItem(int idx, App.Net.RewardItem item)
        {
            this.idx = idx;
            this.item = new App.Net.RewardItem();
            this.item.count = item.count;
            this.item.value = item.value;
            this.item.type = item.type;
        }
    }

    /// <summary>
    /// time is the display time left in seconds. BoradcostPanel lowers it by boradcostTime on each
    /// redraw that shows the row, and removes the row once it is zero or below.
    /// </summary>
    class StrRow
    {
        public float time;
        public string str;

        public StrRow(float time, string str)
        {
            this.time = time;
            this.str = str;
        }
    }

	
	public override void Init(App.Enum.UI_PANEL panel, params object[] data){
        base.Init(panel, data);

		// The one-time setup runs only while broadcostItems is null, so reopening the panel reuses
		// the node lookup, the caches and the click handler, while the box list and icon are still
		// refreshed.
		if (broadcostItems == null) 
		{
			broadcostItems = new List<BroadcastItem>();
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
			rewards = new Dictionary<int, int>();
            msgs = new List<StrRow>();
			partclePaly = new Dictionary<string, EFUIPartclePlay>();
			bgEff = new Dictionary<string, GameObject> ();
			SetEvent ();
		}

        SetBoxList();
        SetBoxIcon();
        SetScreenResolution();
	}

    /// <summary>
    /// value and count are not read; the call only rebuilds rewards from the current inventory and
    /// redraws the icon.
    /// </summary>
    public void InsertReward(int value, int count)
    {
        SetBoxList();
        SetBoxIcon();
    }

    public void SetBoxIcon()
    {
        nowBoxIdx = GetBoxIcon();
        // 0 means no owned box has a table entry with a nonzero display sequence, so the whole
        // icon group is hidden.
        if (nowBoxIdx == 0)
        {
			nodes["GOBoxIconGrp"].GameObject.SetActive(false);            
            return;
        }

		nodes["GOBoxIconGrp"].GameObject.SetActive(true);
        CArmsBoxDesc box = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[nowBoxIdx];
        nodes["SPBoxIcon"].Sprite.spriteName=box.SmallIconSprite;
        // The lookup is safe from a missing key because GetBoxIcon only returns keys taken from
        // rewards.
        nodes["LBCount"].Label.text = "x " + rewards[nowBoxIdx].ToString();

        SetBgEffect();
    }

    /// <summary>
    /// Hides every cached background effect, then loads the box's DisplayType effect under
    /// GOBgEffectGrp on first use, caches it by name and shows it. An empty DisplayType leaves them
    /// all hidden.
    /// </summary>
    void SetBgEffect()
    {
		CArmsBoxDesc box = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[nowBoxIdx];

		if (bgEff.Count > 0) {
			Dictionary<string, GameObject>.Enumerator it = bgEff.GetEnumerator ();
			while (it.MoveNext()) {
				it.Current.Value.SetActive (false);
			}
			it.Dispose ();
		}

		if (box.DisplayType == string.Empty)
			return;

		if (!bgEff.ContainsKey (box.DisplayType)) {
			GameObject bg = Global.Manager.Resource.LoadUiResource ("Effects/UI/" + box.DisplayType, true);
			Global.Manager.UI.Util.SetChild (nodes ["GOBgEffectGrp"].GameObject, bg, -1);
			bgEff.Add (box.DisplayType, bg);
		}
		bgEff [box.DisplayType].SetActive (true);
    }

    /// <summary>
    /// Inventory keys are strings and are converted to int. Boxes with a count of zero or less are
    /// left out, so an emptied box can never be chosen as the icon.
    /// </summary>
    void SetBoxList()
    {
        App.Net.BoxMap boxInven = Global.Data.User.BoxInven;
		Dictionary<string, int>.Enumerator it = boxInven.GetEnumerator();
		rewards.Clear ();
		while (it.MoveNext ())
        {
			var cur = it.Current;
			if (cur.Value > 0) {
				rewards.Add (System.Convert.ToInt32 (cur.Key), cur.Value);
			}
        }
		it.Dispose ();
    }

    void SetDisplayInfo()
    {
        string str=string.Empty;

        for (int i = 0, iMax = broadcostItems.Count; i < iMax; ++i)
        {
            str += broadcostItems[i] + "\n";
        }

        nodes["LBInfoWindow"].Label.text= str;
    }

    /// <summary>
    /// Keeps the box with the highest DisplaySequence. It skips boxes missing from the table (after
    /// logging them) and boxes with sequence 0. Because the test is a strict less-than, a tie goes
    /// to the key enumerated later. Example: sequences A=3, B=5, C=5, enumerated in that order,
    /// give C.
    /// </summary>
    public int GetBoxIcon()
    {
		Dictionary<int, int>.Enumerator it = rewards.GetEnumerator();
        int nowIdx = 0;
        int nowSeq = 0;
        while (it.MoveNext())
        {
            var cur = it.Current;
            if (!Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc.ContainsKey(cur.Key))
            {
                AppLogger.Error("Table.ArmsBoxDesc. idx:{0}", cur.Key);
                continue;
            }

            CArmsBoxDesc box = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[cur.Key];

            if (box.DisplaySequence == 0)
                continue;

            if (box.DisplaySequence < nowSeq)
                continue;

            nowSeq = box.DisplaySequence;
            nowIdx = cur.Key;
        }
		it.Dispose ();
		return nowIdx;
    }

    void BoxItemClick(GameObject go)
    {
        // isSender is cleared again by OnEnable, by a failed reply, by an open without effect, or
        // at the end of OpeningBox.
        if (isSender)
            return;

        isSender = true;
        OpenBox();
    }

    /// <summary>
    /// Asks to open every held box of the current type: cnt is the full inventory count for
    /// nowBoxIdx, or 0 when the inventory has no such key.
    /// </summary>
    void OpenBox()
    {
        int cnt = 0;
        if (Global.Data.User.BoxInven.ContainsKey(nowBoxIdx))
            cnt = Global.Data.User.BoxInven[nowBoxIdx];

        Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(new App.Net.OpenBox.Req(nowBoxIdx, cnt), onBoxOpenRecv);
    }

    void onBoxOpenRecv(string result, string reply, App.Net.ReqBase reqBase)
    {
        // Any result other than "success" changes nothing except allowing another click.
        if (result != "success")
        {
            isSender = false;
            return;
        }

        var req = (App.Net.OpenBox.Req)reqBase;
        var ack = NJson.Decode<App.Net.OpenBox.Ack>(reply);

        Global.Data.User.BoxInven[req.boxID] = ack.count;

        if (ack.rewardList != null)
        {
            Global.Box.Arms.ApplyRewardList(ack.rewardList);
            for (int i = 0, iMax = ack.rewardList.Count; i < iMax; ++i)
            {
                if (ack.rewardList[i].count > 0)
                    msgs.Add(new StrRow(boradcostTime*4, BoradcostInfo(ack.rewardList[i])));
            }
            isBroadcost = true;
        }
 
        rewards[nowBoxIdx] = ack.count;
        // Removing the emptied entry lets the following SetBoxIcon move on to the next box by
        // display sequence.
        if (rewards[nowBoxIdx] < 1)
            rewards.Remove(nowBoxIdx);

		CArmsBoxDesc box = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[nowBoxIdx];
		// With OpenEffect 0, the open particle plays and the icon refreshes at once. Otherwise
		// OpeningBox runs the timed sprite swap and releases isSender when it ends.
		if (box.OpenEffect == 0) {
			OpenBoxEff ();
			SetBoxIcon ();
			isSender = false;
		} 
		else {
			StartCoroutine (OpeningBox ());
		}
    }

	/// <summary>
	/// Creates one particle player per OpenDisplayType under GOEffectGrp, plays it, and hides the
	/// box's background effect. nowBoxIdx still names the opened box here, because SetBoxIcon runs
	/// afterwards.
	/// </summary>
	void OpenBoxEff()
	{
		CArmsBoxDesc box = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[nowBoxIdx];
		if (!partclePaly.ContainsKey (box.OpenDisplayType)) {
			var par = new EFUIPartclePlay (nodes ["GOEffectGrp"].transform, "Effects/UI/" + box.OpenDisplayType);
			partclePaly.Add (box.OpenDisplayType, par);
		}
		partclePaly [box.OpenDisplayType].Play (false);
		if (bgEff.ContainsKey(box.DisplayType))
			bgEff [box.DisplayType].SetActive (false);
	}
	/// <summary>
	/// The loop body runs once and ends with yield break. It shows the opened sprite with its scale
	/// tween stopped, waits 1.2 s, hides the icon for 0.1 s, then refreshes through SetBoxIcon,
	/// which may pick another box, and restarts the tween.
	/// </summary>
	IEnumerator OpeningBox()
	{
		while(true)
		{
			OpenBoxEff ();
			CArmsBoxDesc box = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc [nowBoxIdx];
			nodes ["SPBoxIcon"].Sprite.spriteName = box.SmallOpenIconSprite;
			nodes["SPBoxIcon"].transform.GetComponent<TweenScale>().enabled=false;


			yield return new WaitForSeconds(1.2f);
			nodes ["SPBoxIcon"].GameObject.SetActive(false);

			yield return new WaitForSeconds(0.1f);
			SetBoxIcon ();

			nodes ["SPBoxIcon"].GameObject.SetActive(true);
			nodes["SPBoxIcon"].transform.GetComponent<TweenScale>().enabled=true;
			isSender = false;
			yield break;
		}
	}

    string BoradcostInfo(App.Net.RewardItem reward)
    {
		string msg = Global.Manager.UI.Util.GetRewardString(reward, 0, false);
        return msg;
    }

    /// <summary>
    /// Joins, with newlines between them, the first totalCnt rows that still have time, and charges
    /// each shown row one interval. Expired rows it reaches are removed, and i steps back so that
    /// the row shifted into their place is not skipped. Example: totalCnt 2 and rows [expired, a,
    /// b, c] remove the expired row and show "a\nb", leaving c untouched. It returns false when
    /// nothing was shown, which stops the broadcast.
    /// </summary>
    bool BoradcostPanel(bool isNew = true)
	{
        string info = string.Empty;

        int count = 0;
        for (int i = 0; i < msgs.Count; ++i)
        {
            if (msgs[i].time > 0)
            {
                info += msgs[i].str;
                msgs[i].time -= boradcostTime;
                ++count;

                if (count < totalCnt)
                {
                    info += "\n";
                }
                if (count == totalCnt)
                {
                    break;
                }
            }
            else
            {
                msgs.Remove(msgs[i]);
                --i;
            }
        }
        nodes["LBInfoWindow"].Label.text = info;

        if (count > 0)
            return true;
        else
            return false;
	}

    public void SetEvent()
	{
        UIEventListener.Get(nodes["GOBoxIconGrp"].GameObject).onClick = BoxItemClick;
	}
    
    /// <summary>
    /// On iPhone X, insets the left and right anchors of leftAnchorPivotObject by IPhoneXOffset on
    /// each side.
    /// </summary>
    void SetScreenResolution()
    {
        if (Global.IsIPhoneX())
        {
            UIWidget widget = leftAnchorPivotObject.GetComponent<UIWidget>();
            widget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
            widget.rightAnchor.absolute = (int)(Global.IPhoneXOffset * -1);
        }
    }
}
