/*
 * Form of a general, numbered 0 to 3, so Human is the default value.
 */
namespace Game.Data
{
    public enum GeneralForm
    {
        [System.ComponentModel.Description("人将")] Human = 0,
        [System.ComponentModel.Description("神将")] God = 1,
        [System.ComponentModel.Description("鬼将")] Ghost = 2,
        [System.ComponentModel.Description("魔将")] Boss = 3,
    }
}
