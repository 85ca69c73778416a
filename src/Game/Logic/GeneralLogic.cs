/*
 * Extension methods that change a General, and often its city or kingdom, in place. They cover
 * kingdom relationship, list filtering, moving, study and cure, the two diplomacy actions,
 * equipment transfers, dismissal and death, conversion to ghost or boss, and level changes. Costs
 * come out of the gold of the general's current city, so the general's CityId must point at the
 * paying city when these are called. Several results depend on GameDifficulty tiers. Dismiss, Die
 * and RoamCity call into each other to move generals between statuses and cities.
 */
using System.Linq;
using Game.Data;
using GameFramework;
using Game.Core;

namespace Game.Logic
{
    public static class GeneralLogic
    {
        /// <summary>
        /// A general with no stored record has relationship 0. Only negative values are softened.
        /// Below General difficulty they become 0. Below Marshal difficulty they are halved, with
        /// truncation toward zero, so -5 becomes -2. On higher difficulties they are returned
        /// unchanged.
        /// </summary>
        public static int GetRelationshipWithKingdom(this General general, Kingdom kingdom)
        {
            var relationshipData = general.KingdomRelationship.FirstOrDefault(r => r.KingdomId == kingdom.Id);
            int relationship = relationshipData == null ? 0 : relationshipData.Relationship;
            if (relationship < 0)
            {
                if (GameDifficulty.LowerThanGeneral)
                {
                    relationship = 0;
                }
                else if (GameDifficulty.LowerThanMarshal)
                {
                    relationship /= 2;
                }
            }
            return relationship;
        }

        /// <summary>
        /// Adds to the existing entry or creates a new one. The value is cast to sbyte first, so in
        /// an unchecked context only its low eight bits are kept: 200 becomes -56.
        /// </summary>
        public static void AddRelationshipWithKingdom(this General general, Kingdom kingdom, int relationship)
        {
            var relationshipData = general.KingdomRelationship.FirstOrDefault(r => r.KingdomId == kingdom.Id);
            if (relationshipData != null)
            {
                relationshipData.Relationship += (sbyte)relationship;
            }
            else
            {
                relationshipData = new GeneralKingdomRelationship(kingdom.Id);
                relationshipData.Relationship = (sbyte)relationship;
                general.KingdomRelationship.Add(relationshipData);
            }
        }

        public static General[] FilterGenerals(this General[] generals, GeneralFilter filter)
        {
            // A filter value not handled below returns the same input array, not a copy.
            var result = generals;
            switch (filter)
            {
                case GeneralFilter.WithoutLeader:
                    result = generals.Where(g => !g.IsLeader).ToArray();
                    break;
                case GeneralFilter.Wounded:
                    result = generals.Where(g => g.CurrentStamina < g.Stamina).ToArray();
                    break;
                case GeneralFilter.LoyalCanReward:
                    result = generals.Where(g => g.Loyal < GameParams.GENERAL_CANREWARD_LOYAL).ToArray();
                    break;
                case GeneralFilter.IntelligenceCanStudy:
                    result = generals.Where(g => g.Intelligence < GameParams.GENERAL_CANSTUDY_INTELLIGENCE).ToArray();
                    break;
                case GeneralFilter.WithoutKing:
                    result = generals.Where(g => !g.IsKing).ToArray();
                    break;
            }
            return result;
        }

        public static void MoveToCity(this General general, City city)
        {
            // The city is set before the leader reassignment so that the king already counts as
            // being in the new city.
            general.CityId = city.Id;
            if (general.IsKing)
            {
                CityLogic.AutoAssignLeader(city);
            }
        }

        /// <summary>
        /// When needCost is true, the fee is taken from the current city before the gain. Returns
        /// the amount of intelligence added.
        /// </summary>
        public static int Study(this General general, bool needCost)
        {
            if (needCost)
            {
                general.GetCity().Gold -= CoreMethod.General_StudyFee(general);
            }
            var intelligence = CoreMethod.General_AddIntelligence(general);
            general.Intelligence += intelligence;
            return intelligence;
        }

        public static int Cure(this General general, bool needCost)
        {
            // Above Marshal difficulty, healing per call is capped at GENERAL_MAX_CURE_HEALTH.
            // Otherwise the cap is the full Stamina, so the general heals completely. Example at
            // low difficulty: Stamina 100 and CurrentStamina 40 gives 60. The fee is only charged
            // when something was healed.
            var mostStamina = GameDifficulty.HigherThanMarshal ? GameParams.GENERAL_MAX_CURE_HEALTH : general.Stamina;
            int increase = GameMath.Min(general.Stamina - general.CurrentStamina, mostStamina);
            general.CurrentStamina += increase;
            if (increase > 0 && needCost)
            {
                general.GetCity().Gold -= CoreMethod.General_CureFee();
            }
            return increase;
        }

        public static int SowDiscord(this General general, General target)
        {
            // Loyalty is lowered by the computed amount. A positive result is counted in the
            // career record only for generals of AI kingdoms.
            var result = CoreMethod.General_Sow(general, target);
            target.Loyal -= result;
            if (result > 0 && general.GetKingdom().IsAI())
            {
                general.Career.DiplomacySuccess++;
            }
            return result;
        }

        public static bool InstigateDefection(this General general, General target)
        {
            // Does nothing and returns false when the instigator's kingdom reports IsTarget().
            bool result = !general.GetKingdom().IsTarget();
            if (result)
            {
                var origin = target.GetCity();
                // The defector's troops stay behind in the origin city's Redif pool.
                origin.Redif += target.Army;
                target.Army = 0;
                // New loyalty is 75 minus the old loyalty minus half of (99 minus the king's
                // Morality). Example: loyalty 40 and king Morality 79 give 75 - 40 - 10 = 25.
                target.Loyal = 75 - target.Loyal - (99 - general.GetKingdom().GetKing().Morality) / 2;
                general.GetCity().GainGeneral(target);
                // A new leader is chosen only if the defector led the origin city. TryEmpty runs
                // after the defector has left.
                if (origin.LeaderId == target.Id)
                {
                    origin.AutoAssignLeader();
                }
                origin.TryEmpty();
                if (general.GetKingdom().IsAI())
                {
                    general.Career.DiplomacySuccess++;
                }
            }
            return result;
        }

        public static void PurchaseEquipment(this General general, Equipment equipment)
        {
            // The price is taken from the gold of the buyer's current city.
            general.GetCity().Gold -= equipment.PlayerPrice;
            equipment.ToGeneral(general);
        }

        public static void Dismiss(this General general)
        {
            // Boss generals cannot be dismissed and die instead. Every other general loses its
            // troops, has its loyalty halved, and gets a status based on its start method. Only
            // generals that end up Dismissed roam, and only above Pawn difficulty.
            if (general.Form == GeneralForm.Boss)
            {
                general.Status = GeneralStatus.Dead;
            }
            else
            {
                general.Army = 0;
                if (general.StartMothod == GeneralStartMethod.Any)
                {
                    general.Status = GeneralStatus.Dismissed;
                }
                else if (general.StartMothod == GeneralStartMethod.Special || general.StartMothod == GeneralStartMethod.BattleField)
                {
                    general.Status = GeneralStatus.NotStart;
                }
                else
                {
                    general.Status = GeneralStatus.Started;
                }
                general.Loyal /= 2;
                if (GameDifficulty.HigherThanPawn && general.Status == GeneralStatus.Dismissed)
                {
                    general.RoamCity();
                }
            }
        }

        public static void RoamCity(this General general)
        {
            // A general with no city is sent to a random city anywhere. Otherwise it moves to a
            // random city connected to its current one.
            if (general.CityId == CityId.None)
            {
                var cities = GameData.GetAllCities().Where(c => c.Id != general.CityId);
                general.CityId = cities.RandomItem().Id;
            }
            else
            {
                var cities = general.GetCity().GetConnectedCities();
                general.CityId = cities.RandomItem().Id;
            }
        }

        public static void Die(this General general)
        {
            // A general that is not advanced is reset to GENERAL_MAX_LEVEL below General
            // difficulty and to 1 otherwise. Only Employed generals change status: they are
            // dismissed when GeneralNeverDie is set and marked dead otherwise.
            if (!general.IsAdvanced)
            {
                general.Reset(GameDifficulty.LowerThanGeneral ? GameParams.GENERAL_MAX_LEVEL : 1);
            }
            if (general.Status == GeneralStatus.Employed)
            {
                if (GameInstance.GeneralNeverDie)
                {
                    general.Dismiss();
                }
                else
                {
                    general.Status = GeneralStatus.Dead;
                }
            }
        }

        public static void Follow(this General general, General leader)
        {
            // The follower copies the leader's status and city. If the leader is dead, the
            // follower becomes Dismissed instead of dying too.
            general.Status = leader.Status == GeneralStatus.Dead ? GeneralStatus.Dismissed : leader.Status;
            general.CityId = leader.CityId;
        }

        public static void GiveEquipment(this General sender, General receiver, bool isArmor)
        {
            Equipment sourceEquip = isArmor ? sender.GetArmor() : sender.GetWeapon();
            Equipment targetEquip = isArmor ? receiver.GetArmor() : receiver.GetWeapon();
            // The swap only happens when the sender's item is special. The receiver's current item
            // goes back to the sender in the same slot.
            if (sourceEquip.IsSpecial())
            {
                sourceEquip.ToGeneral(receiver);
                targetEquip.ToGeneral(sender);
            }
        }

        public static bool ExchangeEquipment(this General general1, General general2, EquipmentExchangeMode mode)
        {
            // All four items are captured before any swap, so the unhappiness checks compare
            // pre-swap ownership. A general becomes unhappy when a special piece of theirs is
            // traded for a non-special one. Each unhappy general goes through DownLoyal. Returns
            // true only when neither general is unhappy.
            var weapon1 = general1.GetWeapon();
            var armor1 = general1.GetArmor();
            var weapon2 = general2.GetWeapon();
            var armor2 = general2.GetArmor();
            bool unhappy1 = false, unhappy2 = false;
            if ((mode & EquipmentExchangeMode.Weapon) > 0)
            {
                weapon2.ToGeneral(general1);
                weapon1.ToGeneral(general2);
                unhappy1 |= weapon1.IsSpecial() && !weapon2.IsSpecial();
                unhappy2 |= weapon2.IsSpecial() && !weapon1.IsSpecial();
            }
            if ((mode & EquipmentExchangeMode.Armor) > 0)
            {
                armor2.ToGeneral(general1);
                armor1.ToGeneral(general2);
                unhappy1 |= armor1.IsSpecial() && !armor2.IsSpecial();
                unhappy2 |= armor2.IsSpecial() && !armor1.IsSpecial();
            }
            if (unhappy1)
            {
                general1.DownLoyal();
            }
            if (unhappy2)
            {
                general2.DownLoyal();
            }
            return !unhappy1 && !unhappy2;
        }

        public static bool AdaptFight(this General general, TerrainType terrain)
        {
            // Plain armies fit five open terrain types, Mountain armies fit TerrainType.Mounain,
            // and Navy armies fit TerrainType.River. Every other combination returns false.
            return general.ArmyType == ArmyType.Plain && (terrain == TerrainType.Plain || terrain == TerrainType.School || terrain == TerrainType.Weapon || terrain == TerrainType.Hopital || terrain == TerrainType.Forest)
                || general.ArmyType == ArmyType.Mountain && terrain == TerrainType.Mounain
                || general.ArmyType == ArmyType.Navy && terrain == TerrainType.River;
        }

        public static void DownLoyal(this General general)
        {
            // Kings and forms other than Human and God keep their loyalty. Example: Loyal 80,
            // Morality 60, relationship 0 gives 80*60/120 = 40, times 10/10 = 40, clamped to [40,
            // 80], so 40. With relationship 5 the result is 40*15/10 = 60. The clamp keeps the
            // drop between none and half.
            if (!general.IsKing)
            {
                if (general.Form == GeneralForm.Human || general.Form == GeneralForm.God)
                {
                    var relationship = GetRelationshipWithKingdom(general, general.GetKingdom());
                    general.Loyal = GameMath.Clamp((general.Loyal * general.Morality / 120) * (10 + relationship) / 10, general.Loyal / 2, general.Loyal);
                }
            }
        }

        public static void UpgradeTo(this General general, int level)
        {
            // Grants exactly the experience still missing to reach the level threshold. Nothing
            // happens if the level is above the cap or not higher than the current one.
            if (level <= GameParams.GENERAL_MAX_LEVEL && general.Level < level)
            {
                var levelExperience = CoreMethod.General_GetExperienceByLevel(level);
                var need = levelExperience - general.Experience;
                CoreMethod.General_GetExperience(general, need);
            }
        }

        public static void AlterToGhost(this General general)
        {
            // The property limit is read from the old form before switching to Ghost. Each stat
            // below 90 is rerolled to between 90 and 100, and stats already at 90 or above gain 10
            // up to that limit. Experience gained is Rand(200, 400) times 100.
            if (general.Form == GeneralForm.Boss) return;
            var maxLimit = CoreMethod.General_GetPropertyLimitByForm(general.Form);
            general.Form = GeneralForm.Ghost;
            general.Status = GeneralStatus.Employed;
            general.Army = GameParams.GENERAL_MAX_ARMY;
            general.Loyal = 99;
            if (general.Stamina < 90)
            {
                general.Stamina = GameMath.Rand(90, 100);
                general.CurrentStamina = general.Stamina;
            }
            if (general.Force < 90)
            {
                general.Force = GameMath.Rand(90, 100);
            }
            else
            {
                general.Force = GameMath.Clamp(general.Force + 10, 0, maxLimit);
            }
            if (general.Intelligence < 90)
            {
                general.Intelligence = GameMath.Rand(90, 100);
            }
            else
            {
                general.Intelligence = GameMath.Clamp(general.Intelligence + 10, 0, maxLimit);
            }
            general.Morality = GameMath.Rand(2, 10);
            CoreMethod.General_GetExperience(general, GameMath.Rand(200, 400) * 100);
        }

        public static void AlterToBoss(this General general)
        {
            general.Form = GeneralForm.Boss;
            general.Status = GeneralStatus.Employed;
            general.Army = GameParams.GENERAL_MAX_ARMY;
            // Levelling runs first, then Force, Intelligence, Morality and Stamina are set to
            // fixed values.
            general.UpgradeTo(GameParams.GENERAL_MAX_LEVEL);
            general.Force = general.Intelligence = 150;
            general.Morality = 1;
            general.Stamina = 100;
        }

        public static bool IsEmployedInKingdom(this General general, Kingdom kingdom)
        {
            // Returns false rather than throwing when either argument is null.
            return general != null && kingdom != null && general.Status == GeneralStatus.Employed && general.GetKingdom() == kingdom;
        }

        public static int GetFitnessWithOther(this General general, General other)
        {
            // Lower means more alike. The gap in Force (for military generals) or Intelligence is
            // weighted 0.3 and the Morality gap 0.7. Example: Force 80 vs 60 and Morality 50 vs 30
            // give 6 + 14 = 20. The result is clamped to 0..100.
            int score = general.IsMilitary ? GameMath.Abs(general.Force - other.Force) : GameMath.Abs(general.Intelligence - other.Intelligence);
            int result = (int)(score * 0.3f + GameMath.Abs(general.Morality - other.Morality) * 0.7f);
            return GameMath.Clamp(result, 0, 100);
        }

        public static void DownLevel(this General general, int level)
        {
            // Nothing happens unless the target level is at least 1 and below the current level.
            // The reduction runs once per level dropped, so going from 5 to 3 calls it twice.
            // Experience is then set to the new level's threshold.
            if (general.Level <= level || level < 1)
            {
                return;
            }
            for (int i = general.Level; i > level; i--)
                CoreMethod.General_ReduceForcePerLevel(general);
            general.Level = level;
            general.Experience = CoreMethod.General_GetExperienceByLevel(level);
        }
    }
}
