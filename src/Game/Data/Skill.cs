/*
 * Describes a skill parsed from a row of text fields, with sub-skills that count as the same skill
 * and a score that sorts it into a tier.
 */
using System.Linq;

namespace Game.Data
{
    /// <summary>技能</summary>
    public class Skill : Element
    {
        public Skill(string[] data)
        {
            Id = short.Parse(data[0]);
            Name = data[1];
            Type = (SkillType) int.Parse(data[2]);
            SubSkillIds = GameData.GetIdsByData(data[3]);
            Condition = data[4];
            Description = data[5];
            Score = int.Parse(data[6]);
        }

        /// <summary>技能分类</summary>
        public SkillType Type { get; private set; }

        /// <summary>技能包含的子技能，主技能和子技能具有同样的效果。例如“连战”包含“百战”等。</summary>
        public short[] SubSkillIds { get; private set; }

        /// <summary>技能描述</summary>
        public string Description { get; private set; }

        /// <summary>获取技能的条件</summary>
        public string Condition { get; private set; }

        /// <summary>技能分数，用于获得的概率</summary>
        public int Score { get; private set; }

        /// <summary>技能是否匹配特定子特技能</summary>
        public bool Adapt(short skillId)
        {
            // Matches the skill's own Id or any Id in SubSkillIds, so a main skill answers true
            // for each of its listed sub-skills.
            return Id == skillId || SubSkillIds.Contains(skillId);
        }

        /// <summary>
        /// Tiers by score: 1 to 6 normal, 7 to 10 advanced, 11 to 19 super, 20 and up special; a
        /// score of 0 or below fits no tier and is not valid.
        /// </summary>
        public bool IsSpecial
        {
            get => Score >= 20;
        }

        public bool IsSuper
        {
            get => Score > 10 && Score < 20;
        }

        public bool IsNormal
        {
            get => Score > 0 && Score <= 6;
        }

        public bool IsAdvanced
        {
            get => Score > 6 && Score <= 10;
        }
        
        public bool IsValid
        {
            get => Score > 0;
        }
    }
}
