using UnityEngine;

/// <summary>
/// Hero card on the main screen. Besides the level card it can show a skill gauge, which the
/// sheep knight (1007) fills as it charges its stage jump.
/// </summary>
public class PCItem : BaseCharItem
{
    public GameObject skillGaugeGrp = null;
    public UILabel skillGaugeLabel = null;

    public void SetSkillGauge(int gauge)
    {
        if (skillGaugeGrp != null)
        {
            skillGaugeGrp.SetActive(true);
        }

        if (skillGaugeLabel != null)
        {
            skillGaugeLabel.text = gauge.ToString();
        }
    }
}
