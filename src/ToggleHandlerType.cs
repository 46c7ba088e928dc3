/// <summary>
/// How a ToggleHandler's buttons behave; NOGROUP_ON_TYPE turns each button on and off by itself.
/// </summary>
public enum ToggleHandlerType
{
	NOGROUP_ON_TYPE,
}
