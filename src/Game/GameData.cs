/*
 * Loads and caches the game's static tables (scenarios, monarch orders, skills, battle layouts and
 * fight layouts) from text files, builds and holds the one current GamePlay, and saves and
 * restores it. Saving runs four steps: it serializes the GamePlay with BinaryFormatter, masks it
 * with a one-byte XOR key, zips it, and passes it through SecurityHelper.EncryptUserData; a
 * readable summary line goes to a separate index file. Loading runs those steps backward and then
 * lays the scenario text tables over the restored objects. InitGameData must run before any
 * scenario, order, skill or layout lookup, and a play must be started or loaded before any
 * kingdom, city, general or equipment lookup, since those read _gamePlay. A battle in progress is
 * kept as save slot 100 plus a separately serialized BattleData file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

using Game.Data;
using Game.Core;
using Game.Logic;
using ICSharpCode.SharpZipLib.Zip;

namespace Game
{
    /// <summary>
    /// 游戏内静态数据对象管理类
    /// </summary>
    public static class GameData
    {
        /// <summary>
        /// 保存到的目录位置
        /// </summary>
        public static string SAVE_PATH = @".\savedata";
        /// <summary>
        /// 保存的数据文件名
        /// </summary>
        private static string BATTLE_SAVE_NAME = "_battlesavedata";

        /// <summary>
        /// 自动保存的文件序号
        /// </summary>
        public const int AUTO_SAVE_INDEX = 8;

        /// <summary>
        /// 默认分割符
        /// </summary>
        private static readonly char[] DATA_SEPERATER = new char[] { '\t' };
        /// <summary>
        /// 回车分割符
        /// </summary>
        private static readonly char[] LINE_SEPERATER = new char[] { '\n', '\r' };
        
        /// <summary>
        /// 剧本
        /// </summary>
        private static GameScenario[] _gameScenarios;
        /// <summary>
        /// 当前游戏数据
        /// </summary>
        private static GamePlay _gamePlay;
        /// <summary>
        /// 君主行动
        /// </summary>
        private static GameOrder[] _gameOrders;
        /// <summary>
        /// 战场数据
        /// </summary>
        private static List<BattleField> battleFields;
        /// <summary>
        /// 战斗场景
        /// </summary>
        private static List<FightField> fightFields;
        /// <summary>
        /// 技能特技数据
        /// </summary>
        private static Dictionary<short, Skill> _skills;

        /// <summary>
        /// 战场布置开始数据
        /// </summary>
        private const string BATTLEFIELD_DATA_START = "battlefieldstart";
        /// <summary>
        /// 战场布置结束数据
        /// </summary>
        private const string BATTLEFIELD_DATA_END = "battlefieldend";
        /// <summary>
        /// 战役布置开始数据
        /// </summary>
        private const string FIGHTFIELD_DATA_START = "fightfieldstart";
        /// <summary>
        /// 战役布置结束数据
        /// </summary>
        private const string FIGHTFIELD_DATA_END = "fightfieldend";

        /// <summary>
        /// 初始化游戏资料
        /// </summary>
        /// <param name="reload">可选参数，表示之前已读取的资料是否重新读取</param>
        public static void InitGameData(bool reload = false)
        {
            // Makes SharpZipLib encode zip entry names as UTF-8. It is set on every call, before
            // any save or load can happen.
            ZipStrings.CodePage = Encoding.UTF8.CodePage;

            // Drops any current play even when no table is reloaded, so StartGamePlay or
            // LoadGamePlay must follow before any play lookup.
            _gamePlay = null;

            // Each table is read only once per process unless reload is true; later calls keep the
            // cached arrays and only reset the play.
            if (_gameScenarios == null || reload)
            {
                _gameScenarios = _getData("Data/Scenario").Select(p => new GameScenario(p)).ToArray();
            }

            if (_gameOrders == null || reload)
            {
                _gameOrders = _getData("Data/Orders").Select(p => new GameOrder(p)).ToArray();
            }

            if (_skills == null || reload)
            {
                // The dictionary is assigned before it is filled, so a duplicate skill id makes
                // Dictionary.Add throw ArgumentException and leaves _skills holding only the rows
                // read before the duplicate.
                _skills = new Dictionary<short, Skill>();
                foreach (string[] row in _getData("Data/Skill"))
                {
                    Skill skill = new Skill(row);
                    _skills.Add(skill.Id, skill);
                }
            }

            if (battleFields == null || reload)
            {
                battleFields = _getBattleFieldData("Data/BattleField");
            }

            if (fightFields == null || reload)
            {
                fightFields = _getFightFieldData("Data/FightField");
            }

        }

        /// <summary>
        /// Does nothing if a play already exists. Otherwise it builds a Pawn-difficulty play from
        /// the given scenario and hands the given kingdom to the player.
        /// </summary>
        public static void StartDemoGamePlay(short demoKingdomId = 3, short demoScenarioId = 1)
        {
            if (_gamePlay == null)
            {
                GameData.InitGameData();
                GameData.StartGamePlay(GameData.GetScenarioById(demoScenarioId), Difficulty.Pawn);
                // Has to come after StartGamePlay, because kingdoms exist only once InitData has
                // run. GetKingdomById gives null for an id the scenario lacks.
                _gamePlay.PlayerKingdom = GameData.GetKingdomById(demoKingdomId);
            }
        }


        /// <summary>
        /// 开始新君主游戏
        /// </summary>
        /// <param name="scenario"></param>
        /// <param name="difficulty"></param>
        public static void StartGamePlay(GameScenario scenario, Difficulty difficulty)
        {
            // Each scenario keeps its own tables in a folder named after its id; scenario 1, for
            // example, reads "Data/Scenario1/City".
            _gamePlay = GamePlayLogic.StartPlay(scenario, difficulty);

            string sPath = "Data/Scenario" + scenario.Id + "/";

            // _getData reads and splits the file at once, but Select is deferred, so the City,
            // Kingdom, Equipment and General constructors only run when InitData enumerates these
            // sequences.
            IEnumerable<City> cities = _getData(sPath + "City").Select(p => new City(p));

            IEnumerable<Kingdom> kingdoms = _getData(sPath + "Kingdom").Select(p => new Kingdom(p));

            IEnumerable<Equipment> equipments = _getData(sPath + "Equipment").Select(p => new Equipment(p));

            IEnumerable<General> generals = _getData(sPath + "General").Select(p => new General(p));

            _gamePlay.InitData(kingdoms, cities, generals, equipments);

            // The global difficulty has to be set before AdjustAndFixGameDataBeforePlay, which
            // reads GameDifficulty.HigherThanGeneral.
            GameDifficulty.Current = _gamePlay.Difficulty;
            AdjustAndFixGameDataBeforePlay(true);
        }

        /// <summary>
        /// 当前游戏逻辑
        /// </summary>
        public static GamePlay CurrentPlay
        {
            get
            {
                return _gamePlay;
            }
        }

        /// <summary>
        ///  获得存档文件路径
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetSaveFilePath(int index)
        {
            // Index 3, for example, gives save3.dat under SAVE_PATH; the matching summary uses the
            // same number with .idx.
            return Path.Combine(SAVE_PATH, String.Format("save{0}.dat", index));
        }

        /// <summary>
        /// 获得索引文件路径
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetSaveIndexFilePath(int index)
        {
            return Path.Combine(SAVE_PATH, String.Format("save{0}.idx", index));
        }

        /// <summary>
        /// 判断存档是否存在
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static bool SaveExits(int index)
        {
           // A slot counts as present only when its index file exists, so a slot written with
           // needIndexFile false, such as slot 100, is never reported here.
           return File.Exists(GetSaveIndexFilePath(index));
        }

        /// <summary>
        /// 保存当前游戏
        /// </summary>
        /// <param name="index"></param>
        public static void SaveGamePlay(int index, bool needIndexFile = true)
        {
            // When SecurityHelper.InFunctions(1) fails, the slot's existing files are removed
            // instead of written, so no older save is left behind.
            if (!SecurityHelper.InFunctions(1))
            {
                DeleteSave(index);
                return;
            }
          
            if (!Directory.Exists(SAVE_PATH))
            {
                Directory.CreateDirectory(SAVE_PATH);
            }

            // The string starts at 100 plus the scenario id (scenario 2 gives "102"). At King
            // difficulty or above it adds a comma and 10 plus the difficulty's numeric value.
            string funcString = (100 + _gamePlay.ScenarioId).ToString();
            if ((int)_gamePlay.Difficulty >= (int)Difficulty.King)
            {
                funcString += ","+(10 + (int)_gamePlay.Difficulty);
            }

            // Stored inside the play before serialization, so LoadGamePlay can read it back and
            // check it with SecurityHelper.FuncStringOK.
            _gamePlay.SavedFuncString = SecurityHelper.FunctionAdd(funcString, SecurityHelper.FuncString );

            // Returns the serialized play with one key byte in front and every following byte
            // XOR-masked; see GamePlayToBytes.
            byte[] data = GamePlayToBytes(_gamePlay);

            MemoryStream ms = new System.IO.MemoryStream();
            // The zip writes into ms. MemoryStream.ToArray stays valid after the stream is closed,
            // so ms can still be read after this block closes the zip stream.
            using (ZipOutputStream stream = new ZipOutputStream(ms))
            {
                stream.SetLevel(9); // 0 - store only to 9 - means best compression
                // The archive holds a single entry. Its name carries the slot number, but
                // LoadGamePlay reads the first entry whatever it is called.
                ZipEntry entry = new ZipEntry("Save" + index);
                entry.DateTime = DateTime.Now;
                stream.PutNextEntry(entry);
                stream.Write(data, 0, data.Length);
                // Finish writes the zip's closing directory records; without it the bytes taken
                // from ms would not form a complete archive.
                stream.Finish();
                stream.Close();
            }

             // File.WriteAllBytes replaces any earlier file in this slot.
             File.WriteAllBytes(GetSaveFilePath(index),SecurityHelper.EncryptUserData(ms.ToArray()));

            ms.Close();

            if (needIndexFile)
            {
                // Builds the slot summary with Unity rich-text color tags. It shows the slot as
                // index+1 (slot 0 shows "1."), pads the month to two digits ("3" becomes "03"),
                // and pads the city and general counts the same way. PlayerKingdom must be set
                // here, or this line throws.
                string sIndexInfo = string.Format("{0}. <color=lime>{1}</color> <color=navy>{2}</color> <color=teal>{3}年{4}月</color> <color=purple>{5}</color> {6}城 {7}将 {8}",
                        index + 1,
                        _gamePlay.Difficulty.GetDescription(),
                        _gamePlay.ScenarioName,
                        _gamePlay.Year,
                        _gamePlay.Month.ToString().PadLeft(2, '0'),
                        _gamePlay.PlayerKingdom.Name,
                        _gamePlay.PlayerKingdom.GetCities().Length.ToString().PadLeft(2, '0'),
                        _gamePlay.PlayerKingdom.GetGenerals().Length.ToString().PadLeft(2, '0'),
                        index < AUTO_SAVE_INDEX ? DateTime.Now.ToString("MM-dd HH:mm") : "自动存档");

                // A new StreamWriter overwrites any earlier index file for the slot.
                using (StreamWriter sw = new StreamWriter(GetSaveIndexFilePath(index)))
                {
                    sw.Write(sIndexInfo);
                }
            }
        }

        /// <summary>
        /// 自动保存
        /// </summary>
        public static void AutoSaveGamePlay()
        {
            // Autosaves only when the function check passes and the difficulty is below King;
            // otherwise it deletes the autosave slot so no stale autosave stays listed.
            if (SecurityHelper.InFunctions(1) && GameDifficulty.LowerThanKing)
            {
                SaveGamePlay(AUTO_SAVE_INDEX, true);
            }
            else
            {
                DeleteSave(AUTO_SAVE_INDEX);
            }
        }

        /// <summary>
        /// 删除存档
        /// </summary>
        /// <param name="index"></param>
        public static void DeleteSave(int index)
        {
            // Each file is deleted only if it exists, so deleting an empty slot has no effect.
            string saveFilePath = GetSaveFilePath(index);
            if (File.Exists(saveFilePath))
            {
                File.Delete(saveFilePath);
            }

            string saveIndexFilePath = GetSaveIndexFilePath(index);
            if (File.Exists(saveIndexFilePath))
            {
                File.Delete(saveIndexFilePath);
            }
        }



        /// <summary>
        /// 读取存档
        /// </summary>
        /// <param name="index"></param>
        public static void LoadGamePlay(int index)
        {
            // Reverses SaveGamePlay: it decrypts, reads the first zip entry, unmasks and
            // deserializes it, then checks the saved function string.
            string filePath = GetSaveFilePath(index);

            // Any exception here, such as a missing file, data that fails to decrypt, a bad
            // archive or a failed deserialization, is caught and leaves _gamePlay null. If the
            // archive has no entry at all, _gamePlay keeps the value it had before this call.
            try
            {
                byte[] data = File.ReadAllBytes(filePath);
                MemoryStream ms = new System.IO.MemoryStream(SecurityHelper.DecryptUserData(data));

                using (ZipInputStream zipStream = new ZipInputStream(ms))
                {
                    ZipEntry entry = zipStream.GetNextEntry();
                    if (entry != null)
                    {
                        using (MemoryStream msOutput = new MemoryStream())
                        {
                            // size starts at 2048 so the loop runs at least once; Read returns 0
                            // at the end of the entry, which ends the loop.
                            int size = 2048;
                            byte[] bufferData = new byte[2048];

                            while (size > 0)
                            {
                                size = zipStream.Read(bufferData, 0, bufferData.Length);
                                if (size > 0)
                                {
                                    msOutput.Write(bufferData, 0, size);
                                }
                            }

                            _gamePlay = BytesToGamePlay(msOutput.ToArray());
                            // A function string that fails the check throws away the whole loaded
                            // play, so the merge below is skipped.
                            if (!SecurityHelper.FuncStringOK(_gamePlay.SavedFuncString))
                            {
                                _gamePlay = null;
                            }
                        }
                    }
                }
                ms.Close();
            }
            catch
            {
                Debug.LogWarning("Error Save File!");
                _gamePlay = null;
            }

            if (_gamePlay != null)
            {
                // These dictionaries are rebuilt first because the Get...ById lookups in the merge
                // below read from them.
                _gamePlay.MakeEquipmentDict();
                _gamePlay.MakeKingdomDict();
                _gamePlay.MakeCityDict();
                _gamePlay.MakeGeneralDict();

                // Each scenario table is read again and laid over the loaded play. Rows whose id
                // already exists update that object through Populate, and new ids are added.
                // Changes to the scenario files therefore reach older saves.
                string sPath = "Data/Scenario" + _gamePlay.ScenarioId + "/";

                IEnumerable<string[]> equipmentDatas = _getData(sPath + "Equipment");
                foreach (string[] row in equipmentDatas)
                {
                    // This parse runs outside the try block, so a non-numeric id in the first
                    // column throws to the caller, with _gamePlay already assigned.
                    short id = short.Parse(row[0]);
                    Equipment oldEquipment = GetEquipmentById(id);
                    if (oldEquipment != null)
                    {
                        oldEquipment.Populate(row);
                    }
                    else
                    {
                        _gamePlay.AddEquipment(new Equipment(row));
                    }
                }


                // Kingdoms are merged the same way as equipment: update by id, or add if the id is
                // new.
                IEnumerable<string[]> kingdomDatas = _getData(sPath + "Kingdom");
                foreach (string[] row in kingdomDatas)
                {
                    short id = short.Parse(row[0]);
                    Kingdom oldKingdom = GetKingdomById(id);
                    if (oldKingdom != null)
                    {
                        oldKingdom.Populate(row);
                    }
                    else
                    {
                        _gamePlay.AddKingdom(new Kingdom(row));
                    }
                }



                // Cities are merged by id in the same way.
                IEnumerable<string[]> cityDatas = _getData(sPath + "City");
                foreach (string[] row in cityDatas)
                {
                    short id = short.Parse(row[0]);
                    City oldCity = GetCityById(id);
                    if (oldCity != null)
                    {
                        oldCity.Populate(row);
                    }
                    else
                    {
                        _gamePlay.AddCity(new City(row));
                    }
                }


                // Generals are merged last, so their rows can rely on equipment, kingdoms and
                // cities already being present.
                IEnumerable<string[]> generalDatas = _getData(sPath + "General");
                foreach (string[] row in generalDatas)
                {
                    short id = short.Parse(row[0]);
                    General oldGeneral = GetGeneralById(id);
                    if (oldGeneral != null)
                    {
                        oldGeneral.Populate(row);
                    }
                    else
                    {
                        _gamePlay.AddGeneral(new General(row));
                    }
                }

                // Init runs on every general, merged or new, only after all four tables have been
                // merged.
                foreach (General general in _gamePlay.Generals.Values)
                {
                    general.Init();
                }

                // The command total is recalculated from the player's current kingdom. An Attorney
                // is created if the save had none; otherwise only its total is updated.
                int totalCommand = KingdomLogic.GetCommandCount(_gamePlay.PlayerKingdom);
                if (_gamePlay.Attornery == null)
                {
                    _gamePlay.Attornery = new Attorney(totalCommand);
                }
                else
                {
                    _gamePlay.Attornery.TotalCommand = totalCommand;
                }

                // A save without this list gets an empty one, so later code can add city ids
                // without a null check.
                if (_gamePlay.CurrentMonthAttackCityIDs == null)
                {
                    _gamePlay.CurrentMonthAttackCityIDs = new List<short>();
                }

                _gamePlay.Status = GamePlayStatus.LoadingGame;

                // A save whose difficulty is None takes the current global difficulty; afterwards
                // the global value is synced to the play's difficulty.
                if (_gamePlay.Difficulty == Difficulty.None)
                {
                    _gamePlay.Difficulty = GameDifficulty.Current;
                }

                GameDifficulty.Current = _gamePlay.Difficulty;
                // false tells the adjustment step that this is a loaded game, not a new one.
                AdjustAndFixGameDataBeforePlay(false);
            }
        }

        private static string GetBattleSaveFilePath()
        {
            return Path.Combine(SAVE_PATH, BATTLE_SAVE_NAME);
        }

        /// <summary>
        /// 是否有战斗的存档
        /// </summary>
        /// <returns></returns>
        public static bool HasBattleSave()
        {
            return File.Exists(GetBattleSaveFilePath());
        }

        /// <summary>
        /// 清除战斗的存档数据
        /// </summary>
        public static void ClearBattleSave()
        {
            // Inside the Unity editor the battle files are kept. Elsewhere, both the BattleData
            // file and the slot-100 campaign save are removed; File.Delete does not throw for a
            // file that is missing.
            if (!Application.isEditor)
            {
                File.Delete(GetBattleSaveFilePath());
                File.Delete(GetSaveFilePath(100));
            }
        }

        /// <summary>
        /// 保存当前战斗
        /// </summary>
        /// <param name="battleData"></param>
        public static void SaveCurrentBattle(BattleData battleData)
        {
            if (SecurityHelper.InFunctions(1))
            {
                using (MemoryStream fStream = new System.IO.MemoryStream())
                {
                    // The campaign state goes to slot 100 with no index file, so it never shows in
                    // the slot list. BattleData is then written raw, without zipping, masking or
                    // encryption.
                    GameData.SaveGamePlay(100,false);
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(fStream, battleData);

                    File.WriteAllBytes(GetBattleSaveFilePath(),fStream.ToArray());
                }
            }
            else
            {
                ClearBattleSave();
            }
        }

        /// <summary>
        /// 读取保存的战斗
        /// </summary>
        /// <returns></returns>
        public static BattleData LoadCurrentBattle()
        {
            BattleData battleData = null;
            if (HasBattleSave())
            {
                // The campaign is restored first. If that fails or is rejected, null is returned
                // and the battle file is left on disk.
                GameData.LoadGamePlay(100);
                if (_gamePlay == null)
                {
                    return battleData;
                }
                byte[] data = File.ReadAllBytes(GetBattleSaveFilePath());
                MemoryStream fStream = new System.IO.MemoryStream(data);
                BinaryFormatter bf = new BinaryFormatter();
                // Errors here are not caught and reach the caller. Clearing only after a
                // successful read means a battle save is consumed by one successful load.
                battleData = (BattleData)bf.Deserialize(fStream);
                ClearBattleSave();
            }
            return battleData;
        }

        /// <summary>
        /// 将GamePlay对象转成byte数组，并异或加密
        /// </summary>
        /// <param name="play"></param>
        /// <returns></returns>
        private static byte[] GamePlayToBytes(GamePlay play)
        {
            // The output is one key byte followed by every serialized byte XORed with that key.
            // Random.Next(1, 255) gives a key from 1 to 254, so the first byte is never zero. For
            // example, key 0x5A and data byte 0x41 give 0x1B.
            using (MemoryStream fStream = new System.IO.MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(fStream, play);

                byte[] originalData = fStream.ToArray();
                byte[] newData = new byte[originalData.Length + 1];

                byte key = (byte)new System.Random().Next(1, 255);
                newData[0] = key;

                // newData is one byte longer, so byte i of the output holds byte i-1 of the input,
                // and the key stays at position 0.
                for (int i = 1; i <= originalData.Length; i++)
                {
                    newData[i] = (byte)(originalData[i - 1] ^ key);
                }

                return newData;
            }
        }

        /// <summary>
        /// 将byte数组转成GamePlay对象，并异或解密
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private static GamePlay BytesToGamePlay(byte[] content)
        {
            byte[] data = content;
            // A non-zero first byte is taken as the key: it is stripped and the rest is unmasked,
            // so [0x5A, 0x1B] becomes [0x41]. A zero first byte means the whole array is
            // deserialized as it is. An empty array throws here, and LoadGamePlay's catch handles
            // that.
            if (content[0] > 0)
            {
                byte key = content[0];
                data = new byte[content.Length - 1];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = (byte)(content[i + 1] ^ key);
                }
            }

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream fStream = new MemoryStream(data);
            return (GamePlay)bf.Deserialize(fStream);
        }

        private static void AdjustAndFixGameDataBeforePlay(bool newGame)
        {
            // _gameOrders is shared by every play, so this order's command cost is set again on
            // each start or load: 1 above General difficulty, 0 otherwise.
            GetOrderById(26).NeedCommand = (short)(GameDifficulty.HigherThanGeneral ? 1 : 0);
            Adventure.Current = null;

            // Running kingdoms are visited in id order. Because the query is lazy, each Any call
            // re-reads the flags already fixed for lower ids. A kingdom gets a new flag only if a
            // lower-id running kingdom has the same flag, or if its flag falls outside 0 to
            // KINGDOM_ACTIVE_MAX-1. For example, ids 1, 2 and 5 with flags 0, 0 and 3: only
            // kingdom 2 is reassigned.
            IOrderedEnumerable<Kingdom> items = _gamePlay.Kingdoms.Values.Where(k => k.Status == KingdomStatus.Running).OrderBy(k => k.Id);
            foreach (Kingdom kingdom in items)
            {
                bool repeat = items.Any(k => k.Id < kingdom.Id && k.FlagIndex == kingdom.FlagIndex);
                if (repeat || kingdom.FlagIndex < 0 || kingdom.FlagIndex >= GameParams.KINGDOM_ACTIVE_MAX)
                {
                    kingdom.FlagIndex = CoreMethod.AllocateNewKingdomFlagIndex();
                }
            }
        }

        /// <summary>
        /// 获得所有的剧本
        /// </summary>
        /// <returns></returns>
        public static GameScenario[] GetAllScenarios()
        {
            return _gameScenarios;
        }

        /// <summary>
        /// 得到剧本信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static GameScenario GetScenarioById(short id)
        {
            // Gives null when no scenario has the id.
            return _gameScenarios.Where(k => k.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// 获得所有势力信息
        /// </summary>
        /// <returns></returns>
        public static Kingdom[] GetAllKingdoms()
        {
            return _gamePlay.Kingdoms.Values.ToArray();
        }

        /// <summary>
        /// 获得所有正在运行的势力
        /// </summary>
        /// <returns></returns>
        public static Kingdom[] GetAllActiveKingdoms()
        {
            // Only running kingdoms are returned, highest Score first.
            return _gamePlay.Kingdoms.Values.Where(k => k.Status == KingdomStatus.Running).OrderByDescending(k => k.Score).ToArray();
        }

        public static Kingdom GetKingdomById(short id)
        {
            // Gives null for an absent id instead of throwing, as do the other ById lookups on the
            // play's dictionaries.
            return _gamePlay.Kingdoms.ContainsKey(id) ? _gamePlay.Kingdoms[id] : null;
        }


        /// <summary>
        /// 获得所有城市信息
        /// </summary>
        /// <returns></returns>
        public static City[] GetAllCities()
        {
            return _gamePlay.Cities.Values.ToArray();
        }

        /// <summary>
        /// 获得执定城市信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static City GetCityById(short id)
        {
            return _gamePlay.Cities.ContainsKey(id) ? _gamePlay.Cities[id] : null;
        }

        /// <summary>
        /// 获得所有武将的信息
        /// </summary>
        /// <returns></returns>
        public static General[] GetAllGenerals()
        {
            return _gamePlay.Generals.Values.ToArray();
        }

        /// <summary>
        /// 获得所有未隐藏武将的信息
        /// </summary>
        /// <returns></returns>
        public static General[] GetRealGenerals()
        {
            // Only hidden generals are left out; dead ones are included, unlike GetActiveGenerals.
            return _gamePlay.Generals.Values.Where(g => g.Status != GeneralStatus.Hidden).ToArray();
        }

        /// <summary>
        /// 获得所有没有死亡的武将
        /// </summary>
        /// <returns></returns>
        public static General[] GetActiveGenerals()
        {
            return _gamePlay.Generals.Values.Where(g => g.Status != GeneralStatus.Dead && g.Status != GeneralStatus.Hidden).ToArray();
        }

        /// <summary>
        /// 获得所有在职武将
        /// </summary>
        /// <returns></returns>
        public static General[] GetEmployedGenerals()
        {
            return _gamePlay.Generals.Values.Where(g => g.Status == GeneralStatus.Employed).ToArray();
        }

        /// <summary>
        /// 获得指定武将
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static General GetGeneralById(short id)
        {
            return _gamePlay.Generals.ContainsKey(id) ? _gamePlay.Generals[id] : null;
        }

        /// <summary>
        /// 获得指定技能
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Skill GetSkillById(short id)
        {
            return _skills.ContainsKey(id) ? _skills[id] : null;
        }


        /// <summary>
        /// 获得所有技能
        /// </summary>
        /// <returns></returns>
        public static Skill[] GetAllSkills()
        {
            return _skills.Values.ToArray();
        }


        /// <summary>
        /// 获得所有物品信息
        /// </summary>
        /// <returns></returns>
        public static Equipment[] GetAllEquipments(EquipmentType type = EquipmentType.All)
        {
            // EquipmentType.All disables the type filter and returns every equipment.
            return _gamePlay.Equipments.Values.Where(e => e.Type == type || type == EquipmentType.All).ToArray();
        }


        /// <summary>
        /// 获得指定类型的物品信息
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Equipment[] GetEquipmentsByType(EquipmentGainMethod method, EquipmentType type = EquipmentType.All)
        {
            // GainMethod is tested as bit flags: an item matches when it shares any bit with
            // method. For example, method 3 and GainMethod 2 give 2, a match. A method of 0
            // matches nothing.
            return _gamePlay.Equipments.Values.Where(e => (e.Type == type || type == EquipmentType.All) && ((int)e.GainMethod & (int)method) > 0).ToArray();
        }


        /// <summary>
        /// 获得指定物品信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Equipment GetEquipmentById(short id)
        {
            return _gamePlay.Equipments.ContainsKey(id) ? _gamePlay.Equipments[id] : null;
        }

        /// <summary>
        /// 获得所有可执行的君主命令
        /// </summary>
        /// <returns></returns>
        public static GameOrder[] GetAllOrders()
        {
            // Returns a new array, so callers cannot replace entries in the cache; the order
            // objects themselves are still shared.
            return _gameOrders.ToArray();
        }

        /// <summary>
        /// 获得主菜单命令
        /// </summary>
        public static GameOrder[] GetTopOrders()
        {
            // Orders with ParentID 0 form the top menu level.
            return _gameOrders.Where(p => p.ParentID == 0).ToArray();
        }

        /// <summary>
        /// 获得指定行动信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static GameOrder GetOrderById(short id)
        {
            return _gameOrders.Where(p => p.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// 获得指定场景的信息
        /// </summary>
        public static BattleField GetBattleFieldById(int id)
        {
            // An unknown id falls back to the first layout; an empty layout list makes First throw
            // InvalidOperationException.
            BattleField battleField = battleFields.Where(k => k.Id == id).FirstOrDefault();
            if (battleField == null)
            {
                battleField = battleFields.First();
            }
            return battleField;
        }

        /// <summary>
        /// 获得布阵信息
        /// </summary>
        private static List<BattleField> _getBattleFieldData(string name)
        {
            // The file is made of blocks. Each starts with "battlefieldstart" followed by the id
            // (so "battlefieldstart12" gives 12) and ends with "battlefieldend". A block is added
            // only when its end line is reached, and lines outside a block are ignored.
            List<BattleField> data = new List<BattleField>();
            string[] lines = LoadGameData(name).Split(LINE_SEPERATER, StringSplitOptions.RemoveEmptyEntries);

            BattleField currentBattleField = null;

            foreach (string line in lines)
            {
                if (line.StartsWith(BATTLEFIELD_DATA_START))
                {
                    currentBattleField = new BattleField();
                    currentBattleField.Id = short.Parse(line.Substring(BATTLEFIELD_DATA_START.Length));
                }
                else if (line.StartsWith(BATTLEFIELD_DATA_END))
                {
                    data.Add(currentBattleField);
                    currentBattleField = null;
                }
                else
                {
                    if (currentBattleField == null)
                    {
                        continue;
                    }

                    // Only the "terrain" and "defence" keys are read; any other key is ignored.
                    // "defence" takes the first point in its coordinate text.
                    string[] row = line.Split(DATA_SEPERATER, StringSplitOptions.RemoveEmptyEntries);
                    if (row.Length == 0)
                    {
                        continue;
                    }

                    if (row[0] == "terrain")
                    {
                        currentBattleField.Terrain = row[1];
                    }

                    if (row[0] == "defence")
                    {
                        currentBattleField.CastleLocation = GameData.GetPointByData(row[1]);
                    }
                }

            }

            return data;
        }

        /// <summary>
        /// 获得指定场景的信息
        /// </summary>
        public static FightField GetFightFieldByTerrain(TerrainType terrain)
        {
            // Takes the first layout whose ApplyTerrain accepts the terrain, in file order; if
            // none does, it falls back to the first layout.
            FightField fightField = fightFields.Where(f => f.ApplyTerrain(terrain)).FirstOrDefault();
            if (fightField == null)
            {
                fightField = fightFields.First();
            }
            return fightField;
        }

        /// <summary>
        /// 获得布阵信息
        /// </summary>
        private static List<FightField> _getFightFieldData(string name)
        {
            // Uses the same block format as the battle layouts, with
            // "fightfieldstart"/"fightfieldend" markers and an int id.
            List<FightField> data = new List<FightField>();
            string[] lines = LoadGameData(name).Split(LINE_SEPERATER, StringSplitOptions.RemoveEmptyEntries);

            FightField currentFightField = null;

            foreach (string line in lines)
            {
                if (line.StartsWith(FIGHTFIELD_DATA_START))
                {
                    currentFightField = new FightField();
                    currentFightField.Id = int.Parse(line.Substring(FIGHTFIELD_DATA_START.Length));
                }
                else if (line.StartsWith(FIGHTFIELD_DATA_END))
                {
                    data.Add(currentFightField);
                    currentFightField = null;
                }
                else
                {
                    if (currentFightField == null)
                    {
                        continue;
                    }

                    string[] row = line.Split(DATA_SEPERATER, StringSplitOptions.RemoveEmptyEntries);
                    if (row.Length == 0)
                    {
                        continue;
                    }

                    if (row[0] == "terrain")
                    {
                        currentFightField.Terrains = row[1];
                    }

                    if (row[0] == "nopass")
                    {
                        // A "nopass" or "fitpass" key with no value column gives an empty array.
                        // Without this check, GetPointsByData would return the single point (0,0).
                        currentFightField.NoPassLocations = row.Length > 1 ? GameData.GetPointsByData(row[1]) : new Point[0];
                    }

                    if (row[0] == "fitpass")
                    {
                        currentFightField.FitPassLocations = row.Length > 1 ? GameData.GetPointsByData(row[1]) : new Point[0];
                    }

                }

            }

            return data;
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        private static IEnumerable<string[]> _getData(string name)
        {
            // Returns one string array per data row. The first line of every table is skipped as a
            // header, and lines that are blank or start with "#" after trimming are skipped too.
            if (string.IsNullOrEmpty(name))
            {
                return new List<string[]>();
            }

            string[] lines = LoadGameData(name).Split(LINE_SEPERATER, StringSplitOptions.RemoveEmptyEntries);

            List<string[]> data = new List<string[]>();

            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (string.IsNullOrEmpty(line) || line.StartsWith("#"))
                {
                    continue;
                }
                // Empty entries are kept, so an empty cell keeps its column position. Trim has
                // already removed tabs at either end, though, so empty cells at the start or end
                // of a row drop out.
                data.Add(line.Split(DATA_SEPERATER));

            }
            return data;
        }
        
        private static string LoadGameData(string name)
        {
            string fileData = string.Empty;

            // "Data/City", for example, becomes "Data\City.txt" on Windows, relative to the
            // working directory, when external data is used. Otherwise ObneLix.LoadText receives
            // the original name, without the extension.
            string fileName = name.Replace('/', Path.DirectorySeparatorChar) + ".txt";
            if (GameInstance.UseExternalData)
            {
                fileData = System.IO.File.ReadAllText(fileName);
            }
            else
            {
                fileData = ObneLix.LoadText(name, false);
            }

            return fileData;
        }

        /// <summary>
        /// 得到ID的array
        /// </summary>
        /// <param name="idsStr"></param>
        /// <returns></returns>
        public static short[] GetIdsByData(string idsStr)
        {
            // "[1,2,3]" gives {1, 2, 3}; brackets and commas are all treated as separators, and a
            // null or empty string gives an empty array.
            if (string.IsNullOrEmpty(idsStr))
            {
                return new short[0];
            }
            return idsStr.Split(new char[] { '[', ',', ']' }, StringSplitOptions.RemoveEmptyEntries).Select(short.Parse).ToArray();
        }

        /// <summary>
        /// 把数据转换成坐标
        /// </summary>
        /// <param name="pointStr"></param>
        /// <returns></returns>
        public static Point GetPointByData(string pointStr)
        {
            // Never indexes an empty array, because GetPointsByData returns (0,0) for empty input.
            return GetPointsByData(pointStr)[0];
        }

        /// <summary>
        /// 把数据转换成多个坐标
        /// </summary>
        /// <param name="pointStrs"></param>
        /// <returns></returns>
        public static Point[] GetPointsByData(string pointStrs)
        {
            // Empty input gives the single point (0,0), not an empty array.
            if (string.IsNullOrEmpty(pointStrs))
            {
                return new Point[] { new Point(0, 0) };
            }

            // Parentheses and commas are all separators, so both "(1,2)(3,4)" and "(1,2),(3,4)"
            // split into 1,2,3,4 and give two points. An odd number of values throws on the
            // missing y.
            string[] coordinates = pointStrs.Split(new char[] { '(', ',', ')' }, StringSplitOptions.RemoveEmptyEntries);
            List<Point> points = new List<Point>();
            for (int i = 0; i < coordinates.Length; i += 2)
            {
                points.Add(new Point(int.Parse(coordinates[i]), int.Parse(coordinates[i + 1])));
            }
            return points.ToArray();
        }

        /// <summary>
        /// Searches semicolon-separated entries for the first one that starts with name, and parses
        /// the rest of that entry as T. For example, with content "atk10;def5" and name "atk", an
        /// int T gives 10. Matching is by prefix, so "atk" would also match an entry such as
        /// "atkup5". Returns true when an entry matches, even if its value is empty, in which case
        /// outValue stays default.
        /// </summary>
        public static bool GetSpecialProperty<T>(string content, string name, out T outValue)
        {
            Type type = typeof(T);
            outValue = default(T);
            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(name))
            {
                return false;
            }
            // Only int, float, string and arrays are accepted. Of the arrays, only float[], int[]
            // and string[] get parsed; any other array type still reports a hit but leaves
            // outValue at default.
            if (type != typeof(Int32) && type != typeof(float) && type !=typeof(string) && !type.IsArray)
            {
                return false;
            }
            bool hit = false;
            string[] entries = content.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string part in entries)
            {
                string entry = part.Trim();
                if (entry.StartsWith(name))
                {
                    hit = true;
                    string value = entry.Substring(name.Length);
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (type.IsArray)
                        {
                            Type elementType = type.GetElementType();
                            if (elementType == typeof(Single))
                            {
                                // Array values are comma-separated, so "1.5,2" gives {1.5f, 2f}.
                                // Convert.ChangeType returns the array as it is because its type
                                // already equals T.
                                outValue = (T)Convert.ChangeType(string.IsNullOrEmpty(value) ? new Single[0] : value.Split(new char[] { ',' }).Select(float.Parse).ToArray(), type);
                            }
                            else if (elementType == typeof(Int32))
                            {
                                outValue = (T)Convert.ChangeType(string.IsNullOrEmpty(value) ? new Int32[0] : value.Split(new char[] { ',' }).Select(int.Parse).ToArray(), type);
                            }
                            else if(elementType == typeof(string))
                            {
                                outValue = (T)Convert.ChangeType(string.IsNullOrEmpty(value) ? new String[0] : value.Split(new char[] {','}), type);
                            }
                        }
                        else if (type == typeof(Int32))
                        {
                            outValue = (T)Convert.ChangeType(int.Parse(value), type);
                        }
                        else if (type == typeof(float))
                        {
                            outValue = (T)Convert.ChangeType(float.Parse(value), type);
                        }
                        else
                        {
                            outValue = (T)Convert.ChangeType(value, type);
                        }
                    }
                    break;
                }
            }

            return hit;
        }
    }
}
