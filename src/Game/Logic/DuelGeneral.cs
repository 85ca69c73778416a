/*
 * Represents one general in a one-on-one duel: its side, status, action points and a damage
 * multiplier for each duel command. MakeDamage takes stamina and marks the general Dead when it
 * runs out. IsLose turns the status into a yes or no answer. OpponentGeneral finds the other
 * duelist through the shared Duel, picking its right or left general by this general's side.
 */
using System.Collections.Generic;
using Game.Core;

namespace Game.Logic
{
    public class DuelGeneral
    {
        public DuelGeneral(Duel duel, GeneralWrapper general, DuelSide side)
        {
            CurrentDuel = duel;
            General = general;
            Side = side;
            Status = FightUnitStatus.Active;
            ActionPoint = 0;
            // Each command gets its own DamageRate object, so changing one command's multiplier
            // does not affect the others.
            CommandDamageRate = new Dictionary<DuelCommand, DamageRate>();
            // Fills a rate for every command from Attack through Surround, relying on the enum
            // values being contiguous in that range.
            for (DuelCommand command = DuelCommand.Attack; command <= DuelCommand.Surround; command++)
            {
                CommandDamageRate.Add(command, new DamageRate());
            }
        }
		//挑战武将所在野外战斗
        public Duel CurrentDuel { get; private set; }
        public GeneralWrapper General { get; private set; }
        public DuelSide Side { get; private set; }
        public FightUnitStatus Status { get; set; }
        public int ActionPoint { get; set; }
        //保存各指令伤害倍数
        public Dictionary<DuelCommand, DamageRate> CommandDamageRate { get; private set; }
        public void MakeDamage(int damage)
        {
            // Stamina has no floor. With 5 stamina and 8 damage it becomes -3 and the status
            // becomes Dead.
            General.CurrentStamina -= damage;
            if (General.CurrentStamina <= 0)
            {
                Status = FightUnitStatus.Dead;
            }
        }
        public bool IsLose
        {
            // Active is the only status listed here that does not count as a loss.
            get { return Status == FightUnitStatus.Dead || 
                    Status == FightUnitStatus.Capture || 
                    Status == FightUnitStatus.Flee ||
                    Status == FightUnitStatus.Leave; }
        }
        //对方武将
        public DuelGeneral OpponentGeneral
        {
            get { return Side == DuelSide.Left ? CurrentDuel.RightGeneral : CurrentDuel.LeftGeneral; }
        }
    }
}
