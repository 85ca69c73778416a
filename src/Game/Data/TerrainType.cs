namespace Game.Data
{
    /// <summary>
    /// Stored as a ushort. The explicit values are the stored terrain codes, so do not renumber
    /// them.
    /// </summary>
    public enum TerrainType:ushort
    {
        Plain=45,//平地
        Bridge=43,
        Forest=42,//森林
        Mounain=94,//山地
        River=61,//水地
        School=83,//训练所
        Hopital=72,//治疗所
        Weapon=87,//武器店
        Castle=67,//关隘
        NoWay=88,//不可通行
        Moat=126,//河
        Pass=35,//到达敌城 直接更换所属
    }
}
