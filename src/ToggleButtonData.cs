using System;
using UnityEngine;

/// <summary>
/// One button of a ToggleHandler: the button, the object that shows it is on, and the callback that
/// gets the button's place in the list after each click.
/// </summary>
public class ToggleButtonData
{
    public UIButton buttonScript;
    public GameObject onObject;
    public Action<int> onClickCallBack;
}
