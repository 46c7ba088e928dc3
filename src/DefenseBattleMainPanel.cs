/*
 * Drives the defense-battle HUD: it shows character slots, rage, gold, lives, wave previews and
 * the timer, and turns taps into battle commands. Init does its one-time setup (rage capacity,
 * button handlers, speed button) only once. Every Init then binds the current DefenseBattle,
 * starts a 0.1-second polling coroutine and rebuilds the front- and back-line slot items from a
 * pool. Slot taps toggle focus, swap a focused front slot with a back slot, level a character up
 * by 1 or 10, or revive a dead one; most of these switch auto mode off. The battle pushes changes
 * back through the public methods, and the nested serializable classes drive individual preview
 * rows, the account badge and the start animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using Core.BigInt;
using Core.Utils;
using App.Unit;
using TBL;
using TBL.Data;

public class DefenseBattleMainPanel : BasePanel
{
    [SerializeField]
    private GameObject btnSetGameSpeedContainer;
    [SerializeField]
    private UIButton buttonReturn;
    [SerializeField]
    private UIButton buttonUseRageMode;
    [SerializeField]
    private UIGrid itemGridFront;
    [SerializeField]
    private UIGrid itemGridBack;
    [SerializeField]
    private UISprite[] rageBlocks;
    [SerializeField]
    private UISprite[] rageIcons;
    [SerializeField]
    private UISprite[] lifePoints;
    [SerializeField]
    private UILabel labelWave;
    [SerializeField]
    private UILabel labelTime;
    [SerializeField]
    private UILabel labelGold;
    [SerializeField]
    private UILabel labelCurWaveTag;
    [SerializeField]
    private UIButton buttonAutoMode;
    [SerializeField]
    private GameObject buttonAutoModeOnObj;
    [SerializeField]
    private GameObject buttonAutoModeOffObj;
    [SerializeField]
    private WaveInfo[] nextWaveInfos;
    [SerializeField]
    private AccountIcon accountIcon;
    [SerializeField]
    private StartAnimation startAnimation;

    /// <summary>
    /// Set to 1 by the first Init, so the handlers and the speed button are registered and loaded
    /// only once per panel instance.
    /// </summary>
    private int isInit = 0;
    private Action<int> onClickCharItem = null;
    private GameSpdBtn btnSetGameSpeed;
    private App.Game.DefenseBattle battle = null;
    /// <summary>
    /// Number of rage slots that SetRageInfo walks. rageBlocks and rageIcons must each have at
    /// least this many entries, or indexing throws.
    /// </summary>
    private int maxRageValue = 0;
    /// <summary>
    /// Ring index into nextWaveInfos marking the row that holds the nearest upcoming wave;
    /// ShowWaveInfos reads and advances it.
    /// </summary>
    private int curWaveLevelInfoFlag = 0;
    [SerializeField]
    private GameObject leftAnchorPivotObject;

    /// <summary>
    /// Front-line items come first, then back-line items, in SetData order. Lookups by CharIdx
    /// return the first match.
    /// </summary>
    private List<DefenseBattleCharItem> characterItemList = new List<DefenseBattleCharItem>();

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (isInit == 0)
        {
            isInit = 1;
            // The table value is truncated to an int.
            maxRageValue = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Mine_Rage_Capa"].Value;
            SetEvents();
            SetBasePrefab();
        }

        SetScreenResolution();


        // Rebound on every Init, so a reopened panel follows the current battle rather than an
        // earlier one.
        battle = Global.Manager.Battle.DefenseBattle;
        Global.Manager.UI.Panel.CoroutineManager.Add("DefenseBattleMainPanel_Timer", PanelTimer());

        accountIcon.SetData();
        // A null list updates only the gold label; the per-slot level-up costs are left as they
        // are.
        SetGoldInfo(battle.CurUserGold, null);
        // Must run after battle is assigned, because SetData reads battle.IsAutoMode and
        // battle.CurUserLifePoints.
        SetData();
        HideWaveInfos();
        labelTime.text = string.Empty;

    }

    protected override void SetBasePrefab()
    {
        base.SetBasePrefab();

        // The speed button is created at runtime and kept in btnSetGameSpeed; SetData resets its
        // speed on every rebuild.
        GameObject btnGameSpd = Global.Manager.Resource.LoadUiResource("UI/Button/GameSpd", true);
        Global.Manager.UI.Util.SetChild(btnSetGameSpeedContainer, btnGameSpd, -1);
        btnSetGameSpeed = btnGameSpd.GetComponent<GameSpdBtn>();
    }

    /// <summary>
    /// Returns every old slot to the pool, then spawns one item per front-line and back-line
    /// character index, each wired to the handlers for its line.
    /// </summary>
    private void SetData()
    {
        // Despawning before Clear sends the previous Init's items back to the pool instead of
        // leaving them under the grids.
        characterItemList.ForEach(i =>
        {
            SimplePool.Despawn(i.gameObject);
        });
        characterItemList.Clear();

        if (Global.Manager.Battle.DefenseBattle != null)
        {
            int[] front_lines = Global.Manager.Battle.DefenseBattle.FrontLines;
            for (int i = 0; i < front_lines.Length; i++)
            {
                DefenseBattleCharItem item = CreateListItem(true);
                item.Init(front_lines[i], true, OnClickCharItemInFrontLines, OnClickCharItemFaceIconInFrontLines, OnPressCharItemIconInFrontLines);
                characterItemList.Add(item);
            }

            int[] back_lines = Global.Manager.Battle.DefenseBattle.BackLines;
            for (int i = 0; i < back_lines.Length; i++)
            {
                DefenseBattleCharItem item = CreateListItem(false);
                item.Init(back_lines[i], false, OnClickCharItemInBackLines, OnClickCharItemFaceIconInBackLines, OnPressCharItemIconInBackLines);
                characterItemList.Add(item);
            }
        }

        // Runs once after all children are added, so each grid lays out the final set in sibling
        // order.
        itemGridFront.Reposition();
        itemGridBack.Reposition();
        btnSetGameSpeed.ResetGameSpeed();
        SetButtonAutoMode();
        UpdateLifePoints(false);
    }
    /// <summary>
    /// Loads the slot template, takes an instance from the pool and parents it under the front or
    /// back grid. Passing false to SetParent keeps the pooled local transform instead of preserving
    /// world position.
    /// </summary>
    private DefenseBattleCharItem CreateListItem(bool is_front = true)
    {
        GameObject template;
        template = Resources.Load("UI/DefenseBattle/DefenseBattleCharItem") as GameObject;
        DefenseBattleCharItem item = SimplePool.Spawn(template, Vector3.zero, Quaternion.identity).GetComponent<DefenseBattleCharItem>();
        if (is_front)
        {
            item.transform.SetParent(itemGridFront.transform, false);
        }
        else
        {
            item.transform.SetParent(itemGridBack.transform, false);

        }
        // Putting each new item last makes the grid order follow the order of the loops in
        // SetData.
        item.transform.SetAsLastSibling();
        item.gameObject.SetActive(true);

        return item;
    }

    private DefenseBattleCharItem GetCharItem(int tar_idx)
    {
        for (int i = 0; i < characterItemList.Count; i++)
        {
            if (characterItemList[i].CharIdx == tar_idx)
            {
                return characterItemList[i];
            }
        }
        return null;
    }
    /// <summary>
    /// A slot only counts as focused when its CharIdx is positive, so a slot with index 0 or below
    /// never becomes a swap source.
    /// </summary>
    private DefenseBattleCharItem GetCharItemFocused()
    {
        for (int i = 0; i < characterItemList.Count; i++)
        {
            if (characterItemList[i].IsFocus && characterItemList[i].CharIdx > 0)
            {
                return characterItemList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Turns auto mode off, flips focus on the tapped slot and clears it on every other slot, so at
    /// most one slot stays focused. Example: tapping slot A focuses it; tapping A again unfocuses
    /// it and hides the swap markers on the back line.
    /// </summary>
    private void OnClickCharItemInFrontLines(int tar_idx)
    {
        if (battle == null)
        {
            return;
        }

        battle.IsAutoMode = false;
        SetButtonAutoMode();

        for (int i = 0; i < characterItemList.Count; i++)
        {
            DefenseBattleCharItem item = characterItemList[i];

            if (item.CharIdx == tar_idx)
            {
                item.SetFocus(!item.IsFocus);
            }
            else
            {
                item.SetFocus(false);
            }
        }

        DefenseBattleCharItem focused_item = GetCharItemFocused();
        // Back-line slots show the swap marker only while a front slot is focused.
        SetChangeCharacterEnabledItems(null != focused_item);
    }
    /// <summary>
    /// Clears the swap markers and turns auto mode off. A back unit that is missing or dead drops
    /// any focus. Otherwise, with a focused slot, the two slots trade characters; without one,
    /// nothing more happens.
    /// </summary>
    private void OnClickCharItemInBackLines(int tar_idx)
    {
        SetChangeCharacterEnabledItems(false);
        if (battle == null)
        {
            return;
        }

        battle.IsAutoMode = false;
        SetButtonAutoMode();

        var battle_unit = battle.GetBattleUnit(tar_idx);
        DefenseBattleCharItem focused_item = GetCharItemFocused();
        if (battle_unit == null || battle_unit.unit == null || battle_unit.unit.State == UNIT_STATE.DEAD)
        {
            if (null != focused_item)
            {
                focused_item.SetFocus(false);
            }
            return;
        }

        DefenseBattleCharItem new_focused_item = GetCharItem(tar_idx);
        if (null != focused_item && null != new_focused_item)
        {
            // The swap is refused while the back unit's change cooldown is running, and the
            // focused slot keeps its focus.
            if (battle_unit == null || battle_unit.changeCoolTime > 0f)
            {
                return;
            }
            DefenseBattleCharItem.State focused_item_org_state = focused_item.CurState;
            int focused_item_org_idx = focused_item.CharIdx;
            // The focused slot takes the back character in Normal state. The back slot takes the
            // old front index together with its old state, so a Dead front character stays Dead on
            // the back line.
            focused_item.ChangeCharacter(tar_idx, DefenseBattleCharItem.State.Normal);
            focused_item.SetFocus(false);
            new_focused_item.ChangeCharacter(focused_item_org_idx, focused_item_org_state);
            // The HUD swap is done first; the battle is then told which two indexes traded places.
            battle.ChangeCharacter(tar_idx, focused_item_org_idx);
        }
    }
    /// <summary>
    /// In Dead state the tap clears focus and asks for a revive, but only if the unit really is
    /// dead. In any other state it tries one level-up, and auto mode turns off only when that
    /// succeeds.
    /// </summary>
    private void OnClickCharItemFaceIconInFrontLines(int tar_idx, DefenseBattleCharItem.State state)
    {
        SetChangeCharacterEnabledItems(false);
        if (battle == null)
        {
            return;
        }

        DefenseBattleCharItem focused_item = GetCharItemFocused();
        DefenseBattleCharItem char_item = GetCharItem(tar_idx);
        var battle_unit = battle.GetBattleUnit(tar_idx);
        if (battle_unit == null)
        {
            return;
        }

        if (state == DefenseBattleCharItem.State.Dead)
        {
            if (null != focused_item)
            {
                focused_item.SetFocus(false);
            }

            if (battle_unit.unit.State == UNIT_STATE.DEAD)
            {
                battle.TryReviveCharacter(tar_idx);
            }
            return;
        }

        bool is_success = battle.LevelUpCharacter(tar_idx, 1);
        if (is_success)
        {
            battle.IsAutoMode = false;
            SetButtonAutoMode();

            if (null != char_item)
            {
                char_item.PlayLevelUpAnimation();
            }
        }
    }
    /// <summary>
    /// Like the front-line face-icon handler, but when a different slot is focused it swaps that
    /// slot with this one instead of levelling up. A missing unit only clears focus.
    /// </summary>
    private void OnClickCharItemFaceIconInBackLines(int tar_idx, DefenseBattleCharItem.State state)
    {
        SetChangeCharacterEnabledItems(false);

        if (battle == null)
        {
            return;
        }

        DefenseBattleCharItem focused_item = GetCharItemFocused();
        DefenseBattleCharItem char_item = GetCharItem(tar_idx);
        var battle_unit = battle.GetBattleUnit(tar_idx);
        if (battle_unit == null || battle_unit.unit == null)
        {
            if (null != focused_item)
            {
                focused_item.SetFocus(false);
            }
            return;
        }

        if (state == DefenseBattleCharItem.State.Dead)
        {
            if (null != focused_item)
            {
                focused_item.SetFocus(false);
            }
            if (battle_unit.unit.State == UNIT_STATE.DEAD)
            {
                battle.TryReviveCharacter(tar_idx);
            }
            return;
        }

        // Tapping the focused slot itself falls through to the level-up branch.
        if (null != focused_item && null != char_item && focused_item.CharIdx != char_item.CharIdx)
        {
            if (battle_unit == null || battle_unit.changeCoolTime > 0f)
            {
                return;
            }
            DefenseBattleCharItem.State focused_item_org_state = focused_item.CurState;
            int focused_item_org_idx = focused_item.CharIdx;
            focused_item.ChangeCharacter(tar_idx, DefenseBattleCharItem.State.Normal);
            focused_item.SetFocus(false);
            char_item.ChangeCharacter(focused_item_org_idx, focused_item_org_state);
            battle.ChangeCharacter(tar_idx, focused_item_org_idx);
        }
        else
        {
            bool is_success = battle.LevelUpCharacter(tar_idx, 1);
            if (is_success)
            {
                battle.IsAutoMode = false;
                SetButtonAutoMode();

                if (null != char_item)
                {
                    char_item.PlayLevelUpAnimation();
                }
            }
        }
    }
    /// <summary>
    /// A press tries ten levels at once; if that returns false it tries a single level. Example:
    /// when ten levels are refused but one is allowed, the character gains one level and the
    /// animation still plays.
    /// </summary>
    private void OnPressCharItemIconInFrontLines(int tar_idx, DefenseBattleCharItem.State state)
    {
        SetChangeCharacterEnabledItems(false);
        if (battle == null)
        {
            return;
        }

        var battle_unit = battle.GetBattleUnit(tar_idx);
        if (battle_unit == null)
        {
            return;
        }

        if (state == DefenseBattleCharItem.State.Dead)
        {
            return;
        }

        DefenseBattleCharItem char_item = GetCharItem(tar_idx);
        bool is_success10 = battle.LevelUpCharacter(tar_idx, 10);
        if (is_success10)
        {
            battle.IsAutoMode = false;
            SetButtonAutoMode();
            if (null != char_item)
            {
                char_item.PlayLevelUpAnimation();
            }
            return;
        }

        bool is_success = battle.LevelUpCharacter(tar_idx, 1);
        if (is_success)
        {
            battle.IsAutoMode = false;
            SetButtonAutoMode();

            if (null != char_item)
            {
                char_item.PlayLevelUpAnimation();
            }
        }
    }
    private void OnPressCharItemIconInBackLines(int tar_idx, DefenseBattleCharItem.State state)
    {
        SetChangeCharacterEnabledItems(false);
        if (battle == null)
        {
            return;
        }

        var battle_unit = battle.GetBattleUnit(tar_idx);
        if (battle_unit == null)
        {
            return;
        }

        if (state == DefenseBattleCharItem.State.Dead)
        {
            return;
        }

        DefenseBattleCharItem char_item = GetCharItem(tar_idx);
        bool is_success10 = battle.LevelUpCharacter(tar_idx, 10);
        if (is_success10)
        {
            battle.IsAutoMode = false;
            SetButtonAutoMode();

            if (null != char_item)
            {
                char_item.PlayLevelUpAnimation();
            }
            return;
        }

        bool is_success = battle.LevelUpCharacter(tar_idx, 1);
        if (is_success)
        {
            battle.IsAutoMode = false;
            SetButtonAutoMode();
            if (null != char_item)
            {
                char_item.PlayLevelUpAnimation();
            }
        }
    }
    /// <summary>
    /// Reads the back-line indexes from the global battle, not the battle field, and toggles the
    /// swap marker on each matching back-line item.
    /// </summary>
    private void SetChangeCharacterEnabledItems(bool is_focused)
    {
        int[] back_lines = Global.Manager.Battle.DefenseBattle.BackLines;
        for (int i = 0; i < back_lines.Length; i++)
        {
            DefenseBattleCharItem battle_item = GetCharItem(back_lines[i]);
            if (null != battle_item)
            {
                battle_item.SetChangeCharacterEnabled(is_focused);
            }
        }
    }

    private void SetEvents()
    {
        EventDelegate.Add(buttonReturn.onClick, OnClickButtonReturn);
        EventDelegate.Add(buttonUseRageMode.onClick, OnClickButtonUseRageMode);
        EventDelegate.Add(buttonAutoMode.onClick, OnClickButtonAutoMode);
    }
    private void OnClickButtonReturn()
    {
        OpenConfirmQuitBattlePopup();
    }
    /// <summary>
    /// Passes null, so no completion callback is given to the rage mode.
    /// </summary>
    private void OnClickButtonUseRageMode()
    {
        battle.BeginRageMode(null);
    }
    private void OnClickButtonAutoMode()
    {
        battle.IsAutoMode = !battle.IsAutoMode;
        SetButtonAutoMode();
    }
    /// <summary>
    /// The on and off objects are always set to opposite states, matching battle.IsAutoMode.
    /// </summary>
    public void SetButtonAutoMode()
    {
        buttonAutoModeOnObj.SetActive(battle.IsAutoMode);
        buttonAutoModeOffObj.SetActive(!battle.IsAutoMode);
    }

    /// <summary>
    /// Runs forever at 0.1-second steps. It rebinds battle when it is null and, after each wait,
    /// refreshes rage, each slot's HP bar and change cooldown. The timer label updates even when no
    /// battle exists, because SetTimer checks for null itself.
    /// </summary>
    IEnumerator PanelTimer()
    {
        while (true)
        {
            if (battle == null)
            {
                battle = Global.Manager.Battle.DefenseBattle;
            }
            yield return new WaitForSeconds(0.1f);
            if (battle != null)
            {
                SetRageInfo(battle.RageCount, battle.RageGuage);

                for (int i = 0; i < characterItemList.Count; i++)
                {
                    DefenseBattleCharItem item = characterItemList[i];
                    var battle_unit = battle.GetBattleUnit(item.CharIdx);
                    if (battle_unit != null)
                    {
                        GameUnit unit = battle_unit.unit;
                        float hp_value = 0f;
                        if (unit != null)
                        {
                            // The HP bar gets NowHP divided by MaxHP converted to a float; a slot
                            // whose unit is null shows 0.
                            hp_value = (unit.NowHP / unit.MaxHP).ToFloat();
                        }
                        item.UpdateHpBar(hp_value);
                        item.UpdateChangeCoolTime(battle_unit.changeCoolTime);
                    }
                }

            }
            SetTimer();
        }
    }

    /// <summary>
    /// Indexes below count are full with their icon shown, the slot at count is filled to
    /// RageGuage/100, and later slots are empty. Example: capacity 3, count 1, gauge 40 gives fills
    /// 1, 0.4, 0 with only the first icon shown; when count is at capacity, every slot is full.
    /// </summary>
    private void SetRageInfo(int count, float RageGuage)
    {
        for (int i = 0; i < maxRageValue; i++)
        {
            if (i < count)
            {
                rageBlocks[i].fillAmount = 1f;
                rageIcons[i].gameObject.SetActive(true);
            }
            else
            {
                rageIcons[i].gameObject.SetActive(false);
                rageBlocks[i].fillAmount = 0f;

                if (i == count)
                {
                    rageBlocks[i].fillAmount = RageGuage / 100f;
                }
            }
        }
    }
    private void SetTimer()
    {
        if (battle != null)
        {
            // The cast drops the fractional part of the play time before formatting.
            labelTime.text = Global.Manager.UI.Util.ConvertSecToTimeString((long)battle.WavePlayTime, 2);
        }
    }
    public void PlayStartAnimation()
    {
        startAnimation.PlayAnimation();
    }
    public void StopStartAnimation()
    {
        startAnimation.EndAnimation();
    }
    /// <summary>
    /// Does nothing until the battle has loaded. Otherwise it pauses and opens the pause panel;
    /// both choices unpause, and confirming also ends the battle in the failed state.
    /// </summary>
    public void OpenConfirmQuitBattlePopup()
    {
        if (!battle.IsLoaded)
            return;

        // pause
        battle.PauseBattle(true);
        Action on_cancel = () =>
        {
            battle.PauseBattle(false);
        };
        Action on_confirm = () =>
        {
            battle.PauseBattle(false);
            battle.WaitAndSetStateFail();
        };
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_PAUSE_BATTLE_PANEL, on_cancel, on_confirm);
    }
    /// <summary>
    /// A wave number of 0 or below clears the wave label. A level row whose ByteBuffer is null is
    /// treated as absent and clears the tag.
    /// </summary>
    public void SetWaveInfo(int wave_level, int level_id)
    {
        if (wave_level <= 0)
        {
            labelWave.text = string.Empty;
        }
        else
        {
            labelWave.text = string.Format("WAVE " + wave_level);
        }
        var mine_info = DefenseBattleUtil.GetMineLevelInfo(level_id);
        if (mine_info.ByteBuffer != null)
        {
            labelCurWaveTag.text = mine_info.LevelTag;
        }
        else
        {
            labelCurWaveTag.text = string.Empty;
        }
    }
    /// <summary>
    /// Gold at or below zero shows "0". For each slot, the first unit in the list with the same
    /// charIdx supplies the level used with the current gold to refresh that slot's cost display.
    /// </summary>
    public void SetGoldInfo(BigInteger g, List<App.Game.DefenseBattle.BattleUnit> list)
    {
        if (g <= 0)
        {
            labelGold.text = "0";
        }
        else
        {
            labelGold.text = g.ToDisplay(false);
        }
        if (list != null)
        {
            for (int i = 0; i < characterItemList.Count; i++)
            {
                DefenseBattleCharItem item = characterItemList[i];

                for (int j = 0; j < list.Count; j++)
                {
                    if (item.CharIdx == (list[j]).charIdx)
                    {
                        item.UpdateNeedGolds((list[j]).level, g);
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Only the first slot with a matching index is marked dead.
    /// </summary>
    public void SetDeadPC(int charIdx)
    {
        for (int i = 0; i < characterItemList.Count; i++)
        {
            DefenseBattleCharItem item = characterItemList[i];

            if (item.CharIdx == charIdx)
            {
                item.SetDead();
                break;
            }
        }
    }
    /// <summary>
    /// Only the first slot with a matching index is revived.
    /// </summary>
    public void SetRevivePC(int charIdx)
    {
        for (int i = 0; i < characterItemList.Count; i++)
        {
            DefenseBattleCharItem item = characterItemList[i];

            if (item.CharIdx == charIdx)
            {
                item.SetRevive();
                break;
            }
        }
    }
    /// <summary>
    /// Repeats the HUD side of a front/back swap started by the battle. It does not call
    /// battle.ChangeCharacter, so the swap is not sent back to the battle.
    /// </summary>
    public void ChangeItems(int f_idx, int b_idx)
    {
        SetChangeCharacterEnabledItems(false);
        DefenseBattleCharItem f_item = GetCharItem(f_idx);
        DefenseBattleCharItem b_item = GetCharItem(b_idx);
        if (null != f_item && null != b_item)
        {
            DefenseBattleCharItem.State focused_item_org_state = f_item.CurState;
            int focused_item_org_idx = f_item.CharIdx;
            f_item.ChangeCharacter(b_idx, DefenseBattleCharItem.State.Normal);
            f_item.SetFocus(false);
            b_item.ChangeCharacter(focused_item_org_idx, focused_item_org_state);
        }
    }
    /// <summary>
    /// An index of 0 or below is ignored.
    /// </summary>
    public void PlayLevelUpAnimation(int tar_idx)
    {
        if (tar_idx > 0)
        {
            DefenseBattleCharItem item = GetCharItem(tar_idx);
            item.PlayLevelUpAnimation();
        }
    }
    /// <summary>
    /// Fills the preview rows as a ring that starts at curWaveLevelInfoFlag, using at most one list
    /// entry per row. Each filled row animates with an order equal to its distance from the start
    /// row. Example with 5 rows and the flag at 3: rows 3,4,0,1,2 get orders 0,1,-3,-2,-1, which
    /// PlayAnimation turns into 0..4.
    /// </summary>
    public void ShowWaveInfos(List<App.Game.DefenseBattle.WaveInfo> list, bool is_start = false)
    {
        if (curWaveLevelInfoFlag >= nextWaveInfos.Length)
        {
            curWaveLevelInfoFlag = 0;
        }
        int cur_flag = curWaveLevelInfoFlag;
        for (int i = 0; i < list.Count; i++)
        {
            if (i < nextWaveInfos.Length)
            {
                CMineLevelInfo level_info;
                level_info = new CMineLevelInfo();
                level_info = Singleton<Table.Manager>.Inst.Reader.MineLevelInfo[list[i].levelId];
                // A wave with no level row hides the row and does not advance cur_flag, so the
                // next entry reuses that row.
                nextWaveInfos[cur_flag].SetActive(!(null == level_info.ByteBuffer));

                if (nextWaveInfos[cur_flag].IsActive())
                {
                    nextWaveInfos[cur_flag].SetData(list[i].tableIdx, level_info.LevelTag);
                    if (!is_start)
                    {
                        nextWaveInfos[cur_flag].PlayAnimation(cur_flag - curWaveLevelInfoFlag);
                    }
                    cur_flag++;

                    if (cur_flag >= nextWaveInfos.Length)
                    {
                        cur_flag = 0;
                    }
                }
            }
        }
        // The start call only lays out the rows. Each later call moves the ring's top row forward
        // by one, so every row slides up one step.
        if (!is_start)
        {
            curWaveLevelInfoFlag++;
        }
    }

    public void HideWaveInfos()
    {
        nextWaveInfos.ForEach(i =>
        {
            i.SetActive(false);
        });
    }

    /// <summary>
    /// Shows the first CurUserLifePoints sprites and hides the rest. Example: 2 lives with 3
    /// sprites shows sprites 0 and 1.
    /// </summary>
    public void UpdateLifePoints(bool is_decrease = false)
    {
        int life_points = battle.CurUserLifePoints;
        for (int i = 0; i < lifePoints.Length; i++)
        {
            lifePoints[i].gameObject.SetActive(life_points > i);
        }
    }

    /// <summary>
    /// One preview row; its go object carries the TweenPosition that PlayAnimation drives.
    /// </summary>
    [Serializable]
    public class WaveInfo
    {
        [SerializeField]
        private GameObject go;
        [SerializeField]
        private UILabel labelWave;
        [SerializeField]
        private UILabel labelTag;
        [SerializeField]
        private GameObject fx;

        /// <summary>
        /// Set by SetData and used by the next PlayAnimation to show or hide fx.
        /// </summary>
        private bool isFx;

        public void SetActive(bool b)
        {
            go.SetActive(b);
        }
        public bool IsActive()
        {
            return go.activeSelf;
        }
        /// <summary>
        /// Returns early on an inactive row, so SetActive must come first. The effect flag is
        /// raised only when level equals the user's positive best wave record.
        /// </summary>
        public void SetData(int level, string tag)
        {
            if (!go.activeSelf)
            {
                return;
            }
            labelWave.text = "WAVE " + level;
            labelTag.text = tag;
            isFx = false;

            int best_wave = null == Global.Data.User.Mine ? 0 : Global.Data.User.Mine.bestWaveRecord;
            if (best_wave > 0 && level == best_wave)
            {
                isFx = true;
            }
        }
        /// <summary>
        /// A negative order wraps by adding 5. The row then tweens up 44 units, from order*-44 to
        /// (order-1)*-44. Example: order 2 moves from -88 to -44, and order 0 moves from 0 to 44
        /// and then snaps to -220, which is 5 steps down.
        /// </summary>
        public void PlayAnimation(int order = 0)
        {
            if (order < 0)
            {
                order = 5 + order;
            }
            if (!go.activeSelf)
            {
                return;
            }
            fx.SetActive(isFx);
            TweenPosition tw = go.GetComponent<TweenPosition>();
            tw.enabled = true;
            tw.from = new Vector3(0, order * -44, 0);
            tw.to = new Vector3(0, (order - 1) * -44, 0);
            // Clearing first keeps a snap-back callback added on an earlier top-row run from
            // firing on this run.
            tw.onFinished.Clear();
            if (order == 0)
            {
                // 맨 윗줄 재활용시 원상태로 돌려 놓기
                tw.onFinished.Add(new EventDelegate(delegate () { go.transform.localPosition = new Vector3(0, -220, 0); }));
            }
            // Resetting before PlayForward restarts the tween from its new from value even if it
            // has already played.
            tw.ResetToBeginning();
            tw.PlayForward();
        }
    }

    [Serializable]
    public class AccountIcon
    {
        [SerializeField]
        private UISprite icon;
        [SerializeField]
        private UILabel level;
        public void SetData()
        {
            // Refreshed on each Init, so a changed account icon or party level shows when the
            // panel reopens.
            icon.spriteName = Global.Manager.UI.Data.GetAccountIcon();
            level.text = Global.Data.User.PartyLv.ToString();
        }
    }

    /// <summary>
    /// PlayAnimation shows the container and plays the UI_battle_start state from its start;
    /// EndAnimation only hides the container.
    /// </summary>
    [Serializable]
    public class StartAnimation
    {
        [SerializeField]
        private GameObject container;
        [SerializeField]
        private Animator anim;
        public void PlayAnimation()
        {
            container.SetActive(true);
            anim.Play("UI_battle_start");
        }
        public void EndAnimation()
        {
            container.SetActive(false);
        }
    }

    /// <summary>
    /// Only on devices that Global.IsIPhoneX reports does it move the left anchor by
    /// Global.IPhoneXOffset; on other devices the anchor is left as it is.
    /// </summary>
    void SetScreenResolution()
    {
        if (Global.IsIPhoneX())
        {
            UIWidget target = leftAnchorPivotObject.GetComponent<UIWidget>();
            target.leftAnchor.absolute = (int)Global.IPhoneXOffset;
        }
    }
}
