/*
 * Keeps game-wide settings in static fields and persists part of them in Unity PlayerPrefs.
 * LoadSetting copies each stored key into its field and then applies the volume to audio.
 * SaveSetting writes the same seven keys back. FightSpeed, FirstEntry, DebugMode, UseExternalData,
 * UseLocalService are never saved, so they return to their initializers on every run.
 * PlayedDifficulty reads and writes PlayerPrefs directly instead of using a field.
 */
using System.Text;
using Game.Data;
using Game.Core;
using Game.Logic;
using UnityEngine;

namespace Game
{
    class GameInstance
    {
        public static int FightSpeed = 1;
        public static bool Music = true;
        public static float Volumn = 0.6f;
        public static int BetrayLevel = 1;
        public static GameMode Mode = GameMode.Fantics;
        public static bool FirstEntry = false;
        public static int EventDetailLevel = 1;
        public static bool DebugMode = false;
        public static bool UseExternalData = false;
        public static bool UseLocalService = false;
        public static bool MapLine = false;
        public static bool GeneralNeverDie = false;

        /// <summary>
        /// A key is read only when present, so a missing key leaves the field at its initializer.
        /// The bools are stored as text, and bool.Parse accepts only "True" or "False" in any
        /// letter case.
        /// </summary>
        public static void LoadSetting()
        {
            if (PlayerPrefs.HasKey("Music"))
            {
                Music = bool.Parse(PlayerPrefs.GetString("Music"));
            }
            if (PlayerPrefs.HasKey("MapLine"))
            {
                MapLine = bool.Parse(PlayerPrefs.GetString("MapLine"));
            }
            if (PlayerPrefs.HasKey("GeneralNeverDie"))
            {
                GeneralNeverDie = bool.Parse(PlayerPrefs.GetString("GeneralNeverDie"));
            }
            if (PlayerPrefs.HasKey("GameMode"))
            {
                // The stored int is cast straight to GameMode, with no check that it is a defined
                // value.
                Mode = (GameMode)(PlayerPrefs.GetInt("GameMode"));
            }
            if (PlayerPrefs.HasKey("Volumn"))
            {
                Volumn = PlayerPrefs.GetFloat("Volumn");
            }
            if (PlayerPrefs.HasKey("BetrayLevel"))
            {
                BetrayLevel = PlayerPrefs.GetInt("BetrayLevel");
            }
            if (PlayerPrefs.HasKey("EventDetailLevel"))
            {
                EventDetailLevel = PlayerPrefs.GetInt("EventDetailLevel");
            }
            // Runs even when no volume key exists, so a first launch applies the default 0.6.
            ObneLix.SetGlobalAudioVolumn(Volumn);
        }

        public static void SaveSetting()
        {
            // bool.ToString writes "True"/"False", which is the form LoadSetting parses back.
            PlayerPrefs.SetString("Music", GameInstance.Music.ToString());
            PlayerPrefs.SetString("MapLine", GameInstance.MapLine.ToString());
            PlayerPrefs.SetString("GeneralNeverDie", GameInstance.GeneralNeverDie.ToString());
            PlayerPrefs.SetInt("GameMode", (int)GameInstance.Mode);
            PlayerPrefs.SetFloat("Volumn", GameInstance.Volumn);
            PlayerPrefs.SetInt("BetrayLevel", GameInstance.BetrayLevel);
            PlayerPrefs.SetInt("EventDetailLevel", GameInstance.EventDetailLevel);
        }

        /// <summary>
        /// The getter falls back to Pawn when nothing is stored. The setter writes only when the
        /// new value is higher than the stored one by the enum's numeric order. For example, with 2
        /// stored, setting 1 keeps 2, so the value can only rise.
        /// </summary>
        public static Difficulty PlayedDifficulty
        {
            get
            {
                Difficulty difficulty = Difficulty.Pawn;
                if (PlayerPrefs.HasKey("PlayedDifficulty"))
                {
                    difficulty = (Difficulty)PlayerPrefs.GetInt("PlayedDifficulty");
                }
                return difficulty;
            }
            set
            {
                if (value > PlayedDifficulty)
                {
                    PlayerPrefs.SetInt("PlayedDifficulty", (int)value);
                }
            }
        }
        /// <summary>
        /// Only forwards to ObneLix.ClearCache.
        /// </summary>
        public static void RecyleResource()
        {
            ObneLix.ClearCache();
        }
    }
}
