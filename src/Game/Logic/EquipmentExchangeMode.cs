/*
 * Flags for which equipment slots an exchange covers; Weapon | Armor is 3.
 */
using System;

namespace Game.Logic
{
    [Flags]
    public enum EquipmentExchangeMode
    {
        None = 0,
        Weapon = 1,//武器
        Armor = 2,//防具
    }
}
