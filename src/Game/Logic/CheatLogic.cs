/*
 * Runs debug cheat commands typed as space-separated words, and offers one-call helpers that max
 * out a city or tip a battle toward the player. PerformCommand reads GameData.CurrentPlay and
 * tests each command form in turn; a line matching no form does nothing.
 */
using UnityEngine;
using System;
using Game.Data;
using Game.Logic;

namespace Game.Logic
{
    public static class CheatLogic
    {
        public static void PerformCommand(string command)
        {
            // RemoveEmptyEntries lets repeated spaces pass, so "getlevel  5 30" still splits into
            // three words.
            string[] words = command.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            GamePlay play = GameData.CurrentPlay;

            short id = 0;
            short value = 0;

            // For example "getgeneral 12" gives general 12 to the player kingdom's main city
            // through CityLogic.GainGeneral.
            if (words.Length == 2 && words[0] == "getgeneral" && short.TryParse(words[1], out id))
            {
                CityLogic.GainGeneral(play.PlayerKingdom.GetMainCity(), GameData.GetGeneralById(id));
            }

            // "getcity <id>" sets that city's KingdomId to the player's kingdom.
            if (words.Length == 2 && words[0] == "getcity" && short.TryParse(words[1], out id))
            {
                GameData.GetCityById(id).KingdomId = play.PlayerKingdom.Id;
            }

            // getlevel and getskill skip an id with no general. Numbers outside the short range
            // fail TryParse, so the command is ignored.
            if (words.Length == 3 && words[0] == "getlevel" && short.TryParse(words[1], out id) && short.TryParse(words[2], out value))
            {
                General general = GameData.GetGeneralById(id);
                if (general != null)
                {
                    GeneralLogic.UpgradeTo(general, value);
                }
            }

            if (words.Length == 3 && words[0] == "getskill" && short.TryParse(words[1], out id) && short.TryParse(words[2], out value))
            {
                General general = GameData.GetGeneralById(id);
                if (general != null)
                {
                    general.AddSkill(value);
                }
            }

            // "getcareer <id> <code> <amount>" adds the amount to one career counter chosen by the
            // third word: SK and AK kill counts, SS strategy successes, BW battle wins, DW duel
            // wins. For example "getcareer 3 BW 5" adds 5 wins; an unknown code changes nothing.
            if (words.Length == 4 && words[0] == "getcareer" && short.TryParse(words[1], out id) && short.TryParse(words[3], out value))
            {
                General general = GameData.GetGeneralById(id);
                if (general != null)
                {
                    if (words[2] == "SK")
                        general.Career.ArmyKillByStategy += value;
                    if (words[2] == "SS")
                        general.Career.StrategySuccess += (ushort)value;
                    if (words[2] == "BW")
                        general.Career.BattleWin += (ushort)value;
                    if (words[2] == "AK")
                        general.Career.ArmyKillByFight += value;
                    if (words[2] == "DW")
                        general.Career.DuelWin += (ushort)value;
                }
            }
        }

        public static void CityFullResource(City city)
        {
            if (city != null)
            {
                // The chained assignment gives Gold and Food the same maximum.
                city.Gold = city.Food = GameParams.CITY_MAX_RESOURCE;
            }
        }

        public static void CityFullLevel(City city)
        {
            if (city != null)
            {
                // A null city is ignored; each general in the city gets the same fixed experience
                // grant.
                foreach (var g in city.GetGenerals())
                {
                    Core.CoreMethod.General_GetExperience(g, 99900);
                }
            }
        }

        public static void BattleWin(Battle battle)
        {
            if (battle != null)
            {
                // Ends the battle in the player's favour by making the AI side's corps flee; Flee
                // receives null here.
                battle.AICorps.Flee(null);
            }
        }

        public static void BattleNoResource(Battle battle)
        {
            if (battle != null)
            {
                // Empties the AI corps' food and gold.
                battle.AICorps.Food = battle.AICorps.Gold = 0;
            }
        }

        public static void BattleNoArmy(BattleArmy army)
        {
            if (army != null)
            {
                // Sets the army of the given battle army's general to zero.
                army.General.Army = 0;
            }
        }

    }
}
