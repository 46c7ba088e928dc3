/*
 * Skill record pairing an index with a level, both zero by default, plus string-keyed maps for
 * active, passive and standby skill sets.
 */
namespace App.Net
{
    public class Skill
    {
        public int idx;
        public int level;
        public Skill()
        {
            this.idx = 0;
            this.level = 0;
        }
        public Skill(int idx, int level)
        {
            this.idx = idx;
            this.level = level;
        }
    }

    public class ActiveSkillMap : StringMap<Skill> { }
    public class PassiveSkillMap : StringMap<Skill> { }
    public class StandBySkillMap : StringMap<Skill> { }
}
