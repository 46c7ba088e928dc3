using System;
using System.Collections;
using UnityEngine;
using App.Enum;
using Core.Utils;
using Spine.Unity;

/// <summary>
/// The battle background of a game mode: the StageBG map prefab (from "Background/", loaded
/// through App.Manager.Background), its ambient effect and animation, and the camera work that
/// goes with it. GameMode adds one to the GameManager object.
/// </summary>
public class Background : MonoBehaviour
{
	protected GameObject map;
	protected int mapId = 0;
	protected TBL.Data.CStageBG desc;
	protected Camera cam;
	protected float zoomSize = 0f;

	/// <summary>
	/// Loads the StageBG row's map. The same map already standing is kept as it is.
	/// </summary>
	public void Load(int mapId, Camera cam = null)
	{
		SetCamera(cam);
		if (map != null && this.mapId == mapId)
			return;

		desc = Singleton<Table.Manager>.Inst.Reader.StageBG[mapId];
		Show(desc.MapPrefab);
		this.mapId = mapId;

		if (!string.IsNullOrEmpty(desc.MapEffect))
			AddChild(desc.MapEffect);

		// A map with a skeleton loops the row's animation list (names and counts).
		SkeletonAnimation ani = map.GetComponentInChildren<SkeletonAnimation>();
		if (ani != null && desc.KeyNameLength > 0)
		{
			new App.UI.UIAnimationCtrl(ani, Global.Utils.ToKeyName(desc), Global.Utils.ToKeyTime(desc)).OnStart();
		}
	}

	/// <summary>
	/// Loads a map that is not in StageBG (the capsule kingdom ones), by its prefab name.
	/// </summary>
	public void Load(STRING name, Camera cam)
	{
		SetCamera(cam);
		Show(name.ToString());
		mapId = 0;
		desc = new TBL.Data.CStageBG();
	}

	protected void SetCamera(Camera cam)
	{
		this.cam = cam != null ? cam : Camera.main;
		if (this.cam != null)
			zoomSize = this.cam.orthographicSize;
	}

	protected void Show(string prefab)
	{
		if (map != null)
			Destroy(map);

		map = Instantiate(Global.Manager.Background.LoadResource(prefab));
		map.name = prefab;
		map.transform.position = Vector3.zero;
		map.SetActive(true);
	}

	protected GameObject AddChild(string prefab)
	{
		GameObject obj = Instantiate(Global.Manager.Background.LoadResource(prefab));
		obj.transform.SetParent(map.transform);
		obj.transform.localPosition = Vector3.zero;
		obj.SetActive(true);
		return obj;
	}

	/// <summary>
	/// Hidden while a stage jump plays over the screen.
	/// </summary>
	public bool Active
	{
		get { return map != null && map.activeSelf; }
		set
		{
			if (map != null)
				map.SetActive(value);
		}
	}

	/// <summary>
	/// Called with each camera step. The map stays in place; its far layer ("Far") goes along
	/// with the camera, so it looks far away.
	/// </summary>
	public void BgMove(float move)
	{
		if (map == null)
			return;

		Transform far = map.transform.Find("Far");
		if (far != null)
			far.Translate(move, 0, 0);
	}

	/// <summary>
	/// Timer callback at the start of a battle: the camera goes back to the zoom it had when the
	/// map was loaded.
	/// </summary>
	public void InitCameraZoom(object param, WaitTimer.eState st)
	{
		if (cam != null && zoomSize > 0f)
			cam.orthographicSize = zoomSize;
	}

	/// <summary>
	/// Timer callback at the start of a battle: plays the map's stage direction (MapDirect).
	/// </summary>
	public void InitStageDirect(object param, WaitTimer.eState st)
	{
		if (map == null || desc.ByteBuffer == null || string.IsNullOrEmpty(desc.MapDirect))
			return;

		AddChild(desc.MapDirect);
	}

	/// <summary>
	/// The defense battle opening: the caller moves and zooms the camera in right after this call;
	/// after delay seconds the camera goes back over duration seconds to where it stood at the
	/// call, then onEnd runs.
	/// </summary>
	public void PlayCameraInitAnimationDefeneseBattle(float delay, float duration, Action onEnd)
	{
		Camera main = Camera.main;
		if (main == null)
		{
			if (onEnd != null)
				onEnd();
			return;
		}
		StartCoroutine(CameraInitAnimation(main, main.transform.position, main.orthographicSize, delay, duration, onEnd));
	}

	protected IEnumerator CameraInitAnimation(Camera main, Vector3 pos, float size, float delay, float duration, Action onEnd)
	{
		yield return new WaitForSeconds(delay);

		Vector3 fromPos = main.transform.position;
		float fromSize = main.orthographicSize;
		float time = 0f;
		while (time < duration)
		{
			time += Time.deltaTime;
			float t = Mathf.Clamp01(time / duration);
			main.transform.position = Vector3.Lerp(fromPos, pos, t);
			main.orthographicSize = Mathf.Lerp(fromSize, size, t);
			yield return null;
		}

		if (onEnd != null)
			onEnd();
	}
}
