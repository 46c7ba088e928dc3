/*
 * A panel that collects its child nodes from mainPanel by name on the first Init only. After that,
 * both the close button and the withdraw button are routed to ClickCloseBtn.
 */
using System.Collections.Generic;
using static Global;
using App.UI;
using App.Enum;

public class WeaponSaveInfoPanel : TSBasePanel{

    private Dictionary<string, UnityNode> nodes; /*UI관련된 node 들을 갖고 있습니다*/
    
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (nodes == null)
        {
            nodes = (Manager.UI).Util.GetAllChild(this.mainPanel.transform);
            SetEvent();
        }
    }

    private void SetEvent()
    {
        UIEventListener.Get((nodes["GOCloseBtn"] as UnityNode).GameObject).onClick = ClickCloseBtn;
        UIEventListener.Get((nodes["GOWithdrawBtn"] as UnityNode).GameObject).onClick = ClickCloseBtn;
    }
}
