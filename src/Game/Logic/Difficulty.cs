/*
 * Game difficulty levels. None is zero and the five labelled levels rise from 1 to 5.
 */
namespace Game.Logic
{
    public enum Difficulty
    {
        None = 0,
        [System.ComponentModel.Description("士兵")] Pawn = 1,
        [System.ComponentModel.Description("将军")] General = 2,
        [System.ComponentModel.Description("都督")] Marshal = 3,
        [System.ComponentModel.Description("君主")] King = 4,
        [System.ComponentModel.Description("神话")] God = 5,
    }
}
