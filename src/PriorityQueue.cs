/*
 * The scripts name the priority queue package's namespace PriorityQueue; the package serves it as
 * Priority_Queue (brought in with a global using). This node type joins the two names.
 */
namespace PriorityQueue
{
    public class FastPriorityQueueNode : Priority_Queue.FastPriorityQueueNode
    {
    }
}
