/*
 * The main HUD panel for the kingdom battle mode. Init caches nodes and creates the game-speed
 * button once, then registers a named coroutine that refreshes the rage slots, remaining time and
 * boss HP every 0.1 seconds. It loads the table row for the user's current kingdom index and fills
 * in account info, party slots, speed and boss info. Party slots are pooled CKCharItem prefabs,
 * and SetDeadPC forwards a death notice to every slot. On notched devices the left anchor is also
 * shifted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core.BigInt;
using Core.Utils;

public class CKMainPanel : BasePanel
{
    /// <summary>
    /// Assigned in the inspector and tinted by difficulty in SetBossInfo.
    /// </summary>
    [SerializeField]
    private UISprite bossIconFrameImg = null;
    [SerializeField]
    private UISprite bossIconFxImg = null;

    private Dictionary<string, App.UI.UnityNode> nodes;
    
    /// <summary>
    /// Pool of party-slot objects. It is created in the first Init and reused afterwards.
    /// </summary>
    private List<GameObject> charItem;
    private GameObject gameSpd;
    private int gageMax;
    
    private TBL.Data.CCapsuleKingdom ckTableInfo;

    public GameObject leftAnchorPivotObject; // 노치 가림 방지용 left anchor 고정되어있는 객체(씬에있는 객체 셋팅)

    /// <summary>
    /// The Difficulty0 pair is used by the default branch of SetBossInfo, and the Difficulty1 pair
    /// by the Normal branch.
    /// </summary>
    private readonly Color32 colorFrameDifficulty0 = new Color32( 217, 16, 16, 255 );
    private readonly Color32 colorFxDifficulty0 = new Color32( 217, 16, 16, 255 );
    private readonly Color32 colorFrameDifficulty1 = new Color32(177, 30, 255, 255);
    private readonly Color32 colorFxDifficulty1 = new Color32( 93, 0, 255, 255 );

    public override void Init( App.Enum.UI_PANEL panel, params object[] data )
    {
        base.Init(panel, data);

        if(nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            charItem = new List<GameObject>();
            SetBasePrefab();
        }
        
        gageMax = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST[ "Kingdom_Rage_Count" ].Value;

        // The loop in CapsuleKingdomTimer never exits, so it runs until the coroutine manager
        // stops it.
        Global.Manager.UI.Panel.CoroutineManager.Add("CKMainPanel_Timer", CapsuleKingdomTimer());

        // The cast throws InvalidCastException if the current battle is not a CapsuleKingdom.
        App.Game.CapsuleKingdom kingdom = (App.Game.CapsuleKingdom)Global.Manager.Battle.Now;
        BigInteger bossHpMax = kingdom.GetBossHp();

        // ckTableInfo must be set before SetData, because SetBossInfo and SetBossHp read it. The
        // coroutine's first refresh comes 0.1 seconds later, after Init has finished.
        ckTableInfo = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CapsuleKingdom[Global.Data.User.KingdomInfo.idx];

        SetData();
        SetScreenResolution();
    }
    
    protected override void SetBasePrefab()
    {
        base.SetBasePrefab();

        // Called only from the first-Init branch, so exactly one speed button is parented under
        // GOGameSpdGrp.
        Transform parent = nodes[ "GOGameSpdGrp" ].transform;
        gameSpd = Global.Manager.Resource.LoadUiResource("UI/Button/GameSpd", true);
        Global.Manager.UI.Util.SetChild(parent.gameObject, gameSpd, -1);
    }
    
    private void SetData(){

        SetAccountInfo();
        SetPartyPrefabItem();
        SetAccountInfo();
        UpdateGameSpdIcon();
        SetBossInfo();
    }
    
    private void SetAccountInfo()
    {
        nodes[ "SPAccountIcon" ].Sprite.spriteName = Global.Manager.UI.Data.GetAccountIcon();
        nodes[ "SPAccountBg" ].Sprite.spriteName = Global.Manager.UI.Data.GetAccountBg();
        nodes[ "LBPartyLv" ].Label.text = Global.Data.User.PartyLv.ToString();
    }
    
    public void UpdateGameSpdIcon()
    {
        gameSpd.GetComponent<GameSpdBtn>().ResetGameSpeed();
    }
    
    private void SetBossInfo()
    {
        App.Enum.CapsuleKingdomDifficulty diff = App.Enum.CapsuleKingdomDifficulty.Bug;

        // The difficulty becomes Normal once the kingdom index reaches the table threshold. With a
        // threshold of 10, index 12 gets the Difficulty1 colors and index 5 gets Difficulty0.
        if( Global.Data.User.KingdomInfo.idx >= (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST[ "Kingdom_Difficulty_Change_Stage" ].Value )
            diff = App.Enum.CapsuleKingdomDifficulty.Normal;

        switch ( diff )
        {
        case App.Enum.CapsuleKingdomDifficulty.Normal:
            bossIconFrameImg.color = colorFrameDifficulty1;
            bossIconFxImg.color = colorFxDifficulty1;
            break;
        default:
            bossIconFrameImg.color = colorFrameDifficulty0;
            bossIconFxImg.color = colorFxDifficulty0;
            break;
        }

        TBL.Data.CMonster bossInfo = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Monster[ ckTableInfo.BossID ];

        nodes[ "LBBossName" ].Label.text = bossInfo.Name;

        // A costume ID of 0 means the kingdom row's own icon is used; any other ID takes the icon
        // from the costume table.
        if ( ckTableInfo.CostumID == 0 )
        {
            nodes[ "SPBossIcon" ].Sprite.spriteName = ckTableInfo.CharacterIcon;
        }
        else
        {
            TBL.Data.CCostume bossCostumeInfo = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume[ ckTableInfo.CostumID ];
            nodes[ "SPBossIcon" ].Sprite.spriteName = bossCostumeInfo.CharacterIcon;
        }

        SetBossHp();
    }
    
    private void SetBossHp()
    {
        App.Game.CapsuleKingdom kingdom = (App.Game.CapsuleKingdom)Global.Manager.Battle.Now;
        BigInteger bossHpMax = kingdom.GetBossMaxHp();
        BigInteger bossHp = kingdom.GetBossHp();
        // The rate drives the slider directly and is shown as a percent with two decimals. For
        // example, a rate of 0.4567 displays as 45.67.
        var bossHpRate = MonsterUtil.GetMonsterHPRate(bossHp, bossHpMax, (float)ckTableInfo.MonsterLevelInc);
   
        nodes[ "GOBossHP" ].GameObject.GetComponent<UISlider>().value = (float)bossHpRate;

        var percentString = (bossHpRate * 100).ToString("0.00");

        nodes[ "LBHPNum" ].Label.text = bossHp.ToDisplay() + " / " + bossHpMax.ToDisplay() + " ( " + percentString + " % )";
    }
    
    private void SetPartyPrefabItem()
    {
        int size = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST[ "Char_Slot_Kingdom" ].Value;

        // The pool starts empty, so the first call creates size slots under GOPartyGrp.
        if(charItem.Count < size)
        {
            for(int i = 0; i < size; i++)
            {
                GameObject prefab = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKCharItem", true);
                Global.Manager.UI.Util.SetChild(nodes["GOPartyGrp"].GameObject, prefab, -1);
                charItem.Add(prefab);
            }
        }

        // Every slot is hidden first, so only joined characters end up visible.
        for(int i = 0; i < charItem.Count; i++)
        {
            charItem[i].gameObject.SetActive(false);
        }
        
        int index = 0;
        
        foreach(int idx in Global.Manager.UI.Data.SortedCharInven)
        {
            if(idx == 0)
                continue;

            // List<int>.Find returns 0 when no element matches, so a 0 here means the character is
            // not in joins.
            if (Global.Data.User.KingdomInfo.joins.Find(x => x == idx) == 0)
                continue;

            var item = charItem[index].GetComponent<CKCharItem>();
            item.gameObject.SetActive(true);
            item.Init(Global.Manager.UI.Data.Unit[idx]);
            // Each slot is renamed to its character index.
            charItem[index].name = idx.ToString();
            
            index++;
        }
        
        // Lays out the grid again after slots were activated or hidden.
        nodes["GOPartyGrp"].Grid.Reposition();
    }
    
    public void SetDeadPC(int charIdx)
    {
        for(int i = 0; i < charItem.Count; i++)
        {
            var item = charItem[i].GetComponent<CKCharItem>();

            // Unity's bool conversion skips objects whose CKCharItem component is missing or
            // destroyed.
            if (item)
            {
                item.DeadPc(charIdx);                
            }
        }
    }

    private void SetTimer()
    {
        if (nodes == null)
            return;

        App.Game.CapsuleKingdom kingdom = (App.Game.CapsuleKingdom)Global.Manager.Battle.Now;
        nodes[ "LBTimer" ].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString((long)kingdom.RemainTime, 2);
    }

    /// <summary>
    /// This uses the same fill pattern as CKCharItem.SetRageInfo and additionally shows an icon per
    /// full charge. With gageMax 3, count 2 and gauge 75, slots 1 and 2 are full with icons, and
    /// slot 3 fills to 0.75 with no icon.
    /// </summary>
    private void SetRageInfo(int count, float RageGuage)
    {
        for (int i = 1; i <= gageMax; i++)
        {
            var keyFront = "SPCharingFront_" + i;
            var keyIcon = "SPCharingIcon_" + i;

            if (i <= count)
            {
                nodes[ keyFront ].Sprite.fillAmount = 1f;
                nodes[ keyIcon ].GameObject.SetActive(true);
            }
            else
            {
                nodes[ keyIcon ].GameObject.SetActive(false);
                nodes[ keyFront ].Sprite.fillAmount = 0f;

                if (i == count + 1)
                {
                    nodes[ keyFront ].Sprite.fillAmount = RageGuage / 100f;
                }
            }
        }
    }

    private IEnumerator CapsuleKingdomTimer()
    {
        while (true)
        {
            // The first refresh happens only after this initial wait.
            yield return new WaitForSeconds(0.1f);

            // Exceptions are logged inside the loop, so one failed refresh does not end the
            // coroutine.
            try
            {
                if (Global.Manager.Battle.Now != null)
                {
                    if (Global.Manager.Battle.Now != null)
                    {
                        SetRageInfo(Global.Manager.Battle.Now.RageCount, Global.Manager.Battle.Now.RageGuage);
                    }

                    SetTimer();
                    SetBossHp();
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.OnException(ex, false);
            }
        }
    }

    // 노치 가림 방지관련
    private void SetScreenResolution()
    {
        // Only when Global.IsIPhoneX is true does the left anchor's absolute offset change, set to
        // Global.IPhoneXOffset.
        if (Global.IsIPhoneX())
        {
            UIWidget tempuiWidget = leftAnchorPivotObject.GetComponent<UIWidget>();
            tempuiWidget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
        }
    }
}
