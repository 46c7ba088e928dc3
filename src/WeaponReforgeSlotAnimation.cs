/*
 * Runs a slot reel with NGUI tweens. object1 carries a spin tween and a stop tween, and object2
 * carries a repeating tween that counts the spins. PlaySlot resets everything and starts both
 * objects. Each time object2's tween ends, the count drops by one; at zero, the stop tween moves
 * object1 to the row for stopPos, and after a delay a sound may play before AniFinish is invoked.
 * WrapDataToItemList fills both label arrays from one list.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class WeaponReforgeSlotAnimation : MonoBehaviour {

    public delegate void SlotAniFinish();
    public SlotAniFinish AniFinish;

    [SerializeField]
    private UILabel[] labelsGrid;
    [SerializeField]
    private UILabel[] labelsGrid1; public GameObject object1, object2;
    TweenPosition tween1, tween2, tween3;
    float startPos1, startPos2, delay2, delay2_1, delay3;
    private bool isFirst = false;
    public int slotPlayCount = 5, stopPos = 1;
    public float loopDelay2 = 0.2f, stopSoundDelay = 0.5f;
    int slotCount;
    /// <summary>
    /// Runs only once and captures the tweens' starting y and delays. Because of this, later
    /// changes, such as the loop delay set in tween2Finish, are undone each time PlaySlot runs.
    /// </summary>
    public void SetValue() {
        if (isFirst) return;
        isFirst = true;
        if (tween1) startPos1 = tween1.from.y;
        if (tween2) {
            startPos2 = tween2.from.y;
            delay2 = tween2.delay;
        }
        if (tween3) delay3 = tween3.delay;
    }
    public void Init() {
        UITweener[] tween = object1.GetComponents<UITweener>();
        for (int i = 0; i < tween.Length; i++) {
            if (tween[i].tweenGroup == 50)//spring tween
                tween1 = (TweenPosition)tween[i];
            else if (tween[i].tweenGroup == 52) {//springStop tween
                tween3 = (TweenPosition)tween[i];
            }
        }
        tween2 = object2.GetComponent<TweenPosition>();
        SetValue();
        slotCount = slotPlayCount;
        object1.transform.localPosition = new Vector3(0, startPos1, 0);
        object2.transform.localPosition = new Vector3(0, startPos2, 0);
    }
    public void SetSlotNum(int slotNum) {
        object1.transform.localPosition = new Vector3(0, GetStopPosition(slotNum), 0);
    }
    public void PlaySlot() {
        Init();
        tween1.ResetToBeginning(); tween1.PlayForward();
        object2.SetActive(true);
        tween2.ResetToBeginning();
        tween3.delay = delay3;
        tween2.delay = delay2;
        // The finish handler is added only when none exists yet, so repeated PlaySlot calls do not
        // stack it.
        if (tween2.onFinished.Count <= 0) tween2.AddOnFinished(new EventDelegate(tween2Finish));
        tween2.PlayForward();
    }
    public void StopSlot() {
        // Returns early if Init has never found the spin tween.
        if (tween1 == null)
            return;
        object1.SetActive(true);
        tween1.ResetToBeginning();
        tween1.enabled = false;
        object2.SetActive(true);
        tween2.ResetToBeginning();
        tween2.enabled = false;
        tween3.ResetToBeginning();
        tween3.enabled = false;
    }
    void tween2Finish() {
        // With slotPlayCount 5, the handler sees the counts 5, 4, 3, 2, 1, 0 and -1. At 0 it
        // starts the stop tween and restarts the loop once more; at -1 it hides object2, so the
        // loop ends after seven plays.
        if (slotCount < 0) object2.SetActive(false);
        if (slotCount == 0) {
            float pos = GetStopPosition(stopPos);
            tween3.to = new Vector3(0, pos, 0);
            tween3.ResetToBeginning(); tween3.PlayForward();
            StartCoroutine(StopAudioPaly());
        }
        slotCount--;
        if (object2.activeSelf) {
            tween2.ResetToBeginning();
            tween2.delay = loopDelay2;
            tween2.PlayForward();
        }
    }
    IEnumerator StopAudioPaly() {
        yield return new WaitForSeconds(stopSoundDelay);
        if (GameOption.EffectSound) {
            AudioSource audio = GetComponent<AudioSource>();
            audio.Play();
        }
        // AniFinish is called whether or not the sound played.
        if (AniFinish != null) AniFinish();
    }
    float GetStopPosition(int slotNum) {
        float pos = 0;
        // Rows are 88 units apart, starting at -485: slot 1 gives -485, and slot 3 gives -309.
        pos = -485 + (slotNum - 1) * 88;
        return pos;
    }
    public void WrapDataToItemList(List<string> strs) {
        // Pads the caller's list in place, copying from its start, when it holds fewer than
        // labelsGrid.Length - 2 entries. For example, 7 labels and [a,b,c] turn the list into
        // a,b,c,a,b,c,a.
        if (labelsGrid.Length - 2 > strs.Count) {
            for (int i = labelsGrid.Length - strs.Count, j = 0; i > 0; i--, j++) {
                strs.Add(strs[j]);
            }
        }
        SetLabels(labelsGrid, strs);
        SetLabels(labelsGrid1, strs);
    }
    void SetLabels(UILabel[] ls, List<string> strs) {
        for (int i = 0; i < ls.Length; i++) {
            UILabel label = ls[i];
            // The first label shows the last entry and the last label shows the first entry; each
            // label i between them shows entry i-1.
            if (i == 0)
                label.text = strs[strs.Count - 1];
            else if (i == ls.Length - 1)
                label.text = strs[0];
            else label.text = strs[i - 1];
        }
    }
    public void SetStopPos(int n) {
        stopPos = n;
    }
}
