namespace App
{
    /// <summary>
    /// Takes the achievement progress the server sends with every reply (`_achieve`: achievement
    /// idx -> its value now) into the user's achievements and tells the UI listeners (AddAchiEvt),
    /// which light the achievement badge.
    /// </summary>
    public static class Achievement
    {
        /// <summary>
        /// Null or empty (most replies) changes nothing; so does a reply before the account is loaded.
        /// </summary>
        public static void OnEvent(App.Net.StringMap<int> achieve)
        {
            if (achieve == null || achieve.Count == 0)
            {
                return;
            }
            if (!Global.Data.User.IsLoaded || Global.Data.User.Achievements == null)
            {
                return;
            }

            App.Net.AchievementMap achievements = Global.Data.User.Achievements;
            foreach (var kv in achieve)
            {
                if (!achievements.ContainsKey(kv.Key))
                {
                    App.Net.Achievement added = new App.Net.Achievement();
                    added.idx = System.Convert.ToInt32(kv.Key);
                    achievements[kv.Key] = added;
                }
                achievements[kv.Key].value = kv.Value;
            }

            Global.Data.User.OnAchieve();
        }
    }
}
