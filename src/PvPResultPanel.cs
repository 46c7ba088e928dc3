/*
 * Shows the outcome of a finished PvP match from the server's game-end reply, passed as the first
 * Init argument. SetData plays a win or lose sound and, on a win, particle effects. It shows the
 * image and title for result codes 1, 2 and 3, then fills the reward and rank labels. Init also
 * starts a coroutine that loads the stage scene after five seconds; the quit button does the same
 * earlier.
 */
using System.Collections;
using System.Collections.Generic;
using App.Enum;
using static App.Net.PvPGameEnd;
using App.UI;
using Core.Utils;
using TBL.Data;
using UnityEngine;
using System;

public class PvPResultPanel : TSBasePanel
{
    private Dictionary<string, UnityNode> nodes;
    private Ack resultData;

    /// <summary>
    /// The two particle players are created once, on first Init, and reused on later results.
    /// </summary>
    private List<EFUIPartclePlay> partclePalys;

    public AudioClip winSound;
    public AudioClip loseSound;
    
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            this.partclePalys = new List<EFUIPartclePlay>();
            this.partclePalys.Add(new EFUIPartclePlay(this.transform, "Effects/UI/eff_glow"));
            this.partclePalys.Add(new EFUIPartclePlay(this.transform, "Effects/UI/eff_win"));

            this.SetEvnet();
        }

        // data[0] must be a PvPGameEnd Ack, or the cast throws.
        resultData = (Ack)data[0];
        this.SetData();
        // A new five-second auto-quit coroutine is started on each Init.
        this.StartCoroutine(this.CRQuit());
    }

    void SetEvnet()
    {
        UIEventListener.Get(nodes["GOQuitBtnGrp"].GameObject).onClick = this.ClickQuitBtn;
    }

    void SetData()
    {
        this.PlaySound();
        this.PlayPatical();
        SetResultImg();
        SetRewardInfo();
        SetPoint();
    }

    void PlaySound()
    {
        UIPlaySound sound = this.transform.GetComponent<UIPlaySound>();
        // Only result 1 selects the win clip; every other code, including 3, plays the lose clip.
        if (this.resultData.pvpResult == 1)
        {
            sound.audioClip = this.winSound;
        }

        else
        {
            sound.audioClip = this.loseSound;
        }

        sound.Play();
    }

    void PlayPatical()
    {
        if (this.resultData.pvpResult == 1)
        {
            for(int i = 0, max = this.partclePalys.Count; i < max; i++)
            {
                this.partclePalys[i].Play(false);
            }
        }
    }

    void SetResultImg()
    {
        // All result images are hidden first. For a code other than 1, 2 or 3, no image shows and
        // the title keeps its previous text.
        nodes["GOImgWin"].GameObject.SetActive(false);
        nodes["GOImgLose"].GameObject.SetActive(false);
        nodes["GOImgDraw"].GameObject.SetActive(false);

        nodes["GOImgTextWin"].GameObject.SetActive(false);
        nodes["GOImgTextLose"].GameObject.SetActive(false);
        nodes["GOImgTextDraw"].GameObject.SetActive(false);
        
        switch (resultData.pvpResult)
        {
            case 1:
                nodes["GOImgWin"].GameObject.SetActive(true);
                nodes["GOImgTextWin"].GameObject.SetActive(true);
                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_023");
                break;
            case 2:
                nodes["GOImgLose"].GameObject.SetActive(true);
                nodes["GOImgTextLose"].GameObject.SetActive(true);
                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_025");
                break;
            case 3:
                nodes["GOImgDraw"].GameObject.SetActive(true);
                nodes["GOImgTextDraw"].GameObject.SetActive(true);
                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_024");
                break;
                
        }
    }

    void SetRewardInfo()
    {
        // Negative points already carry a minus sign from ToString, while zero and positive values
        // get an explicit plus; for example, 15 shows "+15" and 0 shows "+0".
        if(resultData.point < 0)
        {
            nodes["LBpointIconCnt"].Label.text = resultData.point.ToString();
            nodes["LBPointCnt"].Label.text = resultData.point.ToString();
        }
        else
        {
            nodes["LBpointIconCnt"].Label.text = "+" + resultData.point;
            nodes["LBPointCnt"].Label.text = "+" + resultData.point;
        }
        nodes["LBDiaCnt"].Label.text = "+" + resultData.diamond.cost;
        // The speed reward amount comes from a CONST table value and is followed by localised unit
        // text.
        nodes["LBSpeedCnt"].Label.text = "+" + Singleton<Table.Manager>.Inst.Reader.CONST["PvP_Reward_Speedx3_time"].Value + Global.Manager.UI.Util.UIText("UI_Character_024");

        // boxID must exist in ArmsBoxDesc, or the indexer lookup fails before any box label is
        // set.
        CArmsBoxDesc tbl = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[resultData.boxID];        
        nodes["GOBoxIcon"].Sprite.spriteName = tbl.SmallIconSprite;     // 아이콘 이미지

        switch(tbl.SmallIconSprite)     // 무기상자 타입에 따른 위치 조정
        {
            case "icon_sbox_a01":
            case "icon_sbox_a02":
            case "icon_sbox_a03":
                nodes["GOBoxRewardGrp"].transform.localPosition = new Vector3(8f, 11f, 0f);
                break;

            default:
                nodes["GOBoxRewardGrp"].transform.localPosition = new Vector3(8f, 9f, 0f);
                break;
        }

        nodes["LBBoxName"].Label.text = tbl.Name;                   // 이름
        nodes["LBBoxCnt"].Label.text = "+1";                        // 개수
    }

    void SetPoint()
    {
        int prevRank = Global.Data.User.pvpInfo.ranking;
        int curRank = this.resultData.ranking;
        // Rank numbers fall as the player climbs, so previous minus current is positive on
        // improvement. Going from 20 to 15 gives 5 and shows "▲ 5"; going from 15 to 20 shows "▼
        // 5".
        int upDown = prevRank - curRank;
        string upDownImg = string.Empty;

        if (upDown == 0)
        {
            upDownImg = "-";
        }
        else if (upDown > 0)
        {
            upDownImg = "▲ " + Math.Abs(upDown);
        }

        else
        {
            upDownImg = "▼ " + Math.Abs(upDown);
        }

        // The points label uses the reply's pvp.points total, not the per-match point change shown
        // in the reward section.
        nodes["LBPvPPoint"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_180") + ":" + resultData.pvp.points;
        nodes["LBNowRank"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_012") + ":" + curRank + " (" + upDownImg + ") ";
    }

    /// <summary>
    /// The GameObject argument is not used, which lets CRQuit call this with null.
    /// </summary>
    void ClickQuitBtn(GameObject go)
    {
        Global.Manager.UI.Panel.LoadStageScene(false);
    }

    IEnumerator CRQuit()
    {
        yield return new WaitForSeconds(5.0f);
        this.ClickQuitBtn(null);
    }
}
