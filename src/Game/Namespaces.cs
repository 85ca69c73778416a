// Namespaces that files import but take nothing from: BattleLogic.cs imports Game.Setting,
// KingdomLogic.cs imports Game.Logic.Speak and Title.cs imports Game.Entity.
namespace Game.Setting
{
}

namespace Game.Logic.Speak
{
}

namespace Game.Entity
{
}
