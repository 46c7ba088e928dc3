/*
 * Drives the weapon transcendence panel: it swaps between the main transcendence content and an
 * effect description view, shows diamond and holy stone balances in the title bar, and cycles a
 * bottom description text. Init does one-time setup on its first call, then on every call
 * refreshes the balances and shows whichever view currentPanel names. Setup fills titleNodes,
 * which ResetDiaCost reads, so ResetDiaCost and UpdateAsset assume Init has already run.
 * currentPanel and the description index stay in fields, so reopening the panel keeps the last
 * view and text.
 */
using System.Collections.Generic;
using UnityEngine;
using App.UI;
using Table;
using App;
using Core;

namespace WeaponTrans {
    public class WeaponTransPanel : TSBasePanel {
        [SerializeField]
        private GameObject assetGroupHolyStones = null;

        [SerializeField]
        private GameObject assetGroupDiamonds = null;
        //현재 보여주는 창 타입
        private PANEL_TYPE currentPanel = PANEL_TYPE.TRANS;

        public GameObject contentMainGrp;
        //이펙트 설명
        public GameObject contentTransEffectGrp;
        //아래에 물음표
        public GameObject TransBottomDescGrp;
        //초월을 할수있는 무기 ready 프리팹에 붙는 클래스
        public WeaponTrans WeaponTransReady;
        //초월 이펙트 설명
        private WeaponTransEffect TransEffect;
        //타이틀 그룹
        public Transform titleGrp;
        //타이틀 노드
        private Dictionary<string, UnityNode> titleNodes;
        //아래에 무기 대한 설명과 돋보기
        private Dictionary<string, UnityNode> descNodes;
        //초월 아래 설명 텍스트 몇번 보여줬는지 체크
        private int transInfoDesc;
        //최초 초기화 여부
        private bool isStart = true;
        //초월 아래 설명 텍스트
        System.Collections.Generic.List<string> transDesc =
        new System.Collections.Generic.List<string>(){
            "UI_TRANS_07",
            "UI_TRANS_08",
            "UI_TRANS_09"
        };
        //창 보여주는 타입
        private enum PANEL_TYPE {
            TRANS,
            TRANSEFFECTDESC
        }

        public override void Init(App.Enum.UI_PANEL panel, params object[] data) {            
            base.Init(panel, data);
            // isStart starts true and is cleared here, so titles, button listeners, TransEffect
            // and the description run once per instance; SetTitleSettingContent must come before
            // ResetDiaCost because it builds titleNodes.
            if (isStart) {                               
                currentPanel = PANEL_TYPE.TRANS;                
                //체인지 버튼 타이틀
                SetTitleSettingContent();                
                isStart = false;
                TransEffect = new WeaponTransEffect();
                TransEffect.Init(contentTransEffectGrp);
                SetTransChangeBtn();
                SetInfoContent();
            }
            ResetDiaCost();
            // currentPanel is not reset after the first call, so a panel closed on the effect view
            // reopens on the effect view.
            switch (currentPanel) {
                //초월 할수있는 무기 화면
                case PANEL_TYPE.TRANS:
                    SetTrans();
                    break;
                // 초월 이펙트 화면
                case PANEL_TYPE.TRANSEFFECTDESC:
                    SetTransEffectInfo();
                    break;

            }
        }

        private void SetTitleSettingContent() {
            if(titleNodes == null){
                titleNodes = Global.Manager.UI.Util.GetAllChild(titleGrp);
            }
            titleNodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_TRANS_01");

            // Assigning onClick replaces any earlier handler on these listeners instead of
            // stacking another one.
            UIEventListener.Get(titleNodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
            UIEventListener.Get(titleNodes["GOPlusBtnGrp"].GameObject).onClick = onClickDiaPlusBtn;
        }

        private void SetTrans() {
            if (contentMainGrp) {
                contentMainGrp.SetActive(true);                
                contentMainGrp.GetComponent<WeaponTrans>().Init();
            }
            if (contentTransEffectGrp) {
                contentTransEffectGrp.SetActive(false);
            }
        }
        void SetTransEffectInfo() {
            if (contentMainGrp) {
                contentMainGrp.SetActive(false);
            }
            if (contentTransEffectGrp) {
                contentTransEffectGrp.SetActive(true);
            }
            // TransEffect is initialised again each time this view is shown, so its contents are
            // rebuilt on every switch.
            TransEffect.Init(contentTransEffectGrp);
        }

        void SetTransChangeBtn(){
            // The child named TransEffectBtnGrp lives under the main content and TransBtnGrp under
            // the effect content; each button sits in the view it leads away from.
            var TransBtnGrp = contentMainGrp.transform.Find("TransEffectBtnGrp");
            var TransEffectBtnGrp = contentTransEffectGrp.transform.Find("TransBtnGrp");                        
            var TransEffectBtn = TransBtnGrp.Find("LBTransEffectBtn").GetComponent<UILabel>();
            var TransBtn = TransEffectBtnGrp.Find("LBTransBtn").GetComponent<UILabel>();
            TransEffectBtn.text = Global.Manager.UI.Util.UIText("UI_TRANS_03");
            TransBtn.text = Global.Manager.UI.Util.UIText("UI_TRANS_01");
            // Both buttons share one handler, which decides the direction from currentPanel;
            // EventDelegate.Add would add a second copy if called again, which the isStart guard
            // in Init prevents.
            EventDelegate.Add(TransBtnGrp.GetComponent<UIButton>().onClick, OnClickChangeTransPanelBtn);
            EventDelegate.Add(TransEffectBtnGrp.GetComponent<UIButton>().onClick, OnClickChangeTransPanelBtn);
        }

        /// <summary>
        /// Flips between the two views, e.g. TRANS becomes TRANSEFFECTDESC and shows the effect
        /// content, and a second click returns to TRANS.
        /// </summary>
        public void OnClickChangeTransPanelBtn() {
            switch (currentPanel) {
                case PANEL_TYPE.TRANS:
                    currentPanel = PANEL_TYPE.TRANSEFFECTDESC;
                    SetTransEffectInfo();
                    break;
                case PANEL_TYPE.TRANSEFFECTDESC:
                    currentPanel = PANEL_TYPE.TRANS;
                    SetTrans();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the WeaponTrans component on the main content and rereads the balances.
        /// </summary>
        public void RepositWeaponTrans() {
            contentMainGrp.GetComponent<WeaponTrans>().Init();
            ResetDiaCost();            
        }

        public void ResetDiaCost() {
            // The holy stone group is shown only when the ArmsTranscendence table holds key 6; y
            // positions are kept and only x changes.
            bool transendLevel = Table.Manager.Inst.Reader.ArmsTranscendence.ContainsKey(6);
            assetGroupHolyStones.SetActive(transendLevel);
            if (transendLevel) {
                // With both groups shown, holy stones sit at x -460 and diamonds at -290;
                // otherwise diamonds take the -460 slot.
                assetGroupHolyStones.transform.localPosition = new Vector3(-460, assetGroupHolyStones.transform.localPosition.y, 0);
                assetGroupDiamonds.transform.localPosition = new Vector3(-290, assetGroupDiamonds.transform.localPosition.y, 0);
            } else {
                assetGroupDiamonds.transform.localPosition = new Vector3(-460, assetGroupDiamonds.transform.localPosition.y, 0);
            }

            //다이아 코스트
            titleNodes["LBDiacost"].Label.text = Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value.ToString("n0");
            // The "n0" format prints whole numbers with group separators, e.g. 12345 becomes
            // "12,345" under an English culture.
            titleNodes["LBHolyStoneCost"].Label.text = Global.Data.User.Assets[App.Enum.ASSET.HOLY_STONE].Value.ToString("n0");
        }

        public override void UpdateAsset(App.Enum.ASSET type) {
            base.UpdateAsset(type);
            // A DIAMOND change calls ResetDiaCost, which rewrites both balance labels.
            if (type == App.Enum.ASSET.DIAMOND) {
                ResetDiaCost();
            }
        }

        public void onClickDiaPlusBtn(GameObject go) {
            Global.Manager.UI.Panel.CloseAllSubPanel();
            // Sub panels are closed first, then the shop panel opens with the argument 2.
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHOP_PANEL, new object[] { 2 });
        }

        /////////////////////초월 아래 설명 버튼//////////////////
        void SetInfoContent() {
            // The null check on descNodes keeps the listener and the first text from being set up
            // twice.
            TransBottomDescGrp.gameObject.SetActive(true);
            if(descNodes == null){
                descNodes = Global.Manager.UI.Util.GetAllChild(TransBottomDescGrp.transform);
                EventDelegate.Add(TransBottomDescGrp.GetComponent<UIButton>().onClick, NextDesc);
                descNodes["LBTransDescMore"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_064");
                SetTransDesc();
            }
        }
        //초월 아래 설명 변경버튼 버튼
        public void NextDesc() {
            // Cycles through the three keys in transDesc: 0, 1, 2, then back to 0.
            transInfoDesc += 1;
            if (transInfoDesc >= transDesc.Count) {
                transInfoDesc = 0;
            }
            SetTransDesc();
        }

        //초월 아래 설명
        void SetTransDesc() {
            // transInfoDesc stays within 0 to transDesc.Count - 1 because NextDesc wraps it before
            // this lookup.
            string _transDesc = transDesc[transInfoDesc];
            string msg = Global.Manager.UI.Util.UIText(_transDesc);
            descNodes["LBTransDesc"].Label.text = msg;
        }
        /////////////////////초월 아래 설명 버튼//////////////////
    }
}
