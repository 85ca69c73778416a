/*
 * Pairs a General with an integer RecruitmentFee as a Resource; ToString reads General.Name, so it
 * throws when General is unset.
 */
namespace Game.Logic
{
    /// <summary>
    /// 开放武将
    /// </summary>
    public class GeneralResource:Resource
    {
        public GeneralResource(){}
        
        /// <summary>
        /// 开放的武将
        /// </summary>
        public Game.Data.General General{ get; set; }
        
        /// <summary>
        /// 招募费用
        /// </summary>
        public int RecruitmentFee{ get; set; }
        
        public override string ToString()
        {
        	return "武将:" + General.Name;
        }
    }
}
