/*
 * Generic A* declarations: the node a search keeps in its open list, keyed by its total cost.
 */
namespace TeltaZo
{
    public class AStar2<TNode> where TNode : class, AStar2<TNode>.INode
    {
        public interface INode
        {
            double totalCost { get; }
        }
    }
}
