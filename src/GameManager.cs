using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using App.Enum;
using App.Net;
using Core.Utils;

/// <summary>
/// The game's root object, made in the Logo scene and kept for the whole run (DontDestroyOnLoad).
/// It holds the platform sign-in, the pooled-object root, the ads and the background music, and
/// every frame it drives the server link (ApiTrans) and the HTTP queue (TransQueue).
/// </summary>
public class GameManager : MonoBehaviour
{
	protected static GameManager inst = null;
	public static GameManager Inst { get { return inst; } }

	/// <summary>
	/// An ordinary stage win is reported to the server only every this many wins (see the
	/// ScenarioEnd/PlanetEnd counters); dance and weekly-raid stages report at once.
	/// </summary>
	public int ScenarioEndDelay = 5;

	protected GamePlatform platform;
	protected GoPool goPool;
	protected global::Platform.Ads ads;
	protected AudioSource bgm;

	protected const int LOG_LINES = 50;
	protected Queue<string> logs = new Queue<string>();

	public GamePlatform Platform { get { return platform; } }
	public GoPool GoPool { get { return goPool; } }
	public global::Platform.Ads Ads { get { return ads; } }

	private void Awake()
	{
		// A return to Logo builds the scene again; the first GameManager stays and the new one goes.
		if (inst != null && inst != this)
		{
			Destroy(gameObject);
			return;
		}
		inst = this;
		DontDestroyOnLoad(gameObject);

		Application.logMessageReceived += OnLogMessage;

		platform = gameObject.AddComponent<GamePlatform>();

		GameObject pool = new GameObject("GoPool");
		pool.transform.SetParent(transform);
		goPool = pool.AddComponent<GoPool>();

		ads = gameObject.AddComponent<global::Platform.Ads>();
		bgm = gameObject.AddComponent<AudioSource>();

		Global.Platform.Ads = ads;
		Global.Platform.IAP = gameObject.AddComponent<global::Platform.IAPStore>();
		Global.Platform.FBAuth = gameObject.AddComponent<global::Platform.FBAuth>();
	}

	private void Update()
	{
		Singleton<ApiTrans>.Inst.Work();
		Singleton<TransQueue>.Inst.Next();

		string scene = SceneManager.GetActiveScene().name;
		if (!string.IsNullOrEmpty(scene) && scene != Global.Manager.Scene.Now)
			Global.Manager.Scene.SetNow(scene);
	}

	/// <summary>
	/// Starts the game over from the Logo scene: tables stay loaded, so AppMain logs in again and
	/// reloads the account.
	/// </summary>
	public void Reload()
	{
		Global.Manager.UI.Panel.LoadScene("Logo", true);
	}

	#region BGM
	/// <summary>
	/// Plays the Sound table's clip as the looping background music (silent while the BGM option is
	/// off) and returns the source, so the game mode can fade it.
	/// </summary>
	public AudioSource PlayBGM(int sound)
	{
		AudioClip clip = Global.Manager.Resource.LoadAudioClip(sound);
		if (bgm.clip != clip)
		{
			bgm.Stop();
			bgm.clip = clip;
		}
		bgm.loop = true;
		bgm.volume = 1f;
		if (GameOption.Bgm && !bgm.isPlaying)
			bgm.Play();
		return bgm;
	}

	public void StopBGM()
	{
		bgm.Stop();
	}

	public void StartBGM()
	{
		if (bgm.clip != null && !bgm.isPlaying)
			bgm.Play();
	}
	#endregion

	/// <summary>
	/// A hero level-up is paid locally and queued in AssetApplyGold; the stage mode sends the queue
	/// now (at most every 5 s) instead of waiting for the next stage end.
	/// </summary>
	public void OnPcLevelUp()
	{
		App.Game.GameMode now = Global.Manager.Battle.Now;
		if (now.Mode == GAME_MODE.SCENARIO)
			((App.Game.Scenario)now).SyncForGolds(true);
		else if (now.Mode == GAME_MODE.PLANET)
			((App.Game.Planet)now).SyncForGolds(true);
	}

	/// <summary>
	/// A skill level-up is paid in karma locally first; the server gets it here and answers with
	/// the karma left.
	/// </summary>
	public void OnSkillLvUp(int charIdx, int seqNo, SKILL_KIND skillType, int level)
	{
		PcSkillLevelUp.Req req = new PcSkillLevelUp.Req(charIdx, seqNo, (int)skillType, level);
		Singleton<ApiTrans>.Inst.Push(req, delegate(string result, string reply, ReqBase reqBase) {
			if (result != "success")
				return;

			PcSkillLevelUp.Ack ack = NJson.Decode<PcSkillLevelUp.Ack>(reply);
			if (ack.remain != null)
				Global.Data.User.Assets[(ASSET)ack.remain.idx].SetCost(ack.remain.value);
		});
	}

	/// <summary>
	/// The last log lines, for the support mail.
	/// </summary>
	public string GetLogMessage()
	{
		return string.Join("\n", logs.ToArray());
	}

	protected void OnLogMessage(string condition, string stackTrace, LogType type)
	{
		logs.Enqueue(type == LogType.Exception ? condition + "\n" + stackTrace : condition);
		while (logs.Count > LOG_LINES)
			logs.Dequeue();
	}
}
