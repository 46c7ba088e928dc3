using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One UI particle effect: the effect prefab is loaded under the given parent, and every particle
/// system on its direct children plays and stops together. A one-shot effect counts its play time,
/// so the owner can stop it once PlayTime reaches LifeTime.
/// </summary>
[System.Serializable]
public class EFUIPartclePlay
{
    private GameObject go;
    private List<ParticleSystem> particles = new List<ParticleSystem>();
    private bool isLoop;
    private float playTime;
    private float lifeTime;

    public GameObject Go { get { return go; } }
    public bool IsLoop { get { return isLoop; } }
    public float PlayTime { get { return playTime; } }

    /// <summary>
    /// The longest duration among the effect's particle systems.
    /// </summary>
    public float LifeTime { get { return lifeTime; } }

    public EFUIPartclePlay(Transform parent, string path)
    {
        go = Global.Manager.Resource.LoadUiResource(path);
        Global.Manager.UI.Util.SetChild(parent.gameObject, go);

        for (int i = 0; i < go.transform.childCount; i++)
        {
            ParticleSystem ps = go.transform.GetChild(i).GetComponent<ParticleSystem>();
            if (ps == null)
            {
                continue;
            }

            particles.Add(ps);
            lifeTime = Mathf.Max(lifeTime, ps.main.duration);
        }

        go.SetActive(false);
    }

    /// <summary>
    /// Starts the effect from the beginning; a looping effect keeps playing until Stop.
    /// </summary>
    public void Play(bool isLoop = false)
    {
        this.isLoop = isLoop;
        playTime = 0f;
        go.SetActive(true);

        for (int i = 0; i < particles.Count; i++)
        {
            particles[i].Play();
        }
    }

    /// <summary>
    /// Stops the particles and hides the effect, which makes it free for reuse.
    /// </summary>
    public void Stop()
    {
        for (int i = 0; i < particles.Count; i++)
        {
            particles[i].Stop();
        }

        go.SetActive(false);
    }

    public void UpdatePlayTime(float deltaTime)
    {
        playTime += deltaTime;
    }
}
