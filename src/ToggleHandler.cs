using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns a set of buttons into toggles. With NOGROUP_ON_TYPE every button turns on and off by
/// itself; a click flips the button's on-object, then calls its callback with the button's index.
/// </summary>
public class ToggleHandler : MonoBehaviour
{
    private List<ToggleButtonData> buttons;
    private ToggleHandlerType type;

    /// <summary>
    /// Set once ToggleHandlerInit has wired the buttons.
    /// </summary>
    public bool InitBool
    {
        get { return buttons != null; }
    }

    public void ToggleHandlerInit(List<ToggleButtonData> list, ToggleHandlerType type)
    {
        this.buttons = list;
        this.type = type;

        for (int i = 0; i < list.Count; i++)
        {
            int index = i;
            EventDelegate.Add(list[i].buttonScript.onClick, () => OnClickToggle(index));
        }
    }

    private void OnClickToggle(int index)
    {
        ToggleButtonData data = buttons[index];

        if (type == ToggleHandlerType.NOGROUP_ON_TYPE)
        {
            data.onObject.SetActive(!data.onObject.activeSelf);
        }

        if (data.onClickCallBack != null)
        {
            data.onClickCallBack(index);
        }
    }
}
