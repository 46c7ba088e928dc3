using UnityEngine;
using App.Enum;
using Core.Utils;

/// <summary>
/// Scene controller of sleep mode ("Goodnight"): no battle runs here, the scene only opens
/// GOODNIGHT_PANEL, which does the rest.
/// </summary>
public class Goodnight : GameBase
{
	protected override void OnGameStart()
	{
		Global.Manager.UI.SetMode();
		Global.Manager.UI.Panel.StartPanel("Goodnight");
	}
}
