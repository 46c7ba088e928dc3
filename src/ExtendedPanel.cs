/*
 * Four BasePanel variants that stretch background pieces to the enclosing UIPanel. SubBasePanel
 * sizes a sprite and a collider barrier, TopMainBasePanel widens a top sprite, TSBasePanel adds a
 * scale tween on open and close, and VerticalBasePanel sets only the height. Each one converts the
 * panel's world corners into this transform's local space and sums the absolute x or y of the
 * bottom-left and top-right corners, plus 5.
 */
using UnityEngine;
using System;
using App.Enum;

public class SubBasePanel : BasePanel
{
    public UISprite bg;
    public BoxCollider barrier;  

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if(bg != null || barrier != null)
            ConvertBackground();
    }

    private void ConvertBackground()
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        Vector3[] corners = panel.worldCorners;

        for (int i = 0; i < 4; ++i)
        {
            Vector3 v = corners[i];
            v = transform.InverseTransformPoint(v);
            corners[i] = v;
        }

        // Example: local corners (-640,-360) and (640,360) give a width of 640+640+5=1285 and a
        // height of 360+360+5=725. The sum of absolute values equals the span only while the panel
        // straddles this transform's origin.
        int width = Convert.ToInt32(Mathf.Abs(corners[0].x)) + Convert.ToInt32(Mathf.Abs(corners[2].x)) + 5;
        int height = Convert.ToInt32(Mathf.Abs(corners[0].y)) + Convert.ToInt32(Mathf.Abs(corners[2].y)) + 5;

        if (bg != null)
            bg.SetDimensions(width, height);

        if (barrier != null)
            barrier.size = new Vector3(width, height, 0);        
    }

    /// <summary>
    /// The object is hidden after the base close, so the onFinshed delegates run while it is still
    /// active.
    /// </summary>
    public override void EndPanel()
    {
        base.EndPanel();

        transform.gameObject.SetActive(false);
    }
    public override void ClickCloseBtn(GameObject go)
    {
        EndPanel();
    }
}


public class TopMainBasePanel : BasePanel
{
    public UISprite topBg;

    /// <summary>
    /// Not called from Init; a subclass has to call it. It keeps topBg's current height and sets
    /// only its width.
    /// </summary>
    protected void ConvertTopBg()
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        Vector3[] corners = panel.worldCorners;

        for (int i = 0; i < 4; ++i)
        {
            Vector3 v = corners[i];
            v = transform.InverseTransformPoint(v);
            corners[i] = v;
        }

        int width = Convert.ToInt32(Mathf.Abs(corners[0].x)) + Convert.ToInt32(Mathf.Abs(corners[2].x)) + 5;
        float height = topBg.localSize.y;

        if (topBg != null)
            topBg.SetDimensions(width, (int)height);
    }
}

public class TSBasePanel : BasePanel
{
    private TweenScale ts;
    private Action action;

    public GameObject mainPanel;
    public UISprite bg;
    public BoxCollider barrier;

    /// <summary>
    /// Caches mainPanel's TweenScale. When there is no mainPanel or no tween, ts stays null, and
    /// EndPanel then closes at once without animation.
    /// </summary>
    void Awake() {
        panelType = PANEL_TYPE.SUB_PAGE;
        if (mainPanel) ts = mainPanel.GetComponent<TweenScale>();
    }
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        if (ts != null){
            // base.Init has already activated the object, so the forward tween plays on a visible
            // panel.
            AniTweenClear();
            OpenTweenAni();
        }
        
        if(bg != null || barrier != null)
            ConvertBackground();
    }
    public override void EndPanel()
    {
        // With a tween, hiding is deferred until the reverse play finishes; without one the object
        // is hidden right after the base close.
        if (ts != null)
        {
            CloseTweenAni();
        }
        else {
            base.EndPanel();
            transform.gameObject.SetActive(false);
        }
    }
    private void ConvertBackground()
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        Vector3[] corners = panel.worldCorners;

        for (int i = 0; i < 4; ++i)
        {
            Vector3 v = corners[i];
            v = transform.InverseTransformPoint(v);
            corners[i] = v;
        }

        int width = Convert.ToInt32(Mathf.Abs(corners[0].x)) + Convert.ToInt32(Mathf.Abs(corners[2].x)) + 5;
        int height = Convert.ToInt32(Mathf.Abs(corners[0].y)) + Convert.ToInt32(Mathf.Abs(corners[2].y)) + 5;

        if (bg != null)
            bg.SetDimensions(width, height);

        if (barrier != null)
            barrier.size = new Vector3(width, height, 0);
    }


    public override void ClickCloseBtn(GameObject go)
    {
        EndPanel();
    }

    //tween
    private void AniTweenClear()
    {
        action = null;
        ts.onFinished.Clear();
    }

    /// <summary>
    /// Clears earlier finish handlers so that a close handler cannot fire when the open tween ends.
    /// OpenAniEndEvent is the subclass hook for that moment.
    /// </summary>
    private void OpenTweenAni()
    {
        AniTweenClear();

        ts.onFinished.Add(new EventDelegate(delegate
        {
            OpenAniEndEvent();
        }));

        ts.PlayForward();
    }

    public virtual void OpenAniEndEvent() {
    
    }

    /// <summary>
    /// The base close runs first: manager close, HIDE state and the onFinshed delegates. The tween
    /// then plays in reverse, and the object is hidden only when it finishes, after calling action
    /// if one is set at that time.
    /// </summary>
    private void CloseTweenAni()
    {        
        base.EndPanel();

        AniTweenClear();

        ts.onFinished.Add(new EventDelegate(delegate
        {
            if (action != null)
                action();

            transform.gameObject.SetActive(false);            
        }));

        ts.PlayReverse();
    }
    public void AddAniTweenFinishEvent(Action endEvt)
    {
        this.action = endEvt;
    }
}

public class VerticalBasePanel : BasePanel
{
    public UISprite bg;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        if (bg != null)
            ConvertBackground();
    }
    /// <summary>
    /// Keeps bg's current width and sets only the height from the panel corners. It is protected so
    /// that subclasses can run it again.
    /// </summary>
    protected void ConvertBackground()
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        Vector3[] corners = panel.worldCorners;

        for (int i = 0; i < 4; ++i)
        {
            Vector3 v = corners[i];
            v = transform.InverseTransformPoint(v);
            corners[i] = v;
        }

        float width = bg.localSize.x;
        int height = Convert.ToInt32(Mathf.Abs(corners[0].y)) + Convert.ToInt32(Mathf.Abs(corners[2].y)) + 5;

        if (bg != null)
            bg.SetDimensions((int)width, height);
    }
}
