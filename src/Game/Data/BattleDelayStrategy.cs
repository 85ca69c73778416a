/*
 * Holds a serializable record of a battle strategy with a type, map location, caster id, damage,
 * turn counters and flags. The caster general is looked up by id on each read.
 */
using System;
using Game;

namespace Game.Data
{
    [Serializable]
    public class BattleDelayStrategy
    {
        public string Id { get; set; }
        public BattleDelayStrategyType Type;
        public Point Location { get; set; }
        public short CastGeneralId { get; set; }
        public General CastGeneral { get { return GameData.GetGeneralById(CastGeneralId); } }
        public int Damage { get; set; }
        public int Turn { get; set; }
        public int AffectTurn { get; set; }
        public bool Stop { get; set; }
        public BattleStrategy Strategy { get; set; }
        public bool MainTarget { get; set; }
    }
}
