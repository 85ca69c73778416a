namespace Game.Logic
{
    //外部事件,不是冲突产生的事件
    public enum BattleEvent
    {
        ArmyFlee=1,//军队逃跑
        ArmyAttack=2,//军队可以行动
        DayOut = 3,//持续天数不足
        FoodOut = 4,//粮食不足
        GetWeapon = 5,//商人卖武器
        Study=6,//贤者授课
        Cure=7,//治疗士
        Search=8,

        /// <summary>
        /// Win is 99, set apart from the numbered events so more events can be added below it.
        /// </summary>
        Win=99,
    }
}
