/*
 * Sets up one field fight between two battle armies. The attacker's IsAI flag alone decides which
 * side is the player's. The defender's terrain picks the field layout. The constructor order
 * matters: both armies are wrapped and their buffs saved, then the skill start hook runs, and only
 * then are strategy points computed, so skill changes count toward them. Each army also records
 * its opponent's general as its last fight partner.
 */
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public class Fight
    {
        public Fight(BattleArmy attaker, BattleArmy defender)
        {
            // If the attacker is AI, the defender is treated as the player's side, even when the
            // defender is AI too.
            PlayerSide = attaker.Corps.IsAI ? FightSide.Defender : FightSide.Attacker;
            AiSide = attaker.Corps.IsAI ? FightSide.Attacker : FightSide.Defender;
            // The fight uses the defender's terrain, so a defender in a castle makes InCastle
            // true.
            Terrain = defender.Terrain;
            Field = GameData.GetFightFieldByTerrain(Terrain);
            Status = FightStatus.Prepare;
            Turn = 0;
            Attacker = new FightArmy(this, attaker, FightSide.Attacker);
            Defender = new FightArmy(this, defender, FightSide.Defender);
            // Buffs are saved before the skill start hook, which may change them.
            attaker.General.SaveBuffs();
            defender.General.SaveBuffs();
            SkillLogic.ApplyFighStart(this);
            Attacker.StrategyPoint = CoreMethod.Fight_GetStrategyPoint(Attacker);
            Defender.StrategyPoint = CoreMethod.Fight_GetStrategyPoint(Defender);
            attaker.LastFightGeneralId = defender.General.Data.Id;
            defender.LastFightGeneralId = attaker.General.Data.Id;
        }
        public FightSide PlayerSide { get; private set; }
        public FightSide AiSide { get; private set; }
        public FightArmy Attacker { get; private set; }
        public FightArmy Defender { get; private set; }
        public TerrainType Terrain { get; private set; }
        public FightField Field { get; private set; }
        public FightStatus Status { get; set; }
        public float Time { get; set; }
        public int Turn { get; set; }
        //当前玩家部队
        public FightArmy PlayerArmy { get { return PlayerSide == FightSide.Attacker ? Attacker : Defender; } }
        //AI部队
        public FightArmy AIArmy { get { return PlayerSide == FightSide.Attacker ? Defender : Attacker; } }
        //方便查找
        public FightArmy[] Armies
        {
            get
            {
                // Builds a new array on every read, always with the attacker first.
                return new FightArmy[] { Attacker, Defender };
            }
        }
        public FightUnit[] GetAllActiveUnits()
        {
            // Dead and fled units are left out. Units that are captured or have left still count
            // as active.
            return Attacker.Units.Union(Defender.Units).Where(u => u.Status != FightUnitStatus.Dead && u.Status != FightUnitStatus.Flee).ToArray();
        }
        public FightArmy GetArmyBySide(FightSide side)
        {
            return side == FightSide.Attacker ? Attacker : Defender;
        }
        public bool InCastle
        {
            get
            {
                return Terrain== TerrainType.Castle;
            }
        }
    }
}
