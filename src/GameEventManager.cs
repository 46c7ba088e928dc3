/*
 * Concrete singleton event hub keyed by CALL_EVENT_TYPE, with all of its behaviour inherited from
 * BaseGameEventManager.
 */
using UnityEngine;

public sealed class GameEventManager : BaseGameEventManager<GameEventManager, CALL_EVENT_TYPE> {
}
