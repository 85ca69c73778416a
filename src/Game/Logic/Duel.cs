/*
 * Runs a one-on-one duel between two wrapped generals, kept in a single static Current instance
 * that CreateDuel replaces. Start gives both sides action points, and NextTurn tops up only the
 * side that did not act; the side holding more points, Left on a tie, acts next. IsOver, Winner
 * and Loser are read from the sides' IsLose flags. End lets skills react and then applies stat
 * rewards and post-duel hooks, so it needs a decided loser.
 */
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public class Duel
    {
        private Duel(GeneralWrapper left, GeneralWrapper right)
        {
            LeftGeneral = new DuelGeneral(this, left, DuelSide.Left);
            RightGeneral = new DuelGeneral(this, right, DuelSide.Right);
            // Runs after both sides are set, so skill code can read either of them.
            SkillLogic.ApplyDuelStart(this);
        }

        public static Duel Current { get; private set; }

        public static void CreateDuel(GeneralWrapper left, GeneralWrapper right)
        {
            Current = new Duel(left, right);
        }

        public DuelGeneral LeftGeneral { get; private set; }

        public DuelGeneral RightGeneral { get; private set; }

        /// <summary>
        /// Builds a new two-element array on each read, Left first.
        /// </summary>
        public DuelGeneral[] AllGenerals { get { return new[] { LeftGeneral, RightGeneral }; } }

        public int Turn { get; private set; }

        public bool IsOver { get { return LeftGeneral.IsLose || RightGeneral.IsLose; } }

        /// <summary>
        /// Null until a side loses; if both have lost, Loser is the left side and Winner the right
        /// one.
        /// </summary>
        public DuelGeneral Winner { get { return Loser == null ? null : GetGeneralBySide(GetOpponentSide(Loser.Side)); } }

        public DuelGeneral Loser { get { return AllGenerals.FirstOrDefault(g => g.IsLose); } }

        public DuelSide CurrentActionSide { get; set; }

        public static DuelSide GetOpponentSide(DuelSide side)
        {
            return side == DuelSide.Left ? DuelSide.Right : DuelSide.Left;
        }

        public DuelGeneral GetGeneralBySide(DuelSide side)
        {
            return side == DuelSide.Left ? LeftGeneral : RightGeneral;
        }

        public void Start()
        {
            Turn = 1;

            LeftGeneral.ActionPoint = CoreMethod.Duel_GetActionPoint(LeftGeneral);
            RightGeneral.ActionPoint = CoreMethod.Duel_GetActionPoint(RightGeneral);
            JudgeAttackSide();

            SkillLogic.ApplyDuelTurn(this);
        }

        public void NextTurn()
        {
            Turn++;

            // Only the side that did not act gains points; e.g. if Left acted, Right adds a fresh
            // Duel_GetActionPoint amount to what it already holds.
            if (CurrentActionSide == DuelSide.Left)
            {
                RightGeneral.ActionPoint += CoreMethod.Duel_GetActionPoint(RightGeneral);
            }
            else
            {
                LeftGeneral.ActionPoint += CoreMethod.Duel_GetActionPoint(LeftGeneral);
            }
            JudgeAttackSide();

            SkillLogic.ApplyDuelTurn(this);
        }

        public void JudgeAttackSide()
        {
            CurrentActionSide = LeftGeneral.ActionPoint >= RightGeneral.ActionPoint ? DuelSide.Left : DuelSide.Right;
        }

        public void End()
        {
            // Passes the static Current rather than this, so End is meant for the current duel.
            SkillLogic.ApplyDuelEnd(Current);
            SpecialHandleAfterDuel();
        }

        void SpecialHandleAfterDuel()
        {
            // Reads Winner and Loser without null checks, so End must run only after a side has
            // lost.
            var winner = Winner.General.Data;
            var loser = Loser.General.Data;
            // A winner with the Four1General career flag who killed a Boss becomes a boss and
            // skips the stat rewards below.
            if (winner.Career.Four1General && loser.Form == GeneralForm.Boss && Loser.Status == FightUnitStatus.Dead)
            {
                GeneralLogic.AlterToBoss(winner);
            }
            else
            {
                // A God or Human winner gains 1 Stamina and 1 Force or Intelligence for beating a
                // Ghost, and 10 of each for a Boss.
                if (winner.Form == GeneralForm.God || winner.Form == GeneralForm.Human)
                {
                    if (loser.Form == GeneralForm.Ghost)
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
                }
                if (winner.Form == GeneralForm.God || winner.Form == GeneralForm.Human)
                {
                    if (loser.Form == GeneralForm.Boss)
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
            }

            // Only a non-AI winner's DuelWin count goes up.
            if (!Winner.General.IsAI)
            {
                winner.Career.DuelWin++;
            }

            // Hooks run for both sides, the flag marking which one won.
            SpecialGeneralLogic.ApplyAfterDuel(winner, loser, true);
            SpecialGeneralLogic.ApplyAfterDuel(loser, winner, false);
        }
    }
}
