using UnityEngine;
using App.Enum;

public class PlanetSelectionItem : MonoBehaviour
{
	//행성 그림.
	[SerializeField]
	private Transform planet = null;
	//행성 설명란.
	[SerializeField]
	private Transform description = null;
	//행성 아이콘.
	[SerializeField]
	private UISprite planetIconSprite = null;
	//행성 타이틀 라벨.
	[SerializeField]
	private UILabel titleLabel = null;
	//설명 아이콘 지구일때.
	[SerializeField]
	private GameObject objEarthDescIcon = null;
	//설명 아이콘 행성일때.
	[SerializeField]
	private GameObject objPlanetDescIcon = null;
	//행성 설명글 라벨.
	[SerializeField]
	private UILabel descTextLabel = null;
	//우주선 오브젝트
	[SerializeField]
	private GameObject rocketObj = null;
	//락 오브젝트
	[SerializeField]
	private GameObject lockObj = null;
	//락 설명.
	[SerializeField]
	private UILabel lockDescriptionLabel = null;
	//기본 레이아웃.
	[SerializeField]
	private Transform normalLayout = null;
	//역 레이아웃.
	[SerializeField]
	private Transform inverseLayout = null;

	private PlanetUIData data = null;
	public PlanetUIData UIData { get { return data; } }

	public void Init(PlanetUIData data, bool inverseLayout)
	{
		this.data = data;

		// Moves the planet and description to the Body and Desc anchors of the chosen layout; both
		// layouts must have children named exactly "Body" and "Desc".
		if(inverseLayout == true)
		{
			planet.transform.localPosition = this.inverseLayout.Find("Body").localPosition;
			description.transform.localPosition = this.inverseLayout.Find("Desc").localPosition;
		}
		else
		{
			planet.transform.localPosition = normalLayout.Find("Body").localPosition;
			description.transform.localPosition = normalLayout.Find("Desc").localPosition;
		}
		
		//아이콘세팅.
		planetIconSprite.spriteName = data.planetIcon;
		// Locked planets get a gray icon; the lock overlay itself is switched on further down.
		planetIconSprite.color = data.isLocked == true ? Color.gray : Color.white;
		//타이틀 세팅.
		titleLabel.text = data.name;
		
		// Earth and other planets use mutually exclusive description icons, so only one is ever
		// active.
		objEarthDescIcon.SetActive(data.isEarth);
		objPlanetDescIcon.SetActive(!data.isEarth);

		//설명글 세팅.
		descTextLabel.text = data.descText;

		//우주선 온오프.
		rocketObj.SetActive(data.isEarth);
		//락오브젝트 온오프.
		lockObj.SetActive(data.isLocked);

		//락 설명 세팅.
		lockDescriptionLabel.text = data.lockDescription;
	}

	/// <summary>
	/// Refreshes only the description text, which may be built from the current fuel count; nothing
	/// else is redrawn.
	/// </summary>
	public void OnChangeFuel()
	{
		//설명글 세팅.
		descTextLabel.text = data.descText;
	}

	public void OnClickPlanetButton()
	{
		// Tapping Earth closes the whole selection panel instead of opening an info panel.
		if(data.isEarth == true)
		{
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.PLANET_SELECTION_PANEL).EndPanel();
		}
		else
		{
			// Planets whose RequiredGachaWorldLevel is zero or less open nothing when tapped.
			if (0 < data.tableData.RequiredGachaWorldLevel)
			{
			//정보 정보창으로 변경.
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PLANET_INFO_PANEL, new object[] { data });
			}
		}
	}
}
