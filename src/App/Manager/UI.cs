/*
 * Owns the UI Panel, Util and Data objects and connects panel handlers to game events. SetMode
 * binds panel methods to user and guild data events; SetBattleEvt binds them to the events of the
 * current battle mode. Each method first removes the delegates stored in these fields by its
 * previous call, then builds new ones and subscribes them, so calling either method again replaces
 * the handlers instead of stacking a second set. Removing a delegate that is still null on the
 * first call does nothing.
 */
using UnityEngine;
using App.UI;
using App.Data;
using Core.Utils;
using Core.Data;
using DG.Tweening;
using Core.BigInt;
using App.Game;

using User = App.Data.User;

namespace App.Manager
{
    public class UI
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every delegate below targets this
        /// same panel.
        /// </summary>
        protected App.UI.Panel panel;
        protected App.UI.Util util;
        protected App.UI.Data data;

        /// <summary>
        /// Kept in fields so the next SetMode call can unsubscribe exactly these handlers.
        /// </summary>
        public User.LevelUpDelegate LevelUp;
        public User.GradeUpDelegate GradeUp;
        public User.AssetDelegate AssetEvt;
        public User.AddUnitDeletatee UnitAddEvt;
        public User.AddWeaponDeletatee AddWeapon;
        public User.AddBoxDelegatee AddBoxEvt;
        public User.InboxDelegate AddInboxEvt;
        public User.AchienementDelegatee AchiEvt;

        public Data.Guild.OnChatRecvDelegatee GuildChtEvt;
        public Data.Guild.OnUpdateDataDelegatee GuildDataUpateEvt;
        public Data.Guild.OnMemNotifyDelegatee GuildMemNotifyEvt;

        /// <summary>
        /// Kept in fields so the next SetBattleEvt call can unsubscribe exactly these handlers.
        /// </summary>
        public Game.GameMode.SystemPopupDelegate SystemPopupEvt;
        public Game.GameMode.LoadDelegate StageLoadEvt;
        public Game.GameMode.ClearDelegate StageClearEvt;
        public Game.GameMode.EndDelegate StageEndEvt;
        public Game.GameMode.OffRewardDelegate OffRewardEvt;
        public Game.GameMode.PcDeadDelegatee PcDeadEvt;
        public Game.GameMode.PcSkillDelegatee PcSkillEvt;
        public Game.GameMode.PCBattleEnterDelegate PcBattleEnterEvt;

        public UI()
        {
            panel = new App.UI.Panel();
            data = new App.UI.Data();
            util = new App.UI.Util();
        }

        public App.UI.Panel Panel { get { return panel; } }
        public App.UI.Util Util { get { return util; } }
        public App.UI.Data Data { get { return data; } }

        public void SetMode()
        {
            // Since panel is set in the constructor, this block runs on every call.
            if (panel != null)
            {
                Global.Data.User.LevelUpEvt -= LevelUp;
                Global.Data.User.GradeUpEvt -= GradeUp;
                Global.Data.User.AssetEvt -= AssetEvt;
                Global.Data.User.AddUnitEvt -= UnitAddEvt;
                Global.Data.User.AddWeaponEvt -= AddWeapon;
                Global.Data.User.AddAchiEvt -= AchiEvt;
                Global.Data.User.AddBoxEvt -= AddBoxEvt;
                Global.Data.User.InboxEvt -= AddInboxEvt;
                Global.Data.Guild.ChatRecvEvt -= GuildChtEvt;
                Global.Data.Guild.UpdateDataEvt -= GuildDataUpateEvt;
                Global.Data.Guild.MemNotifyEvt -= GuildMemNotifyEvt;
            }

            AssetEvt = new User.AssetDelegate(panel.AssetEvt);
            LevelUp = new User.LevelUpDelegate(panel.PCLevelUpEvt);
            GradeUp = new User.GradeUpDelegate(panel.PCGradeUpEvent);
            UnitAddEvt = new User.AddUnitDeletatee(panel.PCUpdate);
            AddWeapon = new User.AddWeaponDeletatee(panel.AddWeapon);
            AddBoxEvt = new User.AddBoxDelegatee(panel.SetBattleBoxIcon);
            AchiEvt = new User.AchienementDelegatee(panel.AchiEvt);
            AddInboxEvt = new User.InboxDelegate(panel.InboxEvt);
            GuildChtEvt = new Data.Guild.OnChatRecvDelegatee(panel.GuildChatEvt);
            GuildDataUpateEvt = new Data.Guild.OnUpdateDataDelegatee(panel.GuildDataUpdateEvt);
            // Panel returns the same object as panel, so this binds to the same instance as the
            // other lines.
            GuildMemNotifyEvt = new Data.Guild.OnMemNotifyDelegatee(Panel.GuildInOutEvt);

            Global.Data.User.LevelUpEvt += LevelUp;
            Global.Data.User.GradeUpEvt += GradeUp;
            Global.Data.User.AssetEvt += AssetEvt;
            Global.Data.User.AddUnitEvt += UnitAddEvt;
            Global.Data.User.AddWeaponEvt += AddWeapon;
            Global.Data.User.AddBoxEvt += AddBoxEvt;
            Global.Data.User.AddAchiEvt += AchiEvt;
            Global.Data.User.InboxEvt += AddInboxEvt;
            Global.Data.Guild.ChatRecvEvt += GuildChtEvt;
            Global.Data.Guild.UpdateDataEvt += GuildDataUpateEvt;
            Global.Data.Guild.MemNotifyEvt += GuildMemNotifyEvt;
        }

        public void SetBattleEvt()
        {
            if (panel != null)
            {
                // The subscriptions attach to whatever object Battle.Now returns at the time of
                // the call.
                Global.Manager.Battle.Now.ClearEvent -= StageClearEvt;
                Global.Manager.Battle.Now.EndEvent -= StageEndEvt;
                Global.Manager.Battle.Now.OffRewardEvent -= OffRewardEvt;
                Global.Manager.Battle.Now.LoadEvent -= StageLoadEvt;
                Global.Manager.Battle.Now.PcDeadEvent -= PcDeadEvt;
                Global.Manager.Battle.Now.PcSkill -= PcSkillEvt;
                Global.Manager.Battle.Now.SystemPopup -= SystemPopupEvt;
                Global.Manager.Battle.Now.PcBattleEnter -= PcBattleEnterEvt;
            }            

            StageClearEvt = new Game.GameMode.ClearDelegate(panel.StageClearEvt);
            StageEndEvt = new Game.GameMode.EndDelegate(panel.StageEndEvt);
            OffRewardEvt = new Game.GameMode.OffRewardDelegate(panel.OpenOfflineReward);
            StageLoadEvt = new Game.GameMode.LoadDelegate(panel.StageLoadEvt);
            PcDeadEvt = new Game.GameMode.PcDeadDelegatee(panel.DeadPcEvt);
            PcSkillEvt = new Game.GameMode.PcSkillDelegatee(panel.SkillEvt);
            SystemPopupEvt = new Game.GameMode.SystemPopupDelegate(panel.SystemPopupEvt);
            PcBattleEnterEvt = new GameMode.PCBattleEnterDelegate(panel.BattleEnterPcEvt);

            // LoadEvent is subscribed first here, though the order does not change which handlers
            // are attached.
            Global.Manager.Battle.Now.LoadEvent += StageLoadEvt;
            Global.Manager.Battle.Now.ClearEvent += StageClearEvt;
            Global.Manager.Battle.Now.EndEvent += StageEndEvt;
            Global.Manager.Battle.Now.OffRewardEvent += OffRewardEvt;
            Global.Manager.Battle.Now.PcDeadEvent += PcDeadEvt;
            Global.Manager.Battle.Now.PcSkill += PcSkillEvt;
            Global.Manager.Battle.Now.SystemPopup += SystemPopupEvt;
            Global.Manager.Battle.Now.PcBattleEnter += PcBattleEnterEvt;
        }
    }
}
