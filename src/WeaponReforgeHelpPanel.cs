/*
 * Shows a paged help popup. Each serialized Page holds localization keys that SetPage resolves
 * into the title and description labels. Next advances and wraps to the first page, and Close ends
 * the panel.
 */
using UnityEngine;

public class WeaponReforgeHelpPanel : TSBasePanel
{
		[System.Serializable]
		public class Page
		{
				[SerializeField]
				private string		localizedKeyTitle;
				
				[SerializeField]
				private string		localizedKeyDescription;

				public string	LocalizedKeyTitle			{ get { return this.localizedKeyTitle; } }
				public string	LocalizedKeyDescription		{ get { return this.localizedKeyDescription; } }
		}

		[SerializeField]
		private Page[]												pages				= null;

		[SerializeField]
		private UIButton											buttonClose			= null;
		[SerializeField]
		private UIButton											buttonNext			= null;

		[SerializeField]
		private UILabel												labelTitle			= null;
		[SerializeField]
		private UILabel												labelDesc			= null;

		/// <summary>
		/// Set to 1 after the first Init so the button handlers are registered once, even when the
		/// panel is opened again.
		/// </summary>
		private int													isInit				= 0;

		private int													descIdx				= 0;

		public override void Init (App.Enum.UI_PANEL panel, params object[] data)
		{
				base.Init (panel, data);
				if (this.isInit.Equals (0))
				{
						this.isInit 					= 1;

						EventDelegate.Add (this.buttonClose.onClick, this.OnClickButtonClose);
						EventDelegate.Add (this.buttonNext.onClick, this.OnClickButtonNext);
				}

				// Each opening starts at the first page, and SetPage indexes pages, so the array
				// must not be empty.
				this.descIdx = 0;
				this.SetPage ();
		}

		private void SetPage ()
		{
				Page page 				= this.pages [this.descIdx];
				this.labelTitle.text	= Global.Manager.UI.Util.UIText (page.LocalizedKeyTitle);
				this.labelDesc.text		= Global.Manager.UI.Util.UIText (page.LocalizedKeyDescription);
		}

		private void OnClickButtonClose ()
		{
				this.EndPanel ();
		}

		private void OnClickButtonNext ()
		{
				// With 3 pages the order is 0 → 1 → 2 → 0.
				this.descIdx = (this.descIdx + 1) >= this.pages.Length ? 0 : this.descIdx + 1;
				this.SetPage ();
		}
}
