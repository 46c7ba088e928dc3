/*
 * Tracks the game's UI panels: which prefab each panel id loads, which panel objects are loaded,
 * which ids are open, and which panels the back button can close. It also routes game events to
 * open panels. ShowPanel fills the id table on first use and loads and caches the panel object
 * under a persistent UI root through LoadPanel. It then initialises the panel's BasePanel and adds
 * it to the pause and rage counters, which ClosePanel lowers again. The open-id list changes
 * through SetActivePanel and RemoveActivePanel, and most event methods forward to a panel only
 * when its id is in that list. LoadScene tears down the UI and clears every table before a scene
 * change, and StartPanel then opens the base panels for the new scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Core.BigInt;
using Core.Utils;

using App.Manager;
using App.Unit;
using App.Enum;
using static App.Data.Guild;
using UnityEngine.SceneManagement;
using App.UI.Common;
using Core;

namespace App.UI
{
    /// <summary>
    /// Several methods reach panels through Global.Manager.UI.Panel instead of through this
    /// instance, so those calls act on whatever object that path returns.
    /// </summary>
    public class Panel
    {
        /// <summary>
        /// Per-id settings read by ShowPanel and ClosePanel: the resource path passed to
        /// LoadUiResource and four flags that default to false.
        /// </summary>
        public class UIPanelData
        {
            /// <summary>
            /// Prefab resource path; several ids may share one path and still get separate objects,
            /// because loadedPanel is keyed by id rather than by path.
            /// </summary>
            public string path;
            /// <summary>
            /// When true, ShowPanel pushes the panel's BasePanel onto stackClickUI and ClosePanel
            /// takes it off, so BackBtnCtrl can close the panel.
            /// </summary>
            public bool isAutoClose;
            /// <summary>
            /// When true, showing the panel pauses the battle and raises GameStop, but only while
            /// both the stage and reborn limits checked in ShowPanel hold.
            /// </summary>
            public bool isStop;
            /// <summary>
            /// Read by ClosePanel only, in the branch taken when the stage or reborn limit fails:
            /// closing the panel then reactivates MainCamera and lowers GameStop.
            /// </summary>
            public bool isStopCamera;
            /// <summary>
            /// When true, the panel adds one to rageEvent while it is open.
            /// </summary>
            public bool isAbleRage;

            /// <summary>
            /// Arguments are positional in field order. For example, new UIPanelData(p, true,
            /// false, true) means auto-close, no pause, camera flag set and no rage count.
            /// </summary>
            public UIPanelData(string path, bool isAutoClose = false, bool isStop = false, bool isStopCamera = false, bool isAbleRage = false)
            {
                this.path = path;
                this.isAutoClose = isAutoClose;
                this.isStop = isStop;
                this.isStopCamera = isStopCamera;
                this.isAbleRage = isAbleRage;
            }
        }

        /// <summary>
        /// Backing field for UIRoot; CoroutineManager and LoadScene read this field directly, so
        /// UIRoot must have been accessed before either of them runs.
        /// </summary>
        private GameObject mUIRoot = null;
        /// <summary>
        /// Cached camera component of the UI root's child named Camera.
        /// </summary>
        private Camera mUICamera = null;
        /// <summary>
        /// Cached result of a scene search by name; Unity reports a destroyed object as equal to
        /// null, so after the old scene unloads, the MainCamera property searches again.
        /// </summary>
        private GameObject mMainCamera = null;
        private CoroutineManager mCoroutineManager = null;

        /// <summary>
        /// Id-to-settings table; it stays empty until the first ShowPanel calls InitPanel, and
        /// LoadScene empties it again.
        /// </summary>
        public Dictionary<UI_PANEL, UIPanelData> panelTable = new Dictionary<UI_PANEL, UIPanelData>();
        /// <summary>
        /// Ids of open panels in the order they were added; RomoveAllAvtivePanel closes from the
        /// end, and most event methods test membership here before touching loadedPanel.
        /// </summary>
        public List<UI_PANEL> activePanel = new List<UI_PANEL>();
        /// <summary>
        /// Cache of loaded panel objects by id; ClosePanel leaves entries in place, so a reopened
        /// panel reuses its object, and LoadScene clears the cache.
        /// </summary>
        public Dictionary<UI_PANEL, GameObject> loadedPanel = new Dictionary<UI_PANEL, GameObject>();
        /// <summary>
        /// BasePanel of each shown panel, added by ShowPanel and removed by ClosePanel; StartPanel
        /// and SkillEvt cast entries from here directly.
        /// </summary>
        public Dictionary<UI_PANEL, BasePanel> Control = new Dictionary<UI_PANEL, BasePanel>();
        /// <summary>
        /// Open auto-close panels in show order; BackBtnCtrl closes the last entry first.
        /// </summary>
        public List<BasePanel> stackClickUI = new List<BasePanel>();

        /// <summary>
        /// Panel ids queued for display; StartPanel pops one for Scenario or Planet.
        /// </summary>
        public Stack<UI_PANEL> stackPanel = new Stack<UI_PANEL>();

        /// <summary>
        /// Number of open pausing panels; ClosePanel resumes the battle only when this drops back
        /// to zero.
        /// </summary>
        private int GameStop = 0;
        /// <summary>
        /// Number of open panels whose isAbleRage is set, read through RageEvnet.
        /// </summary>
        private int rageEvent = 0;


        /// <summary>
        /// When set, the next same-scene reload in LoadScene or the next StageLoadEvt in Scenario
        /// or Planet rebuilds unit info and character buttons, then clears the flag.
        /// </summary>
        public bool PartyFlags = false;

        /// <summary>
        /// Created by the first ShowBlackoutPanel run; SetActivePanel refuses its id, and
        /// ClosePanel only hides it.
        /// </summary>
        public App.UI.Common.BlackoutPanel blackoutPanel = null;

        private GameObject logo = null;
        private GameObject titleScene = null;
        /// <summary>
        /// Last still image loaded by ShowStillImg.
        /// </summary>
        private GameObject nowStillImg = null;
        /// <summary>
        /// The running refresh enumerator, or null when stopped; it also guards against starting
        /// the refresh twice.
        /// </summary>
        private IEnumerator updateMimicCandy = null;
        /// <summary>
        /// Host whose StartCoroutine drives the periodic refresh.
        /// </summary>
        private MonoBehaviour mono = null;

        /// <summary>
        /// Loads the UI root on first access and marks it DontDestroyOnLoad, so the root and its
        /// panels outlive scene loads until LoadScene releases its children.
        /// </summary>
        public GameObject UIRoot
        {
            get
            {
                if (mUIRoot == null)
                {
                    mUIRoot = Global.Manager.Resource.LoadUiResource("UI/UI Root");
                    UnityEngine.Object.DontDestroyOnLoad(mUIRoot);
                }
                return mUIRoot;
            }
        }

        /// <summary>
        /// Looked up under UIRoot, so reading this also creates the UI root if needed.
        /// </summary>
        public Camera UICamera
        {
            get
            {
                if (mUICamera == null)
                {
                    mUICamera = UIRoot.transform.Find("Camera").GetComponent<Camera>();
                }
                return mUICamera;
            }
        }

        /// <summary>
        /// Searched by the object name Main Camera and cached until Unity reports the cached object
        /// as null.
        /// </summary>
        public GameObject MainCamera
        {
            get
            {
                if (mMainCamera == null)
                {
                    mMainCamera = GameObject.Find("Main Camera");
                }
                return mMainCamera;
            }
        }

        /// <summary>
        /// Adds the component to mUIRoot on first access; mUIRoot must already exist, since the
        /// field is read directly rather than through UIRoot.
        /// </summary>
        public CoroutineManager CoroutineManager
        {
            get
            {
                if (mCoroutineManager == null)
                {
                    mCoroutineManager = mUIRoot.AddComponent<CoroutineManager>();
                }
                return mCoroutineManager;
            }
        }

        /// <summary>
        /// Current count of open rage-enabled panels.
        /// </summary>
        public int RageEvnet
        {
            get { return rageEvent; }
        }

        /// <summary>
        /// Unity's object truth test makes a missing or destroyed blackout panel count as not
        /// shown; otherwise it must be active in the hierarchy.
        /// </summary>
        public bool IsShowBlackoutPanel
        {
            get { return blackoutPanel && blackoutPanel.gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// Fills panelTable with each id's prefab path and flags. Dictionary.Add throws on a
        /// repeated key, so this must run only on an empty table, which ShowPanel checks before
        /// calling it. Ids such as NETWORK_NOT_REACHED, APPLICATION_QUIT and APPLICATION_UPGRADE
        /// share the PopupPanel prefab but keep separate objects in loadedPanel.
        /// </summary>
        private  void InitPanel()
        {
            panelTable.Add(UI_PANEL.MAIN_PANEL, new UIPanelData("UI/MainPanel"));
            panelTable.Add(UI_PANEL.ASSET_PANEL, new UIPanelData("UI/AssetPanel"));
            panelTable.Add(UI_PANEL.GAME_INFO_PANEL, new UIPanelData("UI/GameInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.GAME_QUIT_PANEL, new UIPanelData("UI/Common/GameQuitPanel", true, true));
            panelTable.Add(UI_PANEL.TERMS_PANEL, new UIPanelData("UI/Common/TermsPanel"));
            panelTable.Add(UI_PANEL.GRADE_UP_PANEL, new UIPanelData("UI/Common/GradeUpPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.WEAPON_UPGRADE_PANEL, new UIPanelData("UI/Weapon/WeaponUpPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.COLLECTION_PANEL, new UIPanelData("UI/Common/ColletionPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.BUY_ITEM_INFO_PNAEL, new UIPanelData("UI/Shop/BuyItemInfoPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.RETRUN_PANEL, new UIPanelData("UI/Common/ReturnPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.RETRUNED_PANEL, new UIPanelData("UI/Common/ReturnedPanel", true, false, true));
            panelTable.Add(UI_PANEL.ACCOUNT_INFO_PANEL, new UIPanelData("UI/Account/AccountInfoPanel2", true, true, false, true));
            panelTable.Add(UI_PANEL.ACHI_PANEL, new UIPanelData("UI/Achi/AchiPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.OFFLINE_REWARD_PANEL, new UIPanelData("UI/Common/OfflineRewardPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.BOX_OPEN_PANEL, new UIPanelData("UI/Shop/BoxOpenPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.OPTION_PANEL, new UIPanelData("UI/Common/OptionPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.NICK_NAME_PANEL, new UIPanelData("UI/Common/NickNamePanel", true, true, false, true));
            panelTable.Add(UI_PANEL.BATTEL_BOX_PANEL, new UIPanelData("UI/BattleBoxInfoPanel"));
            panelTable.Add(UI_PANEL.SYSTEM_POPUP_PANEL, new UIPanelData("UI/Common/SystemPopupPanel"));
            panelTable.Add(UI_PANEL.RETURN_KARMA_PANEL, new UIPanelData("UI/Common/ReturnKarmaPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.COSUTME_INFO_PANEL, new UIPanelData("UI/Character/CostumeInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.CHARACTER_INFO_PANEL, new UIPanelData("UI/Character/CharacterInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.AUTO_PREVENTION_POPUP_PANEL, new UIPanelData("UI/Common/AutoPreventionPopupPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.RETURN_RESERVATION_PANEL, new UIPanelData("UI/Common/ReturnReservationPanel", true, true, false, true));
            // ShowBlackoutPanel reads only this entry's path.
            panelTable.Add(UI_PANEL.BLACKOUT_PANEL, new UIPanelData("UI/Common/BlackoutPanel"));
            panelTable.Add(UI_PANEL.REWARD_PANEL, new UIPanelData("UI/Reward/RewardPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.QUIZ_PANEL, new UIPanelData("UI/Reward/QuizPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.REWARD_INFO_PANEL, new UIPanelData("UI/Reward/RewardInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.FACEBOOK_SHARE_PANEL, new UIPanelData("UI/Reward/FackbookSharePanel", true, true, true, true));
            // =================================================================================================
            panelTable.Add(UI_PANEL.DUNGEON_PANEL, new UIPanelData("UI/DgPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.DUNGEON_REWARD_INFO_PANEL, new UIPanelData("UI/Dungeon/DgRewardInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.DUNGEON_GOLD_REWARD_INFO_PANEL, new UIPanelData("UI/Dungeon/DgGoldRewardInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.DUNGEON_KEY_BUY_PANEL, new UIPanelData("UI/Dungeon/DgKeyBuyPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.DUNGEON_PARTY_PANEL, new UIPanelData("UI/DgPartyPanel", true, false, false, true));
            panelTable.Add(UI_PANEL.DUNGEON_QUIT_PANEL, new UIPanelData("UI/Dungeon/DgQuitPanel", true, false, false, true));
            panelTable.Add(UI_PANEL.DUNGEON_MAIN_PANEL, new UIPanelData("UI/Dungeon/DgMainPanel"));
            panelTable.Add(UI_PANEL.DUNGEON_FORK_PANEL, new UIPanelData("UI/Dungeon/DgForkPanel", false, false, false, true));
            panelTable.Add(UI_PANEL.DUNGEON_REWARD_RESET_PANEL, new UIPanelData("UI/Dungeon/DgRewardResetPanel", true));
            panelTable.Add(UI_PANEL.DUNGEON_CLEAR_PANEL, new UIPanelData("UI/Dungeon/DgClearPanel", false, false, false, true));
            panelTable.Add(UI_PANEL.DUNGEON_PARTY_SELECT_PANEL, new UIPanelData("UI/Dungeon/DgPartyListPanel", false, false, false, true));
            panelTable.Add(UI_PANEL.INFO_POPUP_PANEL, new UIPanelData("UI/Dungeon/InfoPopupPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.DUNGEON_CLEAR_CHAIN_PANEL, new UIPanelData("UI/Dungeon/DgClearChainPanel", false, false, false, true));
            // =================================================================================================
            panelTable.Add(UI_PANEL.SHOP_PANEL, new UIPanelData("UI/ShopPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.PVP_SHOP_SINGLE_INFO_PANEL, new UIPanelData("UI/Shop/PvPShopSingleInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.GAMESPEED_SHOP_PANEL, new UIPanelData("UI/Shop/GameSpdSalePanel", true, true, true, true));
            panelTable.Add(UI_PANEL.CHARACTER_SHOP_PANEL, new UIPanelData("UI/Shop/CharSalePanel", true, true, true, true));
            panelTable.Add(UI_PANEL.AD_FREE_PANEL, new UIPanelData("UI/Common/FreeADPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.BUFF_SHOP_BUY_PANEL, new UIPanelData("UI/Shop/BuffShopBuyPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.HOTDEAL_PANEL, new UIPanelData("UI/Shop/HotDealPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.SINGLE_WEAPON_BUY_PANEL, new UIPanelData("UI/Shop/SingleWeaponBuyPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.RAID_SHOP_SINGLE_INFO_PANEL, new UIPanelData("UI/Shop/RaidShopSingleInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.BUY_PACKAGE_INFO_PANEL, new UIPanelData("UI/Shop/BuyPackageInfoPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.MONTHLY_VIP_SHOW_PANEL, new UIPanelData("UI/Shop/MonthlyVIPShowPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.MONTHLY_VIP_INFO_PANEL, new UIPanelData("UI/Shop/MonthlyVIPInfoPanel", true, true, true, true));
            // =================================================================================================
            panelTable.Add(UI_PANEL.POPUP_PANEL, new UIPanelData("UI/Common/PopupPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.ALERT_PANEL, new UIPanelData("UI/Common/AlertPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.CHAET_PANEL, new UIPanelData("UI/Common/CheatPanel", true, true, false, true));

            panelTable.Add(UI_PANEL.SHORT_TIME_PANEL, new UIPanelData("UI/Common/ShortTimeMsgPanel"));
            // =================================================================================================

            panelTable.Add(UI_PANEL.GUILD_PANEL, new UIPanelData("UI/Guild/GuildPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.GUILD_CHATING_PANEL, new UIPanelData("UI/Guild/GuildChatingPanel"));
            panelTable.Add(UI_PANEL.GUILD_CREATE_PANEL, new UIPanelData("UI/Guild/GuildCreatePanel", true, true, false, true));
            panelTable.Add(UI_PANEL.GUILD_REWARD_INFO_PANEL, new UIPanelData("UI/Guild/GuildRewardInfoPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.GUILD_JOIN_PANEL, new UIPanelData("UI/Guild/GuildJoinListPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.GUILD_INFO_PANEL, new UIPanelData("UI/Guild/GuildInfoPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.GUILD_COMMON_PANEL, new UIPanelData("UI/Guild/GuildCommonPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.GUILD_USER_INFO_PANEL, new UIPanelData("UI/Guild/GuildUserInfoPanel2", true, true, false, true));
            panelTable.Add(UI_PANEL.GUILD_MSG_PANEL, new UIPanelData("UI/Guild/GuildMsgPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.GOLDEN_BELL_SHOP_PANEL, new UIPanelData("UI/Guild/GoldenBellPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.GOLDEN_BELL_BUY_PANEL, new UIPanelData("UI/Guild/GoldenBuyPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.GUILD_GOLD_INFO_PANEL, new UIPanelData("UI/Guild/GuildGoldInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.GUILD_CANDY_CHALLENGE_PANEL, new UIPanelData("UI/Guild/GuildGoalInfoPanel", true, true, false, true));
            // =================================================================================================

            panelTable.Add(UI_PANEL.PVP_PANEL, new UIPanelData("UI/PvP/PvPInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.PVP_MAIN_PANEL, new UIPanelData("UI/PvP/PvPMainPanel"));
            panelTable.Add(UI_PANEL.PVP_TICKET_BUY_PANEL, new UIPanelData("UI/PvP/PvPTicketBuyPanel", true, true, true, true));
            // Result panels registered with isAutoClose false never enter stackClickUI, so the
            // back button does not close them through the stack.
            panelTable.Add(UI_PANEL.PVP_RESULT_PANEL, new UIPanelData("UI/PvP/PvPResultPanel", false, true, true, true));
            // =================================================================================================
            panelTable.Add(UI_PANEL.WEAPON_SELECT_PANEL, new UIPanelData("UI/Weapon/WeaponSetSelecter"));
            panelTable.Add(UI_PANEL.WEAPON_SAVE_PANEL, new UIPanelData("UI/Weapon/WeaponSavePanel", true, true, true, true));
            panelTable.Add(UI_PANEL.WEAPONTRANS_PANEL, new UIPanelData("UI/Weapon/WeaponTransPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.WEAPONTRANS_RESULT_PANEL, new UIPanelData("UI/Weapon/WeaponTransResultPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.WEAPON_SAVE_INFO_PANEL, new UIPanelData("UI/Weapon/WeaponSaveInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.MYTHWEAPON_GAIN_POINT_PANEL, new UIPanelData("UI/Weapon/MythWeaponGainPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.MYTHWEAPON_SELECT_ITEM_PANEL, new UIPanelData("UI/Weapon/MythWeaponSelectItemPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.MYTHWEAPON_MATERIALS_PANEL, new UIPanelData("UI/Weapon/MythWeaponMaterialsPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.MYTHWEAPON_HELP_PANEL, new UIPanelData("UI/Weapon/MythWeaponHelpPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.MYTHWEAPON_INFO_PANEL, new UIPanelData("UI/Weapon/MythWeaponInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.MYTHWEAPON_COMPLETE_PANEL, new UIPanelData("UI/Weapon/MythWeaponCompletePanel", true, true, true, true));
            panelTable.Add(UI_PANEL.WEAPON_REFORGE_PANEL, new UIPanelData("UI/Weapon/WeaponStarOpenPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.WEAPON_REFORGE_RESULT_PANEL, new UIPanelData("UI/Weapon/WeaponStarResultPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.WEAPON_REFORGE_CHANGE_STAT_PANEL, new UIPanelData("UI/Weapon/WeaponStarRwPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.WEAPON_REFORGE_CHANGE_STAT_LIST_PANEL, new UIPanelData("UI/Weapon/WeaponStarRwMileagePanel", true, true, true, true));
            panelTable.Add(UI_PANEL.WEAPON_DETAIL_INFO_PANEL, new UIPanelData("UI/Weapon/WeaponStatsInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.WEAPON_REFORGE_HELP_PANEL, new UIPanelData("UI/Weapon/WeaponStarInfoPanel", true, true, true, true));
            // =================================================================================================

            panelTable.Add(UI_PANEL.RANK_PANEL, new UIPanelData("UI/Rank/RankInfoPanel", true, true, true, true));
            // =================================================================================================

            panelTable.Add(UI_PANEL.SMALL_CONNECTING_PANEL, new UIPanelData("UI/Common/SmallConnectPanel", true, true, true, true));
            // Unlike the small connecting panel above it, this one is not auto-close, so
            // BackBtnCtrl cannot dismiss it through stackClickUI.
            panelTable.Add(UI_PANEL.CONNECTING_PANEL, new UIPanelData("UI/Common/ConnectPanel", false, true, true, true));
            // =================================================================================================

            panelTable.Add(UI_PANEL.NETWORK_NOT_REACHED, new UIPanelData("UI/Common/PopupPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.APPLICATION_QUIT, new UIPanelData("UI/Common/PopupPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.APPLICATION_UPGRADE, new UIPanelData("UI/Common/PopupPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.CONFRIM_PANEL, new UIPanelData("UI/Common/ConfirmPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.BLOCK_PANEL, new UIPanelData("UI/Common/BlockPanel"));

            panelTable.Add(UI_PANEL.MIMICEVENT_POPUP_PANEL, new UIPanelData("UI/Common/MimicEventPopupPanel"));
            panelTable.Add(UI_PANEL.GOODNIGHT_SHOP_PANEL, new UIPanelData("UI/Goodnight/GoodnightShopPanel"));
            panelTable.Add(UI_PANEL.GOODNIGHT_PANEL, new UIPanelData("UI/Goodnight/GoodnightPanel"));
            panelTable.Add(UI_PANEL.GOODNIGHT_OUT_PANEL, new UIPanelData("UI/Goodnight/GoodnightOutPanel"));
            panelTable.Add(UI_PANEL.GOODNIGHT_INFO_PANEL, new UIPanelData("UI/Goodnight/GoodnightInfoPanel"));
            // ============================================================================================
            panelTable.Add(UI_PANEL.RAID_PANEL, new UIPanelData("UI/Raid/RaidPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.RAID_PARTY_PANEL, new UIPanelData("UI/Raid/RaidPartyPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.RAID_MAIN_PANEL, new UIPanelData("UI/Raid/RaidMainPanel"));
            panelTable.Add(UI_PANEL.RAID_INFO_PANEL, new UIPanelData("UI/Raid/RaidInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.RAID_DAMAGE_RANK_PANEL, new UIPanelData("UI/Raid/RaidDamageRankPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.RAID_RESULT_PANEL, new UIPanelData("UI/Raid/RaidResultPanel", false, true, true, true));
            panelTable.Add(UI_PANEL.RAID_PRACTICEINFO_PANEL, new UIPanelData("UI/Raid/RaidPracticeInfoPanel", true, true, true, true));

            panelTable.Add(UI_PANEL.CK_PANEL, new UIPanelData("UI/CapsuleKingdom/CKPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.CK_PARTY_PANEL, new UIPanelData("UI/CapsuleKingdom/CKPartyListPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.CK_MAIN_PANEL, new UIPanelData("UI/CapsuleKingdom/CKMainPanel"));
            panelTable.Add(UI_PANEL.CK_RESULT_PANEL, new UIPanelData("UI/CapsuleKingdom/CKResultPanel", false, true, true, true));
            panelTable.Add(UI_PANEL.CK_REWARD_CONFIRM_PANEL, new UIPanelData("UI/CapsuleKingdom/CKRewardConfirmPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.CK_RECOVER_CHARACTER_PANEL, new UIPanelData("UI/CapsuleKingdom/CKHealBuyPanel", true, true, true, true));

            // =================================================================================================
            panelTable.Add(UI_PANEL.EVENT_PANEL, new UIPanelData("UI/Event/EventPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.EVENT_REWARD_INFO_PANEL, new UIPanelData("UI/Event/EventRewardInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.EVENT_PAYMENT_INFO_PANEL, new UIPanelData("UI/Event/PaymentInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.EVENT_ONEDAY_INFO_PANEL, new UIPanelData("UI/Event/OneDayInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.COLLECT_TYPE_EVENT_INFO_PANEL, new UIPanelData("UI/Event/CollectTypeEventInfoPanel", true, true, true, true));
            // =================================================================================================
            // =================================================================================================
            panelTable.Add(UI_PANEL.PLANET_SELECTION_PANEL, new UIPanelData("UI/Planet/PlanetSelectionPanel",true,false,false,false));
            panelTable.Add(UI_PANEL.PLANET_FUEL_BUY_PANEL, new UIPanelData("UI/Planet/PlanetFuelBuyPanel", true, false, false, false));
            panelTable.Add(UI_PANEL.PLANET_INFO_PANEL, new UIPanelData("UI/Planet/PlanetInfoPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.RETURNED_PLANET_PANEL, new UIPanelData("UI/Planet/ReturnedPlanetPanel", true, false, true));

            panelTable.Add(UI_PANEL.PET_MILEAGE_PANEL, new UIPanelData("UI/Planet/PetMileagePanel", true, false, false));
            panelTable.Add(UI_PANEL.PET_MILEAGE_DETAIL_PANEL, new UIPanelData("UI/Planet/PetMileageDetailPanel", true, false, false));
            panelTable.Add(UI_PANEL.PET_MILEAGE_INFO_PANEL, new UIPanelData("UI/Planet/PetMileageInfoPanel", true, false, false));
            panelTable.Add(UI_PANEL.PET_CHANGE_DRUG_PANEL, new UIPanelData("UI/Pet/PetChangeEffectPanel", true, false, false));
            panelTable.Add(UI_PANEL.PET_RELEASE_PANEL, new UIPanelData("UI/Pet/PetReleasePanel", true, false, false));
            panelTable.Add(UI_PANEL.PET_INFO_PANEL, new UIPanelData("UI/Pet/PetInfoPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.PET_ALL_RELEASE_PANEL, new UIPanelData("UI/Pet/PetAllReleasePanel", true, false, false));
            panelTable.Add(UI_PANEL.PET_ALL_RELEASE_RESULT_PANEL, new UIPanelData("UI/Pet/PetAllReleaseResultPanel", true, false, false));
            panelTable.Add(UI_PANEL.PET_AUTO_RELEASE_RESULT_PANEL, new UIPanelData("UI/Pet/PetAutoReleaseResultPanel", true, false, false));

            panelTable.Add(UI_PANEL.PET_HATCH_PANEL, new UIPanelData("UI/Reward/RewardInventoryHatchPanel", true, false, false));
            panelTable.Add(UI_PANEL.REWARD_INVENTORY_PANEL, new UIPanelData("UI/Reward/RewardInventoryPanel"));
            panelTable.Add(UI_PANEL.EGG_OPEN_PANEL, new UIPanelData("UI/Reward/EggOpenPanel", true, true, false, true));
            panelTable.Add(UI_PANEL.PARTY_SELECT_PANEL, new UIPanelData("UI/PartyListPanel", false, false, false, true));
            panelTable.Add(UI_PANEL.PLANET_WARP_PANEL, new UIPanelData("UI/Planet/PlanetWarpPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.PLANET_WARP_RESULT_PANEL, new UIPanelData("UI/Planet/PlanetWarpResultPanel", true, true, true, true));

            panelTable.Add(UI_PANEL.STARTDASH_PANEL, new UIPanelData("UI/Event/StartDashPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.STARTDASH_REWARD_INFO_PANEL, new UIPanelData("UI/Event/StartDashRewardPanel", true, true, true, true));
            // =================================================================================================
            panelTable.Add(UI_PANEL.DEFENSE_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattlePanel", true, true, false,true));
            panelTable.Add(UI_PANEL.DEFENSE_PARTY_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattlePartyPanel", true, true, true, true));
            panelTable.Add(UI_PANEL.DEFENSE_MAIN_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattleMainPanel"));
            panelTable.Add(UI_PANEL.DEFENSE_RESULT_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattleResultPanel", false, true, true, true));
            panelTable.Add(UI_PANEL.DEFENSE_ENTER_TICKET_BUY_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattleEnterTicketBuyPanel", true));
            panelTable.Add(UI_PANEL.DEFENSE_REVIVAL_TICKET_BUY_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattleRevivalTicketBuyPanel", true));
            panelTable.Add(UI_PANEL.DEFENSE_REVIVAL_POPUP_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattleRevivalPanel", false, true, true, true));
            panelTable.Add(UI_PANEL.DEFENSE_INFO_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattleInfoPanel", true));
            panelTable.Add(UI_PANEL.DEFENSE_DAILY_REWARDS_INFO_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattleDailyRewardPanel", true));
            panelTable.Add(UI_PANEL.DEFENSE_RANK_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattleRankInfoPanel", true));
            panelTable.Add(UI_PANEL.DEFENSE_PAUSE_BATTLE_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattlePausePanel", false, true, true, true));
            panelTable.Add(UI_PANEL.DEFENSE_DAILY_RANKING_REWARD_PANEL, new UIPanelData("UI/DefenseBattle/DefenseBattleRankRewardPanel", true));
            // =================================================================================================
            panelTable.Add(UI_PANEL.COMMON_HELP_PANEL, new UIPanelData("UI/Common/CommonHelpPanel", true));
        }

        /// <summary>
        /// Switches to the named scene. Reloading the already active Scenario or Planet scene keeps
        /// the UI and asks each open panel to Reload. Any other call releases the gathered children
        /// of the UI root except its camera, clears every panel table and counter, loads the scene
        /// and checks for a pending purchase popup.
        /// </summary>
        public void LoadScene(string name, bool bDataReset = false)
        {
            // The reset clears both unit and weapon data before anything else reads them.
            if (bDataReset)
            {
                    Global.Manager.UI.Data.UnitClear();
                    Global.Manager.UI.Data.WeaponClear();
            }
            // PvP follow-up data is dropped whenever the target scene is not PvP.
            if(Global.Data!=null)
                if(Global.Data.User.pvpNext!=null)
                {
                    if(name!="PvP")
                    {
                        Global.Data.User.pvpNext=null;
                        Global.Data.User.pvpInfo=null;
                    }
                }
            // A running time skill's speed change is reset before the scene changes.
            if (Global.Manager.Battle.Now.IsTimeSkill)
            {
                Global.Manager.UI.Data.GameSpeed.SpeedSkillReset();
            }

            if (name == "Scenario" || name == "Planet")
            {
                // For a same-scene reload, the panels live under the persistent UI root and
                // survive the load, so they only need Reload; each open id must have a Control
                // entry, or the indexer throws.
                if (SceneManager.GetActiveScene().name == name)
                {
                    if (PartyFlags)
                    {
                        Global.Manager.UI.Data.SetUnitInfo();
                        UpdateCharBtn();
                        PartyFlags = false;
                    }

                    SceneManager.LoadScene(name);
                    for (int i = 0, max = activePanel.Count; i < max; ++i)
                    {
                        Control[activePanel[i]].Reload();
                    }
                    return;
                }
            }

            // Everything under the UI root except the child named Camera is gathered first; if
            // reading a child throws, the error is logged and that child is skipped.
            List<GameObject> removeList = new List<GameObject>();
            for (int i = 0, max = mUIRoot.transform.childCount; i < mUIRoot.transform.childCount; ++i)
            {
                try
                {
                    GameObject child = mUIRoot.transform.GetChild(i).gameObject;
                    if (child.name != "Camera")
                        removeList.Add(child);
                }
                catch(Exception ex)
                {
                    AppLogger.Warn(ex.Message);
                }
            }

            // Each gathered object gets EndScene if it carries a BasePanel other than the blackout
            // panel, and is released in finally, so a throwing EndScene does not stop its release.
            foreach (GameObject removedObject in removeList)
            {
                try
                {
                    BasePanel basePanel = removedObject.GetComponent<BasePanel>();
                    if (basePanel != null && !(basePanel is App.UI.Common.BlackoutPanel))
                        removedObject.GetComponent<BasePanel>().EndScene();
                }
                catch (Exception ex)
                {
                    AppLogger.Info(ex.Message);
                }
                finally
                {
                    Global.Manager.Resource.Release(removedObject);
                }
            }

            // Unit info and character buttons refresh here, while activePanel and loadedPanel
            // still hold their entries from before the cleanup.
            if (name == "Scenario" || name == "Planet")
            {
                Global.Manager.UI.Data.SetUnitInfo();
                UpdateCharBtn();
            }

            // Empties guild chat and reloads it, but ResetChating does nothing when the chat list
            // is already empty.
            ResetChating(true);
            activePanel.Clear();
            // Clearing panelTable makes the next ShowPanel rebuild it through InitPanel.
            panelTable.Clear();
            loadedPanel.Clear();
            Control.Clear();
            stackClickUI.Clear();

            // Counters restart at zero because the panels that raised them have just been
            // released.
            GameStop = 0;
            rageEvent = 0;
            // Clears the coroutines of the object reached through Global.Manager.UI.Panel, whose
            // UI root must exist.
            Global.Manager.UI.Panel.CoroutineManager.AllClear();
            SceneManager.LoadScene(name);
            // Runs after LoadScene is requested, and acts only for Scenario or Planet.
            ConfirmIAP(name);
        }

        /// <summary>
        /// Chooses Planet while the user is playing a planet, otherwise Scenario, and passes the
        /// reset flag through.
        /// </summary>
        public void LoadStageScene(bool bDataReset = false)
        {
            if (Global.Data.User.IsPlayingPlanet)
            {
                LoadScene("Planet", bDataReset);
            }
            else
            {
                LoadScene("Scenario", bDataReset);
            }
        }

        /// <summary>
        /// Opens the base panels for a scene that has just loaded; unlisted scene names open
        /// nothing.
        /// </summary>
        public void StartPanel(string name)
        {
            switch (name)
            {
                case "Scenario":
                    {
                        // ASSET_PANEL and MAIN_PANEL open first because the casts below read their
                        // Control entries, which ShowPanel adds.
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.ASSET_PANEL);
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MAIN_PANEL);
                        MainPanel mainPanel = (MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];
                        mainPanel.SetAlphaPanel(true);
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.REWARD_INVENTORY_PANEL);
                        // The two numbers reach the weapon selector's Init as its data array;
                        // Dungeon passes the same pair and DungeonJoin a different one.
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_SELECT_PANEL, 232f, -90f);

                        // The guild chat panel and the asset panel's SetData run only once the
                        // reborn count reaches the Guild_Button_Reborn constant.
                        if (Global.Data.User.ScenarioReborn.count >= Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Button_Reborn"].Value)
                        {
                            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_CHATING_PANEL);
                            AssetPanel plAsset = (AssetPanel)Global.Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL];
                            plAsset.SetData();
                        }
                    }

                    // At most one queued popup opens per scene start; any others stay in
                    // stackPanel.
                    if (stackPanel.Count > 0)
                    {
                        UI_PANEL popup = stackPanel.Pop();
                        Global.Manager.UI.Panel.ShowPanel(popup);
                    }

                    break;
                case "DungeonJoin":
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_PARTY_PANEL);
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_SELECT_PANEL, 90f, -130f);
                    break;
                case "Dungeon":
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_MAIN_PANEL);
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.REWARD_INVENTORY_PANEL);
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_SELECT_PANEL, 232f, -90f);
                    break;
                case "PvP":
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PVP_MAIN_PANEL);
                    break;
                case "Goodnight":
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GOODNIGHT_PANEL);
                    break;
                case "Raid":
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_MAIN_PANEL);
                    break;
                case "CapsuleKingdom":
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CK_MAIN_PANEL);
                    break;
                // Planet opens the same set as Scenario, including the guild gate and the queued
                // popup.
                case "Planet":
                    {
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.ASSET_PANEL);
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MAIN_PANEL);
                        MainPanel mainPanel = (MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];
                        mainPanel.SetAlphaPanel(true);
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.REWARD_INVENTORY_PANEL);
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_SELECT_PANEL, 232f, -90f);

                        if (Global.Data.User.ScenarioReborn.count >= Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Button_Reborn"].Value)
                        {
                            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_CHATING_PANEL);
                            AssetPanel plAsset = (AssetPanel)Global.Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL];
                            plAsset.SetData();
                        }
                    }

                    if (stackPanel.Count > 0)
                    {
                        UI_PANEL popup = stackPanel.Pop();
                        Global.Manager.UI.Panel.ShowPanel(popup);
                    }

                    break;

                case "DefenseBattle":
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_MAIN_PANEL);
                    break;
            }
        }

        /// <summary>
        /// Shows the generic popup with a fixed title key, and passes the exception message through
        /// UIText as the body.
        /// </summary>
        public void ShowErrorPanel(Exception ex)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message));
        }

        /// <summary>
        /// Must be run as a coroutine. It creates the blackout panel once, waits one frame before
        /// reading its component, and on each call shows and initialises it. It reads panelTable by
        /// key, so the table must be filled when this starts.
        /// </summary>
        public IEnumerator ShowBlackoutPanel()
        {
            if (blackoutPanel == null)
            {
                GameObject plObj = Global.Manager.Resource.LoadUiResource(panelTable[UI_PANEL.BLACKOUT_PANEL].path);
                // If the prefab does not load, the coroutine ends with blackoutPanel still null
                // and nothing shown.
                if (plObj == null)
                    yield break;

                // The new panel is parented under the object returned for the UI root resource,
                // and that object is marked DontDestroyOnLoad below.
                GameObject root = Global.Manager.Resource.LoadUiResource("UI/UI Root");
                plObj.transform.SetParent(root.transform);
                plObj.transform.localScale     = Vector3.one;
                plObj.transform.localPosition  = Vector3.one;

                // One frame passes before GetComponent reads the panel.
                yield return null;

                blackoutPanel = plObj.GetComponent<BlackoutPanel>();
                UnityEngine.Object.DontDestroyOnLoad(root);
            }

            blackoutPanel.gameObject.SetActive(true);
            blackoutPanel.Init(UI_PANEL.BLACKOUT_PANEL);
        }

        /// <summary>
        /// Enables or disables the five Scenario panels that are open; other game modes change
        /// nothing.
        /// </summary>
        public void SetPanelEnabled(GAME_MODE game, bool b)
        {
            switch (game)
            {
                case GAME_MODE.SCENARIO:
                    if (IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().SetPanelEnabled(b);
                    if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetPanelEnabled(b);
                    if (IsActivePanel(UI_PANEL.WEAPON_SELECT_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.WEAPON_SELECT_PANEL].GetComponent<WeaponSetSelecter>().SetPanelEnabled(b);
                    if (IsActivePanel(UI_PANEL.GUILD_CHATING_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.GUILD_CHATING_PANEL].GetComponent<GuildChatingPanel>().SetPanelEnabled(b);
                    if (IsActivePanel(UI_PANEL.REWARD_INVENTORY_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.REWARD_INVENTORY_PANEL].GetComponent<RewardInventoryPanel>().SetPanelEnabled(b);
                    break;
            }
        }

        /// <summary>
        /// Passing null binds as the whole params array, so Init receives data == null rather than
        /// an array that holds null.
        /// </summary>
        public void ShowPanel(UI_PANEL panel)
        {
            ShowPanel(panel, null);
        }

        /// <summary>
        /// Opens a panel with optional Init data. It skips ids already in activePanel. It raises
        /// the rage count and the auto-close stack from the id's flags and pauses the battle when
        /// the panel stops play. It does not add the id to activePanel; that happens through
        /// SetActivePanel.
        /// </summary>
        public void ShowPanel(UI_PANEL panel, params object[] data)
        {
            // Fills the table lazily, including after LoadScene has cleared it.
            if (panelTable.Count == 0)
                InitPanel();

            // A second show of an open panel returns before any counter changes, so counts stay
            // one per open panel.
            if (IsActive(panel))
                return;

            if (panelTable[panel].isAbleRage == true)
                rageEvent++;

            // For an id shown before, LoadPanel returns the cached object, so Init runs again on
            // that same object with the new data.
            GameObject plObj = LoadPanel(panel);
            BasePanel control = plObj.GetComponent<BasePanel>();
            control.Init(panel, data);
            // An existing Control entry for the id is kept, not replaced.
            if (!Control.ContainsKey(panel))
                Control.Add(panel, control);

            // Adds to the end of the stack, making this panel the first one BackBtnCtrl closes.
            if (panelTable[panel].isAutoClose == true)
                stackClickUI.Add(control);

            #region 게임 정지
            // Pausing needs loaded user data and fully read tables, because both limits come from
            // the CONST table.
            if (Global.Data.User.IsLoaded == true && Singleton<Table.Manager>.Inst.State == TABLE_LOAD.END)
            {
                //True : 게임 진행 중단
                bool bRebornCheck = Global.Data.User.ScenarioReborn.count <= Singleton<Table.Manager>.Inst.Reader.CONST["Combat_Under_UI_Reborn"].Value;
                // Both limits must hold: reborn count at or below its constant, and stage strictly
                // below its constant. With a stage constant of 30, stage 29 passes and stage 30
                // does not.
                bool bStageCheck = Global.Data.User.Stage < Singleton<Table.Manager>.Inst.Reader.CONST["Combat_Under_UI_Stage"].Value;

                // Each pausing panel adds one to GameStop: with two pausing panels open, GameStop
                // is 2, and ClosePanel resumes only after both close.
                if (panelTable[panel].isStop == true && bStageCheck == true && bRebornCheck == true)
                {
                    Global.Manager.Battle.Now.Pause();
                    GameStop++;
                }
                else if (bStageCheck == true && bRebornCheck == true)
                {
                }
            }
            #endregion
        }

        /// <summary>
        /// Closes the bookkeeping for a panel: rage count, auto-close stack, open list, Control
        /// entry and pause count. Three ids quit the application instead or as well. The blackout
        /// panel is handled apart.
        /// </summary>
        public void ClosePanel(UI_PANEL panel)
        {
            //특정 ui*만 해당 조건을 타지 않도록 추가
            //-----------------------------------
            if(panel==UI_PANEL.BLACKOUT_PANEL)
            {
                // The blackout panel is only hidden; SetActivePanel refuses its id, so the
                // IsActive check below would otherwise end the call.
                blackoutPanel.gameObject.SetActive(false);
                return;
            }
            //-----------------------------------

            if (IsActive(panel) == false)
                return;

            // Mirrors the rage increment in ShowPanel, which ran only for panels that passed
            // IsActive.
            if (panelTable[panel].isAbleRage == true)
                rageEvent--;

            if (panel == UI_PANEL.AUTO_PREVENTION_POPUP_PANEL)
            {
                // The open object is taken from the cache; if its warning popup is up, closing
                // quits the application and skips the bookkeeping below.
                GameObject plObj = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.AUTO_PREVENTION_POPUP_PANEL);
                AutoPreventionPopupPanel pl = plObj.GetComponent<AutoPreventionPopupPanel>();
                if (pl.IsWarningPopup() == true)
                {
                    //게임종료
                    Application.Quit();
                    return;
                }
            }
            // 게임종료
            if (panel == UI_PANEL.APPLICATION_QUIT)
                Application.Quit();

            //버전업
            if (panel == UI_PANEL.APPLICATION_UPGRADE)
            {
                // Opens Const.URL, quits and returns at once. APPLICATION_QUIT just above quits
                // but still falls through to the bookkeeping.
                Application.OpenURL(Const.URL);
                Application.Quit();
                return;
            }

            // The stack entry is found through the BasePanel on the cached object and removed by
            // reference.
            if (panelTable[panel].isAutoClose == true)
            {
                GameObject plObj = LoadPanel(panel);
                BasePanel control = plObj.GetComponent<BasePanel>();
                stackClickUI.Remove(control);
            }

            // The id leaves activePanel and Control, but its object stays in loadedPanel for
            // reuse.
            RemoveActivePanel(panel);
            Control.Remove(panel);

            // Without loaded user data, the pause counter and camera are left as they are.
            if (Global.Data.User.IsLoaded == false)
                return;
                
            //True : 게임 진행 중단
            bool bRebornCheck = Global.Data.User.ScenarioReborn.count <= Singleton<Table.Manager>.Inst.Reader.CONST["Combat_Under_UI_Reborn"].Value;
            // The limits are read afresh, so if stage or reborn count changed while the panel was
            // open, this close can take a different branch than the show did.
            bool bStageCheck = Global.Data.User.Stage < Singleton<Table.Manager>.Inst.Reader.CONST["Combat_Under_UI_Stage"].Value;

            if (panelTable[panel].isStop == true && bStageCheck == true && bRebornCheck == true)
            {
                // The battle resumes only when this close brings GameStop to zero; with other
                // pausing panels still open, it stays paused.
                GameStop--;
                if (GameStop > 0)
                    return;

                Global.Manager.Battle.Now.Resume();
            }
            else if (bStageCheck == true && bRebornCheck == true)
            {
            }
            else if (panelTable[panel].isStopCamera == true)
            { 
                // Reached only when a limit fails and the id has isStopCamera set.
                MainCamera.SetActive(true);
                GameStop--;
            }
        }

        /// <summary>
        /// Returns the shown panel's BasePanel from Control, or null if the id has none.
        /// </summary>
        public BasePanel GetActiveBasePanel(UI_PANEL pl)
        {
            BasePanel panel = null;
            if (Control.ContainsKey(pl))
                panel = Control[pl];

            return panel;
        }

        /// <summary>
        /// Ends each open panel that carries a TSBasePanel and leaves other panels open.
        /// </summary>
        public void CloseAllSubPanel()
        {
            for (int i = 0, max = activePanel.Count; i<max;++i)
            {
                TSBasePanel pl = LoadPanel(activePanel[i]).GetComponent<TSBasePanel>();
                if (pl != null)
                {
                    pl.EndPanel();
                    // Ending a panel removes its id from activePanel, so i and max step back one
                    // and the entry that shifted into slot i is visited next.
                    i--;max--;
                }
            }
        }

        /// <summary>
        /// Same walk as CloseAllSubPanel, but it ends only the TSBasePanel panels that the
        /// predicate accepts.
        /// </summary>
        public void CloseAllSubPanel(Predicate<TSBasePanel> predicate)
        {
            for (int i = 0, max = activePanel.Count; i<max;++i)
            {
                TSBasePanel pl = LoadPanel(activePanel[i]).GetComponent<TSBasePanel>();
                if (pl != null)
                {
                    if (predicate(pl))
                    {
                        pl.EndPanel();
                        // Stepping back keeps the walk aligned after the ended entry leaves
                        // activePanel.
                        i--;max--;
                    }
                }
            }
        }

        /// <summary>
        /// List.Find returns default(UI_PANEL) when nothing matches, so comparing the result with
        /// panel tells whether the id is in activePanel.
        /// </summary>
        public bool IsActive(UI_PANEL panel)
        {
            UI_PANEL found = activePanel.Find(delegate (UI_PANEL pl)
            {
                return pl.Equals(panel);
            });

            return found == panel;
        }

        /// <summary>
        /// Returns the cached object for the id, or loads the prefab from panelTable's path and
        /// caches it. Returns null when the prefab does not load, and ShowPanel then reads a
        /// component from that null.
        /// </summary>
        public GameObject LoadPanel(UI_PANEL panel)
        {
            if (loadedPanel.ContainsKey(panel))
            {
                return loadedPanel[panel];
            }

            GameObject plObj = Global.Manager.Resource.LoadUiResource(panelTable[panel].path);
            if (plObj == null)
                return null;

            // After parenting under the UI root, scale is set to one and localPosition to
            // Vector3.one whatever the prefab's own transform holds.
            plObj.transform.parent        = UIRoot.transform;
            plObj.transform.localScale    = Vector3.one;
            plObj.transform.localPosition = Vector3.one;
            loadedPanel.Add(panel, plObj);

            return plObj;
        }

        /// <summary>
        /// Adds the id to activePanel; the blackout id is refused, and a repeated id is added
        /// again.
        /// </summary>
        public void SetActivePanel(UI_PANEL panel)
        {
            if(panel!=UI_PANEL.BLACKOUT_PANEL)
                activePanel.Add(panel);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry.
        /// </summary>
        public void RemoveActivePanel(UI_PANEL panel)
        {
            activePanel.Remove(panel);
        }

        /// <summary>
        /// Closes all open panels one at a time from the most recent back. It ends the last panel
        /// and registers on its onFinshed a callback that calls this method again and then clears
        /// that list. The chain stops when activePanel is empty.
        /// </summary>
        public void RomoveAllAvtivePanel()
        {
            if (activePanel.Count == 0)
                return;

            // The last id must have a cached object, or the loadedPanel indexer throws.
            BasePanel cPl = loadedPanel[activePanel[activePanel.Count - 1]].GetComponent<BasePanel>();
            cPl.onFinshed.Add(new EventDelegate(
                () =>
                {
                    RomoveAllAvtivePanel();
                    cPl.onFinshed.Clear();
                }));
            cPl.GetComponent<BasePanel>().EndPanel();
        }

        /// <summary>
        /// After loading Scenario or Planet, this scans the purchase history for an entry whose
        /// State is 2. The first such entry shows the popup once per Global.Info.IsShowIapPopUp
        /// flag and ends the scan.
        /// </summary>
        public void ConfirmIAP(string name)
        {
            if (name != "Scenario" && name != "Planet")
                return;

            foreach (KeyValuePair<string, Net.IAP> kvp in Global.Data.User.IAPHistory)
            {
                Net.IAP item = kvp.Value;
                if (item.State == 2)
                {
                    if (!Global.Info.IsShowIapPopUp)
                    {
                        Global.Info.IsShowIapPopUp = true;
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL,
                                                    Global.Manager.UI.Util.UIText("UI_ETC_140"),
                                                    Global.Manager.UI.Util.UIText("UI_ETC_090"));
                    }

                    return;
                }
            }
        }
        
        /// <summary>
        /// Each call loads a new logo object, attaches it to the UI root and keeps only the latest
        /// in logo.
        /// </summary>
        public void ShowLogo()
        {
             GameObject root = UIRoot;
             logo = Global.Manager.Resource.LoadUiResource("UI/Logo");
             Global.Manager.UI.Util.SetChild(root, logo);

             logo.SetActive(true);
        }

        /// <summary>
        /// Hides the logo without releasing it; ShowLogo must have run first.
        /// </summary>
        public void CloseLogo()
        {
            logo.SetActive(false);
        }

        /// <summary>
        /// Loads the title object under the UI root; ShowTitleLoadEnd and ShowTitleProcess use it
        /// afterwards.
        /// </summary>
        public void ShowTitle()
        {
            GameObject root = UIRoot;
            titleScene = Global.Manager.Resource.LoadUiResource("UI/MainTitle");
            Global.Manager.UI.Util.SetChild(root, titleScene);

            titleScene.SetActive(true);
        }

        /// <summary>
        /// Requires ShowTitle to have run, since titleScene is read without a null check.
        /// </summary>
        public void ShowTitleLoadEnd()
        {
            titleScene.GetComponent<MainTitle>().EndLoading();
        }

        /// <summary>
        /// Sends loading progress to the title, or logs it as now/max, for example 3/10, when no
        /// title exists.
        /// </summary>
        public void ShowTitleProcess(int now, int max)
        {
            if (titleScene != null)
            {
                titleScene.GetComponent<MainTitle>().SetProcess(now, max);
            }
            else
            {
                AppLogger.Info(now.ToString() + "/" + max.ToString());
            }
        }

        /// <summary>
        /// Shows one still image at a time, hiding and releasing the current one first if it is
        /// still active, then loading the new prefab under the UI root.
        /// </summary>
        public void ShowStillImg(TBL.Data.CStillImage item)
        {
            if (nowStillImg != null)
                if (nowStillImg.activeSelf)
                    CloseStillImg();

            nowStillImg = Global.Manager.Resource.LoadUiResource(item.PrefabPath);
            Global.Manager.UI.Util.SetChild(UIRoot, nowStillImg);

            nowStillImg.SetActive(true);
        }

        /// <summary>
        /// Hides and releases the current still image; nowStillImg keeps its reference.
        /// </summary>
        public void CloseStillImg()
        {
            nowStillImg.SetActive(false);
            Global.Manager.Resource.Release(nowStillImg);
        }

        #region Mimic

        /// <summary>
        /// Callback for the periodic guild request; both its error and its request are ignored.
        /// </summary>
        private void LazyRecvMimiCandy(Exception ex, Net.ReqBase req)
        {
        }

        /// <summary>
        /// Starts the 10-second refresh once; a second call while it runs returns early because the
        /// enumerator is kept.
        /// </summary>
        private void StartUpdateMimicCandy()
        {
            if (updateMimicCandy != null)
                return;

            updateMimicCandy = IEUpdateMimicCandy();

            if (mono == null)
                mono = new MonoBehaviour();

            mono.StartCoroutine(updateMimicCandy);
        }

        /// <summary>
        /// Stops the stored enumerator and clears it, so StartUpdateMimicCandy can run again.
        /// </summary>
        private void StopUpdateMimicCandy()
        {
            if (updateMimicCandy == null)
                return;

            mono.StopCoroutine(updateMimicCandy);
            updateMimicCandy = null;
        }

        /// <summary>
        /// Loops forever, sending the guild request every 10 seconds until it is stopped.
        /// </summary>
        private IEnumerator IEUpdateMimicCandy()
        {
            while (true)
            {
                yield return new WaitForSeconds(10.0f);
                Global.Data.Guild.MimicCandy(LazyRecvMimiCandy);
            }
        }

        #endregion

        /// <summary>
        /// Decides whether a share prompt applies to an event. Either deny option or reaching the
        /// daily share limit from the CONST table returns false. Then the rows for the type are
        /// checked: type 1 needs an exact match, and other types need a threshold crossed between
        /// value and value2.
        /// </summary>
        public bool CheckFacebook(int type, int value, int value2 = 0)
        {
            if (Global.Info.LocalOption.FBShareOndayDeny)
                return false;

            if (Global.Info.LocalOption.FBShareEveryDeny)
                return false;

            if( Global.Data.User.FbPost.Count >= Singleton<Table.Manager>.Inst.Reader.CONST["Daily_FacebookShare_Limit"].Value )
                return false;

            // The indexer requires a row list for this type in the generated table data.
            List<TBL.Data.CFacebookShare> item = Singleton<Table.Manager>.Inst.GenData.FacebookShare[type];
            // Type 1 matches when value equals any row's Option.
            if (type == 1)
            {
                for (int i = 0, max = item.Count; i < max; ++i)
                {
                    if (value != item[i].Option)
                        continue;

                    return true;
                }
            }
            else
            {
                // Other types match when value < Option <= value2. For example, with Option 100,
                // value 95 and value2 102 this returns true, and value 100 gives false.
                for (int i = 0, max = item.Count; i < max; ++i)
                {
                    if (value >= item[i].Option)
                        continue;

                    if (value2 < item[i].Option)
                        continue;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Caches the latest helper progress and its cool time for GetHelperProcess, then forwards
        /// them to the main panel if it is open.
        /// </summary>
        public void UpdateProcessBar(float process, float CoolTime, bool isReward)
        {
            prevTime = process;
            prevCoolTime = CoolTime;
            if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().HelperProcess(process, CoolTime,isReward);
        }
        private float prevTime = 0f;
        private float prevCoolTime = 0f;

        /// <summary>
        /// Returns the cached progress only when CoolTime equals the cached one exactly as a float,
        /// and otherwise returns 0. For example, after UpdateProcessBar(3f, 10f, …), passing 10f
        /// gives 3 and passing 12f gives 0.
        /// </summary>
        public float GetHelperProcess(float CoolTime)
        {
            if (prevCoolTime == CoolTime)
            { 
                return prevTime;
            }
            return 0;
        }

        /// <summary>
        /// Panels that RefreshCharInfo updates when they are open.
        /// </summary>
        private List<UI_PANEL> InfoPanels = new List<UI_PANEL>() { UI_PANEL.GAME_INFO_PANEL, UI_PANEL.GRADE_UP_PANEL };

        /// <summary>
        /// Passes the character index and the list-reset flag to each open panel in InfoPanels.
        /// </summary>
        public void RefreshCharInfo(int idx, bool resetList = true)
        {
            foreach (UI_PANEL pl in InfoPanels)
            {
                if (IsActivePanel(pl) != UI_PANEL.NONE)
                    loadedPanel[pl].GetComponent<BasePanel>().UpdateCharInfo(idx, resetList);
            }
        }

        /// <summary>
        /// Sends a new stage to the asset panel, which also refreshes its tip alarm, to the main
        /// panel's return button and to the blackout panel when it is shown.
        /// </summary>
        public void SetStageInfo(int stage)
        {
            if (IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
            {
                loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().SetStageInfo(stage);
                loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().VisibleTipAlarm();
            }
            if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetRetrunBtnDisplay(stage);
            if (Global.Manager.UI.Panel.IsShowBlackoutPanel)
                Global.Manager.UI.Panel.blackoutPanel.SetStageInfo(stage);
        }

        /// <summary>
        /// Checks only that the info panel is loaded, not that it is open, so the icon refresh also
        /// runs on a closed, cached panel.
        /// </summary>
        private void UpdateUnit(int charIdx)
        {
            if (IsLoadPanel(UI_PANEL.GAME_INFO_PANEL))
                loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().charIcon.RefrashIcon();
        }

        /// <summary>
        /// Rebuilds the main panel's character button group when the main panel is open.
        /// </summary>
        private void UpdateCharBtn()
        {
            if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetCharInfoBtnGrp();
        }

        /// <summary>
        /// Re-initialises the account icon on the open asset panel.
        /// </summary>
        public void SetAccountInfo()
        {
            if (IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().accountIcon.Init();
        }

        /// <summary>
        /// Forwards the rage count and gauge to the open asset panel.
        /// </summary>
        public void SetRageInfo(int count, float RageGuage)
        {
            if (IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().SetRageInfo(count, RageGuage);
        }

        /// <summary>
        /// Updates one character on the open main panel.
        /// </summary>
        public void UpdateCharInfo(int charIdx)
        {
            if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().UpdateCharInfo(charIdx);
        }

        /// <summary>
        /// Refreshes one character, with or without skills, on the open game info panel.
        /// </summary>
        public void RefreshCharPanelInfo(int charIdx, bool isSkill = true)
        {
            if (IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().Refresh(charIdx, isSkill);
        }
        /// <summary>
        /// Refreshes costume display on the open game info panel.
        /// </summary>
        public void RefreshCostumePanelInfo()
        {
            if (IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().RefreshCostume();
        }

        /// <summary>
        /// Clears a weapon's selection on the open game info panel.
        /// </summary>
        public void UnselectWeapon(int weaponIdx)
        {
            if (IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().UnselectWeapon(weaponIdx);
        }

        /// <summary>
        /// Shows a weapon's details on the open game info panel.
        /// </summary>
        public void SetWeaponInfo(int weaponIdx)
        {
            if (IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().SetWeaponInfo(weaponIdx);
        }

        /// <summary>
        /// Equips on the info panel if open; if a helper exists, the main panel refreshes that
        /// helper's button as well.
        /// </summary>
        public void EquipWeapon(int weaponIdx)
        {
            if (IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().EquipWeapon(weaponIdx);

            if (Global.Data.User.Helper != null)
            {
                int charIdx = Global.Data.User.Helper.Idx;
                if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                    loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetRefrashCharBtn(charIdx);
            }
        }

        /// <summary>
        /// Same two-step refresh as EquipWeapon, but it refreshes the weapon instead of equipping
        /// it.
        /// </summary>
        public void RefrashWeapon(int weaponIdx)
        {
            if (IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().RefrashWeapon(weaponIdx);
            if (Global.Data.User.Helper != null)
            {
                int charIdx = Global.Data.User.Helper.Idx;
                if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                    loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetRefrashCharBtn(charIdx);
            }
        }
        /// <summary>
        /// Refreshes the weapon transfer alarm on the open game info panel.
        /// </summary>
        public void RefreshWeaponTransAlarm()
        {
            if (IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().RefreshWeaponTransAlarm();
        }

        /// <summary>
        /// Rebuilds weapon data before the info panel forces a full refresh from index 0, then
        /// updates the helper's button.
        /// </summary>
        public void ForceRefrashWeapon()
        {
            Global.Manager.UI.Data.InitWeapon();
            if (IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().RefrashWeapon(0, true);
            if (Global.Data.User.Helper != null)
            {
                int charIdx = Global.Data.User.Helper.Idx;
                if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                    loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetRefrashCharBtn(charIdx);
            }
        }

        /// <summary>
        /// Refreshes alarms on the main, asset and return panels; any exception is swallowed, so a
        /// failure stops the remaining refreshes without reaching the caller.
        /// </summary>
        public void RefreshMainPanelAlarm()
        {
            try
            {
                if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                {
                    loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetTransAlarm();
                    loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetHotDealAlarm();
                    loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetGoodnightAlarm();
                }

                if (IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
                {
                    loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().SetEventNotify();
                }

                if (IsActivePanel(UI_PANEL.RETRUN_PANEL) != UI_PANEL.NONE)
                {
                    loadedPanel[UI_PANEL.RETRUN_PANEL].GetComponent<RetrunPanel>().Refresh();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the achievement badge on the open asset panel.
        /// </summary>
        public void SetAchiNoti()
        {
            if (IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().SetAchiNotify();
        }

        /// <summary>
        /// Shows or hides the next-stage control on the open main panel.
        /// </summary>
        private void SetNextStage(bool isView)
        {
            if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetNextStage(isView);
        }

        #region 게임 스피드 버프
        /// <summary>
        /// Updates the speed buff display on the main panel and the dungeon panel, whichever are
        /// open.
        /// </summary>
        public void UpdateGameSpdBuff()
        {
            if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetGameBuffData();

            if (IsActivePanel(UI_PANEL.DUNGEON_MAIN_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.DUNGEON_MAIN_PANEL].GetComponent<DgMainPanel>().UpdateGameSpdIcon();
        }

        /// <summary>
        /// Returns the id when it is in activePanel, or default(UI_PANEL) otherwise; callers
        /// compare the result with UI_PANEL.NONE.
        /// </summary>
        public UI_PANEL IsActivePanel(UI_PANEL pl)
        {
            return activePanel.Find(x => (x.Equals(pl)));
        }

        /// <summary>
        /// True when IsActivePanel gives anything other than NONE.
        /// </summary>
        public bool IsPanelEnabled(UI_PANEL pl)
        {
            return (UI_PANEL.NONE != IsActivePanel(pl));
        }

        /// <summary>
        /// Returns the cached object of an open panel, or null.
        /// </summary>
        public GameObject GetPanelEnabled(UI_PANEL pl)
        {
            if (!IsPanelEnabled(pl))
                return null;

            return loadedPanel[pl];
        }

        /// <summary>
        /// True once the id has been loaded, whether it is open or not.
        /// </summary>
        public bool IsLoadPanel(UI_PANEL pl)
        {
            return loadedPanel.ContainsKey(pl);
        }

        /// <summary>
        /// Behaves like GetPanelEnabled: null unless the id is open.
        /// </summary>
        public GameObject GetPanel(UI_PANEL pl)
        {
            if (UI_PANEL.NONE == IsActivePanel(pl))
            {
                return null;
            }
            return loadedPanel[pl];
        }

        #endregion

        /// <summary>
        /// Decides what follows a dungeon stage. Before the last stage, a clear shows the fork
        /// panel when continueCnt is at most 1; otherwise it picks the next route and reloads
        /// Dungeon. At the last stage, it shows a clear panel or rejoins. A failure either restarts
        /// on the first route or shows the fork panel.
        /// </summary>
        public void DungeonClear(int stageIdx, bool isClear, object argv)
        {
            int stageId = Global.Manager.UI.Data.Dungeon.GetIdxToStageId(stageIdx);

            if( isClear == true )
            {
                if(stageId < Global.Manager.UI.Data.Dungeon.MaxStage)
                {
                    Net.Dungeon dp = Global.Data.User.GetDungeon( Global.Manager.UI.Data.Dungeon.idx );
                    // A continue count of 0 or 1 lets the player choose at the fork; higher counts
                    // advance on their own.
                    if (dp.continueCnt <= 1)
                    {
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_FORK_PANEL, stageIdx, isClear);
                    }
                    else
                    {
                        int nextIdx = 0;
                        // Picks the first route start whose route is not yet in ClearRoute. If all
                        // are cleared, nextIdx keeps the last value seen, and an empty map leaves
                        // it 0.
                        foreach (var kvp in Global.Manager.UI.Data.Dungeon.RouteStartIdx)
                        {
                            nextIdx = kvp.Value;
                            TBL.Data.CDungeonLevelData stageTable = Singleton<Table.Manager>.Inst.Reader.DungeonLevelData[nextIdx];
                            if (dp.ClearRoute.IndexOf(stageTable.Route) < 0)
                                break;
                        }

                        Global.Data.User.Dungeons[Global.Data.User.CurrentDungeon].SetNext(nextIdx);
                        Global.Manager.UI.Panel.LoadScene("Dungeon");         
                    }
                }
                else
                {
                    // At the last stage, argv must be a Net.DungeonClear.Ack, or the cast throws.
                    Net.DungeonClear.Ack netArgv = (Net.DungeonClear.Ack)argv;
                    // A non-negative count shows the single clear panel at 0 or 1 and the chain
                    // panel above 1; a negative count resets the dungeon level and reloads the
                    // join scene.
                    if (netArgv.item.continueCnt >= 0)
                    {
                        if (netArgv.item.continueCnt <= 1)
                            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_CLEAR_PANEL, netArgv);
                        else
                            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_CLEAR_CHAIN_PANEL);

                    }
                    else 
                    {
                        Net.Dungeon dp = Global.Data.User.GetDungeon( Global.Manager.UI.Data.Dungeon.idx );
                        Global.Manager.UI.Data.Dungeon.level = dp.NowLevel;
                        Global.Manager.UI.Panel.LoadScene("DungeonJoin");         
                    }
                    
                }

            }
            else
            {
                Net.Dungeon dp = Global.Data.User.GetDungeon( Global.Manager.UI.Data.Dungeon.idx );
                if( dp.continueCnt > 1 )
                {
                    // After a failure with chained continues, it takes the first route start in
                    // enumeration order, or 0 if there is none, and reloads Dungeon.
                    int nextIdx = 0;
                    foreach (var kvp in Global.Manager.UI.Data.Dungeon.RouteStartIdx)
                    {
                        nextIdx = kvp.Value;
                        break;
                    }

                    Global.Data.User.Dungeons[Global.Data.User.CurrentDungeon].SetNext(nextIdx);
                    Global.Manager.UI.Panel.LoadScene("Dungeon");   
                }
                else
                {
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_FORK_PANEL, stageIdx, isClear);
                }
            }

        }

        /// <summary>
        /// Refreshes the open dungeon party panel.
        /// </summary>
        public void GetDungeonTicket()
        {
            if (IsActivePanel(UI_PANEL.DUNGEON_PARTY_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.DUNGEON_PARTY_PANEL].GetComponent<DgPartyPanel>().SetData();
        }

        /// <summary>
        /// Handles the back key. When more than one auto-close panel is open and the top one is a
        /// SubBasePanel, the key is ignored. With none open, the scene decides the action.
        /// Otherwise the most recent auto-close panel is closed.
        /// </summary>
        public void BackBtnCtrl()
        {
            int cnt = stackClickUI.Count;

            // The check needs at least two entries; with exactly one, even a SubBasePanel on top
            // is closed below.
            if ( 0 < cnt - 1)
            {
                var currentPanelScript = stackClickUI[cnt - 1];

                if( currentPanelScript as SubBasePanel )
                    return;
            }

            if (cnt < 1)
            {
                string scene = SceneManager.GetActiveScene().name;
                switch (scene)
                {
                    case "Scenario":
                    case "Planet":
                        ShowPanel(UI_PANEL.GAME_QUIT_PANEL);
                        break;
                    case "Dungeon":
                        ShowPanel(UI_PANEL.DUNGEON_QUIT_PANEL);
                        break;
                    case "Goodnight":
                        ShowPanel(UI_PANEL.GAME_QUIT_PANEL);
                        break;
                    // DefenseBattle works through its panels in priority order: close the result,
                    // then close the revival popup, then continue from pause; failing all three,
                    // the main panel opens its quit confirmation.
                    case "DefenseBattle":
                        {
                            GameObject resultPanel = GetPanelEnabled(UI_PANEL.DEFENSE_RESULT_PANEL);
                            if (null != resultPanel)
                            {
                                var script = resultPanel.GetComponent<DefenseBattleResultPanel>();
                                script.OnClickButtonClose();
                                return;
                            }

                            GameObject revivalPamel = GetPanelEnabled(UI_PANEL.DEFENSE_REVIVAL_POPUP_PANEL);
                            if (null != revivalPamel)
                            {
                                var script = revivalPamel.GetComponent<DefenseBattleRevivalPanel>();
                                script.OnClickButtonClose();
                                return;
                            }

                            GameObject pausePanel = GetPanelEnabled(UI_PANEL.DEFENSE_PAUSE_BATTLE_PANEL);
                            if (null != pausePanel)
                            {
                                var script = pausePanel.GetComponent<DefenseBattlePausePanel>();
                                script.OnClickButtonContinue();
                                return;
                            }
                            
                            GameObject mainPanel = GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
                            if (null != mainPanel)
                            {
                                var script = mainPanel.GetComponent<DefenseBattleMainPanel>();
                                script.OpenConfirmQuitBattlePopup();
                            }

                        }
                        break;
                }

                return;
            }

            // ClickCloseBtn runs first; if that close already removed the panel from the stack,
            // the Remove below finds nothing.
            BasePanel panel = stackClickUI[cnt-1];
            panel.ClickCloseBtn(null);
            stackClickUI.Remove(panel);
        }

        /// <summary>
        /// Routes a notification type to the open main or asset panel; other types do nothing.
        /// </summary>
        public void NotifyUI(UI_NOTIFY notiType)
        {
            switch (notiType)
            {
                case UI_NOTIFY.DUNGOUN_TICKET:
                    if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetNotify();
                    break;
                case UI_NOTIFY.ACHIEVEMENT:
                    if (IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().SetAchiNotify();
                    break;
                case UI_NOTIFY.INBOX:
                    if (IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().NotifyInbox(true);
                    break;
                case UI_NOTIFY.EVENT:
                    if(IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().SetEventNotify();
                    break;
            }
        }

        #region Event
        /// <summary>
        /// Empties the guild chat list and resets the chat views on the open guild and chat panels;
        /// with isSet, it then reloads chat data. An already empty list returns early, before the
        /// reload too.
        /// </summary>
        public void ResetChating(bool isSet = false)
        {
            int cnt = Global.Manager.UI.Data.GuildChat.chatList.Count;
            if (cnt < 1)
                return;

            Global.Manager.UI.Data.GuildChat.chatList.Clear();

            if (IsActivePanel(UI_PANEL.GUILD_PANEL) != UI_PANEL.NONE)
            {
                GuildPanel pl = loadedPanel[UI_PANEL.GUILD_PANEL].GetComponent<GuildPanel>();
                pl.ResetChating();
            }

            if (IsActivePanel(UI_PANEL.GUILD_CHATING_PANEL) != UI_PANEL.NONE)
            {
                GuildChatingPanel pl = loadedPanel[UI_PANEL.GUILD_CHATING_PANEL].GetComponent<GuildChatingPanel>();
                pl.nowChatCnt = 0;
                pl.wrap.ResetClipping();
            }

            if (isSet)
                Global.Manager.UI.Data.GuildChat.SetData();
        }

        /// <summary>
        /// In Scenario or Planet, each open panel gets UpdateAsset with the asset type; each open
        /// id must have a cached object.
        /// </summary>
        public void AssetEvt(ASSET type, Core.BigInt.BigInteger value)
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Scenario":
                case "Planet":
                    for (int i = 0, max = activePanel.Count; i < max; ++i)
                    {
                        loadedPanel[activePanel[i]].GetComponent<BasePanel>().UpdateAsset(type);
                    }

                    break;
            }
        }

        /// <summary>
        /// Marks the level-up on the main panel's button and refreshes the info panels without
        /// resetting their lists.
        /// </summary>
        public void PCLevelUpEvt(int charIdx, int level, int type)
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Scenario":
                case "Planet":
                    if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetBtnLevelUp(charIdx);
                    RefreshCharInfo(charIdx, false);
                    break;
            }
        }

        /// <summary>
        /// The param must be a boxed int. 0 does nothing, -1 first resets the unit's base, and any
        /// other value goes straight to the refresh.
        /// </summary>
        public void PCGradeUpEvent(int charIdx, object param)
        {
            if((int)param == 0 )
            {
                return;
            }
            else if ( (int)param == -1 )
            {
                Global.Manager.UI.Data.Unit[charIdx].ResetBase();
            }


            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Scenario":
                case "Planet":
                    if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetBtnGradeUp(charIdx);
                    RefreshCharInfo(charIdx);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds unit info, character buttons and the info panel's icon in Scenario or Planet.
        /// </summary>
        public void PCUpdate(int charIdx, int unitType)
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Scenario":
                case "Planet":
                    Global.Manager.UI.Data.SetUnitInfo();
                    UpdateCharBtn();
                    UpdateUnit(charIdx);
                    break;
            }
        }

        /// <summary>
        /// Refreshes the weapon in Scenario or Planet; count is not used by the refresh.
        /// </summary>
        public void AddWeapon(int idx, int count)
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Scenario":
                case "Planet":
                    RefrashWeapon(idx);
                    break;
            }
        }

        /// <summary>
        /// Raises the achievement badge.
        /// </summary>
        public void AchiEvt()
        {
            NotifyUI(UI_NOTIFY.ACHIEVEMENT);
        }

        /// <summary>
        /// In Scenario or Planet, this applies a pending party change and refreshes the helper's
        /// button. When Global.Info.PvPAuto is 1 and a helper exists, it presses the PvP start
        /// button on the open main panel.
        /// </summary>
        public void StageLoadEvt(int stage)
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Scenario":
                case "Planet":
                    {
                        if (PartyFlags)
                        {
                            Global.Manager.UI.Data.SetUnitInfo();
                            UpdateCharBtn();
                            PartyFlags = false;
                        }

                        if (Global.Data.User.Helper != null && IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                           loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetRefrashCharBtn(Global.Data.User.Helper.Idx);

                        if (Global.Info.PvPAuto == 1 && Global.Data.User.Helper != null)
                            if (IsActivePanel(UI_PANEL.MAIN_PANEL) != UI_PANEL.NONE)
                                loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().ClickPvPStartBtn(null);
                    }
                    break;
                case "Dungeon":
                    break;
            }
        }

        /// <summary>
        /// A stage clear in Scenario or Planet shows the next-stage control.
        /// </summary>
        public void StageClearEvt(int stage)
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Scenario":
                case "Planet":
                    SetNextStage(true);
                    break;
                case "Dungeon":
                    break;
            }
        }

        /// <summary>
        /// In Scenario or Planet, stage end hides the next-stage control and refreshes speed buffs.
        /// Dungeon hands the result to DungeonClear, and PvP shows the result panel with argv.
        /// </summary>
        public void StageEndEvt(int stage, bool isClear, object argv = null)
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Scenario":
                case "Planet":
                    SetNextStage(false);
                    UpdateGameSpdBuff();
                    break;
                case "Dungeon":
                    DungeonClear(stage, isClear, argv);
                    break;
                case "PvP":
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PVP_RESULT_PANEL, argv);
                    break;
            }
        }

        /// <summary>
        /// Ends TSBasePanel panels, then opens the offline reward panel in JUMP mode when the max
        /// level and reborn count meet character 1007's sale conditions, and in NOMRAL mode
        /// otherwise.
        /// </summary>
        public void OpenOfflineReward()
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Scenario":
                case "Planet":
                    CloseAllSubPanel();

                    var characterTable = Singleton<Table.Manager>.Inst.Reader.Character[1007];

                    if (Global.Data.User.ScenarioMaxLv >= characterTable.SaleConditionStage && Global.Data.User.ScenarioReborn.count >= characterTable.SaleConditionReborn)
                    {
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.OFFLINE_REWARD_PANEL, OfflineRewardPanel.TYPE.JUMP);
                    }
                    else
                    {
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.OFFLINE_REWARD_PANEL, OfflineRewardPanel.TYPE.NOMRAL);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds a battle box reward to the reward inventory panel and the battle box panel,
        /// whichever are open.
        /// </summary>
        public void SetBattleBoxIcon(int idx, int count)
        {
            if (IsActivePanel(UI_PANEL.REWARD_INVENTORY_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.REWARD_INVENTORY_PANEL].GetComponent<RewardInventoryPanel>().InsertReward(idx, count);

            if (IsActivePanel(UI_PANEL.BATTEL_BOX_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.BATTEL_BOX_PANEL].GetComponent<BattleBoxInfoPanel>().InsertReward(idx, count);
        }

        /// <summary>
        /// Tells the scene's main panel that a character died.
        /// </summary>
        public void DeadPcEvt(int idx)
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Dungeon":
                    if (IsActivePanel(UI_PANEL.DUNGEON_MAIN_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.DUNGEON_MAIN_PANEL].GetComponent<DgMainPanel>().DeadPC(idx);
                    break;
                case "PvP":
                    if (IsActivePanel(UI_PANEL.PVP_MAIN_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.PVP_MAIN_PANEL].GetComponent<PvPMainPanel>().SetDeadPC();
                    break;
                case "Raid":
                    if (IsActivePanel(UI_PANEL.RAID_MAIN_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.RAID_MAIN_PANEL].GetComponent<RaidMainPanel>().SetDeadPC(idx);
                    break;
                case "CapsuleKingdom":
                    if (IsActivePanel(UI_PANEL.CK_MAIN_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.CK_MAIN_PANEL].GetComponent<CKMainPanel>().SetDeadPC(idx);
                    break;
                case "DefenseBattle":
                    GameObject defensePanel = GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
                    if (null != defensePanel)
                    {
                    }
                    break;
            }            
        }

        /// <summary>
        /// In Scenario or Planet, sender must be a SheepKnight and MAIN_PANEL must be in Control,
        /// or the casts and indexer throw. The gauge goes to unit button 1007 when it exists, and a
        /// non-null argv also updates stage info on the asset and blackout panels.
        /// </summary>
        public void SkillEvt(object sender, object argv = null)
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Scenario":
                case "Planet":
                    SheepKnight pc = (SheepKnight)sender;
                    MainPanel panel = (MainPanel)Control[UI_PANEL.MAIN_PANEL];
                    if (panel.unitBtns.ContainsKey(1007))
                    {
                        GameObject btn = panel.unitBtns[1007];
                        PCItem item = btn.GetComponent<PCItem>();
                        item.SetSkillGauge(pc.Gauge);
                    }

                    if ( argv != null )
                    {
                        int stage = Global.Data.User.Stage;
                       
                        if (IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
                            loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().SetRushStageInfo(stage, 2f);

                        if (Global.Manager.UI.Panel.IsShowBlackoutPanel)
                            Global.Manager.UI.Panel.blackoutPanel.SetStageInfo(stage);
                    }
                    
                    break;
            }
        }

        /// <summary>
        /// Raises the inbox badge; cnt is not passed on.
        /// </summary>
        public void InboxEvt(int cnt)
        {
            NotifyUI(UI_NOTIFY.INBOX);
        }

        /// <summary>
        /// Lets only one GuildChatEvt at a time run the chat refresh.
        /// </summary>
        private object iLock = new object();
        /// <summary>
        /// With guild data and at least one message present, this refreshes the guild panel if it
        /// is loaded and the chat panel if it is open. When the newest message id differs from
        /// Global.Info.GuildMid, the id is stored, and the badge is set if neither the chat panel
        /// is open nor the guild panel is active. So each new last message notifies once.
        /// </summary>
        public void GuildChatEvt()
        {
            if (Global.Data.Guild.Data == null)
                return;

            if (Global.Data.Guild.ChatList.Count == 0)
                return;

            lock (iLock)
            {
                UI_PANEL letterPanel = IsActivePanel(UI_PANEL.GUILD_CHATING_PANEL);
                UI_PANEL guildPanel  = IsActivePanel(UI_PANEL.GUILD_PANEL);

                if (loadedPanel.ContainsKey(UI_PANEL.GUILD_PANEL))
                {
                    loadedPanel[UI_PANEL.GUILD_PANEL].GetComponent<GuildPanel>().RefreshChatList();
                }
                
                if (letterPanel != UI_PANEL.NONE)
                {
                    int lastIdx = Global.Data.Guild.ChatList.Count - 1;
                    GuildChatingPanel chatPanel = loadedPanel[UI_PANEL.GUILD_CHATING_PANEL].GetComponent<GuildChatingPanel>();
                    chatPanel.RefreshChatList();

                    Net.GuildChatList.Item item = Global.Data.Guild.ChatList[lastIdx];
                    string mid = item.mid;

                    if (mid != Global.Info.GuildMid)
                    {
                        Global.Info.GuildMid = mid;
                        if (!chatPanel.IsOpen && guildPanel == UI_PANEL.NONE)
                            chatPanel.SetGuildNotify(true);

                    }
                }
            }
        }

        /// <summary>
        /// Reloads data on the open guild and member info panels when guild data exists.
        /// </summary>
        public void GuildDataUpdateEvt()
        {
            if (Global.Data.Guild.Data == null)
                return;

            if (IsActivePanel(UI_PANEL.GUILD_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.GUILD_PANEL].GetComponent<GuildPanel>().SetData();

            if (IsActivePanel(UI_PANEL.GUILD_USER_INFO_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.GUILD_USER_INFO_PANEL].GetComponent<GuildUserInfoPanel>().SetData();
        }

        /// <summary>
        /// Clears chat without reloading it, then passes the member grade change to the open chat
        /// panel.
        /// </summary>
        public void GuildInOutEvt(GUILD_MEM_GRD grade)
        {
            ResetChating();

            if (IsActivePanel(UI_PANEL.GUILD_CHATING_PANEL) != UI_PANEL.NONE)
            {
                GuildChatingPanel panel = loadedPanel[UI_PANEL.GUILD_CHATING_PANEL].GetComponent<GuildChatingPanel>();
                panel.SetGuildInOutEvt(grade);
            }

            if (IsActivePanel(UI_PANEL.GUILD_PANEL) != UI_PANEL.NONE)
            {
                GuildPanel panel = loadedPanel[UI_PANEL.GUILD_PANEL].GetComponent<GuildPanel>();
            }
        }

        /// <summary>
        /// Queues the popup into the open system popup panel, or opens that panel with type and
        /// param as its Init data.
        /// </summary>
        public void SystemPopupEvt(SYSTEMPOPUP_TYPE type, int param)
        {
            if (IsActivePanel(UI_PANEL.SYSTEM_POPUP_PANEL) != UI_PANEL.NONE)
                loadedPanel[UI_PANEL.SYSTEM_POPUP_PANEL].GetComponent<SystemPopupPanel>().InsertSystemPopup(type, param);
            else
                ShowPanel(UI_PANEL.SYSTEM_POPUP_PANEL, type, param);
        }

        /// <summary>
        /// Tells the Raid main panel that a character entered battle.
        /// </summary>
        public void BattleEnterPcEvt(int idx)
        {
            string scene = SceneManager.GetActiveScene().name;
            switch (scene)
            {
                case "Raid":
                    if (IsActivePanel(UI_PANEL.RAID_MAIN_PANEL) != UI_PANEL.NONE)
                        loadedPanel[UI_PANEL.RAID_MAIN_PANEL].GetComponent<RaidMainPanel>().SetBattleEnterPc(idx);
                    break;
            }
        }

        /// <summary>
        /// Opens the small connecting panel, which is auto-close.
        /// </summary>
        public void ShowSmallConnectingPanel()
        {
            ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
        }

        /// <summary>
        /// Ends the small connecting panel through its SubBasePanel when it is open.
        /// </summary>
        public void EndSmallConnectingPanel()
        {
            if (IsActivePanel(UI_PANEL.SMALL_CONNECTING_PANEL) != UI_PANEL.NONE)
            {
                loadedPanel[UI_PANEL.SMALL_CONNECTING_PANEL].GetComponent<SubBasePanel>().EndPanel();
            }
        }

        /// <summary>
        /// Opens the full connecting panel, which is not auto-close.
        /// </summary>
        public void ShowConnectingPanel()
        {
            ShowPanel(UI_PANEL.CONNECTING_PANEL);
        }

        /// <summary>
        /// Ends the full connecting panel through its SubBasePanel when it is open.
        /// </summary>
        public void EndConnectingPanel()
        {
            if (IsActivePanel(UI_PANEL.CONNECTING_PANEL) != UI_PANEL.NONE)
            {
                loadedPanel[UI_PANEL.CONNECTING_PANEL].GetComponent<SubBasePanel>().EndPanel();
            }
        }
        #endregion
    }
}
