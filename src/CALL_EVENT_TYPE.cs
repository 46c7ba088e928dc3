/// <summary>
/// Events that GameEventManager dispatches between panels.
/// </summary>
public enum CALL_EVENT_TYPE
{
	PET_ALLRELEASE_SUC,
	PET_ALLRELEASE_PANEL_CLOSE,
	PET_LOCK_SCROLL_REFLASH,
	JUMP_RETURNPANEL_STATE_ON,
}
