using UnityEngine;

namespace Core.Utils
{
	/// <summary>
	/// The bar over a unit: the filled sprite shows the share of HP left, and the icon sprites show
	/// the icons of the unit's buffs, in order, the unused ones hidden.
	/// </summary>
	public class HpBar : MonoBehaviour
	{
		[SerializeField] private UISprite bar;
		[SerializeField] private UISprite[] buffIcons;

		private App.Unit.GameUnit unit;

		public void Init(App.Unit.GameUnit unit)
		{
			this.unit = unit;
			MoveBar(1f);
			ApplyBuffIcon();
		}

		public void MoveBar(float rate)
		{
			bar.fillAmount = Mathf.Clamp01(rate);
		}

		public void ApplyBuffIcon()
		{
			if (buffIcons == null)
				return;
			App.BuffList buffs = unit.Buffs;
			int shown = 0;
			for (int i = 0; buffs != null && i < buffs.Count && shown < buffIcons.Length; i++)
			{
				if (string.IsNullOrEmpty(buffs[i].Icon))
					continue;
				buffIcons[shown].spriteName = buffs[i].Icon;
				buffIcons[shown].gameObject.SetActive(true);
				shown++;
			}
			for (; shown < buffIcons.Length; shown++)
				buffIcons[shown].gameObject.SetActive(false);
		}
	}
}
