using UnityEngine;

/// <summary>
/// UI sound effect of a widget; the widget's click handler calls OnApply. Nothing plays while the
/// effect sound option is off.
/// </summary>
public class EFUISoundPlay : MonoBehaviour
{
    /// <summary>
    /// Row of the Sound table to play; 0 plays nothing.
    /// </summary>
    public int soundIdx = 0;
    public float volume = 1f;

    public void OnApply()
    {
        if (soundIdx == 0 || !GameOption.EffectSound)
        {
            return;
        }

        NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(soundIdx), volume);
    }
}
