/*
 * Runs the title screen shown while the game loads. Awake maps the child nodes by name, builds the
 * version string and loads language-specific logo and title textures from Resources. Update then
 * animates a "Loading" label with zero to three dots every 0.3 seconds and rewrites the version
 * label, until EndLoading stops it and clears the label. SetProcess shows progress as "now / max",
 * and the remaining methods switch which title node is visible.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;
using DG.Tweening;
using TBL;
using TBL.Data;
using Core.Utils;
using Table;


public class MainTitle : MonoBehaviour
{
	#region Nodes
	[SerializeField]
	UITexture title;
	
	[SerializeField]
	UITexture logo;
	
	[SerializeField]
	UILabel labelVersion;
	
	/// <summary>
	/// Child nodes keyed by name, filled once in Awake. Every lookup below relies on keys such as
	/// "LBLoading" and "LBProcess" being present.
	/// </summary>
	Dictionary<string, App.UI.UnityNode> nodes;
	float time = 0f;
	bool isEnd = false;
	#endregion
	#region Vars
	/// <summary>
	/// Number of dots shown after "Loading", cycling through 0 to 3.
	/// </summary>
	int dot = 1;
	string verStr = string.Empty;
	#endregion

	#region Unity
	public void Awake()
	{
		if (null == nodes)
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
		verStr = string.Format("v{0}.{1}.{2}", App.Const.Version, App.Const.Bundle, App.Const.Build);
		
		string lang = Global.Info.Language;
		SetLogo(lang);
		SetTitle(lang);
	}
	
	public void Update()
	{
		if (isEnd)
			return;
		
		time += Time.deltaTime;
		// The timer is reset to zero rather than reduced by 0.3, so any frame time past the
		// threshold is dropped.
		if (0.3f < time)
		{
			SetLoadingText();
			time = 0f;
		}
	}
	#endregion
	private void SetLoadingText()
	{
		// Starting from 1, successive calls give 2, 3, 0, 1, so the label reads "Loading..",
		// "Loading...", "Loading", "Loading.".
		dot++;
		dot = dot%4;
		
		string strLoading = "Loading";
		for (int i=0; i<dot; ++i)
		{
			strLoading += ".";
		}
		
		nodes["LBLoading"].Label.text = strLoading;
		labelVersion.text = verStr + "." + Global.Info.TableVersion;
	}
	
	public void EndLoading()
	{
		// Once isEnd is set, Update returns at once and the label is no longer rewritten.
		isEnd = true;
		nodes["LBLoading"].Label.text = string.Empty;
	}
	
	public void SetProcess(int now, int max)
	{
		// Example: SetProcess(3, 10) shows "3 / 10".
		nodes["LBProcess"].Label.text = now + " / " + max;
	}

	void SetLogo(string lang)
	{
		Texture texture = Resources.Load(Global.Manager.UI.Util.GetTitleLoge(lang)) as Texture;
		logo.mainTexture = texture;
		
		// MakePixelPerfect sizes the widget to the texture, and the scale is then reset to 1, so
		// only the widget size follows the image.
		logo.MakePixelPerfect();
		logo.transform.localScale = Vector3.one;
	}

	void SetTitle(string lang)
	{
		Texture texture = Resources.Load(Global.Manager.UI.Util.GetTitleImgae(lang)) as Texture;
		title.mainTexture = texture;
		title.transform.localScale = Vector3.one;
	}
	public void SetTitleLog()
	{
		string lang = Global.Info.Language;
		lang = "JP";
		switch (lang)
		{
		case "JP":
		case "CT":
			SetAsiaTitleLogo();
			break;
		case "KO":
			SetKorTitleLogo();
			break;
		case "EN":
		case "CS":
		default:
			break;
		}		
	}

	/// <summary>
	/// Shows only the Asia title node, gives it its texture, sizes it pixel-perfect and then scales
	/// it down to 80 percent.
	/// </summary>
	public void SetAsiaTitleLogo()
	{
		nodes["LBTitle_Asia"].GameObject.SetActive(true);
		nodes["LBTitle"].GameObject.SetActive(false);
		nodes["LBTitle03_Kr"].GameObject.SetActive(false);
		string img_path = "Atlas/Common/title_logo01_jp";
		Texture txture = Resources.Load(img_path) as Texture;
		nodes["LBTitle_Asia"].transform.GetComponent<UITexture>().mainTexture = txture;
		nodes["LBTitle_Asia"].transform.GetComponent<UITexture>().MakePixelPerfect();
		nodes["LBTitle_Asia"].transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
	}

	/// <summary>
	/// Leaves only the Korean title node visible and loads no texture.
	/// </summary>
	public void SetKorTitleLogo()
	{
		nodes["LBTitle_Asia"].GameObject.SetActive(false);
		nodes["LBTitle"].GameObject.SetActive(false);
		nodes["LBTitle03_Kr"].GameObject.SetActive(true);		
	}

	private void SetTitleImageName()
	{
		string img_path = string.Empty;
		switch (Global.Info.Language)
		{
		case "JP":
		case "CT":
			img_path = "Atlas/Common/title_img02";
			break;
		case "KO":
			img_path = "Atlas/Common/title_img04";
			break;
		case "EN":
		case "CS":
			img_path = "Atlas/Common/title_img01";
			break;
		default:
			img_path = "Atlas/Common/title_img04";
			break;
		}
		img_path = "Atlas/Common/title_img02";
		Texture txture = Resources.Load(img_path) as Texture;
		// Turns on the background node and sizes it to the loaded texture.
		nodes["SPBG"].GameObject.SetActive(true);
		nodes["SPBG"].transform.GetComponent<UITexture>().mainTexture = txture;
		nodes["SPBG"].transform.GetComponent<UITexture>().MakePixelPerfect();
	}
}
