/*
 * Base behaviour for game scenes. Its Start coroutine runs only once tables have finished loading:
 * it resets user events and pools, creates the scene's pool objects and starts the music. It then
 * calls OnGameStart, followed by OnGameTick once per frame until the object is disabled, when
 * OnLeave runs. Update turns mouse and Escape input into the virtual hooks, and the drag region
 * lets subclasses scroll the camera while a press is held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using DG.Tweening;
using Core.Utils;

public class GameBase : MonoBehaviour
{
	public int Sound;

	protected bool _run;
	protected AudioSource bgPlay;
	protected GAME_MODE eMode;

	private float delayTime;

	IEnumerator Start()
	{
		// If the tables are not yet loaded, the coroutine ends at once and no hook ever runs.
		_run = Core.Utils.Singleton<Table.Manager>.Inst.State == TABLE_LOAD.END;
		if( _run )
		{
			this.InitAudio();
			Global.Data.User.ResetEvent();
			Global.Pool.Reset();

			Global.Manager.Scene.UiPool = new GameObject( "__ui_pool" );
			Global.Manager.Scene.GoLocal = new GameObject( "__go_local" );
			Global.Manager.Scene.GoPool = GameManager.Inst.GoPool.gameObject;
			Global.Platform.Ads = GameManager.Inst.Ads;

			this.InitAudio();
			this.OnGameStart();

			// Expired pooled objects are first checked after 300 seconds, then every 30 seconds. A
			// tick exception is logged and the loop keeps going.
			long next = Global.Utils.Secs() + 300L;

			while( _run )
			{
				try{
					this.OnGameTick(Time.deltaTime);
					
					long presently = Global.Utils.Secs();
					if(next < presently)
					{
						next = presently + 30L;
						GameManager.Inst.GoPool.CheckExpireObject();
					}
				}
				catch(System.Exception e)
				{
					AppLogger.OnException(e, false);
				}
				yield return null;
			}
		}
	}
	
	
	private void OnDisable()
	{
		_run = false;
		this.OnLeave();
	}

	private void Update()
	{
		if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) ||Input.GetMouseButtonDown(2) )
			this.OnMouseDown();

		if(Input.GetMouseButtonUp(0))
			this.OnMouseUp();


		// Holding Escape repeats the back action about every 0.3 seconds; delayTime stops growing
		// once it reaches 1.
		if ( delayTime > 0.3f && Input.GetKey(KeyCode.Escape) )
		{
			Global.Manager.UI.Panel.BackBtnCtrl();				
			delayTime = 0f;
		}

		if ( delayTime < 1f )
		{
			delayTime += Time.deltaTime;
		}
			
		GameBaseUpdate();
	}

	protected void InitAudio()
	{
		// Sound 0 means no background music, and bgPlay stays unset.
		if(this.Sound == 0)
			return;

		this.bgPlay = GameManager.Inst.PlayBGM( this.Sound );
	}

	protected virtual void OnGameStart()
	{
	}

	protected virtual void OnGameTick(float tick)
	{
	}

	protected virtual void OnMouseDown()
	{
	}

	protected virtual void OnMouseUp()
	{
	}

	protected virtual void OnLeave()
	{
	}

	protected virtual void GameBaseUpdate()
	{

	}


	#region Move Background

	protected IEnumerator IEMoveBackground;
	protected IEnumerator IECancleBackground;
	protected bool press = false;

	protected void DragCameraMouseDown()
	{
		// A press is ignored during a rage event or while a drag coroutine is already running.
		if(Global.Manager.UI.Panel.RageEvnet > 0)
		{
			return;
		}

		if(null != IEMoveBackground)
			return;

		IEMoveBackground = this.MoveBackground();
		StartCoroutine( IEMoveBackground );
	}

	protected void DragCameraMouseUp()
	{
		try
		{
			if(!press)
				return;

			IECancleBackground = this.CancleMoveBackground();
			StopCoroutine( IEMoveBackground );
			StartCoroutine( IECancleBackground );
			
			IEMoveBackground = null;
			press = false;
		}
		catch(System.Exception e)
		{
			AppLogger.OnException(e, false);
		}
	}

	protected IEnumerator MoveBackground()
	{
		press = true;

		float prevXPos = Input.mousePosition.x;

		// 복귀 모션 취소	
		if(null != IECancleBackground)
		{
			StopCoroutine( IECancleBackground );
			IECancleBackground = null;
		}
		while(true)
		{
			float curXPos = Input.mousePosition.x;

			// prevXPos is never updated, so distance is measured from where the press began. Once
			// the pointer is over 100 pixels away, the camera moves by the drag speed every frame;
			// 150 pixels to the right, for example, gives -speed.
			if (Mathf.Abs(curXPos - prevXPos) > 100.0f)
			{
				float dragSpeed	= Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Camera_Drag_Speed"].Value;

				float sign = curXPos > prevXPos ? -1 : 1;
				
				Global.Manager.Battle.Now.DragMoveCamera(dragSpeed * sign);
			}
			yield return new WaitForEndOfFrame();
		}
	}

	protected IEnumerator CancleMoveBackground()
	{
		// Only clears the field after half a second; a new press within that time stops it early.
		yield return new WaitForSeconds(0.5f);
		IECancleBackground = null;
	}

	#endregion
}
