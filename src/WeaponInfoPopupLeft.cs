/*
 * Fills a compact weapon summary for one weapon index: icon, level, owned-count progress,
 * transcendence marks, reforge stars and holy season. SetData is the entry point. It rebuilds the
 * icon only when the index changes, and refreshes every other section on each call from the
 * player's weapon data and the arms table. The atlas field caches the last atlas loaded, so
 * switching between weapons that share an atlas avoids a new pool lookup. FxPivot exposes a
 * transform where callers can attach effect prefabs.
 */
using UnityEngine;
using TBL;
using TBL.Data;

public class WeaponInfoPopupLeft : MonoBehaviour
{
    [SerializeField]
    private Transform fxPivot;

    [SerializeField]
    private UISprite iconWeapon;

    [SerializeField]
    private UISprite imgFxBack;

    [SerializeField]
    private UISprite imgFxFront;

    [SerializeField]
    private GameObject levelSet;

    [SerializeField]
    private GameObject levelMaxSet;

    [SerializeField]
    private UILabel labelLevel;

    [SerializeField]
    private GameObject progressGroup;

    [SerializeField]
    private UILabel labelCount;

    [SerializeField]
    private UISprite progress;

    [SerializeField]
    private GameObject upMark;

    [SerializeField]
    private GameObject transSet;

    [SerializeField]
    private GameObject[] transMarks;

    [SerializeField]
    private GameObject transText;

    [SerializeField]
    private GameObject starGroup;

    [SerializeField]
    private UISprite iconStar;

    [SerializeField]
    private UILabel labelStar;

    [SerializeField]
    private GameObject holySeasonGroup;

    [SerializeField]
    private UISprite iconHolySeason;

    /// <summary>
    /// 이펙트용 프리팹의 피벗이 전달됨.
    /// </summary>
    public Transform FxPivot { get { return fxPivot; } }

    private UIAtlas atlas = null;
    private int    weaponIdx;

    /// <summary>
    /// 무기 강화, 상세보기에서 이용되는 약식 무기 설명창에서
    /// 필요한 정보를 세팅하는 함수 입니다
    /// </summary>
    /// <param name="idx">무기의 인덱스</param>
    public void SetData(int idx)
    {
        // Compares against the stored index so the icon and atlas work runs only when a different
        // weapon is shown.
        if ( weaponIdx != idx )
        {
            weaponIdx = idx;

            SetWeaponIcon();
        }

        weaponIdx = idx;

        // These sections read values such as level and owned count that can change while the same
        // weapon stays shown, so they are refreshed on every call.
        SetLevelInfo();
        SetNumOfWeaponProgress();
        SetTranscendence();
        SetStarGrid();
        SetHolySeason();
    }
    /// <summary>
    /// 무기의 아이콘을 세팅합니다.
    /// </summary>
    private void SetWeaponIcon()
    {
        CArms record = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];

        // 아틀라스는 필요한 경우에만 새로 불러옴
        if (atlas == null || (atlas != null && atlas.name != record.AtlasName) )
        {
            atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + record.AtlasName);

            iconWeapon.transform.localScale = new Vector3(record.InfoIconSize, record.InfoIconSize, 0);
        }

        iconWeapon.atlas = atlas;
        iconWeapon.spriteName = record.ArmIcon;

        // The two effect rings are colored by the weapon's grade through GradeInfo.
        imgFxFront.color = Global.Manager.UI.Data.GradeInfo[record.Grade].inCir;
        imgFxBack.color = Global.Manager.UI.Data.GradeInfo[record.Grade].outCir;
    }
    /// <summary>
    /// 무기의 강화 레벨을 세팅합니다.
    /// </summary>
    private void SetLevelInfo()
    {
        // A max-level weapon shows the separate max set, and the level number is written only when
        // the weapon is below max.
        bool isMax = Global.Manager.UI.Data.Weapon.items[weaponIdx].IsMaxLv();

        levelMaxSet.SetActive(isMax);
        levelSet.SetActive(!isMax);

        if ( !isMax )
        {
            labelLevel.text = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Level.ToString();
        }
    }
    /// <summary>
    /// 강화 시 필요한 카운트 / 강화시까지 차지한 카운트 를 세팅합니다
    /// </summary>
    private void SetNumOfWeaponProgress()
    {
        // Layouts without a progress group return here and leave the count label, up mark and bar
        // untouched.
        if ( null == progressGroup )
        {
            return;
        }

        int maxCount = 0;
        int curCount = 0;

        float cur;

        // Three cases. An unowned weapon shows "0/1" with an empty bar. A max-level weapon shows
        // "count/ -" with a full bar. Otherwise the label shows count over needed, for example
        // 3/5, which fills the bar to 0.6.
        if (Global.Manager.UI.Data.Weapon.ContainsKey(weaponIdx) == false)
        {
            cur = 0f;

            labelCount.text = 0 + "/" + 1;
            upMark.SetActive(false);
        }
        else if (Global.Manager.UI.Data.Weapon.items[weaponIdx].IsMaxLv())
        {
            curCount = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Count;

            cur = 1f;

            labelCount.text = curCount + "/ -";
            upMark.SetActive(false);
        }
        else
        {
            curCount = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Count;

            maxCount = Global.Manager.UI.Data.Weapon.items[weaponIdx].GetLevelUpItemCount();
            cur = (float)curCount / (float)maxCount;

            labelCount.text = curCount + "/" + maxCount;

            // The up mark needs strictly more copies than required: 5/5 shows no mark, 6/5 shows
            // it.
            if ( curCount > maxCount )
            {
                upMark.SetActive(true);
            }
            else
            {
                upMark.SetActive(false);
            }
        }

        // Ratios above 1 are capped, so 8/5 gives a full bar and 3/0 (infinity) is also capped to
        // 1. A 0/0 ratio is NaN and is set to a full bar on the next check.
        cur = (cur > 1f) ? 1f : cur;

        if (System.Single.IsNaN(cur))
        {
            cur = 1f;
        }

        progress.transform.localScale = new Vector3(cur, 1f, 0);
    }
    /// <summary>
    /// 각성단계를 세팅합니다
    /// </summary>
    private void SetTranscendence()
    {
        // Grade 0 hides the whole set. Grade 1 shows the text and the first mark. Grade n shows
        // the first n marks, so grade 2 lights marks 0 and 1.
        int grade = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;

        // 진화단계가 존재한다면 진화단계를 표시
        transSet.SetActive(grade >= 1);

        if ( transSet.activeSelf )
        {
            transText.SetActive(grade == 1);

            for(int idx = 0 ; idx < transMarks.Length ; ++idx)
            {
                transMarks[idx].SetActive(grade > idx);
            }
        }
    }

    private void SetStarGrid()
    {
        App.UI.WeaponItem targetItem = Global.Manager.UI.Data.Weapon.items[weaponIdx];
        // A reforge count of 0 hides the stars. Otherwise the sprite name uses a two-digit count,
        // so 3 gives "icon_star_state_03".
        int count = targetItem.Base.ReforgeCount;

        starGroup.SetActive(count >= 1);

        if (count >= 1)
        {
            iconStar.spriteName = "icon_star_state_" + count.ToString("00");
            labelStar.text = string.Format(Global.Manager.UI.Util.UIText("UI_REFORGE_003"), count);
        }
    }
    /// <summary>
    /// 홀리 무기의 경우 홀리 시즌 활성화 및 종류를 보여준다.
    /// </summary>
    private void SetHolySeason()
    {
        // [ GDD : 034 ]
        CArms record = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];

        // Grade 6 is treated as holy, the same check the panel uses. The season number is appended
        // to the sprite name, so season 2 gives "Icon_HolyS02".
        if(record.Grade != 6)
        {
            holySeasonGroup.SetActive(false);
            return;
        }

        holySeasonGroup.SetActive(true);
        iconHolySeason.spriteName = "Icon_HolyS0" + record.HolySeason;
    }
}
