/*
 * Shows a lock-screen style overlay with the clock, date, stage number and battery level. The user
 * dismisses it by dragging an unlock slider. Init starts the refresh stopwatch and a coroutine
 * that, one frame later, looks up the labels and slider, hooks the drag-end handler and fills the
 * texts. The drag-end handler only picks a direction. Update then animates the slider toward 0 or
 * 1, calls EndPanel once it reaches the top, and separately refreshes the texts every ten seconds.
 */
namespace App.UI.Common
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Enum;
	using UI;
	public class BlackoutPanel : TSBasePanel
	{
		private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
		private System.Diagnostics.Stopwatch colonStopwatch = new System.Diagnostics.Stopwatch();
		
		private UILabel stageText;
		private UILabel colonText;
		private UILabel hourText;
		private UILabel minuteText;
		private UILabel dateText;
		private UILabel batteryText;
		private UISwipe slider;
		private UIProgressBar batteryProgress;
		
		private bool isColon;
		private int slideUpDown;

		public BlackoutPanel()
		{
		}

		public override void Init(UI_PANEL panel, params object[] data)
		{
			base.Init(panel, data);

			this.stopwatch.Start();
			this.colonStopwatch.Start();

			// Zero means no slide animation is running. The drag handler sets 1 (slide to unlock)
			// or -1 (slide back), and UpdateSwipe returns it to 0 when the slider reaches an end.
			this.slideUpDown = 0;
            StartCoroutine(SetUis());
		}

        System.Collections.IEnumerator SetUis()
        {
            yield return null;

            // The lookups and the onDragFinished subscription run only on the first Init of this
            // instance, so reopening reuses the cached references and does not add the handler
            // twice.
            if (slider == null)
            {
                this.slider = mainPanel.transform.Find("SliderGrp/Slider").GetComponent<UISwipe>();
                this.hourText = mainPanel.transform.Find("TimeGrp/HourLabel").GetComponent<UILabel>();
                this.minuteText = mainPanel.transform.Find("TimeGrp/MinuteLabel").GetComponent<UILabel>();
                this.colonText = mainPanel.transform.Find("TimeGrp/ColonLabel").GetComponent<UILabel>();
                this.dateText = mainPanel.transform.Find("TimeGrp/DateLabel").GetComponent<UILabel>();
                this.stageText = mainPanel.transform.Find("StageGrp/StageLabel").GetComponent<UILabel>();
                this.batteryText = mainPanel.transform.Find("BatteryGrp/BatteryLabel").GetComponent<UILabel>();
                this.batteryProgress = mainPanel.transform.Find("BatteryGrp/BatteryBar").GetComponent<UIProgressBar>();

                this.slider.onDragFinished += OnUnlockSliderDragFinished;
            }
            this.isColon = false;
            this.colonText.text = ":";

            this.slider.enabled = true;
            this.slider.value = 0f;
            this.stageText.text = Global.Data.User.Stage.ToString();
            this.slider.ForceUpdate();
            this.UpdateText();
        }

        private void OnUnlockSliderDragFinished()
        {
            // Drag ends that arrive while a slide is running are ignored. Releasing at 0.5 starts
            // the unlock slide, and releasing at 0.3 sends the slider back to 0.
            if (slideUpDown != 0)
                return;
            if (slider.value > 0.4f)
                this.slideUpDown = 1;
            else
                this.slideUpDown = -1;
        }

        /// <summary>
        /// stageText is null until SetUis has run, one frame after the first Init, so this must not
        /// be called before then.
        /// </summary>
        public void SetStageInfo(int stage)
		{
			this.stageText.text = stage.ToString();
		}

        void Update()
		{
			this.UpdateSwipe();
			
			// The texts refresh every ten seconds, so the minute display can lag the real clock by
			// up to that long.
			if(this.stopwatch.ElapsedMilliseconds > 10000)
			{
				this.stopwatch.Reset();
				this.stopwatch.Start();
				this.UpdateText();
            }
		}

		private void UpdateSwipe()
		{
			// At 3 units per second a full 0-to-1 travel takes about a third of a second, and from
			// a release at 0.5 the unlock completes in roughly 0.17 s.
			int speed = 3;
			if(this.slideUpDown == -1)
			{
				this.slider.value -= (Time.deltaTime * speed);
				if(this.slider.value < 0.001f)
				{
					this.slideUpDown = 0;
					this.slider.value = 0f;
				}
			}
			else if(this.slideUpDown == 1)
			{
				this.slider.value += (Time.deltaTime * speed);
				if(this.slider.value > 0.999f)
				{
					this.slideUpDown = 0;
					this.slider.value = 1f;

					this.slider.GetComponent<Collider>().enabled = false;
					this.slider.GetComponent<Collider>().enabled = true;

					EndPanel();
                }
			}
		}
        
		private void UpdateText()
		{			
			this.dateText.text = DateTime.Now.ToString(GameOption.CurrentCultureInfo.DateTimeFormat.LongDatePattern, GameOption.CurrentCultureInfo);
			
			// Two-digit padding, e.g. 9:05 shows as "09" and "05".
			this.hourText.text = string.Format("{0:00}", DateTime.Now.Hour);
			this.minuteText.text = string.Format("{0:00}", DateTime.Now.Minute);
			
			this.batteryProgress.value = UnityEngine.SystemInfo.batteryLevel;
			// batteryLevel is a 0 to 1 fraction, so 0.57 fills the bar to 0.57 and shows "57%".
			this.batteryText.text = string.Format("{0}%", UnityEngine.SystemInfo.batteryLevel * 100);
		}
	}
}
