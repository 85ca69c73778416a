/*
 * Base type for resources; Empty is one shared instance holding no data.
 */
namespace Game.Logic
{
    public class Resource
    {
        public Resource() { }
        public static readonly Resource Empty = new Resource();
    }
}
