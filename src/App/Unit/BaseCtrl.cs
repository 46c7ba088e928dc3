/*
 * Base for pooled unit controllers driven one tick at a time. NextTick stores the raw tick and
 * advances the timer list by the scaled tick. It then steps the iterator that the subclass's
 * GetNext returned. Once isTerminated is set, ticks do nothing.
 */
using Enum = App.Enum;
using System.Collections;

namespace App.Unit
{

public abstract class BaseCtrl:Core.Utils.PooledObject
{
    public BaseCtrl()
    {
        // The stepping iterator is created here, before derived constructors run. A subclass step
        // can later replace iNext so that the next tick continues in another sequence.
        iNext       = GetNext();
        eGENERIC    = Enum.UNIT_GENERIC.BASE_CTRL;
    }

    public abstract void Free();

    public          Enum.UNIT_GENERIC   GENERIC     { get { return eGENERIC; } }
    protected       float               deadTTL;
    protected       Enum.UNIT_GENERIC   eGENERIC;
    public          bool                IsTerminated{ get { return isTerminated; } }
    protected       bool                isTerminated;
    public          ObjectOption        LookAtOpt   { get { return lookAtOpt; } }
    protected       ObjectOption        lookAtOpt;

    public void NextTick(float tick)
    {
        if (isTerminated == true) return;

        _deltaTime = tick;
        CheckTimer(tick);
        iNext.MoveNext();
    }

    protected abstract IEnumerator GetNext();
    protected IEnumerator  iNext;


    protected Core.Utils.TimerList timers = new Core.Utils.TimerList();

    protected float deltaTime { 	get { return _deltaTime; }}


    float _deltaTime;
    float _timeScale = 1f;

    protected virtual void CheckTimer(float tick)
    {
        // Timers see scaled time while deltaTime keeps the raw tick: with tick 0.1 and TimeScale
        // 2, timers advance 0.2.
        timers.CheckTimeOut(tick * TimeScale);
    }

    protected float TimeScale { get { return _timeScale; }  }

    public void SetTimeScale(float value)
    {
        // Setting the same value still calls OnTimeScale, so subclasses can reapply it.
        if(_timeScale == value)
        {
            OnTimeScale();
            return;
        }

        _timeScale = value;
        
        OnTimeScale();  
    }

    protected abstract void OnTimeScale();
}

}
