/*
 * Static access to sprites, sounds and prefabs, found by naming convention. Four sprite atlases
 * are loaded from Resources on first use and kept in static fields. Most helpers build a sprite
 * name from a prefix plus an enum value or id and look it up in one of them. Sounds and some
 * images go through ObneLix with an ordered list of paths, the specific path first and a generic
 * one after it.
 */
using UnityEngine;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine.U2D;

/// <summary>
/// 资源助手
/// </summary>
public static class ResourceHelper
{
    /// <summary>
    /// 主图
    /// </summary>
    static SpriteAtlas _mainSprites;
    /// <summary>
    /// 头像小图
    /// </summary>
    static SpriteAtlas _faceSprites;
    /// <summary>
    /// 装备小图
    /// </summary>
    static SpriteAtlas _equipmentsSprites;

    /// <summary>
    /// The battle atlas follows the same load-on-first-read pattern as the three atlases above.
    /// </summary>
    static SpriteAtlas _battleSprites;

    /// <summary>
    /// 获取主要UI资源包
    /// </summary>
    public static SpriteAtlas MainSprites
    {
        get 
        {
            // Unity's overloaded == also treats a destroyed or unloaded atlas as null, so it is
            // loaded again. If Resources.Load finds nothing, the field stays null and every read
            // retries.
            if (_mainSprites == null) 
            {
                _mainSprites = Resources.Load<SpriteAtlas>("MainSprites");
            }
            return _mainSprites;
        }
    }

    /// <summary>
    /// 获取人物表情图资源包
    /// </summary>
    public static SpriteAtlas FaceSprites
    {
        get
        {
            if (_faceSprites == null)
            {
                _faceSprites = Resources.Load<SpriteAtlas>("Faces");
            }
            return _faceSprites;
        }
    }

    /// <summary>
    /// 获取装备小图资源包
    /// </summary>
    public static SpriteAtlas EquipmentSprites 
    {
        get 
        {
            if (_equipmentsSprites == null)
            {
                _equipmentsSprites = Resources.Load<SpriteAtlas>("Equipments");
            }
            return _equipmentsSprites;
        }
    }

    /// <summary>
    /// 战斗图片资源包
    /// </summary>
    public static SpriteAtlas BattleSprites 
    {
        get 
        {
            if (_battleSprites == null)
            {
                // UnloadAll never clears this field, so the battle atlas stays cached once loaded.
                _battleSprites = Resources.Load<SpriteAtlas>("BattleSprites");
            } 
            return _battleSprites;
        }
    }

    /// <summary>
    /// 播放特效
    /// </summary>
    public static void PlayEffect(GameObject go, string effectName)
    {
        ObneLix.Instantiate<GameObject>(effectName, go.transform, true);
    }

    /// <summary>
    /// 获取剧本中的声音文件
    /// </summary>
    public static AudioClip GetMusicByScenario(int scenarioId, string sceneName)
    {
        // Paths combine the scenario id and scene name. Scenario 3 and scene "World" give
        // Scenario/3/World, followed by Scenario/1/World.
        return ObneLix.LoadAny<AudioClip>(false, new string[]
        {
            "Scenario/" + scenarioId + "/" + sceneName,             //自定义剧本的音乐文件
            "Scenario/1/" + sceneName                               //默认剧本
        });
    }
    
    /// <summary>
    /// 获取装备图片
    /// </summary>
    public static Sprite GetEquipmentImage(Equipment euipment)
    {
        // Equipment sprites are named "image" plus the id, e.g. image12.
        return EquipmentSprites.GetSprite("image" + euipment.Id);
    }
    
    /// <summary>
    /// 获取武将头像图片
    /// </summary>
    public static Sprite GetGeneralImage(General general)
    {
        // An avatar id of 0 means the general uses its own id. General 105 with avatar 0 shows
        // general105, and with avatar 7 shows general7.
        short imgid = (general.AvatarId == 0) ? general.Id : general.AvatarId;
        return GetGeneralImage(imgid);
    }
    /// <summary>
    /// 获取路人头像图片
    /// </summary>
    public static Sprite GetPeopleImage()
    {
        // Rand is inclusive, so the sprite is one of ten, people0 to people9.
        return FaceSprites.GetSprite("people" + GameMath.Rand(0, 9));
    }

    public static Sprite GetRandomImage()
    {
        return FaceSprites.GetSprite("random");
    }

    /// <summary>
    /// 获取武将头像图片
    /// </summary>
    public static Sprite GetGeneralImage(int id)
    {
        return FaceSprites.GetSprite("general" + id);
    }
    /// <summary>
    /// 根据季节获取世界地图底图
    /// </summary>
    public static Sprite GetWorldMap(Season season)
    {
        // The season's enum value picks the map, e.g. WorldMap2 for the season whose value is 2.
        return MainSprites.GetSprite("WorldMap" + (int)season);
    }
    /// <summary>
    /// 根据事件类型获取小图标
    /// </summary>
    /// <param name="eveType"></param>
    /// <returns></returns>
    public static Sprite GetEventImage(GameEventType eveType)
    {
        return MainSprites.GetSprite("mainevent" + (int)eveType);
    }
    /// <summary>
    /// 获取指令结果小图
    /// </summary>
    /// <param name="order"></param>
    /// <returns></returns>
    public static Sprite GetOrderResultImage(GameOrder order)
    {
        // SpriteAtlas.GetSprite returns null when no sprite has the name, which triggers the
        // lookup by the order's parent id.
        Sprite image = MainSprites.GetSprite("mainresult" + order.Id);
        if (image == null)
        {
            image = MainSprites.GetSprite("mainresult" + order.ParentID);
        }
        return image;
    }
    /// <summary>
    /// 根据指令获取小头像
    /// </summary>
    /// <param name="order"></param>
    /// <returns></returns>
    public static Sprite GetOrderImage(GameOrder order)
    {
        return MainSprites.GetSprite("order" + order.Id);
    }
    /// <summary>
    /// 根据任务类型获取任务图片
    /// </summary>
    public static Sprite GetTaskImage(TaskType task)
    {
        return MainSprites.GetSprite("tasktype" + (byte)task);
    }

    /// <summary>
    /// 获取主事件声音
    /// </summary>
    public static AudioClip GetMainEventSound(GameEventType eve)
    {
        const string SoundPath = "Sound/MainEvent/sound";
        // The event's enum value forms the first path, and sound3 is tried after it.
        return ObneLix.LoadAny<AudioClip>(true, new string[]
        {
            SoundPath + ((int)eve).ToString(),                          //根据事件类型
            SoundPath + "3"                                             //回退至默认声音
        });
    }
    /// <summary>
    /// 获取主事件结果声音
    /// </summary>
    public static AudioClip GetOrderResultSound(GameOrder order)
    {
        const string SoundPath = "Sound/MainResult/sound";
        return ObneLix.LoadAny<AudioClip>(true, new string[]
        {
            SoundPath + order.Id.ToString(),                    //根据指令id
            SoundPath + order.ParentID.ToString(),              //根据指令大类ID
        });
    }
    /// <summary>
    /// 获取战斗场景图
    /// </summary>
    public static Sprite GetBattleFieldImage(City city)
    {
        // The city's BattleFieldId picks the map, and map1 is tried after it.
        return ObneLix.LoadAny<Sprite>(true, new string[] 
        {
            "Battle/BattleField/map" + city.BattleFieldId,
            "Battle/BattleField/map1"
        });
    }
    /// <summary>
    /// 获取战斗图片
    /// </summary>
    public static Sprite GetBattleImage(string name)
    {
        return BattleSprites.GetSprite(name);
    }
    /// <summary>
    /// 获取战斗小图
    /// </summary>
    public static Sprite GetBattleEventImage(BattleEvent eve)
    {
        return BattleSprites.GetSprite("battleevent" + (int)eve);
    }
    /// <summary>
    /// 获取战斗声音
    /// </summary>
    public static AudioClip GetBattleEventSound(BattleEvent eve)
    {
        return ObneLix.Load<AudioClip>("Sound/BattleEvent/sound" + (int)eve, false);
    }
    /// <summary>
    /// 获取战略文字效果
    /// </summary>
    public static GameObject GetBattleStrategyEffect(BattleStrategy strategy, Transform parent, Vector2 position)
    {
        return ObneLix.Instantiate<GameObject>("Battle/Strategy/Effect" + (int)strategy, parent, position, true, true);
    }
    /// <summary>
    /// 获取战略图片
    /// </summary>
    public static Sprite GetBattleStrategyImage(BattleStrategy strategy)
    {
        return BattleSprites.GetSprite("battlestrategy" + (int)strategy);
    }
    /// <summary>
    /// 获取战斗背景
    /// </summary>
    /// <param name="field"></param>
    /// <returns></returns>
    public static Sprite GetFightFieldImage(FightField field)
    {
        // A null field uses background 1.
        int id = (field == null) ? 1 : field.Id;
        return BattleSprites.GetSprite("fightback" + id);
    }
    /// <summary>
    /// 获取战斗策略小图
    /// </summary>
    public static Sprite GetFightStrategyImage(FightStrategy strategy)
    {
        return BattleSprites.GetSprite("fightstrategy" + (int)strategy);
    }
    /// <summary>
    /// 获取战斗单元武将图
    /// </summary>
    public static void GetFightUnitImages(FightUnit unit, out Sprite[] moveSprites, out Sprite[] attackSprites)
    {
        // AI corps use colour set 2, and the player's corps use set 1.
        int colorId = unit.Army.BattleArmy.Corps.IsAI ? 2 : 1;
        string name = unit.Type.ToString();
        if (unit.Type == FightUnitType.General)
        {
            // Non-military generals, those whose intelligence exceeds their force, use the Adviser
            // sprites.
            if (!unit.Army.General.Data.IsMilitary)
            {
                name = "Adviser";
            }
            name += (int)unit.Army.BattleArmy.General.Data.Sex;
        }
        // The move name ends in the colour id, while the attack name inserts "Attack" before it. A
        // military general of sex value 1 on the player side gives General11 and General1Attack1.
        // An adviser of sex value 1 on the AI side gives Adviser12 and Adviser1Attack2.
        string moveSpriteName = name + colorId.ToString();
        string attackSpriteName = name + "Attack" + colorId.ToString();

        //给予战斗单元特技对图片的影响
        SkillLogic.ApplyFightSpriteName(unit, ref moveSpriteName, ref attackSpriteName);

        // Both names may have been rewritten by SkillLogic before the sprites are loaded from
        // Fight/Units.
        moveSprites = ObneLix.LoadAll<Sprite>("Fight/Units/" + moveSpriteName, true);
        attackSprites = ObneLix.LoadAll<Sprite>("Fight/Units/" + attackSpriteName, true);
    }



    /// <summary>
    /// 释放战斗需加载的资源
    /// </summary>
    public static void UnloadBattle()
    {
    }

    /// <summary>
    /// 释放所有资源
    /// </summary>
    public static void UnloadAll()
    {
        UnloadBattle();
        // Only the main atlas is released; the face, equipment and battle atlases stay cached.
        if (_mainSprites != null)
        {
            Resources.UnloadAsset(_mainSprites);
            // Clearing the field makes the next MainSprites read load the atlas again.
            _mainSprites = null;
        }
    }
}
