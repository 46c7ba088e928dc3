/*
 * Drives a Spine skeleton through states whose enum names are also the animation names. Entrance
 * plays once and then idle loops; pop1 and pop2 also play once and return to idle. When the
 * current clip fires an animation event named show_jelly, the callback given to Init runs. Pause
 * and resume set the skeleton's time scale to 0 or 1.
 */
using Core.Utils;
using UnityEngine;
using System;
using Spine.Unity;
using Spine;
using Event = Spine.Event;
using AnimationState = Spine.AnimationState;
using Random = UnityEngine.Random;

/// <summary>
/// 游戏模式中的企鹅，会生成果冻
/// </summary>
public class DEFModePenguin : MonoBehaviour
{
    private Action callbackShowJelly = null;
    public enum State
    {
        invalid, entrance, idle, pop1, pop2
    }

    private State curState = State.invalid;
    private SkeletonAnimation anim = null;
    private AnimationState.TrackEntryDelegate onComplete = null;
    private AnimationState.TrackEntryEventDelegate onEvent = null;

    public void Init(Action action)
    {
        this.callbackShowJelly = action;
        // Handlers are attached only on the first Init, so reusing the object doesn't stack
        // subscriptions. Later calls only swap the callback and restart the entrance clip.
        if (null == anim)
        {
            anim = GetComponent<SkeletonAnimation>();
            onComplete = new AnimationState.TrackEntryDelegate(OnCompleteAnimation);
            onEvent = new AnimationState.TrackEntryEventDelegate(OnEventAnimation);
            anim.state.Complete += onComplete;
            anim.state.Event += onEvent;
        }

        anim.timeScale = 1.0f;
        SetAnimation(State.entrance);
    }

    public void SetAnimation(State tar)
    {
        // Requesting the current state again neither restarts the clip nor changes looping.
        if (curState == tar) return;

        curState = tar;
        switch (curState)
        {
            case State.entrance:
                anim.loop = false;
                break;
            case State.idle:
                anim.loop = true;
                break;
            case State.pop1:
                anim.loop = false;
                break;
            case State.pop2:
                anim.loop = false;
                break;
            default:
                anim.loop = false;
                break;
        }
        // The enum member's name is the clip name, so renaming a member changes which animation
        // plays.
        anim.AnimationName = curState.ToString();
    }

    public void PauseAnimation()
    {
        if (anim.timeScale == 0) return;
        anim.timeScale = 0.0f;
    }
    public void ResumeAnimation()
    {
        if (anim.timeScale == 1.0f) return;
        anim.timeScale = 1.0f;
    }

    private void OnCompleteAnimation(TrackEntry track)
    {
        // A TrackEntry's string form is its animation name, so completions of clips other than the
        // current state's are ignored.
        if (track.ToString() != curState.ToString()) return;

        switch (curState)
        {
            case State.entrance:
                SetAnimation(State.idle);
                break;
            case State.pop1:
            case State.pop2:
                SetAnimation(State.idle);
                break;
            // Idle loops, so it is left as is here.
            default:
                break;
        }
    }

    private void OnEventAnimation(TrackEntry track, Event e)
    {
        // Events from a track other than the one currently set are ignored.
        if (track.ToString() != anim.AnimationName) return;
        if (e.Data.Name == "show_jelly" && callbackShowJelly != null)
        {
            callbackShowJelly();
        }
    }
}
