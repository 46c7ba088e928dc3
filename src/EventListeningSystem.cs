/*
 * BaseEvent carries an event kind plus a string-keyed bag of values, and EventHandlerRepo keeps
 * one multicast set of listeners that each receive every event passed to EventListening. Senders
 * build a BaseEvent and fill it with SetData, and listeners read the values back by name with the
 * typed getters.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class BaseEvent<CALL_EVENT_TYPE> where CALL_EVENT_TYPE : struct  {
    private CALL_EVENT_TYPE m_eventType;
    private Dictionary<string, object> m_data;

    public BaseEvent(CALL_EVENT_TYPE eventType)
    {
        m_eventType = eventType;
    }

    public CALL_EVENT_TYPE EventType
    {
        get { return m_eventType; }
        set { m_eventType = value; }
    }

    /// <summary>
    /// Set Data
    /// </summary>
    /// <param name="dataName"></param>
    /// <param name="data"></param>
    public void SetData(string dataName, object data)
    {
        // The bag is created on the first SetData; later calls with the same name overwrite the
        // stored value.
        if (m_data == null)
            m_data = new Dictionary<string, object>();

        if (m_data.ContainsKey(dataName))
            m_data[dataName] = data;
        else
            m_data.Add(dataName, data);
    }

    /// <summary>
    /// Get Data To Type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="dataName"></param>
    /// <returns></returns>
    public T GetDataToType<T>(string dataName) where T : struct
    {
        object retObj = null;

        // Unlike the overloads below, this one neither checks for a missing bag nor has a
        // fallback: the key must hold a boxed T, since unboxing null throws.
        if (m_data.ContainsKey(dataName))
            retObj = m_data[dataName];
        
        return (T)retObj;
    }

    /// <summary>
    /// Get Data To Type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="dataName"></param>
    /// <returns></returns>
    public T GetDataToType<T>(string dataName, T defaultValue) where T : struct
    {
        object retObj = null;

        if (m_data != null && m_data.ContainsKey(dataName))
            retObj = m_data[dataName];

        // A missing bag, a missing key or a stored null all return defaultValue; a stored value of
        // another type still throws on the cast.
        if(retObj == null)
            return defaultValue;

        return (T)retObj;
    }

    public T GetData<T>(string dataName) where T : class
    {
        object retObj = null;

        if (m_data != null && m_data.ContainsKey(dataName))
            retObj = m_data[dataName];

        // A missing key or a value of another type yields null.
        return retObj as T;
    }
}


/// <summary>
/// Event Handler Repository
/// </summary>
/// <typeparam name="CALL_EVENT_TYPE"></typeparam>
public sealed class EventHandlerRepo<CALL_EVENT_TYPE> where CALL_EVENT_TYPE : struct
{
    public EventHandlerRepo()
    {
        
    }
    // 이벤트 리스너
    private event UnityAction<BaseEvent<CALL_EVENT_TYPE>> m_eventHandler;


    // 이벤트 등록
    public void AddEventHandler(UnityAction<BaseEvent<CALL_EVENT_TYPE>> eventHandler)
    {
        // Removing first keeps a handler subscribed at most once, even if it is added repeatedly.
        this.m_eventHandler -= eventHandler;
        this.m_eventHandler += eventHandler;
    }

    // 이벤트 해제
    public void DelEventHandler(UnityAction<BaseEvent<CALL_EVENT_TYPE>> eventHandler)
    {
        this.m_eventHandler -= eventHandler;
    }

    // 이벤트 전달 - 안서버 이벤트를 받을 수도 있다.
    public void EventListening(BaseEvent<CALL_EVENT_TYPE> eventBase)
    {
        // Calls all listeners synchronously in subscription order; with none subscribed, nothing
        // happens.
        if (this.m_eventHandler != null)
            this.m_eventHandler(eventBase);
    }
}
