/*
 * Shows an icon and a text that move up and fade out through two tweens. Play calls Init when the
 * tweens are not yet cached. When the move tween finishes, isPlaying is cleared and the object is
 * deactivated. Play does not activate the object itself.
 */
using UnityEngine;

public class WeaponBoxAlram : MonoBehaviour
{
    private bool isPlaying = false;
    public bool IsPlaying
    {
        get { return isPlaying; }
    }
    private UISprite icon;
    private UILabel label;
    private TweenPosition moveUp;
    private TweenAlpha sizeDown;

    public void Init()
    {

        icon = transform.Find("Icon").GetComponent<UISprite>();
        label = transform.Find("Label").GetComponent<UILabel>();
        moveUp = transform.GetComponent<TweenPosition>();
        sizeDown = transform.GetComponent<TweenAlpha>();
        moveUp.onFinished.Add(new EventDelegate(() =>
        {
            isPlaying = false;
            transform.gameObject.SetActive(false);
        }));
    }
    /// <summary>
    /// Marks the alarm as playing without starting any tween. The flag is cleared only when the
    /// move tween finishes.
    /// </summary>
    public void isPaly()
    {
        isPlaying = true;
        
    }

    public void Play(string text,string spriteName)
    {
       
        if(moveUp == null || sizeDown==null)
        {
            Init();
        }
        // Resetting first lets a repeated Play restart both tweens from their beginning.
        moveUp.ResetToBeginning();
        sizeDown.ResetToBeginning();
        icon.spriteName = spriteName;
        label.text = text;
        isPlaying = true;
        moveUp.PlayForward();
        sizeDown.PlayForward();
    }
}
