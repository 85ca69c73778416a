/*
 * Plain data for a battle strategy whose effect is delayed: caster, location, damage, turn
 * counters, stop flag and strategy kind, with no logic.
 */
namespace Game.Logic
{
    using Game.Data;


    public class BattleDelayStrategy
    {
        public string Id { get; set; }
        public Point Location { get; set; }
        public BattleArmy Caster { get; set; }
        public int Damage { get; set; }
        public int Turn { get; set; }
        public int AffectTurn { get; set; }
        public bool Stop { get; set; }
        public BattleStrategy Strategy { get; set; }
    }
}
