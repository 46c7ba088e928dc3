/*
 * Drives the in-dungeon HUD: one slot per joined character, the account icon and party level, a
 * game speed button, a five-segment rage gauge and a remaining-time label. Init builds the nodes,
 * the slot pool and the speed button once. On every call it then applies the iPhone X offset,
 * registers the timer coroutine and refreshes data. The coroutine updates rage and time every 0.1
 * seconds from Global.Manager.Battle. DeadPC finds a slot by the character index that SetCharItem
 * writes into its GameObject name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using App;
using App.UI;
using App.Enum;
using Core.Utils;

public class DgMainPanel : BasePanel
{
	private Dictionary<string, UnityNode> nodes;
	/// <summary>
	/// Pool of character slot objects; it stays null until the first Init, and that null serves as
	/// the first-time setup guard.
	/// </summary>
	private List<GameObject> prefabs;
	/// <summary>
	/// Speed button instance created in SetBasePrefab and used by UpdateGameSpdIcon.
	/// </summary>
	GameObject gameSpd;
	public GameObject StageDpGrp;
    public GameObject leftAnchorPivotObject;
    /// <summary>
    /// Cached by OnShowRewardInventory on first use.
    /// </summary>
    private UITweener[] mTweens;
    public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);

		if (prefabs == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
			prefabs = new List<GameObject>();
			this.SetEvent();
            SetBasePrefab();
        }
        SetScreenResolution();

        Global.Manager.UI.Panel.CoroutineManager.Add("DgMainPanel_Timer", CRDgPanelTimer());

        this.SetData();
	}


    protected override void SetBasePrefab()
    {
        base.SetBasePrefab();

        Transform gameSpdBtn = nodes["GOGameSpdGrp"].transform;
        gameSpd = Global.Manager.Resource.LoadUiResource("UI/Button/GameSpd");
        Global.Manager.UI.Util.SetChild(gameSpdBtn.gameObject, gameSpd);
    }
    public void DeadPC(int idx)
    {
        // Matches on the GameObject name that SetCharItem sets to the character index; every slot
        // with that name is marked dead.
        for (int i = 0, max = prefabs.Count; i < max; i++)
        {
            GameObject obj = prefabs[i];

            if (obj.name == idx.ToString())
            {
                // Takes the first DgCharItem; a slot without one throws IndexOutOfRangeException.
                DgCharItem item = obj.GetComponents<DgCharItem>()[0];
                item.DeadPc();
            }
        }
    }

    public void UpdateGameSpdIcon()
    {
        gameSpd.GetComponent<GameSpdBtn>().ResetGameSpeed();
    }

    private void SetData()
    {
        this.SetCharItem();
        this.SetAccountInfo();

        this.UpdateGameSpdIcon();
    }

    #region event

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOQuitBtnGrp"].GameObject).onClick = this.ClickCloseBtn;
    }

    #endregion

    private void SetAccountInfo()
    {
        nodes["SPAccountIcon"].Sprite.spriteName = Global.Manager.UI.Data.GetAccountIcon();
        nodes["SPAccountBg"].Sprite.spriteName = Global.Manager.UI.Data.GetAccountBg();
        nodes["LBPartyLv"].Label.text = Global.Data.User.PartyLv.ToString();
    }

	private void SetCharItem()
	{
		// Slots are created once, as many as the Char_Slot_Dungeon constant, and are reused on
		// later refreshes.
		if (this.prefabs.Count < 1)
		{
			for (int i = 0; i < Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Char_Slot_Dungeon"].Value; i++)
			{
				var res = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DgCharItem");
				Global.Manager.UI.Util.SetChild(nodes["GOPartyGrp"].GameObject, res);
				prefabs.Add(res);
			}
		}

		var enumerator = Global.Manager.UI.Data.SortedCharInven.GetEnumerator();
		var par = Global.Data.User.Dungeons[Global.Data.User.CurrentDungeon].Joins;

		int activeIndex = 0;
		// Walks the sorted inventory rather than the join list, so slots follow inventory order
		// and each joined character fills the next free slot. More joined characters than slots
		// would index past the pool.
		while (enumerator.MoveNext())
		{
			var idx = enumerator.Current;
			var d = par.Find(x => x == idx);
			// Find returns default(int), which is 0, when nothing matches, so an index of 0 is
			// never treated as joined.
			if (d != default(int))
			{
				DgCharItem item = prefabs[activeIndex].GetComponent<DgCharItem>();
				item.Init(Global.Manager.UI.Data.Unit[idx]);
				prefabs[activeIndex].name = idx.ToString();
				prefabs[activeIndex].SetActive(true);
				++activeIndex;
			}
		}
		// Hides leftover slots: with 4 slots and 3 joined characters, slot 3 is deactivated.
		for (int i = activeIndex, max = prefabs.Count; i < max; i++)
		{
			prefabs[i].SetActive(false);
		}

		enumerator.Dispose();

		// Re-laid out after the activation changes so the grid reflects the current slots.
		nodes["GOPartyGrp"].Grid.Reposition();
	}

	/// <summary>
	/// Adds one named slot beyond the pool built in SetCharItem.
	/// </summary>
	private void AllocateItem(int idx)
	{
		var res = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DgCharItem");
		Global.Manager.UI.Util.SetChild(nodes["GOPartyGrp"].GameObject, res);

		DgCharItem item = res.GetComponent<DgCharItem>();
		item.Init(Global.Manager.UI.Data.Unit[idx]);
		res.name = idx.ToString();
		prefabs.Add(res);
	}

	/// <summary>
	/// With count 2 and RageGuage 40, segments 1 and 2 are full and show icons, segment 3 fills to
	/// 0.4, and segments 4 and 5 are empty. RageGuage is read as a 0 to 100 value, and a count of 5
	/// or more fills all five.
	/// </summary>
	private void SetRageInfo(int count, float RageGuage)
	{
		for (int i = 1; i <= 5; i++)
		{

			string spncharging = "SPCharingFront_" + i;
			string spcharingicon = "SPCharingIcon_" + i;
			if (i <= count)
			{
				this.nodes[spncharging].Sprite.fillAmount = 1;

				nodes[spcharingicon].GameObject.SetActive(true);
			}
			else
			{
				this.nodes[spcharingicon].GameObject.SetActive(false);
				this.nodes[spncharging].Sprite.fillAmount = 0.0f;
				if (i == count + 1)
				{
					this.nodes[spncharging].Sprite.fillAmount = RageGuage / 100;
				}
			}
		}
	}

	private void SetTimer()
	{
		// RemainTime is truncated to whole seconds before formatting.
		nodes["LBTimer"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString((long)Global.Manager.Battle.Dungeon.RemainTime, 2);
	}

    /// <summary>
    /// Opens the quit panel instead of closing directly.
    /// </summary>
    public override void ClickCloseBtn(GameObject go)
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_QUIT_PANEL);
    }

	IEnumerator CRDgPanelTimer()
	{
		while (true)
		{
            // The wait sits outside the try because C# forbids yield return inside a try block
            // that has a catch clause.
            yield return new WaitForSeconds(0.1f);
            // The catch logs the error and keeps the loop running, because an exception escaping
            // the coroutine would stop it for good.
            try
            {
                // Rebuilds the nodes if they are missing before refreshing.
                if (nodes == null)
                {
                    nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
                }
                if (Global.Manager.Battle.Now != null)
                {
                    this.SetRageInfo(Global.Manager.Battle.Now.RageCount, Global.Manager.Battle.Now.RageGuage);
                }

                this.SetTimer();

            }
            catch (Exception e)
            {
				AppLogger.OnException(e);
			}
		}
	}

    private void SetScreenResolution()
    {
        if (Global.IsIPhoneX())
        {
            UIWidget RightWidget = leftAnchorPivotObject.GetComponent<UIWidget>();
            // Truncates IPhoneXOffset to int and applies it as the widget's left anchor offset.
            RightWidget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
        }
    }

    public void OnShowRewardInventory(bool is_show)
    {
        // Re-queried while the cache is null or empty; once it holds tweeners it is reused.
        if (mTweens == null || mTweens.Length <= 0)
        {
            mTweens = base.gameObject.GetComponentsInChildren<UITweener>();
        }

        if (mTweens.Length == 0) return;
        for (int i = 0, imax = mTweens.Length; i < imax; ++i)
        {
            UITweener tw = mTweens[i];
            // Only tweeners in group 30 play: forward to show, in reverse to hide.
            if (tw.tweenGroup == 30)
            {
                if (is_show)
                    tw.PlayForward();
                else
                    tw.PlayReverse();
            }
        }
    }

}
