/*
 * Records what one strategy does to one army: army, stamina and food loss, the caster's own army
 * change, betrayal and stop turns. CalStrategyDamages creates one record per recipient and fills
 * it. CastStrategy reads the records back and applies them.
 */
namespace Game.Logic
{
    public class BattleStrategyDamage
    {
        private float damageRate;
        private int _armyReduce;
        private int _staminaReduce;
        private int _foodReduce;

        public BattleStrategyDamage(BattleArmy caster, BattleArmy receiver, bool main)
        {
            Caster = caster;
            Reciever = receiver;
            IsMainTarget = main;
            // The rate is fixed when the record is built. A caster holding 500 troops gets 500 /
            // 1000 = 0.5, and later changes to its army do not affect it.
            damageRate = caster.General.Army / (float)GameParams.GENERAL_MAX_ARMY;
            // -1 means "no effect". Each getter returns values of 0 or less unchanged, and
            // CastStrategy applies only positive ones.
            SelfArmyReduce = -1;
            ArmyReduce = -1;
            StaminaReduce = -1;
            FoodReduce = -1;
            Betray = false;
            StopTurn = 0;
        }
        //受术者
        public BattleArmy Reciever { get; private set; }
        //施术者
        public BattleArmy Caster { get; private set; }
        public int SelfArmyReduce { get; set; }
        public int SelfArmyRestore { get; set; }
        public int ArmyReduce
        {
            // A positive raw value is scaled on read. With a stored raw 122 and a rate of 0.5,
            // ArmyReduce reads GameMath.Int(61.0). Writers store the unscaled amount.
            get { return _armyReduce > 0 ? GameMath.Int(_armyReduce * damageRate) : _armyReduce; }
            set { _armyReduce = value; }
        }
        public int StaminaReduce
        {
            get { return _staminaReduce > 0 ? GameMath.Int(_staminaReduce * damageRate) : _staminaReduce; }
            set { _staminaReduce = value; }
        }
        public int FoodReduce
        {
            get { return _foodReduce > 0 ? GameMath.Int(_foodReduce * damageRate) : _foodReduce; }
            set { _foodReduce = value; }
        }
        public bool Betray { get; set; }
        public int StopTurn { get; set; }
        public bool IsMainTarget { get; private set; }
    }
}
