/*
 * Tracks a single adventure in progress through the static Current and applies its outcome. Start
 * sets Current. Choice records the met general, the chosen effect and a related id on it. Close
 * applies that effect and clears Current. Choice and Close dereference Current, so Start must run
 * first or they throw NullReferenceException.
 */
using System;
using System.Linq;
using Game.Data;

namespace Game.Logic
{
    public class Adventure
    {
        public static Adventure Current = null;

        public City AdventureCity { get; set; }
        public YearMonth StartTime { get; set; }
        public General AdventureGeneral { get; set; }
        public General MeetGeneral { get; private set; }
        public AdventureChoice FinalChoice { get; private set; }
        public short RelateId { get; private set; }

        public static void Start(Adventure adventure)
        {
            Current = adventure;
        }

        /// <summary>
        /// A second call before Close overwrites the earlier choice.
        /// </summary>
        public static void Choice(General meetGeneral, AdventureChoice choice, short id)
        {
            Current.MeetGeneral = meetGeneral;
            Current.FinalChoice = choice;
            Current.RelateId = id;
        }

        /// <summary>
        /// Current is set to null at the end whether or not any effect was applied.
        /// </summary>
        public static void Close()
        {
            General meetGeneral = Current.MeetGeneral;
            AdventureChoice choice = Current.FinalChoice;
            if (choice != AdventureChoice.None && meetGeneral != null)
            {
                switch (choice)
                {
                    case AdventureChoice.UpgradeGeneral:
                        // The level rises by at most one step and stops at GENERAL_MAX_LEVEL.
                        if (meetGeneral.Level < GameParams.GENERAL_MAX_LEVEL)
                        {
                            GeneralLogic.UpgradeTo(meetGeneral, meetGeneral.Level + 1);
                        }
                        break;
                    case AdventureChoice.RollArmyType:
                        // Excludes None and the current type so the roll always changes the army
                        // type, provided at least one other type exists.
                        ArmyType[] armyTypes = Enum.GetValues(typeof(ArmyType)).OfType<ArmyType>().Where(a => a != ArmyType.None && a != meetGeneral.ArmyType).ToArray();
                        meetGeneral.ArmyType = GameMath.RandomItem(armyTypes);
                        break;
                    case AdventureChoice.RecallDeadGeneral:
                        {
                            // The gold check uses the met general's city. Gold is deducted only
                            // when RelateId resolves to a general, so an unknown id costs nothing.
                            int fee = GetRecallDeadGeneralFee();
                            if (meetGeneral.GetCity().Gold >= fee)
                            {
                                General general = GameData.GetGeneralById(Current.RelateId);
                                if (general != null)
                                {
                                    meetGeneral.GetCity().Gold -= fee;
                                    CityLogic.GainGeneral(meetGeneral.GetCity(), general);
                                }
                            }
                        }
                        break;
                    // Each ForgetSkill case removes only the first skill of its tier (normal,
                    // advanced, super) in Skills order. Nothing changes if the general has no
                    // skill of that tier.
                    case AdventureChoice.ForgetSkill4:
                        {
                            Skill skill = meetGeneral.Skills.FirstOrDefault(s => s.IsNormal);
                            if (skill != null)
                            {
                                meetGeneral.RemoveSkill(skill.Id);
                            }
                        }
                        break;
                    case AdventureChoice.ForgetSkill8:
                        {
                            Skill skill = meetGeneral.Skills.FirstOrDefault(s => s.IsAdvanced);
                            if (skill != null)
                            {
                                meetGeneral.RemoveSkill(skill.Id);
                            }
                        }
                        break;
                    case AdventureChoice.ForgetSkill12:
                        {
                            Skill skill = meetGeneral.Skills.FirstOrDefault(s => s.IsSuper);
                            if (skill != null)
                            {
                                meetGeneral.RemoveSkill(skill.Id);
                            }
                        }
                        break;
                    case AdventureChoice.GetFood:
                        // Adds a fixed 500 food to the met general's city.
                        CityLogic.AddResource(meetGeneral.GetCity(), new CityResource { Food = 500 });
                        break;
                }

                // The count rises whenever a choice and a met general exist, even if the effect
                // did nothing, for example when there was too little gold.
                GameData.CurrentPlay.AdventureCount++;
            }

            Current = null;
        }

        /// <summary>
        /// Fee = (RateSmallToBig − 1) × 1000. A rate of 3 gives 2000, and a rate of 1 gives a fee
        /// of 0.
        /// </summary>
        public static int GetRecallDeadGeneralFee()
        {
            return (GameDifficulty.RateSmallToBig - 1) * 1000;
        }
    }
}
