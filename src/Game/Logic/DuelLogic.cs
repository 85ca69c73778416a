/*
 * Runs one duel at a time between two fight armies, held entirely in static fields. A caller sets
 * the pair with MakeDuel, picks the first actor with StartDuel, alternates through NextTurn and
 * checks GetLoseSide for an end. EndDuel then applies the winner's rewards and clears the
 * Challenge strategy on both sides. Because all state is static, a second duel started before
 * EndDuel overwrites the first.
 */
namespace Game.Logic
{
    using Game.Core;
    using Game.Data;
    using System.Runtime.CompilerServices;

    public class DuelLogic
    {
        /// <summary>
        /// Action points add up over the whole duel; the larger total decides who acts next.
        /// </summary>
        private static int _leftActionPoint;
        private static int _rightActionPoint;
        public static DuelSide CurrentActionSide;
        public static FightArmy LeftGeneral;
        public static DuelSide LoseSide;
        public static FightArmy RightGeneral;

        public static void EndDuel()
        {
            // Rewards run first and read LoseSide, so GetLoseSide must already have set it.
            SpecialHandleAfterDuel();
            FightArmyLogic.RemoveStrategy(LeftGeneral, FightStrategy.Challenge);
            FightArmyLogic.RemoveStrategy(RightGeneral, FightStrategy.Challenge);
            // A fleeing leader still next to the opponent (distance 1 or less) keeps the Flee
            // status; only one who got away is reset to Active.
            int distance = Point.Distance(LeftGeneral.Leader.Location, RightGeneral.Leader.Location);
            if ((LeftGeneral.Leader.Status == FightUnitStatus.Flee) && (distance > 1))
            {
                LeftGeneral.Leader.Status = FightUnitStatus.Active;
            }
            if ((RightGeneral.Leader.Status == FightUnitStatus.Flee) && (distance > 1))
            {
                RightGeneral.Leader.Status = FightUnitStatus.Active;
            }
        }

        public static FightArmy GetFightArmyBySide(DuelSide side)
        {
            return ((side == DuelSide.Left) ? LeftGeneral : RightGeneral);
        }

        /// <summary>
        /// Counts a leader as beaten when dead, captured, fled or gone; if both are beaten, Right
        /// wins the tie for LoseSide because it is checked last.
        /// </summary>
        public static bool GetLoseSide()
        {
            LoseSide = DuelSide.None;
            if ((((LeftGeneral.Leader.Status == FightUnitStatus.Dead) || (LeftGeneral.Leader.Status == FightUnitStatus.Capture)) || (LeftGeneral.Leader.Status == FightUnitStatus.Flee)) || (LeftGeneral.Leader.Status == FightUnitStatus.Leave))
            {
                LoseSide = DuelSide.Left;
            }
            if ((((RightGeneral.Leader.Status == FightUnitStatus.Dead) || (RightGeneral.Leader.Status == FightUnitStatus.Capture)) || (RightGeneral.Leader.Status == FightUnitStatus.Flee)) || (RightGeneral.Leader.Status == FightUnitStatus.Leave))
            {
                LoseSide = DuelSide.Right;
            }
            return (LoseSide != DuelSide.None);
        }

        public static DuelSide GetOpponentDuelSide(DuelSide side)
        {
            return ((side == DuelSide.Left) ? DuelSide.Right : DuelSide.Left);
        }

        public static void MakeDamage(FightArmy army, int damage)
        {
            // Abs makes the sign irrelevant: damage of -30 or 30 both cut the leader's amount by
            // 30.
            army.Leader.Amount -= GameMath.Abs(damage);
        }

        public static void MakeDuel(FightArmy left, FightArmy right)
        {
            // Resets LoseSide so a result from an earlier duel is not carried over.
            LeftGeneral = left;
            RightGeneral = right;
            LoseSide = DuelSide.None;
        }

        /// <summary>
        /// The side that did not just act gains its points, then the higher total acts, with ties
        /// going Left. With points of 10 and 7 each call: start 10 vs 7 so Left acts; right becomes
        /// 14, so Right acts; left becomes 20, so Left acts again.
        /// </summary>
        public static void NextTurn()
        {
            if (CurrentActionSide == DuelSide.Left)
            {
                _rightActionPoint += CoreMethod.Duel_GetActionPoint(RightGeneral);
            }
            else
            {
                _leftActionPoint += CoreMethod.Duel_GetActionPoint(LeftGeneral);
            }
            CurrentActionSide = (_leftActionPoint >= _rightActionPoint) ? DuelSide.Left : DuelSide.Right;
        }

        private static void SpecialHandleAfterDuel()
        {
            FightArmy winnerArmy = GetFightArmyBySide(GetOpponentDuelSide(LoseSide));
            FightArmy loserArmy = GetFightArmyBySide(LoseSide);
            General winner = winnerArmy.BattleArmy.General.Data;
            General loser = loserArmy.BattleArmy.General.Data;
            // A winner with exactly 1 stamina who beats a Boss becomes a Boss and skips the stat
            // rewards below.
            if ((winner.Stamina == 1) && (loser.Form == GeneralForm.Boss))
            {
                GeneralLogic.AlterToBoss(winner);
            }
            else
            {
                // Human or God winners gain 1 stamina and 1 Force or Intelligence for a Ghost, 10
                // of each for a Boss; the two checks never both pass.
                if (((winner.Form == GeneralForm.Human) || (winner.Form == GeneralForm.God)) && (loser.Form == GeneralForm.Ghost))
                {
                    winner.Stamina++;
                    if (winner.IsMilitary)
                    {
                        winner.Force++;
                    }
                    else
                    {
                        winner.Intelligence++;
                    }
                }
                if (((winner.Form == GeneralForm.Human) || (winner.Form == GeneralForm.God)) && (loser.Form == GeneralForm.Boss))
                {
                    winner.Stamina += 10;
                    if (winner.IsMilitary)
                    {
                        winner.Force += 10;
                    }
                    else
                    {
                        winner.Intelligence += 10;
                    }
                }
            }
            // Career duel wins are counted only for non-AI corps.
            if (!winnerArmy.BattleArmy.Corps.IsAI)
            {
                winner.Career.DuelWin++;
            }
            SpecialGeneralLogic.ApplyAfterDuel(winner, loser, true);
            SpecialGeneralLogic.ApplyAfterDuel(loser, winner, false);
        }

        public static void StartDuel()
        {
            // The opening turn compares fresh point totals; a tie goes to Left.
            _leftActionPoint = CoreMethod.Duel_GetActionPoint(LeftGeneral);
            _rightActionPoint = CoreMethod.Duel_GetActionPoint(RightGeneral);
            CurrentActionSide = (_leftActionPoint >= _rightActionPoint) ? DuelSide.Left : DuelSide.Right;
        }
    }
}
