/*
 * Generic singleton event hub keyed by an event-type struct. AddEventListener creates an
 * EventHandlerRepo for a type on first use and adds handlers to it. DispatchEvent hands the event
 * to that type's repo and quietly does nothing for types that have none. Repos are removed only by
 * DeleteAllEvent, never by deleting individual handlers.
 */
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;
using UnityEngine.Events;

public abstract class BaseGameEventManager<T,CALL_EVENT_TYPE> : Singleton<T> where T : class, new() where CALL_EVENT_TYPE : struct {
    /// <summary>
    /// One handler store per event type.
    /// </summary>
    private Dictionary<CALL_EVENT_TYPE, EventHandlerRepo<CALL_EVENT_TYPE>> m_eventHandlerRepo;

    public BaseGameEventManager() {
        m_eventHandlerRepo = new Dictionary<CALL_EVENT_TYPE, EventHandlerRepo<CALL_EVENT_TYPE>>();
    }

    /// <summary>
    /// Stays true after every handler of a type has been removed, because the repo itself is kept
    /// until DeleteAllEvent.
    /// </summary>
    public bool EventActiveCheck(CALL_EVENT_TYPE checkType) {
        return m_eventHandlerRepo.ContainsKey(checkType);
    }

    public void AddEventListener(CALL_EVENT_TYPE eventType, UnityAction<BaseEvent<CALL_EVENT_TYPE>> eventHandler) {
        EventHandlerRepo<CALL_EVENT_TYPE> eventHandlerRepo = null;
        // Reuses the existing repo so all handlers for a type live together.
        if (m_eventHandlerRepo.ContainsKey(eventType)) {
            eventHandlerRepo = m_eventHandlerRepo[eventType];    
        }
        else {
            eventHandlerRepo = new EventHandlerRepo<CALL_EVENT_TYPE>();
            m_eventHandlerRepo.Add(eventType, eventHandlerRepo);
        }
        eventHandlerRepo.AddEventHandler(eventHandler);
    }

    /// <summary>
    /// 이벤트 핸들러를 삭제한다.
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="eventHandler"></param>
    public void DelEventListener(CALL_EVENT_TYPE eventType, UnityAction<BaseEvent<CALL_EVENT_TYPE>> eventHandler) {
        // A type with no repo is ignored.
        if (m_eventHandlerRepo.ContainsKey(eventType)) {
            EventHandlerRepo<CALL_EVENT_TYPE> eventHandlerRepo = m_eventHandlerRepo[eventType];
            eventHandlerRepo.DelEventHandler(eventHandler);
        }
    }

    /// <summary>
    /// 등록된 이벤트를 죄다 삭제해준다.
    /// </summary>
    public void DeleteAllEvent() {
        // Drops every repo, so afterwards EventActiveCheck is false for every type until listeners
        // are added again.
        m_eventHandlerRepo.Clear();
    }

    public void DispatchEvent(BaseEvent<CALL_EVENT_TYPE> eventBase) {
        if (m_eventHandlerRepo.ContainsKey(eventBase.EventType)) {
            EventHandlerRepo<CALL_EVENT_TYPE> eventHandlerRepo = m_eventHandlerRepo[eventBase.EventType];
            eventHandlerRepo.EventListening(eventBase);
        }
    }

    public void DispatchEventWithoutData(CALL_EVENT_TYPE eventType) {
        // Wraps the type in a BaseEvent with no payload.
        DispatchEvent(new BaseEvent<CALL_EVENT_TYPE>(eventType));
    }

    /**
     *  편법이다. 
     */
    public void TossEvent(CALL_EVENT_TYPE eventType, BaseEvent<CALL_EVENT_TYPE> eventBase) {
        // Overwrites the type on the passed object itself, so the caller's event keeps the new
        // type after the call.
        eventBase.EventType = eventType;
        DispatchEvent(eventBase);
    }
}
