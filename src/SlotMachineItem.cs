/*
 * Runs a slot animation. object2 and object3 loop by restarting their position tweens on each
 * finish, while object1 carries a spin tween and a stop tween, told apart by tween group. PlaySlot
 * calls Init to cache the tweens and reset the countdown, then starts the loops. Each finish of
 * tween2_1 decrements slotCount. At zero, tween3 slides object1 to the row chosen by stopPos, and
 * a coroutine later raises AniFinish and plays the stop sound. StopSlot halts all tweens at their
 * start.
 */
using App.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlotMachineItem : MonoBehaviour
{
    public GameObject object1;
    public GameObject object2;
    public GameObject object3;

    TweenPosition tween1;
    TweenPosition tween2;
    TweenPosition tween2_1;
    TweenPosition tween3;

    float startPos1 = 0f;
    float startPos2 = 0f;
    float startPos2_1 = 0f;
    float startPos3 = 0f;

    float delay2 = 0f;
    float delay2_1 = 0f;
    float delay3 = 0f;

    public int slotPlayCount = 5;
    public int stopPos = 1;

    public float loopDelay2 = 0.2f;
    public float loopDelay2_1 = 0.2f;

    public float stopSoundDelay = 0.5f;

    public delegate void SlotAniFinish();
    public SlotAniFinish AniFinish;

    /// <summary>
    /// Guards SetValue so the start positions and designer delays are read from the tweens only
    /// once, before later plays overwrite the delays.
    /// </summary>
    bool isFirst = false;

    int slotCount = 0;

    public void SetValue()
    {
        if (isFirst)
            return;

        isFirst = true;

        if (tween1)
        {
            startPos1 = tween1.from.y;
        }
        if (tween2)
        {
            startPos2 = tween2.from.y;
            delay2 = tween2.delay;
        }
        if (tween2_1)
        {
            startPos2_1 = tween2_1.from.y;
            delay2_1 = tween2_1.delay;
        }
        if (tween3)
        {
            startPos3 = tween3.from.y;
            delay3 = tween3.delay;
        }
    }

    // Use this for initialization
    public void Init()
    {
        UITweener[] tween = object1.GetComponents<UITweener>();

        for (int i = 0; i < tween.Length; ++i)
        {
            // Both tweens on object1 are cast to TweenPosition, so a UITweener of another type in
            // group 50 or 52 would throw here.
            if(tween[i].tweenGroup == 50)
                tween1 = (TweenPosition)tween[i];
            else if(tween[i].tweenGroup == 52)
                tween3 = (TweenPosition)tween[i];
        }
        tween2 = object2.GetComponent<TweenPosition>();
        tween2_1 = object3.GetComponent<TweenPosition>();


        SetValue();

		// Each play restarts the countdown. For example, slotPlayCount 5 lets tween2_1 loop
		// through counts 5 to 1 and start the stop on its sixth finish.
		slotCount = slotPlayCount;

        object1.transform.localPosition = new Vector3(0f, startPos1);
        object2.transform.localPosition = new Vector3(0f, startPos2);
        object3.transform.localPosition = new Vector3(0f, startPos3);
	}

    public void SetSlotNum(int slotNum)
    {
        object1.transform.localPosition = new Vector3(0f, GetStopPosition(slotNum));
    }

    /// <summary>
    /// Play Slot
    /// </summary>
    /// 
    public void PlaySlot()
    {
        Init();
        tween1.ResetToBeginning();
        tween1.PlayForward();

        object2.SetActive(true);
        tween2.ResetToBeginning();

        object3.SetActive(true);
        tween2_1.ResetToBeginning();
        tween3.delay = delay3;

        tween2.delay = delay2;
        // Handlers are added only when none exist, so repeated PlaySlot calls do not stack finish
        // callbacks.
        if (tween2.onFinished.Count <= 0)
            tween2.AddOnFinished(tween2Finish);

        tween2_1.delay = delay2_1;
        if(tween2_1.onFinished.Count <= 0)
            tween2_1.AddOnFinished(tween2_1Finish);

        tween2.PlayForward();
        tween2_1.PlayForward();
    }

    /// <summary>
    /// Stop Slot
    /// </summary>
    /// 
    public void StopSlot()
    {
        // tween1 is null until Init has run, so calling StopSlot before any play does nothing.
        if (tween1 == null)
            return;

        object1.SetActive(true);
        tween1.ResetToBeginning();
        tween1.enabled = false;

        object2.SetActive(true);
        tween2.ResetToBeginning();
        tween2.enabled = false;

        object3.SetActive(true);
        tween2_1.ResetToBeginning();
        tween2_1.enabled = false;

        tween3.ResetToBeginning();
        tween3.enabled = false;
    }

    void tween2Finish()
    {
        // Once the countdown is below zero the object is hidden, but the tween keeps restarting,
        // now with loopDelay2.
        if (slotCount < 0)
        {
            object2.SetActive(false);
        }
        tween2.ResetToBeginning();
        tween2.delay = loopDelay2;
        tween2.PlayForward();
    }

    void tween2_1Finish()
    {
        if(slotCount < 0)
        {
            object3.SetActive(false);
        }


		if (slotCount == 0)
		{
			float toPos = GetStopPosition(stopPos);

			tween3.to = new Vector3(0, toPos);
			tween3.ResetToBeginning();
			tween3.PlayForward();

			// The callback and the sound wait stopSoundDelay seconds after the stop tween starts.
			StartCoroutine(StopAudioPaly());

		}

		slotCount--;
		tween2_1.ResetToBeginning();
		tween2_1.delay = loopDelay2_1;
		tween2_1.PlayForward();
		
	}

    IEnumerator StopAudioPaly()
    {
        yield return new WaitForSeconds(stopSoundDelay);

        if (AniFinish != null)
            AniFinish();

        if (GameOption.EffectSound == true)
        {
            AudioSource audio = GetComponent<AudioSource>();
            audio.Play();
        }
    }

    float GetStopPosition(int slotNum)
    {
        float toPos = 0f;

        // Slots 1 to 5 map to -88 through 88 in steps of 44, so slot 4 gives 44. Any other value
        // gives 0, the same as slot 3.
        switch (slotNum)
        {
            case 1: toPos = -88; break;
            case 2: toPos = -44; break;
            case 3: toPos = 0; break;
            case 4: toPos = 44; break;
            case 5: toPos = 88; break;
        }

        return toPos;
    }





}
