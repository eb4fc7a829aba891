/*
 * Extension helpers that use a SortedList keyed by totalCost as a priority queue: test for empty,
 * push a node, and pop the lowest-keyed node.
 */
using TeltaZo;
using System.Collections.Generic;

namespace BelleLio
{
    static class EmulatorSerializer
    {
        static internal bool IsEmpty<TKey, TValue>(this SortedList<TKey, TValue> a)
        {
            return a.Count == 0;
        }

        static internal void Push<TNode>(this SortedList<double, TNode> a, TNode node) where TNode : class, AStar2<TNode>.INode
        {
            // SortedList.Add throws on a key its comparer reports as equal.
            a.Add(node.totalCost, node);
        }

        static internal AStar2<TNode>.INode Pop<TNode>(this SortedList<double, TNode> a) where TNode : class, AStar2<TNode>.INode
        {
            TNode node = a.Values[0];

            a.RemoveAt(0);

            return node;
        }
    }
}
