/*
 * Tests for the maths and imaging helpers: Angle arithmetic with its Null propagation, AStar
 * routing over plain link lists, PriorityQueue ordering, MathUti integer, rounding, fraction and
 * scaling functions, and ImageUti transforms checked pixel by pixel on bitmaps built in memory.
 * Two short checks cover ExpressionEvaluation reading a bracketed field and HtmlTag enumerating
 * its children.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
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
            // The distance goes the short way round: 350 to 10 is 20, not 340.
            Assert.Equal(20, a.Dist(b).deg, 6);
            // 350 + 10 is 360, which normalizes to 0.
            Assert.Equal(0, (a + b).Normalized().deg, 6);
            Assert.Equal(340, (a - b).deg, 6);
            Assert.Equal(20, (b * 2).deg, 6);
            Assert.Equal(5, (b / 2).deg, 6);
            Assert.Equal(180, new Angle(Math.PI, Angle.Rad).deg, 6);
            // Both coordinates are -1, a point in the third quadrant, at 225 degrees.
            Assert.Equal(225, new Angle(-1.0, -1.0).deg, 6);
            var c = a.Copy();
            // Normalizing with AbsPGrec turns 350 into -10; the copy changes and a stays 350, as
            // the next checks show.
            c.Normalize(Angle.NormalizationType.AbsPGrec);
            Assert.Equal(-10, c.deg, 6);
            Assert.Equal(350, a.Clone().deg, 6);
            var none = new Angle(Defs.Null);
            // Any operation with a Null angle or factor gives a Null angle.
            Assert.True((a + none).isNull && (none - b).isNull && (none * 2).isNull && (a / Defs.Null).isNull && a.Dist(none).isNull);
        }

        /// <summary>
        /// A heuristic of 0 makes the search rank nodes by path cost alone.
        /// </summary>
        class Node : AStar.INode { public double HeuristicDistance(AStar.INode target) { return 0; } }
        class Link : AStar.ILink
        {
            public int iNode1 { get; set; }
            public int iNode2 { get; set; }
            public double distance { get; set; }
        }
        /// <summary>
        /// Values come in triples: first node, second node, distance.
        /// </summary>
        static List<AStar.ILink> Links(params int[] v)
        {
            var links = new List<AStar.ILink>();
            for (int i = 0; i < v.Length; i += 3)
                links.Add(new Link { iNode1 = v[i], iNode2 = v[i + 1], distance = v[i + 2] });
            return links;
        }

        [Fact]
        public void AStarFindsShortestRouteAndLoop()
        {
            var nodes = Enumerable.Range(0, 7).Select(i => (AStar.INode)new Node()).ToList();
            // 0-1-2 costs 101, 0-3-2 costs 3; node 4 has no links.
            var links = Links(0, 1, 1, 1, 2, 100, 0, 3, 1, 3, 2, 2);
            Assert.Equal(new[] { 0, 3, 2 }, new AStar(nodes, links, 0, 2).bestPath);
            // Node 4 has no links, so no route exists and bestPath is null.
            Assert.Null(new AStar(nodes, links, 0, 4).bestPath);
            var ring = Links(1, 4, 1, 4, 2, 1, 2, 5, 1, 5, 3, 1, 3, 6, 1, 6, 1, 1);
            // With waypoints 1, 2, 3 the path goes 1-4-2, 2-5-3 and back 3-6-1; the final node 1
            // is not repeated.
            Assert.Equal(new[] { 1, 4, 2, 5, 3, 6 }, new AStar(nodes, ring, 1, 2, 3).bestPath);
            // The search leaves the caller's link list unchanged: still six links.
            Assert.Equal(6, ring.Count);
            // The way back from 3 to 1 runs through the first leg's link 4-1.
            var back = Links(1, 4, 1, 4, 2, 1, 2, 5, 1, 5, 3, 1, 3, 6, 1, 6, 4, 1);
            Assert.Equal(new[] { 1, 4, 2, 5, 3, 6, 4 }, new AStar(nodes, back, 1, 2, 3).bestPath);
        }

        [Fact]
        public void PriorityQueueGivesHighestLevelFirst()
        {
            // Higher levels leave first; ToArray lists by rising level, and items with the default
            // level leave in insertion order.
            var queue = new PriorityQueue<string>();
            queue.Enqueue("low", 1);
            queue.Enqueue("high", 9);
            queue.Enqueue("mid", 5);
            queue.Enqueue("gone", 3);
            Assert.True(queue.Remove("gone"));
            Assert.False(queue.Contains("gone"));
            Assert.True(queue.Contains("mid"));
            Assert.Equal(new[] { "low", "mid", "high" }, queue.ToArray());
            Assert.Equal(new[] { "high", "mid", "low" }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
            // Dequeue on an empty queue gives null.
            Assert.Null(queue.Dequeue());
            queue.Enqueue("a");
            queue.Enqueue("b");
            queue.Enqueue("c");
            Assert.Equal(new[] { "a", "b", "c" }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
        }

        enum Unit { mm }

        [Fact]
        public void MathUtiIntegersRoundingAndScale()
        {
            // The sign of an argument does not matter: the result is 6, not -6.
            Assert.Equal(6, MathUti.MCD(12, -18));
            Assert.Equal(12, MathUti.MCM(4, 6));
            // 360 = 2^3 · 3^2 · 5, read as factor and exponent pairs.
            Assert.Equal(new[] { 2, 3, 3, 2, 5, 1 }, MathUti.Factorize(360).SelectMany(p => new[] { p.i1, p.i2 }));
            // 2000006 = 2 · 1000003, so factoring must reach a six-digit prime.
            Assert.Equal(new[] { 2L, 1, 1000003L, 1 }, MathUti.Factorize(2000006L).SelectMany(p => new[] { p.i1, p.i2 }));
            Assert.Equal(new[] { 1, 2, 3, 4, 6, 12 }, MathUti.GetAllDivisors(12).OrderBy(v => v));
            Assert.Equal(2.35, MathUti.Round(2.346, 2));
            Assert.Equal(2.35m, MathUti.Round(2.346m, 2));
            int n, d;
            // The sign goes on the numerator: -0.75 is -3/4; 5000.5 is 10001/2.
            MathUti.NumberToFraction(-0.75m, out n, out d);
            Assert.Equal(new[] { -3, 4 }, new[] { n, d });
            MathUti.NumberToFraction(5000.5m, out n, out d);
            Assert.Equal(new[] { 10001, 2 }, new[] { n, d });
            double dv;
            decimal mv;
            // Parsing uses a dot as the decimal point and allows surrounding spaces.
            Assert.True("-1.5".TryParseUSA(out dv) && dv == -1.5 && " 2.5 ".TryParseUSA(out mv) && mv == 2.5m);
            // 1e-9 counts as zero and 1e-3 does not; 0.1 + 0.2 equals 0.3 within that tolerance.
            Assert.True(MathUti.IsZero(1e-9) && !MathUti.IsZero(1e-3) && (0.1 + 0.2).IsEqualTo(0.3));
            var sa = new ScaleAttribute(Unit.mm);
            var scale = new Dictionary<object, double> { { Unit.mm, 1000 } };
            // A scale of 1000 turns 1.5 into 1500; the true flag reverses it, 1500 back to 1.5.
            Assert.Equal(1500.0, MathUti.ScaleValue(1.5, sa, scale));
            Assert.Equal(1.5m, MathUti.ScaleValue(1500m, sa, scale, true));
            // Three decimals at a scale of 1000 leave none.
            Assert.Equal(0, MathUti.ScaleDecimals(3, sa, scale));
            // ToInteger rounds to the nearest (-2.6 to -3, 2.4 to 2), while CeilingInt(-2.5) goes
            // up to -2.
            Assert.Equal(new[] { -3, -3, 2, -2 }, new[] { MathUti.ToInteger(-3.0), MathUti.ToInteger(-2.6m), MathUti.ToInteger(2.4), MathUti.CeilingInt(-2.5) });
            Assert.Equal(new[] { -7L, -7L }, new[] { MathUti.ToLong(-7.0), MathUti.ToLong(-7m) });
            // Midpoints round away from zero: 1.25f is exact in binary and becomes 1.3, not 1.2.
            Assert.Equal(new[] { -1.3f, 1.3f }, new[] { MathUti.Round(-1.26f, 1), MathUti.Round(1.25f, 1) });
            var tenth = new Dictionary<object, double> { { Unit.mm, 0.1 } };
            // At scale 0.1: -24 gives -2.4, so -2; -7 gives -0.7, so -1; 25 gives 2.5, a midpoint,
            // so 3.
            Assert.Equal(new object[] { -2, -1, 2, 3 }, new[] { -24, -7, 24, 25 }.Select(v => MathUti.ScaleValue(v, sa, tenth)));
        }

        /// <summary>
        /// Saving to PNG and loading again gives a bitmap with PNG as its raw format; the last
        /// MemoryStream is not disposed because a Bitmap read from a stream needs that stream while
        /// it lives.
        /// </summary>
        static Bitmap Png(int w, int h, Func<int, int, Color> pixel)
        {
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            using (var ms = new MemoryStream())
            {
                for (int x = 0; x < w; x++)
                    for (int y = 0; y < h; y++)
                        bmp.SetPixel(x, y, pixel(x, y));
                bmp.Save(ms, ImageFormat.Png);
                return new Bitmap(new MemoryStream(ms.ToArray()));
            }
        }

        [Fact]
        public void ImageUtiTransformsAndRoundTrips()
        {
            // Left half opaque red, right half fully transparent blue.
            var src = Png(40, 20, (x, y) => x < 20 ? Color.Red : Color.FromArgb(0, Color.Blue));
            Assert.True(src.IsTransparent());
            // FitMin on a 40 × 20 image with a 10 × 10 box still yields exactly 10 × 10.
            var fit = src.Resize(10, 10, ImageUti.ImageResizeType.FitMin);
            Assert.Equal(new Size(10, 10), fit.Size);
            // A Null height keeps the 2:1 ratio: width 20 gives height 10.
            Assert.Equal(new Size(20, 10), src.Resize(20, Defs.Null).Size);
            // The left 20 × 20 square is all red, so the clip has no transparent pixel.
            var clip = src.Clip(0, 0, 20, 20);
            Assert.False(clip.IsTransparent());
            Assert.Equal(Color.Red.ToArgb(), clip.GetPixel(10, 10).ToArgb());
            var back = src.EncodeBase64().BitmapFromBase64();
            Assert.Equal(0, back.GetPixel(30, 10).A);
            Assert.Equal(Color.Red.ToArgb(), back.GetPixel(5, 10).ToArgb());
            var ms = new MemoryStream();
            // JPEG at quality 0.9 loses some detail, so only a red channel above 200 is checked.
            clip.SaveJpg(ms, 0.9);
            ms.Position = 0;
            Assert.True(new Bitmap(ms).GetPixel(10, 10).R > 200);
            ms = new MemoryStream();
            src.SavePng(ms);
            ms.Position = 0;
            Assert.Equal(0, new Bitmap(ms).GetPixel(30, 10).A);
            // The gradient is encoded as JPEG and loaded again, so RawFormat is JPEG for the
            // quality comparison below.
            var jpeg = new Bitmap(new MemoryStream(Convert.FromBase64String(Png(64, 64, (x, y) => Color.FromArgb(x * 4, y * 4, (x * y) % 256)).EncodeBase64(ImageFormat.Jpeg))));
            Assert.True(jpeg.EncodeBase64(jpeg.RawFormat, 0.3).Length < jpeg.EncodeBase64(jpeg.RawFormat, 0.95).Length);
            var grey = Png(4, 4, (x, y) => Color.FromArgb(128, 128, 128));
            Assert.Equal(Color.Lime.ToArgb(), grey.Recolor(Color.Lime).GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), Png(4, 4, (x, y) => Color.Black).Recolor(Color.Lime).GetPixel(1, 1).ToArgb());
            // Brightness 2 doubles 128 to 256, which is clamped to 255.
            Assert.Equal(255, grey.Adjust(brightness: 2).GetPixel(1, 1).R);
            // The range fits a gamma of 2 that squares the level: 255 · (128/255)^2 ≈ 64.
            Assert.InRange(grey.Gamma(2).GetPixel(1, 1).R, 60, 70);
            // Multiply changes the bitmap in place and leaves alpha at 255.
            grey.Multiply(1.2);
            Assert.Equal(255, grey.GetPixel(1, 1).A);
        }

        [Fact]
        public void ExpressionEvaluationReadsBracketedFields()
        {
            var e = new ExpressionEvaluation("[Rate]");
            e.SetField("Rate", 2);
            Assert.Equal(2, e.Evaluate());
        }

        [Fact]
        public void HtmlTagEnumeratesChildren()
        {
            var tag = new HtmlTag { children = { new HtmlLiteral { _html = "a" }, new HtmlTag { name = "b" } } };
            // Children are enumerated with their own types: one HtmlTag and one HtmlLiteral, so
            // OfType finds a single tag.
            Assert.Single(tag.OfType<HtmlTag>());
        }
    }
}
