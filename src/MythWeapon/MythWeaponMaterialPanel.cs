/*
 * Runs the panel where owned weapons are fed into a myth weapon's experience before the weapon is
 * obtained. Init unpacks the data array, and SetUis builds eight material slots, resets the shared
 * MythWeaponPoint state, and draws the title, buttons and experience bar. Slot clicks either clear
 * a slot or open a selection panel, after which the bar and buttons are recomputed from
 * MythWeaponPoint. The exchange button sends the queued materials to the server and the obtain
 * button spends magic stones. Each server reply rebuilds the slots, which also empties the queued
 * materials.
 */
using App.Enum;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace MythWeapon
{
    public class MythWeaponMaterialPanel : TSBasePanel
    {
        /// <summary>
        /// Panel Objs
        /// </summary>
        [SerializeField]
        UIGrid itemGrid;
        private UIAtlas weaponIconAtlas;

        private int mythWeaponIndex;
        private bool isHelper;
        private int characterIndex;

        private List<MythWeaponMaterialItem> mythWeaponMaterialItems = new List<MythWeaponMaterialItem>();

        private System.Action<bool> obtainMythWeaponCallbak;


        /// <summary>
        /// The data layout is: [0] bool isHelper, [1] int characterIndex, [2] int myth weapon
        /// index, and an optional [3] Action&lt;bool&gt; told whether obtaining succeeded. The
        /// unboxing casts throw if an entry has another type.
        /// </summary>
        public override void Init(UI_PANEL panel, params object[] data)
        {
            base.Init(panel, data);

            isHelper = (bool)data[0];
            characterIndex = (int)data[1];
            mythWeaponIndex = (int)data[2];

            if (data.Length > 3)
            {
                obtainMythWeaponCallbak = (System.Action<bool>)data[3];
            }
            else
            {
                // Without this reset, a panel instance opened again with no fourth entry would
                // still call the earlier callback.
                obtainMythWeaponCallbak = null;
            }

            SetUis();
        }
        private void SetUis()
        {
            // The donation effect starts hidden; ProcessEffect shows it briefly after each
            // exchange.
            var el = mainPanel.transform.Find("InfoGrp/EffectGrp/eff_Donation_gold");
            el.gameObject.SetActive(false);

            // InitMaterials must run first: it calls MythWeaponPoint.Init, which sets the weapon
            // whose stored point CurrentExp reads and empties Materials. SetButtons and
            // SetMythWeaponExpUi both depend on that state.
            InitMaterials(isHelper, characterIndex);
            SetWeapon(mythWeaponIndex);
            SetButtons(mythWeaponIndex);
            SetMythWeaponExpUi();
        }
        public void InitMaterials(bool isHelper, int characterIndex)
        {
            // The eight slots, named "1" to "8" and wired to OnClickItem, are created once per
            // panel instance; later calls only reset them.
            if (mythWeaponMaterialItems.Count == 0)
            {

                for (int i = 0; i < 8; i++)
                {
                    var item = Global.Manager.Resource.LoadUiResource("UI/Weapon/MythWeaponMaterialItem", true);
                    item.name = (i + 1).ToString();
                    var m = item.GetComponent<MythWeaponMaterialItem>();

                    m.InitCurrentItem(MythWeaponMaterialItem.ItemType.MaterialPanel, OnClickItem);

                    mythWeaponMaterialItems.Add(m);
                    Global.Manager.UI.Util.SetChild(itemGrid.gameObject, item, -1);
                }
                itemGrid.Reposition();
            }

            // Uses the field rather than a parameter, so the reset always targets this panel's
            // myth weapon and discards any queued materials.
            MythWeaponPoint.Init(mythWeaponIndex);

            foreach (var info in mythWeaponMaterialItems)
            {
                // Each slot's WeaponIndex becomes the myth weapon index, but
                // MaterialPanelItem.Refresh() draws the slot empty regardless.
                info.Init(isHelper, characterIndex, this.mythWeaponIndex);
            }
        }
        private void SetWeapon(int weaponIndex)
        {
            var titleGrp = mainPanel.transform.Find("TitleGrp");
            var infoGrp = mainPanel.transform.Find("InfoGrp");

            var nameLabel = titleGrp.Find("NameLabel").GetComponent<UILabel>();
            var gradeLabel = titleGrp.Find("GradeLabel").GetComponent<UILabel>();
            var titleBgSprite = titleGrp.Find("Icon").GetComponent<UISprite>();
            var weaponIcon = infoGrp.Find("WeaponIcon").GetComponent<UISprite>();

            var weaponTbl = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];

            // Same atlas caching as the slots: the pool is hit only when the weapon's AtlasName
            // differs from the cached atlas.
            if (weaponIconAtlas == null || (weaponIconAtlas != null && weaponIconAtlas.name != weaponTbl.AtlasName))
            {
                weaponIconAtlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + weaponTbl.AtlasName);
            }

            weaponIcon.atlas = weaponIconAtlas;
            weaponIcon.spriteName = weaponTbl.ArmIcon;

            nameLabel.text = weaponTbl.Name;
            // The grade is padded to three digits for the text key and two for the sprite, e.g.
            // grade 5 gives UI_ArmGradeName_005 and weapon_grade_05.
            string key = $"UI_ArmGradeName_{weaponTbl.Grade:000}";
            gradeLabel.text = Global.Manager.UI.Util.UIText(key);
            titleBgSprite.spriteName = $"weapon_grade_{weaponTbl.Grade:00}";
        }
        private void SetMythWeaponExpUi()
        {
            var labelMagicStone = mainPanel.transform.Find("DiaGrp/LabelGrp/LBAssetCost").GetComponent<UILabel>();
            var infoGrp = mainPanel.transform.Find("InfoGrp");
            var progressGrp = infoGrp.Find("ProcessGrp");
            var progressPoint = progressGrp.Find("ProgressBar").GetComponent<UIProgressBar>();
            var label = progressGrp.Find("Label").GetComponent<UILabel>();

            labelMagicStone.text = Global.Data.User.Assets[ASSET.MAGIC_STONE].Value.ToString();

            // The bar counts queued material exp on top of the stored point: with 300 stored, 200
            // queued and 1000 needed, the value is 0.5 and the label reads (500 / 1000) +200.
            int maxPoint = WeaponUtil.MythWeapon.GetNeedExp(mythWeaponIndex);
            int point = MythWeaponPoint.TotalExp;

            progressPoint.value = (float)point / (float)maxPoint;
            label.text = $"({point} / {maxPoint}) +{MythWeaponPoint.GainExp()}";
        }
        private void SetButtons(int weaponIndex)
        {
            var btnGrp = mainPanel.transform.Find("BtnGrp");
            UIEventListener.Get(btnGrp.Find("CloseBtn").gameObject).onClick = this.ClickCloseBtn;
            UIEventListener.Get(btnGrp.Find("HelpBtn").gameObject).onClick = this.OnClickHelpBtn;
            UIEventListener.Get(mainPanel.transform.Find("InfoGrp/InfoBtn").gameObject).onClick = OnClickInfo;

            var lackStoneBtn = btnGrp.Find("LackStoneBtn").gameObject;
            var obtainBtn = btnGrp.Find("ObtainBtn").gameObject;
            var exchangePointBtn = btnGrp.Find("ExchangePointBtn").gameObject;

            var maxPoint = WeaponUtil.MythWeapon.GetNeedExp(weaponIndex);
            var point = MythWeaponPoint.CurrentExp;

            // Obtain mode needs an empty material queue and a stored point, queued exp not
            // counted, at or above the requirement, e.g. 1000 stored of 1000 needed. Any other
            // state shows the exchange button.
            if (MythWeaponPoint.Materials.Count < 1 && maxPoint <= point)
            {
                exchangePointBtn.SetActive(false);
                obtainBtn.SetActive(true);
                obtainBtn.transform.Find("CostGrp").GetComponentInChildren<UILabel>().text = WeaponUtil.MythWeapon.GetNeedMagicStone(mythWeaponIndex).ToString();
                string key;
                // If the stone cost exceeds the user's MAGIC_STONE asset, the button stays visible
                // but gets no handler and shows BlindBg.
                if (WeaponUtil.MythWeapon.GetNeedMagicStone(weaponIndex) > Global.Data.User.Assets[ASSET.MAGIC_STONE].Value)
                {
                    key = "UI_ArmsMyth_5";
                    UIEventListener.Get(obtainBtn).onClick = null;
                    obtainBtn.transform.Find("BlindBg").gameObject.SetActive(true);
                }
                else
                {
                    key = "UI_ArmsMyth_2";
                    UIEventListener.Get(obtainBtn).onClick = OnClickObtainMythWeaponBtn;
                    obtainBtn.transform.Find("BlindBg").gameObject.SetActive(false);
                }
                obtainBtn.transform.Find("Label").GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(key);
            }
            else
            {
                obtainBtn.SetActive(false);
                exchangePointBtn.SetActive(true);
                exchangePointBtn.transform.Find("Label").GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText("UI_ArmsMyth_3");
                UIEventListener.Get(exchangePointBtn).onClick = OnClickObtainMythWeaponPointBtn;
            }
        }

        private void OnClickObtainMythWeaponBtn(GameObject go)
        {
            // A null or empty result counts as success. The panel is rebuilt either way, the
            // caller's callback receives the success flag, and only success opens the completion
            // panel.
            Global.Data.User.ObtainMythWeapon(mythWeaponIndex, result =>
            {
                InitMaterials(isHelper, characterIndex);
                SetButtons(mythWeaponIndex);
                SetMythWeaponExpUi();
                
                if(obtainMythWeaponCallbak != null)
                {
                    obtainMythWeaponCallbak(string.IsNullOrEmpty(result));
                }

                if (string.IsNullOrEmpty(result))
                {
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MYTHWEAPON_COMPLETE_PANEL, mythWeaponIndex);
                }

            });
        }
        public void ObtainMythWeapon(System.Action callback)
        {
            // Same server call and redraw as the obtain button but without the completion panel;
            // callback runs after every reply, whether it succeeded or not.
            Global.Data.User.ObtainMythWeapon(mythWeaponIndex, result =>
            {
                InitMaterials(isHelper, characterIndex);
                SetButtons(mythWeaponIndex);
                SetMythWeaponExpUi();
                if (obtainMythWeaponCallbak != null)
                {
                    obtainMythWeaponCallbak(string.IsNullOrEmpty(result));
                }

                if(callback != null)
                {
                    callback();
                }
            });
        }
        private void OnClickObtainMythWeaponPointBtn(GameObject go)
        {
            int point = MythWeaponPoint.GainExp();
            // Nothing is sent when the queued materials add no exp.
            if (point <= 0)
            {
                return;
            }

            System.Action confirmCallback = () =>
            {
                // The conversion runs when the user confirms, so the request lists whatever is
                // queued at that moment, one entry per material with its weapon index and count.
                Global.Data.User.ObtainMythPoint(mythWeaponIndex,
                    MythWeaponPoint.Materials.ConvertAll(input =>
                    {
                        return new App.Net.ObtainMythPoint.MaterialWeapon()
                        {
                            mat_idx = input.WeaponIndex,
                            mat_count = input.Count
                        };
                    }),
                    (result) =>
                    {
                        // Rebuilding the slots empties Materials, so afterwards the bar shows only
                        // the stored point while the gold effect plays.
                        InitMaterials(isHelper, characterIndex);
                        SetButtons(mythWeaponIndex);
                        SetMythWeaponExpUi();
                        StartCoroutine(ProcessEffect());
                    });
            };

            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONFRIM_PANEL,
                "UI_ETC_140",
                "UI_ArmsMyth_21",
                confirmCallback,
                null,
                true);
        }
        private void OnClickHelpBtn(GameObject go)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MYTHWEAPON_HELP_PANEL);
        }
        public void OnClickItem(MythWeaponMaterialItem item, bool isCancel)
        {
            if (isCancel)
            {
                // Removes every queued entry with this slot's weapon index, not just one, before
                // redrawing the bar and emptying the slot.
                MythWeaponPoint.Materials.RemoveAll(material =>
                {
                    return material.WeaponIndex == item.WeaponIndex;
                });
                SetMythWeaponExpUi();

                item.Init();
                return;
            }
            // The selection panel gets the slot and the myth weapon index and reports back whether
            // to apply, the chosen weapon index and its count.
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MYTHWEAPON_SELECT_ITEM_PANEL, item, mythWeaponIndex, new System.Action<bool, int, int>(
                (isApply, index, count) =>
                {
                    if (isApply)
                    {
                        SetMythWeaponExpUi();
                        SetButtons(mythWeaponIndex);
                        // 같은 번호의 무기를 넣으면 나머지 무기 reset.
                        foreach (var i in mythWeaponMaterialItems)
                        {
                            if (i.WeaponIndex == index)
                            {
                                if (i != item)
                                    i.Init();
                            }
                        }
                        // A count of 0 empties the slot; any other count shows the chosen weapon
                        // with that amount.
                        if (count == 0)
                            item.Init();
                        else
                            item.RefreshWithCount(index, count);
                    }
                }));
        }
        private void OnClickInfo(GameObject go)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MYTHWEAPON_INFO_PANEL, mythWeaponIndex);
        }
        private IEnumerator ProcessEffect()
        {
            // Shows the effect for one second of scaled game time, then hides it; the coroutine
            // runs on this panel's component.
            var el = mainPanel.transform.Find("InfoGrp/EffectGrp/eff_Donation_gold");
            el.gameObject.SetActive(true);
            yield return new WaitForSeconds(1f);
            el.gameObject.SetActive(false);
        }
    }    
}
