/*
 * Shows the result of opening eggs. Init passes a box id and up to five lists: kept pets, released
 * pets, and optional release grades. SetData flattens the pet lists into BoxGoods entries, binds
 * them to pooled icons in a wrap grid, and keeps one queued box id per entry. It then plays the
 * egg drop tween. From there OnCompleteEggEnter, OnCompleteEggHatch and each icon's scale-finished
 * handler chain one reveal after another, advancing nowIdx. When all entries are shown,
 * EndHatchEggAnim re-centres the grid and, at most once per opening, shows the auto-release result
 * panel.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using App.Net;

public class EggOpenReleasedPetInfo
{
    /// <summary>
    /// Source of a released-pet entry: tableId becomes BoxGoods.value and dealerId becomes
    /// BoxGoods.dealer.
    /// </summary>
    public int tableId;
    public int dealerId;
}

public class EggOpenPanel : TSBasePanel 
{
    Dictionary<string, App.UI.UnityNode> nodes;

    /// <summary>
    /// Box id of the egg on screen, taken from boxIdList and used to look up its sprite.
    /// </summary>
    private int boxIdx = 0;
    /// <summary>
    /// Icon nodes under the grid, one per reward slot. SetListItem only adds to this list, so it
    /// keeps the size of the largest result shown and is reused when the panel opens again.
    /// </summary>
    private List<App.UI.UnityNode> prefabPool;
    /// <summary>
    /// Rewards of the current opening in display order; each entry's idx equals its position.
    /// </summary>
    private List<BoxGoods> nowList;
    private EFUIWrapContent wrap;
	[SerializeField] private GameObject objOpenFx;
	[SerializeField] private GameObject objHatchFx;

    private GameObject grid;
    
    private List<long> petList1;
    private List<long> petList2;
    private List<EggOpenReleasedPetInfo> releasedPetList1;
    private List<EggOpenReleasedPetInfo> releasedPetList2;
    /// <summary>
    /// Grades handed in as data[5]. A non-empty list triggers the release popup and is added to the
    /// egg count.
    /// </summary>
    private List<int> releasedPetGradeList;

    /// <summary>
    /// Index in nowList of the next reward to reveal; OnCompleteEggHatch increments it once per
    /// call, including the final call that ends the sequence.
    /// </summary>
    private int nowIdx = 0;
    /// <summary>
    /// True until the first reward is revealed. While it is set, OnInitializeItem keeps recycled
    /// icons hidden so nothing shows before its hatch.
    /// </summary>
    private bool isReady = true;
    private bool isReleasedPopupShown = false;

    private int representBoxId;
    /// <summary>
    /// One entry per reward, all equal to representBoxId. SetCurrentEgg removes the first, and
    /// SetEndEvt treats an empty list as the end of the sequence.
    /// </summary>
    private List<int> boxIdList;

    private TweenPosition tpEggDrop;
    private TweenAlpha taEggEnter;
    private TweenAlpha taEggHatch;
    private TweenScale tsEggHatch;

    /// <summary>
    /// Node lookup, pools and the close handler are built only on the first Init; later Inits reuse
    /// them and just load new data.
    /// </summary>
    public override void Init( App.Enum.UI_PANEL panel, params object[] data ) {
        base.Init(panel, data);

        if ( nodes == null ) {
            nodes = new Dictionary<string, App.UI.UnityNode>();


            nodes = Global.Manager.UI.Util.GetAllChild(transform);

            grid = nodes["GOItemGrid"].GameObject;
            wrap = grid.GetComponent<EFUIWrapContent>();

            prefabPool = new List<App.UI.UnityNode>();
            nowList = new List<BoxGoods>();
            boxIdList = new List<int>();
            SetEvent();
        }

        // data[0] is the box id, data[1] and data[3] are kept pet ids, data[2] and data[4] are
        // released pets, and data[5] is optional.
        representBoxId = (int)data[0];
        releasedPetGradeList = new List<int>();
        if ( data.Length > 5)
        {
            releasedPetGradeList = (List<int>)data[5];
        }

        SetData((List<long>)data[1], (List<EggOpenReleasedPetInfo>)data[2], (List<long>)data[3],(List<EggOpenReleasedPetInfo>)data[4]);
    }

    public override void EndPanel()
    {
        base.EndPanel();
        isReleasedPopupShown = false;
        gameObject.SetActive(false);
    }

    public override void UpdateAsset( App.Enum.ASSET type )
    {
        base.UpdateAsset( type );
        SetAsset();
    }

    private void SetData(List<long> pets1, List<EggOpenReleasedPetInfo> releasedPets1, List<long> pets2, List<EggOpenReleasedPetInfo> releasedPets2) {
        // A non-empty pool means the panel was opened before, so old finish handlers, item data,
        // progress and the visible egg are reset first.
        if ( prefabPool.Count > 0 )
        {
            ClearOnFinish( );
            nowIdx = 0;
            isReady = true;
            nodes["SPEgg"].GameObject.SetActive(false);
            objHatchFx.SetActive( false );
        }

        tpEggDrop = nodes["SPEgg"].transform.GetComponent<TweenPosition>();
        TweenAlpha[] tas = nodes["SPEgg"].transform.GetComponents<TweenAlpha>();
        // The egg carries two TweenAlpha components: group 0 is the entry fade and any other group
        // is the hatch fade.
        for (int i = 0; i < tas.Length; i++) {
            if (tas[i].tweenGroup == 0) {
                taEggEnter = tas[i];
            } else {
                taEggHatch = tas[i];
            }
        }

        tsEggHatch = nodes["SPEgg"].transform.GetComponent<TweenScale>();

        petList1 = new List<long>();
        petList1 = pets1;
        petList2 = new List<long>();
        petList2 = pets2;
        releasedPetList1 = new List<EggOpenReleasedPetInfo>();
        releasedPetList1 = releasedPets1;
        releasedPetList2 = new List<EggOpenReleasedPetInfo>();
        releasedPetList2 = releasedPets2;

        // Example: 2 kept, 1 released, 0 and 0 in the second lists gives three queued box ids,
        // matching three nowList entries.
        boxIdList.Clear();

        for (int i = 0; i < petList1.Count; i++) {
            boxIdList.Add(representBoxId);
        }

        for (int i = 0; i < releasedPetList1.Count; i++) {
            boxIdList.Add(representBoxId);
        }

        for (int i = 0; i < petList2.Count; i++) {
            boxIdList.Add(representBoxId);
        }

        for (int i = 0; i < releasedPetList2.Count; i++) {
            boxIdList.Add(representBoxId);
        }
        
        SetAsset();

        SetRewardGoodsList();
        SetBoxIcon();
        DisActiveReBuyBtn();

        // Runs after SetRewardGoodsList because that call may create new icons, which would
        // otherwise be visible before their reveal.
        AllDisActive();

        wrap.SetFocusToCenter(nowIdx);

        StartOpenAnimationSequence();
    }

    /// <summary>
    /// Builds entries in the fixed order kept1, released1, kept2, released2. That order is the
    /// reveal order and the grid order.
    /// </summary>
    private void SetRewardGoodsList() {
        nowList.Clear();

        for ( int i = 0; i < petList1.Count; i++ ) {
            BoxGoods newData = new BoxGoods();
            newData.idx = 0;
            newData.count = 1;
            newData.value = petList1[i];
            newData.type = (int)App.Enum.PROP_TYPE.PET;
            nowList.Add(newData);
        }

        for ( int i = 0; i < releasedPetList1.Count; i++ ) {
            BoxGoods newData = new BoxGoods();
            newData.idx = 0;
            // Count -1 marks a released pet, while kept pets get 1. Only released entries carry a
            // dealer id.
            newData.count = -1;
            newData.value = releasedPetList1[i].tableId;
            newData.dealer = releasedPetList1[i].dealerId;
            newData.type = (int)App.Enum.PROP_TYPE.PET;
            nowList.Add(newData);
        }

        for (int i = 0; i < petList2.Count; i++) {
            BoxGoods newData = new BoxGoods();
            newData.idx = 0;
            newData.count = 1;
            newData.value = petList2[i];
            newData.type = (int)App.Enum.PROP_TYPE.PET;
            nowList.Add(newData);
        }

        for (int i = 0; i < releasedPetList2.Count; i++) {
            BoxGoods newData = new BoxGoods();
            newData.idx = 0;
            newData.count = -1;
            newData.value = releasedPetList2[i].tableId;
            newData.dealer = releasedPetList2[i].dealerId;
            newData.type = (int)App.Enum.PROP_TYPE.PET;
            nowList.Add(newData);
        }

        // Every entry is first given idx 0, so real positions are set here; FindIdxToGO and
        // OnInitializeItem rely on them.
        for ( int i = 0, cnt = nowList.Count; i < cnt; i++ ) {
            nowList[i].idx = i;
        }

        SetListItem( );
    }

    private void SetListItem( ) {


        // Creates icons only for slots the pool lacks. Example: pool 4 and 6 rewards creates 2;
        // pool 6 and 3 rewards creates none.
        for ( int i = prefabPool.Count; i < nowList.Count; i++ ) {
            AllcateIcon(nowList[i]);
        }

        wrap.onInitializeItem = OnInitializeItem;

        SortList( );
    }

    private void AllcateIcon( BoxGoods reward ) {
        GameObject icon = Global.Manager.Resource.LoadUiResource("UI/Reward/OpenEggGoodsItem");
        Global.Manager.UI.Util.SetChild(grid, icon);

        OpenEggGoodsItem eggRewardItem = icon.GetComponent<OpenEggGoodsItem>();
        eggRewardItem.Init(reward);
        prefabPool.Add(new App.UI.UnityNode( icon.transform ));
    }

    private void SortList() {
        wrap.SetMinMaxIndex(nowList.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    public void OnInitializeItem (GameObject go, int wrapIndex, int realIndex) {
        // The wrap can report negative real indices, so the absolute value is used; indices past
        // the list hide the icon.
        if ( nowList.Count > Mathf.Abs(realIndex) ) {
            OpenEggGoodsItem eggRewardItem = go.GetComponent<OpenEggGoodsItem>();
            BoxGoods data = nowList[Mathf.Abs(realIndex)];
            eggRewardItem.Init( data );
            go.name = data.value.ToString( );
            if ( isReady ) {
                go.SetActive( false );
            } else {
                go.SetActive( true );
            }
        } else {
            go.SetActive( false );
        }
    }

    #region Animation
    private void AllDisActive( ) {
        for (int i = 0, iMax = prefabPool.Count; i < iMax; i++) {
            prefabPool[i].GameObject.SetActive( false );
        }
    }

    /// <summary>
    /// Starts the visual chain with one egg taken from the queue; the rest of the sequence
    /// continues through the tween completion callbacks.
    /// </summary>
    private void StartOpenAnimationSequence() {
        objOpenFx.SetActive( false );
        SetCurrentEgg( );
        tpEggDrop.ResetToBeginning( );
        tpEggDrop.PlayForward( );
        taEggEnter.ResetToBeginning( );
        taEggEnter.PlayForward( );
    }

    private void SetCurrentEgg() {
        // With no queued box the egg is left hidden and unchanged.
        if ( boxIdList.Count <= 0 ) {
            return;
        }
        nodes["SPEgg"].GameObject.SetActive( true );

        boxIdx = boxIdList[0];
        boxIdList.RemoveAt( 0 );
        var boxInfo = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[boxIdx];
        nodes["SPEgg"].Sprite.spriteName = boxInfo.SmallIconSprite;
        nodes["SPEgg"].GameObject.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Plays the hatch fade and scale together and turns on the opening effect.
    /// </summary>
    public void OnCompleteEggEnter()
    {
		taEggHatch.ResetToBeginning();
		taEggHatch.PlayForward();

		tsEggHatch.ResetToBeginning();
		tsEggHatch.PlayForward();

		objOpenFx.SetActive( true );
    }

    /// <summary>
    /// Reveals the reward at nowIdx and registers a finish handler that calls back here. Once
    /// nowIdx reaches the list size, it ends the sequence instead.
    /// </summary>
    public void OnCompleteEggHatch()
    { 
        objHatchFx.SetActive( true );
		if (nowIdx < nowList.Count) {
			try {
				// From here on, recycled grid items are shown rather than hidden.
				isReady = false;
				var go = FindIdxToGO();
				TweenScale ts = go.TweenScale;
				EFUIPartclePlay partclePlay = go.transform.GetComponent<OpenEggGoodsItem>().partclePlay;

				SetEndEvt(ts);
				go.GameObject.SetActive(true);
				wrap.SetFocusToCenter(nowIdx);

				ts.ResetToBeginning();
				ts.PlayForward();

				partclePlay.Play(false);
			} catch (UnityEngine.UnityException e) {
				Core.Utils.AppLogger.Warn(e.Message + "");
			}
		} else {
			EndHatchEggAnim();
		}
		nowIdx++;
    }

    private void EndHatchEggAnim()
    {
		// For fewer than six revealed items the grid centres on the middle one, for example nowIdx
		// 5 centres on ceil(2.5) = 3. Otherwise clipping is reset.
		if(nowIdx < 6){
			wrap.SetFocusToCenter((int)Mathf.Ceil(nowIdx / 2f));
		}else{
			wrap.ResetClipping();
		}
        ShowReleasedPopup();
	}

    private void ShowReleasedPopup() {
        // The flag keeps the popup from opening twice when both the animation end and the close
        // button reach here. EndPanel clears it.
        if (releasedPetGradeList.Count > 0 && !isReleasedPopupShown) {
            isReleasedPopupShown = true;
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.PET_AUTO_RELEASE_RESULT_PANEL, releasedPetGradeList);
        }
    }

    /// <summary>
    /// Scale의 애니메이션이 종료 됬을 때 다음 아이템의 애니메이션 실행
    /// </summary>
    private void SetEndEvt(TweenScale ts) {
        // Only SetCurrentEgg removes from boxIdList, so after the first egg it holds count - 1
        // ids. Example: 1 reward leaves it empty and ends at once; 3 rewards leave 2, so reveals
        // repeat until OnCompleteEggHatch's bounds check ends them.
        ts.onFinished.Add(new EventDelegate(() => {
            if ( boxIdList.Count <= 0 ) {
                EndHatchEggAnim();
            } else {
                OnCompleteEggHatch();
            }
        }));
    }

    /// <summary>
    /// Handlers added by SetEndEvt accumulate on pooled tweens, so they must be cleared before a
    /// new opening.
    /// </summary>
    private void ClearOnFinish() {
        for ( int i = 0, iMax = prefabPool.Count; i < iMax; i++ ) {
            prefabPool[i].TweenScale.onFinished.Clear();
            prefabPool[i].transform.GetComponent<OpenEggGoodsItem>().ClearData();
        }
    }

    private App.UI.UnityNode FindIdxToGO() {
        for (int i = 0, iMax = prefabPool.Count; i < iMax ; i++) {
            // Entries whose OpenEggGoodsItem idx is -1 are skipped. Returns null when no pooled
            // icon matches nowIdx.
            if ( prefabPool[i].transform.GetComponent<OpenEggGoodsItem>().idx == -1 )
                continue;
            
            if ( prefabPool[i].transform.GetComponent<OpenEggGoodsItem>().idx == nowIdx )
                return prefabPool[i];
        }
        return null;
    }
    #endregion

    #region Asset and Event
    private void SetAsset( ) {
        // Pets counts only kept ones; eggs adds released entries and grades. Example: 3 kept, 1
        // released, 2 grades gives 3 pets and 6 eggs.
        var countOfPets = petList1.Count + petList2.Count;
        nodes["LBGuideNumOfPets"].Label.text = string.Format( Global.Manager.UI.Util.UIText( "UI_HATCH_RESULT_PET" ), countOfPets );
        var countOfEggs = countOfPets + releasedPetList1.Count + releasedPetList2.Count + releasedPetGradeList.Count;
        nodes["LBGuideNumOfEggs"].Label.text = string.Format( Global.Manager.UI.Util.UIText( "UI_Hatch_ResultCount" ), countOfEggs );
    }

    private void SetBoxIcon( ) {
    }

    private void DisActiveReBuyBtn() {
        nodes["GOReopenBtnGrp"].GameObject.SetActive(false);
    }

    private void SetReBuyBtn() {

    }

    private void SetEvent() {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
    }

    public override void ClickCloseBtn( GameObject go = null )
    {
        ShowReleasedPopup();
        EndPanel();
    }

    private void BuyBox( GameObject go ) {


    }

    protected void BuyBoxResp( ShopBuyBox.Ack ack ) 
    {
        
    }
    #endregion

    /// <summary>
    /// One reward row: value is the pet id or table id, and count is 1 for kept or -1 for released.
    /// </summary>
    public class BoxGoods {
        public int idx;
        public int type;
        public long value;
        public int dealer;
        public int count;

    }

}
