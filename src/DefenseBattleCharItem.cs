using System;
using UnityEngine;
using Core.BigInt;

/// <summary>
/// One hero on the mine defence battle screen: icon, level, HP bar, the gold for its next level
/// and, on the back line, the swap cool time. A tap on the card focuses it (front line) or swaps
/// it in (back line); a tap on the face levels it up or revives it, and holding the face buys
/// several levels at once. The panel decides what each tap does.
/// </summary>
public class DefenseBattleCharItem : MonoBehaviour
{
    public enum State
    {
        Normal,
        Dead
    }

    [SerializeField] UIButton button = null;
    [SerializeField] GameObject faceIcon = null;
    [SerializeField] UISprite icon = null;
    [SerializeField] UILabel labelLevel = null;
    [SerializeField] UISprite hpBar = null;
    [SerializeField] UILabel labelNeedGold = null;
    [SerializeField] GameObject focusedObj = null;
    [SerializeField] GameObject changeEnabledObj = null;
    [SerializeField] GameObject deadObj = null;
    [SerializeField] UILabel labelCoolTime = null;
    [SerializeField] TweenScale levelUpTween = null;

    /// <summary>
    /// Seconds the face must be held before it counts as a long press.
    /// </summary>
    private const float longPressTime = 0.5f;

    private int charIdx;
    public int CharIdx { get { return charIdx; } }

    private bool isFocus;
    public bool IsFocus { get { return isFocus; } }

    private State curState;
    public State CurState { get { return curState; } }

    private Action<int> onClick;
    private Action<int, State> onClickFaceIcon;
    private Action<int, State> onPressIcon;

    private bool isPressed;
    private bool isLongPressed;
    private float pressTime;

    public void Init(int charIdx, bool isFront, Action<int> onClick, Action<int, State> onClickFaceIcon, Action<int, State> onPressIcon)
    {
        this.onClick = onClick;
        this.onClickFaceIcon = onClickFaceIcon;
        this.onPressIcon = onPressIcon;

        // Pooled items come back with their listeners; these assignments replace them.
        EventDelegate.Set(button.onClick, OnClickItem);
        UIEventListener.Get(faceIcon).onClick = OnClickFace;
        UIEventListener.Get(faceIcon).onPress = OnPressFace;

        isPressed = false;
        SetFocus(false);
        SetChangeCharacterEnabled(false);
        UpdateChangeCoolTime(0f);
        ChangeCharacter(charIdx, State.Normal);
    }

    /// <summary>
    /// Shows another hero in this slot, in the given state; used when two heroes swap lines.
    /// </summary>
    public void ChangeCharacter(int charIdx, State state)
    {
        this.charIdx = charIdx;
        name = charIdx.ToString();

        if (charIdx <= 0)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        if (state == State.Dead)
        {
            SetDead();
        }
        else
        {
            SetRevive();
        }

        if (Global.Manager.Battle.DefenseBattle != null)
        {
            labelLevel.text = "Lv." + Global.Manager.Battle.DefenseBattle.GetCharacterLevel(charIdx);
        }
    }

    public void SetFocus(bool isFocus)
    {
        this.isFocus = isFocus;
        focusedObj.SetActive(isFocus);
    }

    /// <summary>
    /// Marks a back-line hero as a swap target while a front-line hero is focused; dead heroes are
    /// never marked.
    /// </summary>
    public void SetChangeCharacterEnabled(bool isEnabled)
    {
        changeEnabledObj.SetActive(isEnabled && curState != State.Dead);
    }

    public void SetDead()
    {
        curState = State.Dead;
        icon.spriteName = Global.Manager.UI.Util.GetCharcterIcon(charIdx, true);
        deadObj.SetActive(true);
        hpBar.fillAmount = 0f;
        SetFocus(false);
        SetChangeCharacterEnabled(false);
    }

    public void SetRevive()
    {
        curState = State.Normal;
        icon.spriteName = Global.Manager.UI.Util.GetCharcterIcon(charIdx, false);
        deadObj.SetActive(false);
    }

    public void PlayLevelUpAnimation()
    {
        if (Global.Manager.Battle.DefenseBattle != null)
        {
            labelLevel.text = "Lv." + Global.Manager.Battle.DefenseBattle.GetCharacterLevel(charIdx);
        }

        if (levelUpTween != null)
        {
            levelUpTween.ResetToBeginning();
            levelUpTween.PlayForward();
        }
    }

    public void UpdateHpBar(float value)
    {
        hpBar.fillAmount = value;
    }

    /// <summary>
    /// Whole seconds left before the hero can be swapped again; hidden at 0.
    /// </summary>
    public void UpdateChangeCoolTime(float coolTime)
    {
        labelCoolTime.gameObject.SetActive(coolTime > 0f);
        if (coolTime > 0f)
        {
            labelCoolTime.text = Mathf.CeilToInt(coolTime).ToString();
        }
    }

    /// <summary>
    /// Shows the gold for the next level, red when the battle gold does not cover it and "MAX" at
    /// the top level.
    /// </summary>
    public void UpdateNeedGolds(int level, BigInteger gold)
    {
        labelLevel.text = "Lv." + level;

        if (level >= (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Mine_MaxLevel"].Value)
        {
            labelNeedGold.text = "MAX";
            labelNeedGold.color = Color.white;
            return;
        }

        BigInteger needGold = DefenseBattleUtil.GetNeedGoldCharLvUp(level, 1);
        labelNeedGold.text = needGold.ToDisplay(false);
        labelNeedGold.color = gold >= needGold ? Color.white : Color.red;
    }

    private void Update()
    {
        if (!isPressed || isLongPressed)
            return;

        if (Time.realtimeSinceStartup - pressTime >= longPressTime)
        {
            isLongPressed = true;
            if (onPressIcon != null)
            {
                onPressIcon(charIdx, curState);
            }
        }
    }

    private void OnClickItem()
    {
        if (onClick != null)
        {
            onClick(charIdx);
        }
    }

    /// <summary>
    /// A click that ends a long press was already handled by the press.
    /// </summary>
    private void OnClickFace(GameObject go)
    {
        if (isLongPressed)
            return;

        if (onClickFaceIcon != null)
        {
            onClickFaceIcon(charIdx, curState);
        }
    }

    private void OnPressFace(GameObject go, bool isPress)
    {
        isPressed = isPress;
        if (isPress)
        {
            isLongPressed = false;
            pressTime = Time.realtimeSinceStartup;
        }
    }
}
