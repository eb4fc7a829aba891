using Xunit;

namespace TeltaZo.Tests
{
    public class MathsTests
    {
        [Fact]
        public void AngleArithmeticAndConversions()
        {
            var a = new Angle(350, Angle.Deg);
            var b = new Angle(10, Angle.Deg);
            Assert.Equal(20, a.Dist(b).deg, 6);
            Assert.Equal(0, (a + b).Normalized().deg, 6);
            Assert.Equal(20, (b * 2).deg, 6);
            Assert.Equal(225, new Angle(-1.0, -1.0).deg, 6);
            Assert.True((a + new Angle(Defs.Null)).isNull);
        }

        [Fact]
        public void PriorityQueueGivesHighestLevelFirst()
        {
            var queue = new PriorityQueue<string>();
            queue.Enqueue("low", 1);
            queue.Enqueue("high", 9);
            queue.Enqueue("mid", 5);
            Assert.Equal(new[] { "high", "mid", "low" }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
            Assert.Null(queue.Dequeue());
        }
    }
}
