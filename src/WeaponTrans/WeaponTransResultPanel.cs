/*
 * Shows the outcome and next step of a weapon transcendence: the weapon's title, icon, stat rows
 * with current and next-grade values, effect and level-cap text, a progress gauge and the purchase
 * button. Init takes the weapon index from data[0], builds the child-node lookup once and calls
 * SetInfo, which rebuilds every section from Global.Manager.UI.Data.Weapon.items and the Arms
 * tables. A click on the enabled button sends WeaponTransBuy; on success WeaponTransEnd refreshes
 * the shared weapon data, sets isAfterTrans and calls SetInfo again. That flag switches SetBtn and
 * SetTransInfo from preview to result display. WeaponTransEnd then shows the success bubble and
 * plays the cached particle effects.
 */
using App;
using App.Enum;
using App.Net;
using App.UI;
using static App.UI.Data;
using Core.BigInt;
using Core.Utils;
using static Global;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WeaponTrans;

namespace WeaponTrans
{
    public class WeaponTransResultPanel : TSBasePanel
    {
        /// <summary>
        /// Parent grid for the pooled stat rows. SetDetailInfo calls Reposition on it after all
        /// rows are added.
        /// </summary>
        [SerializeField] UIGrid statsItemGrid;
        /// <summary>
        /// Star icon and label are shown only when ReforgeCount is at least 1.
        /// </summary>
        [SerializeField] UISprite iconStar;
        [SerializeField] UILabel labelStar;
        /// <summary>
        /// Rows spawned from SimplePool for the current view. SetDetailInfo despawns and clears
        /// them on every rebuild, so rows from an earlier SetInfo never pile up in the grid.
        /// </summary>
        List<WeaponUpgradeStatsListItem> weaponStatsListItems = new List<WeaponUpgradeStatsListItem>();

        /// <summary>
        /// Key into both Global.Manager.UI.Data.Weapon.items and the Arms table. It is set on each
        /// Init.
        /// </summary>
        int weaponIdx = 0;
        int charIdx;

        /// <summary>
        /// Child nodes looked up by name. They are built on the first Init only and reused when the
        /// panel is initialised again.
        /// </summary>
        Dictionary<string, App.UI.UnityNode> nodes;
        /// <summary>
        /// Particle systems of the cloned transcendence effect. The list stays null until the first
        /// SetParticle, whose null check keeps the effect from being cloned twice.
        /// </summary>
        List<ParticleSystem> effects;
        /// <summary>
        /// Cleared on every Init and set only after a successful purchase. While it is true, SetBtn
        /// hides the button and SetTransInfo describes the reached grade instead of the next one.
        /// </summary>
        bool isAfterTrans = false;
        /// <summary>
        /// Guards against sending a second purchase while one is in flight. The callback clears it
        /// on both the error path and the success path.
        /// </summary>
        bool isClick = false;

        /// <summary>
        /// data[0] must be a List&lt;int&gt;; only its first element, the weapon index, is read,
        /// and a different type makes the cast throw.
        /// </summary>
        public override void Init(UI_PANEL panel, params object[] data)
        {
            base.Init(panel, data);

            if (null == nodes)
                nodes = Global.Manager.UI.Util.GetAllChild(transform);

            this.isAfterTrans = false;

            List<int> intList = ((List<int>)data[0]);

            this.weaponIdx = intList[0];

            SetInfo();
        }


        void SetInfo()
        {
            //해당 무기
            App.Net.WeaponItem weapon = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base;

            // The section order within SetInfo has no dependencies, except that the success group
            // is hidden last.
            SetTitel();
            SetDetailInfo(this.weaponIdx);
            SetWeaponIcon();
            // SetBtn reads isAfterTrans, so WeaponTransEnd must set the flag before it calls
            // SetInfo, or the button would stay visible after the purchase.
            SetBtn(weapon.Grade, weapon.ReforgeCount);
            SetTransInfo();
            SetProcess();
            SetParticle();
            SetWeaponTransIcon(weapon.Grade);

            // The success group is hidden on every rebuild. This is why SetTransBubble runs after
            // SetInfo in WeaponTransEnd.
            nodes["GOTransSuccessGrp"].GameObject.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the stat rows as category headers followed by stat rows. Rows appear in the
        /// order they are created, because each new row is made the grid's last sibling.
        /// </summary>
        void SetDetailInfo(int weaponIdx)
        {
            weaponStatsListItems.ForEach((statsItem) => SimplePool.Despawn(statsItem.gameObject));
            weaponStatsListItems.Clear();
            
            int level = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Level;
            int grade = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;
            int reforgeCount = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.ReforgeCount;
            // Weapons whose Desc.Grade is 6 get their stats split by SeparateHolyStat. Only the
            // unlocked part passes isLevelFx, so only those rows can show a lock. Every other
            // weapon lists its EQUIP stats, then its HAVE stats.
            bool is100PercentStars = Global.Manager.UI.Data.Weapon.items[weaponIdx].Desc.Grade == 6;
            if (is100PercentStars)
            {
                SetCategoryTitle("UI_Arm_04");
                StatsList limitedStats = new StatsList();
                StatsList unlockedStats = new StatsList();
                Global.Manager.UI.Util.SeparateHolyStat(weaponIdx, ref limitedStats, ref unlockedStats);

                SetStatList(limitedStats, level, grade, reforgeCount, isLevelFx: false);
                SetCategoryTitle("UI_Arm_12");
                SetStatList(unlockedStats, level, grade, reforgeCount, isLevelFx: true);
            }
            else
            {
                SetCategoryTitle("UI_Arm_03");
                StatsList equipStatList = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.GetStatList(WEAPON_APPLY.EQUIP);
                SetStatList(equipStatList, level, grade, reforgeCount);
                SetCategoryTitle("UI_Arm_04");
                StatsList ownStatList = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.GetStatList(WEAPON_APPLY.HAVE);
                SetStatList(ownStatList, level, grade, reforgeCount);
            }
            // Repositioning once after all rows are in lays out the whole list in a single pass.
            statsItemGrid.Reposition();
        }
        
        /// <summary>
        /// Fills the weapon info block: the icon and its atlas, the grade colours, the level or max
        /// label, and the reforge stars.
        /// </summary>
        void SetWeaponIcon()
        {
            Transform weaponBgAndLabelTransform = mainPanel.transform.Find("InfoGrp").Find("WeaponInfo");
            UISprite icon = weaponBgAndLabelTransform.Find("Icon").GetComponent<UISprite>();
            UISprite outerItem = weaponBgAndLabelTransform.Find("EffectGrp").Find("Front").GetComponent<UISprite>();
            UISprite innerItem = weaponBgAndLabelTransform.Find("EffectGrp").Find("Back").GetComponent<UISprite>();
            UILabel statsLabel = weaponBgAndLabelTransform.Find("LevelLabelGrp").Find("Label").GetComponent<UILabel>();
            GameObject maxText = weaponBgAndLabelTransform.Find("LBMax").gameObject;

            TBL.Data.CArms arms = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];

            TBL.Data.CArms armsData = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];

            icon.spriteName = armsData.ArmIcon;
            // The atlas is swapped and the icon rescaled to UpgradeIconSize only when the current
            // atlas name differs. When the atlas already matches, the earlier scale is kept.
            if (icon.atlas.name != armsData.AtlasName)
            {
                UIAtlas atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + armsData.AtlasName);

                icon.transform.localScale = new Vector3(arms.UpgradeIconSize, arms.UpgradeIconSize, 0);
                icon.atlas = atlas;
            }

            outerItem.color = Global.Manager.UI.Data.GradeInfo[armsData.Grade].inCir;
            innerItem.color = Global.Manager.UI.Data.GradeInfo[armsData.Grade].outCir;

            // At max level the level label group is hidden and LBMax is shown in its place.
            if (Global.Manager.UI.Data.Weapon.items[weaponIdx].IsMaxLv())
            {
                weaponBgAndLabelTransform.Find("LevelLabelGrp").gameObject.SetActive(false);
                maxText.SetActive(true);
            }
            else
            {
                weaponBgAndLabelTransform.Find("LevelLabelGrp").gameObject.SetActive(true);
                maxText.SetActive(false);
                statsLabel.text = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Level.ToString();
            }
            App.UI.WeaponItem weaponItem = Global.Manager.UI.Data.Weapon.items[weaponIdx];
            int reforgeCount = weaponItem.Base.ReforgeCount;

            iconStar.gameObject.SetActive(reforgeCount >= 1);
            labelStar.gameObject.SetActive(reforgeCount >= 1);
            // The star sprite name takes the count as two digits, so a ReforgeCount of 3 gives
            // "icon_star_state_03".
            if (reforgeCount >= 1)
            {
                iconStar.spriteName = "icon_star_state_" + reforgeCount.ToString("00");
                labelStar.text = string.Format(Global.Manager.UI.Util.UIText("UI_REFORGE_003"), reforgeCount);
            }
        }

        /// <summary>
        /// Title sprites, name and grade text all come from the Arms table grade, not from the
        /// weapon's Base.Grade.
        /// </summary>
        void SetTitel()
        {
            int grade = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Grade;
            Transform titleTransform = mainPanel.transform.Find("Title");

            UISprite gradeIcon = titleTransform.Find("Icon").GetComponent<UISprite>();
            UISprite titleBg = titleTransform.Find("Bg").GetComponent<UISprite>();
            UILabel nameLabel = titleTransform.Find("NameLabelGrp").Find("Label").GetComponent<UILabel>();
            UILabel gradeLabel = titleTransform.Find("GradeLabelGrp").Find("Label").GetComponent<UILabel>();

            gradeIcon.spriteName = WeaponUtil.GetGradeIconName(grade);
            titleBg.spriteName = WeaponUtil.GetGradeBackground(grade);
            nameLabel.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Name;
            string gradeTextKey = Global.Manager.UI.Data.GradeInfo[grade].text;
            gradeLabel.text = Global.Manager.UI.Util.UIText(gradeTextKey);
        }

        /// <summary>
        /// Adds a header row to the same list as the stats, so headers and stats keep the order in
        /// which they are called.
        /// </summary>
        void SetCategoryTitle(string s)
        {
            WeaponUpgradeStatsListItem item = CreateWeaponStatsListItem();
            item.SetTitle(s);

            weaponStatsListItems.Add(item);
        }

        /// <summary>
        /// Pads every section to at least four rows. For example, 2 stats give 2 filled rows plus 2
        /// empty rows, while 6 stats give 6 rows with no padding.
        /// </summary>
        void SetStatList(StatsList statsList, int level, int grade, int reforgeCount = 0, bool isLevelFx = false)
        {
            int maxLength = Mathf.Max(4, statsList.Count);

            for (int i = 0; i < maxLength; i++)
            {
                WeaponUpgradeStatsListItem item = CreateWeaponStatsListItem();
                if (i < statsList.Count)
                {
                    App.Stats stats = statsList[i];

                    string name = Global.Manager.UI.Data.StatsName[stats.Target][stats.Type];
                    string info = "-";
                    // The current value uses the weapon's own grade; the preview column computes
                    // grade + 1 unless IsMaxTransGrade, in which case it stays "-".
                    float curValue = stats.GetValue(weaponIdx, level, grade, reforgeCount);
                    // BUSTER_SEC is formatted as a float. Other stat types are truncated to
                    // BigInteger before formatting, so their fractions are dropped.
                    if (stats.Type == STATS.BUSTER_SEC)
                        info = Global.Manager.UI.Data.GetStatsStringFloat(stats.Target, stats.Type, STATS_UNIT_TYPE.WEAPON, curValue, false);
                    else
                        info = Global.Manager.UI.Data.GetStatsString(stats.Target, stats.Type, STATS_UNIT_TYPE.WEAPON, (BigInteger)curValue, false);
                    string upgrade = "-";
                    if (!Global.Manager.UI.Data.Weapon.items[weaponIdx].IsMaxTransGrade())
                    {
                        float nextValue = stats.GetValue(weaponIdx, level, grade + 1, reforgeCount);
                        if (stats.Type == STATS.BUSTER_SEC)
                            upgrade = Global.Manager.UI.Data.GetStatsStringFloat(stats.Target, stats.Type, STATS_UNIT_TYPE.WEAPON, nextValue, false);
                        else
                            upgrade = Global.Manager.UI.Data.GetStatsString(stats.Target, stats.Type, STATS_UNIT_TYPE.WEAPON, (BigInteger)nextValue, false);
                    }

                    // In holy unlocked rows, the lock flag is set when OpenLevel is above the
                    // current level, with UI_ETC_231 formatted with that level. Other rows are
                    // never locked.
                    if (isLevelFx)
                        item.SetStats(name, info, upgrade, stats.ReforgeSlotCount, stats.OpenLevel > level, string.Format(Global.Manager.UI.Util.UIText("UI_ETC_231"), stats.OpenLevel));
                    else
                        item.SetStats(name, info, upgrade, stats.ReforgeSlotCount, false, string.Empty);
                }
                else
                {
                    item.SetEmptyStats();
                }

                weaponStatsListItems.Add(item);
            }
        }

        /// <summary>
        /// Loads the prefab with Resources.Load on each call and spawns a row from SimplePool.
        /// Passing false to SetParent keeps the row's local layout under the grid, and
        /// SetAsLastSibling puts it after the rows already added.
        /// </summary>
        private WeaponUpgradeStatsListItem CreateWeaponStatsListItem()
        {
            GameObject weaponStatsListItemPrefab = Resources.Load("UI/Weapon/WeaponUpgradeStatsListItem") as GameObject;
            WeaponUpgradeStatsListItem item = SimplePool.Spawn(weaponStatsListItemPrefab, Vector3.zero, Quaternion.identity).GetComponent<WeaponUpgradeStatsListItem>();
            item.transform.SetParent(this.statsItemGrid.transform, false);
            item.transform.SetAsLastSibling();
            item.gameObject.SetActive(true);

            return item;
        }

        /// <summary>
        /// After a transcendence it only hides the button and returns, so the close handler from
        /// the earlier call stays in place.
        /// </summary>
        void SetBtn(int currentWeaponGrade = 0, int reforgeCount = 0)
        {
            Transform bottomGrp = mainPanel.transform.Find("BottomGrp");
            Transform btnGrp = mainPanel.transform.Find("BtnGrp");
            Transform transBtn = bottomGrp.Find("TransBtn");
            if (this.isAfterTrans)
            {
                transBtn.gameObject.SetActive(false);
                return;
            }

            Transform closeBtn = btnGrp.Find("CloseBtn");
            UIEventListener.Get(closeBtn.gameObject).onClick = ClosePanel;

            UILabel txtBtn = transBtn.Find("Title").GetComponent<UILabel>();
            if (txtBtn)
            {
                txtBtn.text = Global.Manager.UI.Util.UIText("UI_TRANS_13");
            }

            UILabel needStoneText = transBtn.Find("BtnGrp/LabelGrp/Label").GetComponent<UILabel>();
            TBL.Data.CArms armsData = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];
            // The price depends on the table grade, the current Base.Grade and the reforge count.
            int transendenceprice = WeaponUtil.GetTransendencePrice(armsData.Grade, currentWeaponGrade, reforgeCount);
            if (needStoneText)
            {
                needStoneText.text = transendenceprice.ToString();
            }

            UISprite transBtnSPDisableBg = transBtn.Find("SPDisableBg").GetComponent<UISprite>();
            // Table grade 6 pays in HOLY_STONE; every other grade pays in DIAMOND. When the
            // balance is below the price, the disabled background is shown and onClick is cleared,
            // so the button stays visible but does nothing.
            if (armsData.Grade == 6)
            {
                transBtn.Find("BtnGrp/BgGrp/Icon").GetComponent<UISprite>().spriteName = "icon_holy_stone_01";
                if (Global.Data.User.Assets[ASSET.HOLY_STONE].Value < transendenceprice)
                {
                    transBtn.gameObject.SetActive(true);
                    transBtnSPDisableBg.gameObject.SetActive(true);
                    UIEventListener.Get(transBtn.gameObject).onClick = null;
                }
                else
                {
                    UIEventListener.Get(transBtn.gameObject).onClick = this.onClickTransBtn;
                    transBtn.gameObject.SetActive(true);
                    transBtnSPDisableBg.gameObject.SetActive(false);
                }
            }
            else
            {
                transBtn.Find("BtnGrp/BgGrp/Icon").GetComponent<UISprite>().spriteName = "icon_dia_01";
                if (Global.Data.User.Assets[ASSET.DIAMOND].Value < transendenceprice)
                {
                    transBtn.gameObject.SetActive(true);
                    transBtnSPDisableBg.gameObject.SetActive(true);
                    UIEventListener.Get(transBtn.gameObject).onClick = null;
                }
                else
                {
                    UIEventListener.Get(transBtn.gameObject).onClick = this.onClickTransBtn;
                    transBtn.gameObject.SetActive(true);
                    transBtnSPDisableBg.gameObject.SetActive(false);
                }
            }
        }

        void ClosePanel(GameObject go)
        {
            EndPanel();
        }

        /// <summary>
        /// Before a purchase the text previews the next step: with Base.Grade 1, transIdx is 2 and
        /// the table row is index 1. After a purchase that leaves Base.Grade at 2, transIdx is 2
        /// and index is 1, so the result describes the same row.
        /// </summary>
        void SetTransInfo()
        {
            Transform bottomCtrl = mainPanel.transform.Find("BottomGrp");
            UILabel LbTransEffDesc = bottomCtrl.Find("LbTransEffDesc").GetComponent<UILabel>();
            UILabel LbTransLvEffDesc = bottomCtrl.Find("LbTransLvEffDesc").GetComponent<UILabel>();

            TBL.Data.CArms armsData = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];
            TBL.Data.CArmsTranscendence armsTransData = Singleton<Table.Manager>.Inst.Reader.ArmsTranscendence[armsData.Grade];

            string tip = Global.Manager.UI.Util.UIText("UI_TRANS_19");
            int transIdx = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;
            int index = transIdx - 1;
            if (!this.isAfterTrans)
            {
                transIdx += 1;
                index += 1;
            }

            STAT_TARGET target = (STAT_TARGET)armsTransData.Target(index);
            STATS type = (STATS)armsTransData.Type(index);
            string statName = Global.Manager.UI.Data.StatsName[target][type];
            statName = Global.Manager.UI.Util.UIText(statName);
            float value = armsTransData.Parameter(index);
            // Before a purchase, the count recorded for the next grade plus one is used;
            // afterwards, the count for the current grade. The row's Parameter is multiplied by
            // this count, so a Parameter of 5 with a count of 2 shows 10.
            float transCount;
            if (!this.isAfterTrans)
                transCount = Global.Manager.UI.Data.Weapon.transCount.GetCount(armsData.Grade, Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade + 1) + 1;
            else
                transCount = Global.Manager.UI.Data.Weapon.transCount.GetCount(armsData.Grade, Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade);
            value = value * transCount;

            string gradeText = Global.Manager.UI.Data.GradeInfo[armsData.Grade].text;
            gradeText = Global.Manager.UI.Util.UIText(gradeText);
            tip = string.Format(tip, gradeText, transCount, transIdx);
            string resulValue = Global.Manager.UI.Data.GetStatsString(target, type, STATS_UNIT_TYPE.WEAPON, (BigInteger)value, false);
            tip = tip + " : " + statName + "  " + resulValue;
            LbTransEffDesc.text = tip;

            // Cap rows are picked by table grade and reforge count. The preview shows LvCap(index)
            // > LvCap(index + 1); after the purchase, only LvCap(transIdx) is shown.
            TBL.Data.CArmsLvUp armsLvUpData = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsLvUp[armsData.Grade][Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.ReforgeCount];
            string levelTip = Global.Manager.UI.Util.UIText("UI_TRANS_20");
            if (!this.isAfterTrans)
                levelTip = levelTip + " : " + armsLvUpData.LvCap(index).ToString() + " > " + armsLvUpData.LvCap(index + 1);
            else
                levelTip = levelTip + " : " + armsLvUpData.LvCap(transIdx).ToString();

            LbTransLvEffDesc.text = levelTip;
        }

        /// <summary>
        /// Grade 0 hides the group. Otherwise SPTrans1 to SPTrans3 light up for each i below the
        /// grade: grade 2 lights the first two, and any grade above 3 lights all three. The
        /// UI_TRANS_16 label appears only at grade 1.
        /// </summary>
        void SetWeaponTransIcon(int TransGrade)
        {
            Transform transMentParent = mainPanel.transform.Find("GOTransGradeGrp");
            if (TransGrade == 0)
            {
                transMentParent.gameObject.SetActive(false);
                return;
            }
            
            transMentParent.gameObject.SetActive(true);

            UILabel LBTransGrade = transMentParent.Find("LBTransGrade").GetComponent<UILabel>();
            if (TransGrade > 1)
            {
                LBTransGrade.gameObject.SetActive(false);
            }
            else
            {
                LBTransGrade.gameObject.SetActive(true);
                LBTransGrade.text = Global.Manager.UI.Util.UIText("UI_TRANS_16");
            }

            List<GameObject> onList = new List<GameObject>();
            onList.Add(transMentParent.Find("SPTrans1").gameObject);
            onList.Add(transMentParent.Find("SPTrans2").gameObject);
            onList.Add(transMentParent.Find("SPTrans3").gameObject);
            for (int i = 0; i < onList.Count; ++i)
            {
                if (i < TransGrade)
                {
                    onList[i].SetActive(true);
                }
                else
                {
                    onList[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// On an error, ex.Message is used as a UIText key for the popup body, and the button can
        /// be pressed again.
        /// </summary>
        public void onClickTransBtn(GameObject go)
        {
            if (isClick) return;
            isClick = true;
            Global.Data.User.WeaponTransBuy(this.weaponIdx, delegate(Exception ex, AckBase pAck)
            {
                if (null != ex)
                {
                    isClick = false;
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message));
                    return;
                }
                isClick = false;
                WeaponTransEnd();
            });
        }

        /// <summary>
        /// The order matters. The shared weapon data and the trans count are updated before SetInfo
        /// reads them, and isAfterTrans is set first so the rebuild shows the result. The bubble
        /// comes after SetInfo, which hides it.
        /// </summary>
        void WeaponTransEnd()
        {
            Global.Manager.UI.Panel.RefrashWeapon(weaponIdx);
            Global.Manager.UI.Data.Weapon.transCount.PlusTransCount(weaponIdx, 1);
            this.isAfterTrans = true;
            
            RefreshWeaponTransPanel();
            SetInfo();
            SetTransBubble();

            // The share panel opens only when CheckFacebook accepts the weapon's Desc.Grade.
            int transIdx = Global.Manager.UI.Data.Weapon.items[weaponIdx].Desc.Grade;
            if (Global.Manager.UI.Panel.CheckFacebook(1, transIdx, 0))
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.FACEBOOK_SHARE_PANEL, FackbookSharePanel.TYPE.WEAPON, this.weaponIdx);
            }

            // effects is filled by SetParticle during SetInfo, so it is set by the time this runs.
            for (int i = 0; i < this.effects.Count; i++)
            {
                effects[i].Play();
            }
        }

        /// <summary>
        /// Asks the underlying transcendence panel to relayout its list. This is skipped when
        /// LoadPanel returns nothing.
        /// </summary>
        void RefreshWeaponTransPanel()
        {
            GameObject go = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.WEAPONTRANS_PANEL);
            if (go)
            {
                WeaponTransPanel script = go.GetComponent<WeaponTransPanel>();
                script.RepositWeaponTrans();
            }
        }

        /// <summary>
        /// Clones eff_UI_trans under WeaponInfo/TransEff once for each panel instance and collects
        /// the ParticleSystem of each direct child, in child order.
        /// </summary>
        void SetParticle()
        {
            if (null != effects)
                return;

            effects = new List<ParticleSystem>();

            GameObject goIcon = mainPanel.transform.Find("InfoGrp").Find("WeaponInfo/TransEff").gameObject;
            GameObject goOrigin = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_UI_trans", true);
            GameObject cloneObj = NGUITools.AddChild(goIcon, goOrigin);
            Transform goAniTransform = cloneObj.transform;
            goAniTransform.name = "WeaponUpEffect";
            int child = goAniTransform.childCount;
            for (int i = 0; i < child; i++)
            {
                effects.Add(goAniTransform.GetChild(i).GetComponent<ParticleSystem>());
            }
        }

        /// <summary>
        /// Fills the gauge with owned count over the level-up count. For example, 3 owned of 5
        /// gives 0.6 and "3/5". UpIcon shows only when the count is strictly higher, so 5/5 leaves
        /// it off.
        /// </summary>
        void SetProcess()
        {
            Transform processTransform = mainPanel.transform.Find("ProcessGrp");
            UILabel process = processTransform.Find("Label").GetComponent<UILabel>();
            UISprite gage = processTransform.Find("BgGrp").Find("Front").GetComponent<UISprite>();
            GameObject opened = processTransform.Find("UpIcon").gameObject;

            int original = 0;
            int click = 0;
            float percent;

            if (!Global.Manager.UI.Data.Weapon.ContainsKey(this.weaponIdx))
            {
                percent = 0;
                process.text = 0 + "/" + 1;
                opened.SetActive(false);
            }
            else if (Global.Manager.UI.Data.Weapon.items[this.weaponIdx].IsMaxLv())
            {
                click = Global.Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Count;

                percent = 1;
                process.text = click + "/ -";
                opened.SetActive(false);
            }
            else
            {
                click = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Count;
                original = Global.Manager.UI.Data.Weapon.items[weaponIdx].GetLevelUpItemCount();

                percent = (float)click / (float)original;
                process.text = click + "/" + original;

                if (click > original)
                {
                    opened.SetActive(true);
                }
                else
                {
                    opened.SetActive(false);
                }
            }
            // Over-full ratios are capped at 1, and 0/0 gives NaN, which is also set to 1. A
            // weapon that is not in the data shows "0/1" with an empty gauge.
            percent = percent > 1 ? 1 : percent;
            if (float.IsNaN(percent))
                percent = 1;
            gage.transform.localScale = new Vector3(percent, 1, 0);
        }

        /// <summary>
        /// 초월 말풍선 출력
        /// </summary>
        void SetTransBubble()
        {
            // ResetToBeginning right after PlayForward restarts the tween from its start. On
            // finish, onFinishTransSuccessTween hides the group again and disables the tween.
            nodes["LBTransSuccess"].Label.text = Global.Manager.UI.Util.UIText("UI_TRANS_18");

            nodes["GOTransSuccessGrp"].GameObject.SetActive(true);

            UITweener tween = nodes["SPriteSuccessBubble"].GameObject.GetComponent<UITweener>();
            tween.enabled = true;
            tween.PlayForward();
            tween.ResetToBeginning();
            tween.AddOnFinished(onFinishTransSuccessTween);
        }

        void onFinishTransSuccessTween()
        {
            nodes["GOTransSuccessGrp"].GameObject.SetActive(false);

            UITweener tween = nodes["SPriteSuccessBubble"].GameObject.GetComponent<UITweener>();
            tween.enabled = false;
        }
    }
}
