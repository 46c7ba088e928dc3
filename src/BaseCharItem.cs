/*
 * Shows one character's card: its icon, a level badge sized to the number of digits, a grade
 * badge, and a level-up panel that reflects cost, gold, the level cap and an auto level-up buff.
 * Init must run first, because it caches the child labels and sprites that every later refresh
 * reads, and then draws everything once. Unit data is looked up by the stored index on each
 * refresh. SetDisplay and IsAbleLevelUp can therefore be called again whenever level, grade or
 * gold change. ScaleParticle chains a scale tween into the touch particle and a callback supplied
 * by the caller.
 */
using UnityEngine;
using App.Enum;
using Core.Utils;
using Table;


public class BaseCharItem : MonoBehaviour
{
    public GameObject faceGrp = null;
    public GameObject levGrp = null;
    public GameObject gradeGrp = null;
    public GameObject infoGrp = null;
    public UISprite charIcon = null;
    
    public int Idx { get { return this.idx; } }    
    private int idx = 0;
    private UILabel levelLabel = null;
    private UISprite levelBg = null;
    private UILabel gradeLabel = null;
    private Transform bgGrp = null;
    private UILabel levelUpCostInfo = null;
    private UISprite levelUpCostInfoGraph = null;
    /// <summary>
    /// Ring particle inside the touch effect. It stays null until SetParticel instantiates the
    /// effect, and Init does that only while this is still null, so initialising again does not add
    /// a second effect.
    /// </summary>
    private ParticleSystem particel = null;

    /// <summary>
    /// Init
    /// </summary>
    /// <param name="charIdx">Char index.</param>
    public virtual void Init(int charIdx)
    {
        this.idx = charIdx;
        this.charIcon.spriteName = Global.Manager.UI.Util.GetCharcterIcon(charIdx, false);
        // Children are found by fixed names under the assigned groups. If a name is missing, Find
        // returns null and GetComponent throws here.
        this.levelLabel = levGrp.transform.Find("Label").GetComponent<UILabel>();
        this.levelBg = levGrp.transform.Find("Bg").GetComponent<UISprite>();
        this.gradeLabel = gradeGrp.transform.Find("Label").GetComponent<UILabel>();

        this.bgGrp = infoGrp.transform.Find("BgGrp");
        this.levelUpCostInfo = infoGrp.transform.Find("GoldGrp").Find("Label").GetComponent<UILabel>();
        this.levelUpCostInfoGraph = infoGrp.transform.Find("ProcessGrp").Find("Front").GetComponent<UISprite>();
        // Both refreshes read the references cached above, so they must come after the lookups.
        this.SetDisplay();
        this.IsAbleLevelUp();

        if (particel == null)
            SetParticel();
    }

    /// <summary>
    /// 레벨과 등급 형식을 설정한다
    /// </summary>
    public virtual void SetDisplay()
    {
        this.SetLevelText();
        this.SetGradeText();
    }

    /// <summary>
    /// 레벨 정보를 설정한다
    /// </summary>
    public void SetLevelText()
    {
        int unitLevel = Global.Manager.UI.Data.Unit[this.idx].Base.Level;
        string level = unitLevel.ToString();

        int bgWidht;
        int bgHeight;
        int textSize;

        // As the level gets more digits, the background widens and the font shrinks. For example,
        // level 57 gives "57", which has length 2, so the background is 43x44 with font size 20.
        // Four or more characters use the default of 51x52 and 16.
        switch (level.Length)
        {
            case 1:
                bgWidht = 35;
                bgHeight = 36;
                textSize = 22;
                break;
            case 2:
                bgWidht = 43;
                bgHeight = 44;
                textSize = 20;
                break;
            case 3:
                bgWidht = 45;
                bgHeight = 46;
                textSize = 18;
                break;
            default:
                bgWidht = 51;
                bgHeight = 52;
                textSize = 16;
                break;
        }

        this.levelBg.width = bgWidht;
        this.levelBg.height = bgHeight;
        this.levelLabel.fontSize = textSize;
        this.levelLabel.text = level;
    }

    /// <summary>
    /// 등급 정보를 설정한다
    /// </summary>
    public void SetGradeText()
    {
        int unitGrade = Global.Manager.UI.Data.Unit[this.idx].Base.Grade;
        // A grade of 0 hides the badge entirely instead of showing "0".
        if (unitGrade == 0)
        {
            gradeGrp.SetActive(false);
        }
        else
        {
            gradeGrp.SetActive(true);
            this.gradeLabel.text = unitGrade.ToString();
        }
    }

    // 파티클 연출 파일을 불러온 후 faceGrp 아래에 추가
    private void SetParticel()
    {
        string particelFile = "Effects/UI/eff_UI_touch";

        GameObject particelClone = Global.Manager.Resource.LoadUiResource(particelFile, true);
        GameObject instance = NGUITools.AddChild(faceGrp, particelClone);
        instance.name = "LevelUpEffect";
        
        // The particle lives on the "eff_ring" child of the instantiated effect, and PlayParticle
        // uses this cached reference.
        Transform ring = instance.transform.Find("eff_ring");
        particel = ring.GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Rebuilds the level-up panel. At or above the cap it shows "-" and the max-level text.
    /// Otherwise it shows the cost and switches between the charged and normal groups depending on
    /// whether current gold covers it.
    /// </summary>
    public void IsAbleLevelUp()
    {
        int unitLevel = Global.Manager.UI.Data.Unit[this.idx].Base.Level;
        // The cap is the table constant plus the player's max-character-level stat. For example, a
        // constant of 100 with a stat of 20 allows level 120.
        int maxlevel = (int)Manager.Inst.Reader.CONST[CONST_TYPE.CHAR_MAX_LEVEL.ToString()].Value + (int)Global.Data.User.GetPlayerReadStats()[STATS.MAX_CHAR_LV];

        var maxLevelObject = bgGrp.Find("NormorlGrp").Find("Label").GetComponent<UILabel>();

        if (unitLevel >= maxlevel)
        {
            this.levelUpCostInfo.text = "-";
            maxLevelObject.text = Manager.Inst.Reader.UIText[UI_Type.UI_ETC_067.ToString()].Text;
            bgGrp.Find("ChargedGrp").gameObject.SetActive(false);
            bgGrp.Find("NormorlGrp").gameObject.SetActive(true);
        }
        else
        {
            maxLevelObject.text = Manager.Inst.Reader.UIText[UI_Type.UI_ETC_074.ToString()].Text;
            var currentGold = Global.Data.User.Assets[ASSET.GOLD].Value;
            var levelUpCost = Global.Manager.Battle.Now.GetLevelUpCost(this.idx, unitLevel);

            this.levelUpCostInfo.text = levelUpCost.ToDisplay(false);

            // When the cost is affordable, the charged group shows, the face tween plays forward
            // and the progress bar is full. Otherwise the tween plays in reverse and the bar is
            // filled from the ratio of gold to cost.
            if (currentGold >= levelUpCost)
            {
                bgGrp.Find("ChargedGrp").gameObject.SetActive(true);
                bgGrp.Find("NormorlGrp").gameObject.SetActive(false);
                this.faceGrp.GetComponent<TweenPosition>().PlayForward();
                this.levelUpCostInfoGraph.fillAmount = 1;
            }
            else
            {
                bgGrp.Find("ChargedGrp").gameObject.SetActive(false);
                bgGrp.Find("NormorlGrp").gameObject.SetActive(true);
                this.faceGrp.GetComponent<TweenPosition>().PlayReverse();
                if (currentGold >= levelUpCost)
                {
                    this.levelUpCostInfoGraph.fillAmount = 1;
                }
                else
                {
                    this.levelUpCostInfoGraph.fillAmount = (currentGold / levelUpCost).ToFloat();
                }
            }
        }

        // Runs after the branch above, so an active auto level-up buff hides whichever group that
        // branch enabled and shows the auto group instead.
        if (unitLevel < maxlevel)
        {
            if (AutoLevelUpMode())
            {
                bgGrp.Find("ChargedGrp").gameObject.SetActive(false);
                bgGrp.Find("NormorlGrp").gameObject.SetActive(false);
                bgGrp.Find("AutoPenguinGrp").gameObject.SetActive(true);
            }
            else
            {
                bgGrp.Find("AutoPenguinGrp").gameObject.SetActive(false);
            }
        }
        else
        {
            bgGrp.Find("AutoPenguinGrp").gameObject.SetActive(false);
        }
    }

    public void PlayParticle()
    {
        this.particel.Play();
    }

    /// <summary>
    /// Restarts the face scale tween from its beginning. When the tween finishes, it plays the
    /// particle and then invokes action, so action must not be null.
    /// </summary>
    public void ScaleParticle(System.Action action)
    {
        var resize = this.faceGrp.GetComponent<TweenScale>();
        resize.onFinished.Clear(); // 리셋 후 한번만 실행하도록 처리
        resize.onFinished.Add(new EventDelegate(() => { this.PlayParticle(); action(); }));
      
        resize.ResetToBeginning();
        resize.PlayForward();
    }

    private bool AutoLevelUpMode()
    {
        if (Global.Manager.UI.Data.BuffShop[17] != null &&
            Global.Manager.UI.Data.BuffShop[17].BuffShopItem != null)
        {
            var now = Global.Utils.ToLocalTime();

            // The buff counts as active while its TTL, converted to local time, is not earlier
            // than now. An expired TTL, a missing entry or a missing item returns false.
            if (Global.Utils.ToLocalTime((long)Global.Manager.UI.Data.BuffShop[17].BuffShopItem.TTL).CompareTo(now) < 0)
                return false;

            return true;
        }
        else
            return false;
    }
}
