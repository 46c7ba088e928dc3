/*
 * Shows a localized text with a level added, moving up and fading out through two tweens. Play
 * calls Init when the tweens are not yet cached. When the move tween finishes, the object is
 * deactivated and passed to the resource manager's Release.
 */
using UnityEngine;
using Table;

public class UpAndFadeNum : MonoBehaviour
{
    private bool isPlaying = false;
    public bool IsPlaying
    {
        get { return isPlaying; }
    }
    private UILabel label;
    private TweenPosition moveUp;
    private TweenAlpha sizeDown;

    public void Init()
    {

        label = transform.Find("Label").GetComponent<UILabel>();
        moveUp = transform.GetComponent<TweenPosition>();
        sizeDown = transform.GetComponent<TweenAlpha>();
        // The handler clears isPlaying, so IsPlaying is true only between Play and the end of the
        // move tween.
        moveUp.onFinished.Add(new EventDelegate(() =>
        {
            isPlaying = false;
            transform.gameObject.SetActive(false);
            Global.Manager.Resource.Release(gameObject, true);
        }));
    }

    public void Play()
    {
        Play(1);
    }

    public void Play(int level)
    {
        if (moveUp == null || sizeDown == null)
        {
            Init();
        }
        transform.gameObject.SetActive(true);
        // For level 3 the text becomes the localized string followed by " + 3".
        label.text = Global.Manager.UI.Util.UIText("UI_Character_004") + " + " + level;
        isPlaying = true;
        // Resetting before playing lets a repeated Play restart both tweens from their start
        // values.
        moveUp.ResetToBeginning();
        sizeDown.ResetToBeginning();
        moveUp.PlayForward();
        sizeDown.PlayForward();
    }
}
