using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's options as the game reads them: music and sound follow the account's Option
/// (1 = on), the effects switch and the frame rate are kept on the device.
/// </summary>
public static class GameOption
{
	const string KEY_FX_OFF = "OPTION_FX_OFF";
	const string KEY_FRAME_RATE = "OPTION_FRAME_RATE";

	public static bool Bgm
	{
		get { return Global.Data.User.Option.BackMusic == 1; }
	}

	public static bool EffectSound
	{
		get { return Global.Data.User.Option.EffectMusic == 1; }
	}

	/// <summary>
	/// Effects show unless the saved switch says off (1).
	/// </summary>
	public static bool ShowEffect
	{
		get { return GetOptionSavedShowFxOff() == 0; }
	}

	public static int GetOptionSavedShowFxOff()
	{
		return PlayerPrefs.GetInt(KEY_FX_OFF, 0);
	}

	public static void SetShowFx(int off)
	{
		PlayerPrefs.SetInt(KEY_FX_OFF, off);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// 30, 45 or 60 frames a second; a change applies at once and is kept.
	/// </summary>
	public static int FrameRate
	{
		get { return PlayerPrefs.GetInt(KEY_FRAME_RATE, 60); }
		set
		{
			PlayerPrefs.SetInt(KEY_FRAME_RATE, value);
			PlayerPrefs.Save();
			Application.targetFrameRate = value;
		}
	}

	public static CultureInfo CurrentCultureInfo
	{
		get { return CultureInfo.CurrentCulture; }
	}
}
