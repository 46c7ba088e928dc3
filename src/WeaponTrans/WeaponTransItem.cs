using System;
using System.Collections.Generic;
using UnityEngine;
using App.UI;

namespace WeaponTrans {
    /// <summary>
    /// One tile on the weapon raising screen. Init can be called again on the same instance to show
    /// a different weapon, so every visual state is set on each call rather than only once.
    /// </summary>
    public class WeaponTransItem : MonoBehaviour {
        //재련 횟수를 나타내는 별
        [SerializeField]
        private UISprite iconStar = null;
        //무기 인덱스
        private int weaponIdx;
        //캐릭 인덱스
        private int charIdx;
        //무기 아틀라스
        UIAtlas weaponAtlas;
        //무기 아이콘
        UISprite weaponIcon;
        //아이템 등급 아이콘
        UISprite weaponGradeIcon;
        //아이콘 뒤에 아이템 등급 배경
        UISprite weaponGradeBg;
        //길드 무기 플래그
        GameObject weaponGuildFlag;
        //아이템을 충분히 모으면 나타나는 무기 상승표시
        GameObject weaponUp;
        //프로그래스바
        UISprite weaponProgress;
        //무기강화 레벨
        UILabel weaponLv;
        //무기강화 레벨 나타남 유무
        GameObject weaponLvGrp;
        // 아이템을 모으는 프로그래스 바 수량 텍스트
        UILabel weaponProgressLabel;
        // 아이템이 최대 레벨일 때 MAX 표기가 나타남
        UILabel weaponMaxLv;
        // 착용중인 무기의 '착용중'텍스트
        UILabel weaponEquipLable;
        //착용중인 무기 착용중 표시
        GameObject weaponEquip;
        GameObject effGrp;
        //초월 이펙트
        UISprite transGradeSprite;
        // 노드 객체 dic
        private Dictionary<string, UnityNode> nodesGrp;
        UITweener[] mTweens;
        //초월 이펙트 종료 이벤트
        EventDelegate eventDel;

        /// <summary>
        /// The weapon index must be a key in both the weapon item data and the arms table;
        /// SetWeaponIcon indexes both without checking.
        /// </summary>
        public void Init(int weaponIdx) {
            // Node lookups are cached the first time, so a reused tile skips the child search on
            // later calls.
            if(nodesGrp == null){
                SetObject();
            }
            this.weaponIdx = weaponIdx;
            // The owning character index comes from the weapon index; for example weapon 2015
            // gives 2015 / 1000 + 1000 = 1002.
            this.charIdx = weaponIdx / 1000 + 1000;
            SetWeaponIcon();
            SetMarkEquip();
            SetTransGrade();
            // Resetting last clears the finished callback left over from an earlier use and hides
            // the effect group.
            ResetEff();
        }
        void SetObject(){
            nodesGrp = Global.Manager.UI.Util.GetAllChild(transform);
            weaponIcon = nodesGrp["SPWeaponIcon"].Sprite;
            weaponGradeIcon = nodesGrp["SPGradeIcon"].Sprite;
            weaponGradeBg = nodesGrp["SPGradeBg"].Sprite;
            weaponGuildFlag = nodesGrp["GOGuildFlagGrp"].GameObject;
            weaponUp = nodesGrp["GOUpIcon"].GameObject;
            weaponProgress = nodesGrp["SPFront"].Sprite;
            weaponLv = nodesGrp["LBLevel"].Label;
            weaponLvGrp = nodesGrp["GOLevelLabelGrp"].GameObject;
            weaponProgressLabel = nodesGrp["LBProgress"].Label;
            weaponMaxLv = nodesGrp["LBMax"].Label;
            weaponEquipLable = nodesGrp["LBEquip"].Label;
            weaponEquip = nodesGrp["GOEquipGrp"].GameObject;
            effGrp = nodesGrp["GOEffGrp"].GameObject;
            transGradeSprite = nodesGrp["SPTransMark"].Sprite;
        }
        //초월 이펙트 초기화
        public void ResetEff(){
            // The tween list is filled lazily from whichever of ResetEff, PlayEff or
            // AddEffFinished runs first. Tweens added under the effect group after that are not
            // picked up.
            if(mTweens == null){
                mTweens = effGrp.GetComponentsInChildren<UITweener>();
            }
            var listCount = mTweens.Length;
            for (int i = 0; i < listCount; ++i){
                // This removes only the delegate stored by the last AddEffFinished call.
                mTweens[i].RemoveOnFinished(eventDel);
            }
            effGrp.SetActive(false);
        }
        
        //무기 아이템들 VO 로드
        void SetWeaponIcon() {
            //게임오브젝트 활성화
            gameObject.SetActive(true);
            //무기 퍼블릭 VO
            var baseInfo = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base;
            //무기 고유정보 VO
            var weaponInfo = Table.Manager.Inst.Reader.Arms[weaponIdx];
            //전부 보여주는 무기 VO
            var item = Global.Manager.UI.Data.Weapon.items[weaponIdx];
            //무기 atlas 경로 체크
            if(weaponIcon){                
                // The atlas and the icon scale are only reloaded when the atlas name changes.
                // Weapons that share an atlas keep the scale set by the first of them.
                if(weaponAtlas == null || (weaponAtlas != null && weaponAtlas.name != Table.Manager.Inst.Reader.Arms[weaponIdx].AtlasName)) {
                    weaponAtlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + Table.Manager.Inst.Reader.Arms[weaponIdx].AtlasName);
                    weaponIcon.transform.localScale = new Vector3(
                                                                    weaponInfo.SelectIconSize, 
                                                                    weaponInfo.SelectIconSize, 
                                                                    0);
                }
                weaponIcon.atlas = weaponAtlas;
                weaponIcon.spriteName = weaponInfo.ArmIcon;
            }
            //길드무기 flag 설정
            if(weaponGuildFlag){
                // Only a Guild value of exactly 1 shows the guild flag.
                weaponGuildFlag.SetActive((weaponInfo.Guild == 1 ? true : false));
            }
            //무기 등급에 맞는 등급아이콘, 배경 설정
            if(weaponGradeIcon){
                weaponGradeIcon.spriteName = WeaponUtil.GetGradeIconName(weaponInfo.Grade);
            }
            if(weaponGradeBg){
                weaponGradeBg.color = Global.Manager.UI.Data.GradeInfo[weaponInfo.Grade].icon;
            }
            int needCount;
            string nextCount;
            if (item.IsMaxLv()) {
                //최대 무기 들일 때 수량 표시와 숫자표시
                needCount = 0;
                nextCount = "-";
            }
            else {
                needCount = item.GetLevelUpItemCount();
                nextCount = needCount.ToString();
            }
            //보유 수량 기준으로 프로그래스바 표시
            float fillAmount = (float)baseInfo.Count / (float)needCount;
            fillAmount = fillAmount > 1 ? 1 : fillAmount;
            // A NaN result from 0 / 0 would break the bar scale, so it is shown as full.
            if (Single.IsNaN(fillAmount)) fillAmount = 1;
            if (weaponProgress) {
                weaponProgress.transform.localScale = new Vector3(fillAmount, 1, 0);
            }
            if (weaponProgressLabel) {  
                weaponProgressLabel.text = baseInfo.Count + "/" + nextCount;
            }
            //현재 서버에서 전송받은 레벨 표시
            if (weaponLv) {
                weaponLv.text = baseInfo.Level.ToString();
            }
            //MAX레벨 일경우
            if (item.IsMaxLv()) {
                if (weaponUp) {                    
                    weaponUp.gameObject.SetActive(false);
                }
                if (weaponMaxLv) {
                    weaponMaxLv.gameObject.SetActive(true);
                }
                //레벨 아이템 나타나는지 체크
                if (weaponLvGrp) {
                    weaponLvGrp.SetActive(false);
                }
                //레벨 아이템 충분히 보유
            }
            else if (baseInfo.Count >= needCount) {
                if (weaponUp) {
                    weaponUp.gameObject.SetActive(true);
                }
                if (weaponMaxLv) {
                    weaponMaxLv.gameObject.SetActive(false);
                }
                if (weaponLvGrp) {
                    weaponLvGrp.SetActive(true);
                }
                //레벨 아이템 없이 기본
            }
            else {
                if (weaponUp) {
                    weaponUp.gameObject.SetActive(false);
                }
                if (weaponMaxLv) {
                    weaponMaxLv.gameObject.SetActive(false);
                }
                if (weaponLvGrp) {
                    weaponLvGrp.SetActive(true);
                }
            }
            // 재련이 있으면 별 활성화 및 스프라이트 적용
            App.UI.WeaponItem weaponItem = Global.Manager.UI.Data.Weapon.items[weaponIdx];
            int reforgeCount = weaponItem.Base.ReforgeCount;
            // iconStar comes from the inspector, not the node lookup, and unlike the other widgets
            // it is not null-checked.
            iconStar.gameObject.SetActive(reforgeCount >= 1);
            if (reforgeCount >= 1) {
                // The sprite name uses a two-digit count; a reforge count of 3 gives
                // "icon_star_state_03".
                iconStar.spriteName = "icon_star_state_" + reforgeCount.ToString("00");
            }
        }

        //착용 표시 설정 세팅
        void SetMarkEquip(){            
            //현재 무기가 장착중인지 인벤 데이터로 체크
            //착용중 표시 마크
            //캐릭터 인덱스에 걸려서 나오는 무기 착용중 마크
            if (!Global.Data.User.CharacterInven.ContainsKey(charIdx)) {
                if (weaponEquip) {
                    weaponEquip.SetActive(false);
                }
                return;
            }
            if (weaponEquipLable) {
                weaponEquipLable.text = Global.Manager.UI.Util.UIText("UI_Arm_11");
            }

            if (weaponEquip) {
                if (Global.Data.User.CharacterInven[charIdx].weapon == weaponIdx) {
                    weaponEquip.SetActive(true);
                }
                else {
                    weaponEquip.SetActive(false);
                }
            }
        }

        //초월 이펙트 이미지 설정
        void SetTransGrade(){            
            if(!Global.Manager.UI.Data.Weapon.items.ContainsKey(weaponIdx)){
                return;
            }
            //초월정보
            var transGrade = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;
            // A grade of zero or less means the weapon has not been raised, so the mark is hidden.
            if(transGrade <= 0){
                transGradeSprite.gameObject.SetActive(false);
                return;
            }
            transGradeSprite.gameObject.SetActive(true);
            //초월 정보로 무기 초월 이펙트 스프라이트 설정
            transGradeSprite.spriteName = Global.Manager.UI.Data.GetTransGradeFrameName(transGrade);
        }

        //초월 이펙트 활성화
        public void PlayEff(){
            if(mTweens == null){
                mTweens = effGrp.GetComponentsInChildren<UITweener>();
            }
            //effGrp 활성화
            effGrp.SetActive(true);
            
            //초월 이펙트 애니메이션 재생
            int listCount = mTweens.Length;
            for (int i = 0; i < listCount; ++i){
                mTweens[i].enabled = true;
                mTweens[i].PlayForward();
                // ResetToBeginning runs after PlayForward so each tween starts again from its
                // first frame on every play.
                mTweens[i].ResetToBeginning();
            }
        }
        //초월 이펙트 이벤트
        public void AddEffFinished(EventDelegate del){
            // The delegate is kept so that ResetEff can remove it later.
            eventDel = del;
            if(mTweens == null){
                mTweens = effGrp.GetComponentsInChildren<UITweener>();
            }
            //첫 번째 트윈에만 종료 이벤트 등록
            int listCount = mTweens.Length;
            bool isFirstCheck = true;
            // Only the first tween gets the finished callback, so it fires once per play and not
            // once per tween. With no tweens it is never registered.
            for (int i = 0; i < listCount; ++i){  
                if(isFirstCheck == true){
                    isFirstCheck = false;
                    mTweens[i].AddOnFinished(del);
                }
            }
        }

    }
}
