/*
 * Stores the nuclear fuel on/off choice in PlayerPrefs as 1 or 0. An unset key reads as 0, which
 * means off.
 */
using UnityEngine;

public static class LocalSaveInfoUtil
{
    public static void SetUserUseNuclearFuel(bool b)
    {
        PlayerPrefs.SetInt("USER_USE_NUCLEAR_FUEL", b ? 1 : 0);
    }

    public static bool GetUserUseNuclearFuel()
    {
        int i = PlayerPrefs.GetInt("USER_USE_NUCLEAR_FUEL");

        return i == 1 ? true : false;
    }
}
