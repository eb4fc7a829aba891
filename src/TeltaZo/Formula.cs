/*
 * Parses a formula string written with backslash commands, braces and '^' into a tree of nested
 * Element objects, then renders that tree bottom-up into a bitmap. Parse and its helpers
 * ReadCommandName, ParseCommand and ParseArgument walk the text with a shared position index, so
 * each helper must leave that index at the first unread character. Each element draws its own
 * cached bitmap on first access to Image, reading its children's images and baselines first. Its
 * parent then lines the pieces up by that baseline. Rendering needs the owner's pens and brush,
 * which exist only while the bmp getter runs, so every drawing happens inside that getter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using BelleLio;

namespace TeltaZo
{
    public class Formula: IDisposable
    {
        /// <summary>
        /// Shared by every measurement and every DrawString call, so measured and drawn text use
        /// the same default format.
        /// </summary>
        static StringFormat stringFormat = new StringFormat();
        /// <summary>
        /// Scale for reduced text such as exponents and indices: a 20 pt font becomes 14 pt.
        /// </summary>
        const float SmallScale = 0.7f;
        /// <summary>
        /// Source text that the bmp getter parses afresh on each call; nothing is parsed in the
        /// constructor.
        /// </summary>
        string expression;
        Font normalFont;
        /// <summary>
        /// Font for SymbolElement output, derived from normalFont at 1.2 times its size; the
        /// fontName and fontSize setters do not rebuild it.
        /// </summary>
        Font symbolFont;
        /// <summary>
        /// Background filled into every element bitmap; the first constructor replaces this default
        /// with Transparent, the Font constructor keeps White.
        /// </summary>
        internal Color backColor = Color.White;
        internal Color foreColor = Color.Black;
        /// <summary>
        /// Fraction bar pen; it is non-null only while the bmp getter is running, and element
        /// rendering relies on that.
        /// </summary>
        internal Pen linePen;
        /// <summary>
        /// Brush for all text, created from textColor inside the bmp getter and reset to null
        /// afterwards.
        /// </summary>
        internal Brush textBrush;
        /// <summary>
        /// Pen for parentheses, braces, brackets and root signs; like linePen, it exists only
        /// during bmp.
        /// </summary>
        internal Pen strokePen;
        /// <summary>
        /// Lazily created 1×1 surface kept for the life of the process, used only to get a Graphics
        /// for measuring text.
        /// </summary>
        static Bitmap measureBitmap;
        static Graphics measureGraphics;
        /// <summary>
        /// Builds a bold text font and a bold serif symbol font 1.2 times its size, e.g. 20 pt
        /// gives a 24 pt symbol font, with a transparent background and black text.
        /// </summary>
        public Formula(string expression, string fontName, float fontSize)
        {
            this.expression = expression;
            this.normalFont = new Font(fontName, fontSize, FontStyle.Bold);
            this.symbolFont = new Font("Serif", normalFont.Size * 1.2f, FontStyle.Bold);
            // The property setters are used here; they write straight through to backColor and
            // foreColor.
            bkColor = Color.Transparent;
            textColor = Color.Black;
        }
        /// <summary>
        /// Keeps a clone of the given font, so the caller may dispose its own Font; colors stay at
        /// the field defaults, which gives a white background.
        /// </summary>
        public Formula(string expression, Font font)
        {
            this.expression = expression;
            this.normalFont = font.Clone() as Font;
            // Unlike the other constructor, this symbol font is created without the Bold style.
            // GetFont still renders it bold, because it builds a new bold font from the name and
            // size.
            this.symbolFont = new Font("Serif", font.Size * 1.2f);
        }
        public string fontName
        {
            get { return normalFont.Name; }
            // Replaces normalFont with a regular-style font of the same size; symbolFont keeps its
            // old name.
            set { normalFont = new Font(value, normalFont.Size); }
        }
        public float fontSize
        {
            get { return normalFont.Size; }
            // Rebuilds normalFont at the new size with default style; symbolFont keeps its old
            // size, and BraceElement and RootElement read this value for their stroke geometry.
            set { normalFont = new Font(normalFont.Name, value); }
        }
        public Color bkColor
        {
            get { return backColor; }
            set { backColor = value; }
        }
        public Color textColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }
        /// <summary>
        /// Returns a new Font on each call, and the caller owns it; all element renderers dispose
        /// it in a using block. The style is always Bold and the size is scaled by SmallScale when
        /// small is true, e.g. a 24 pt symbol font gives 16.8 pt.
        /// </summary>
        Font GetFont(bool symbol, bool small)
        {
            Font font;
            if (symbol)
                font = symbolFont;
            else
                font = normalFont;
            return new Font(font.Name, font.Size * (!small ? 1f : SmallScale), FontStyle.Bold);
        }
        /// <summary>
        /// Each read parses the expression again and renders a new image, so repeated reads redo
        /// all the work.
        /// </summary>
        public Bitmap bmp
        {
            get
            {
                Bitmap image = null;
                // The stroke width is a fifth of the font size, e.g. 4 px at 20 pt. Pens and brush
                // are stored in fields, not locals, because nested elements read them through
                // owner while root.Image renders inside this block.
                using (linePen = new Pen(foreColor, normalFont.Size / 5f))
                using (strokePen = new Pen(foreColor, normalFont.Size / 5f))
                using (textBrush = new SolidBrush(textColor))
                {
                    using (Element root = Parse(expression, false))
                    {
                        // Rendering happens here, when root.Image is read. root and all its child
                        // bitmaps are disposed when this using block ends, so the method returns
                        // what ImageUti.Duplicate produced from root.Image, not root.Image itself.
                        image = ImageUti.Duplicate(root.Image);
                    }
                }
                // The using blocks have already disposed these objects. Clearing the fields keeps
                // Dispose from touching them again, and marks that no rendering context is active.
                linePen = null;
                strokePen = null;
                textBrush = null;
                return image;
            }
        }
        /// <summary>
        /// Measures with the shared stringFormat on a cached 1×1 Graphics, creating that surface on
        /// first use. Because the surface is static and shared, callers on different threads use
        /// one Graphics object.
        /// </summary>
        public static SizeF MeasureDisplayString(string text, Font font)
        {
            if (measureBitmap == null)
            {
                measureBitmap = new Bitmap(1, 1);
                measureGraphics = Graphics.FromImage(measureBitmap);
            }
            // A maximum width of 0 passed to MeasureString means no wrapping width, so the result
            // is the extent of the whole string on one line.
            return measureGraphics.MeasureString(text, font, 0, stringFormat);
        }
        /// <summary>
        /// Converts the measured SizeF with ToSize, which rounds each dimension rather than
        /// truncating; despite the name, the height is returned as well.
        /// </summary>
        public static Size MeasureDisplayStringWidth(string text, Font font)
        {
            return MeasureDisplayString(text, font).ToSize();
        }
        /// <summary>
        /// Base node of the layout tree. Each subclass computes its bitmap on first read of Image
        /// and caches it, and sets baseLine as a side effect of that first read. Parents therefore
        /// read a child's Image before its baseLine, because baseLine is 0 until then.
        /// </summary>
        abstract class Element : IDisposable
        {
            public Formula owner;
            /// <summary>
            /// Cached rendering; null means not rendered yet, and Dispose resets it to null.
            /// </summary>
            public Bitmap bitmap;
            /// <summary>
            /// Vertical pixel offset within bitmap of the line used to align this element with its
            /// neighbours and with fraction bars.
            /// </summary>
            public int baseLine;
            /// <summary>
            /// Chooses the reduced font for text and symbols; containers copy it from the parse
            /// context but do not pass it to their children themselves.
            /// </summary>
            public bool isSmall;
            public abstract Bitmap Image { get; }
            /// <summary>
            /// Gives a bracketed text form of the subtree, with one notation per element kind.
            /// </summary>
            public abstract override string ToString();
            public Element(Formula owner)
            {
                this.owner = owner;
            }
            public virtual void Dispose()
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
            }
        }
        /// <summary>
        /// Horizontal sequence of elements, and the node type that Parse always returns.
        /// </summary>
        class ElementList : Element
        {
            public readonly List<Element> items = new List<Element>();
            public ElementList(Formula owner)
                : base(owner)
            {
            }
            /// <summary>
            /// Disposes its own bitmap and every child's, then empties the list so a second Dispose
            /// has nothing left to release.
            /// </summary>
            public override void Dispose()
            {
                base.Dispose();
                foreach (var item in items)
                {
                    item.Dispose();
                }
                items.Clear();
            }
            public override Bitmap Image
            {
                get
                {
                    // Lays the children left to right so that their baselines share one row. The
                    // height is the largest part above a baseline plus the largest part below it.
                    // Example: child A is 20 high with baseline 10, child B is 30 high with
                    // baseline 12. baseLineMax is 12 and bottomHalfHeight is max(10, 18) = 18, so
                    // the height is 30; A is drawn at y 2 and B at y 0.
                    if (bitmap == null)
                    {
                        int baseLineMax = 0;
                        int bottomHalfHeight = 0;
                        int totalWidth = 0;
                        foreach (var item in items)
                        {
                            // Image is read before item.baseLine because a child's baseline is
                            // only set when its bitmap is built.
                            int height = item.Image.Height;
                            baseLineMax = Math.Max(baseLineMax, item.baseLine);
                            bottomHalfHeight = Math.Max(bottomHalfHeight, height - item.baseLine);
                            totalWidth += item.Image.Width;
                        }
                        // An empty list, or children with zero total width or height, still gives
                        // a valid 1×1 background bitmap, because Bitmap cannot be created with a
                        // zero dimension. In that case baseLine stays 0.
                        if (totalWidth == 0
                            || baseLineMax + bottomHalfHeight == 0)
                        {
                            bitmap = new Bitmap(1, 1);
                            using (Graphics g = Graphics.FromImage(bitmap))
                            {
                                g.Clear(owner.bkColor);
                            }
                            return bitmap;
                        }
                        bitmap = new Bitmap(totalWidth, baseLineMax + bottomHalfHeight);
                        baseLine = baseLineMax;
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(owner.bkColor);
                            int offsetX = 0;
                            foreach (var item in items)
                            {
                                // Offsetting each child by baseLine minus its own baseline puts
                                // every child's baseline on the same row.
                                g.DrawImage(item.Image, offsetX, baseLine - item.baseLine);
                                offsetX += item.Image.Width;
                            }
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                string thisText = string.Empty;
                foreach (var item in items)
                    thisText += item.ToString();
                return thisText;
            }
        }
        /// <summary>
        /// A run of plain text drawn in normalFont. Parse and AppendText keep appending characters
        /// to the last TextElement of the same size.
        /// </summary>
        class TextElement : Element
        {
            public string text;
            public TextElement(Formula owner, string text)
                : base(owner)
            {
                this.text = text;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {
                        using (Font f = owner.GetFont(false, isSmall))
                        {
                            // Trims the measured width to 95% and shifts the text left by a tenth
                            // of the font size. This also narrows the bitmap by twice that amount.
                            // Example at 20 pt with a measured width of 40: 38 + 1 − 4 gives a 35
                            // px wide bitmap.
                            SizeF size = Formula.MeasureDisplayString(text, f);
                            size.Width = size.Width * 0.95f;
                            float offsetX = -f.Size * 0.1f;
                            int offsetY = 0;
                            bitmap = new Bitmap((int)(size.Width + 1f + 2f * offsetX), (int)size.Height);
                            // The baseline is the vertical middle of the text box; offsetY is 0
                            // here and kept only in the formula.
                            baseLine = (int)(size.Height / 2f) - offsetY;
                            using (Graphics g = Graphics.FromImage(bitmap))
                            {
                                g.Clear(owner.bkColor);
                                // Grid-fitted antialiasing is used whenever the text color is not
                                // Transparent; ClearType hinting only in that other case.
                                g.TextRenderingHint = owner.textColor != Color.Transparent ? TextRenderingHint.AntiAliasGridFit : TextRenderingHint.ClearTypeGridFit;
                                // owner.textBrush is only non-null during the bmp getter, so Image
                                // must first be read there.
                                g.DrawString(text, f, owner.textBrush, offsetX, 0f, Formula.stringFormat);
                            }
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                return text;
            }
        }
        /// <summary>
        /// A single symbol string drawn in the larger symbolFont, otherwise laid out like
        /// TextElement but without the 95% width trim.
        /// </summary>
        class SymbolElement : Element
        {
            public string text;
            public SymbolElement(Formula owner, string text)
                : base(owner)
            {
                this.text = text;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {
                        using (Font f = owner.GetFont(true, isSmall))
                        {
                            SizeF size = Formula.MeasureDisplayString(text, f);
                            float offsetX = -f.Size * 0.1f;
                            // The glyph is drawn a tenth of the measured height higher, e.g. 3 px
                            // for a 30 px tall box, while the baseline stays at half the height.
                            int offsetY = (int)(size.Height / 10f);
                            bitmap = new Bitmap((int)(size.Width + 1f + 2f * offsetX), (int)size.Height);
                            baseLine = (int)(size.Height / 2f);
                            using (Graphics g = Graphics.FromImage(bitmap))
                            {
                                g.Clear(owner.bkColor);
                                g.TextRenderingHint = owner.textColor != Color.Transparent ? TextRenderingHint.AntiAliasGridFit : TextRenderingHint.ClearTypeGridFit;
                                g.DrawString(text, f, owner.textBrush, offsetX, -offsetY, Formula.stringFormat);
                            }
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                // The "<" prefix marks symbols in the text dump.
                return "<" + text;
            }
        }
        /// <summary>
        /// Numerator above denominator with a bar between them, both centered on the wider of the
        /// two.
        /// </summary>
        class FractionElement : Element
        {
            Element numerator;
            Element denominator;
            public FractionElement(Formula owner, Element numerator, Element denominator)
                : base(owner)
            {
                this.numerator = numerator;
                this.denominator = denominator;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {
                        // Example: numerator 20×30, denominator 40×30. The width is 40 and the
                        // height is 30 + 30 + 5 = 65. The bar and baseline sit at y 32. The
                        // numerator is drawn at x 10, y 0, and the denominator at x 0, y 35.
                        // Aligning on the bar lines fractions up with neighbouring text.
                        int width = Math.Max(numerator.Image.Width, denominator.Image.Width);
                        int height = numerator.Image.Height + denominator.Image.Height + 5;
                        bitmap = new Bitmap(width, height);
                        baseLine = numerator.Image.Height + 2;
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(owner.bkColor);
                            g.DrawImage(numerator.Image, (width - numerator.Image.Width) / 2, 0);
                            g.DrawImage(denominator.Image, (width - denominator.Image.Width) / 2, height - denominator.Image.Height);
                            g.DrawLine(owner.linePen, 0, baseLine, width, baseLine);
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                return "[/" + numerator + "/" + denominator + "/]";
            }
        }
        /// <summary>
        /// Base with a reduced exponent placed to its right at the top.
        /// </summary>
        class SuperscriptElement : Element
        {
            Element baseElement;
            Element exponent;
            public SuperscriptElement(Formula owner, Element baseElement, Element exponent)
                : base(owner)
            {
                this.baseElement = baseElement;
                this.exponent = exponent;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {
                        int width = baseElement.Image.Width + exponent.Image.Width;
                        // max(h/2, h) is just h for any non-negative height, so the second term is
                        // about 1.5 times the exponent height. Example: base 30 high, exponent 16
                        // high gives max(30, 8 + 16) = 30.
                        int height = Math.Max(baseElement.Image.Height, exponent.Image.Height / 2 + Math.Max(exponent.Image.Height / 2, exponent.Image.Height));
                        bitmap = new Bitmap(width, height);

                        // The base is bottom-aligned, so its baseline moves down by the extra
                        // height; with the numbers above the extra is 0 and the base's baseline is
                        // kept.
                        baseLine = height - baseElement.Image.Height + baseElement.baseLine;
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(owner.bkColor);
                            // Image here reads back the bitmap just created, because bitmap is
                            // already non-null, so this is the same as height.
                            g.DrawImage(baseElement.Image, 0, Image.Height - baseElement.Image.Height);
                            g.DrawImage(exponent.Image, baseElement.Image.Width, 0);
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                return "[/" + baseElement + "/" + exponent + "/]";
            }
        }
        /// <summary>
        /// Base with a reduced index placed to its right and aligned to the bottom; the base stays
        /// at the top, so its baseline is reused unchanged.
        /// </summary>
        class SubscriptElement : Element
        {
            Element baseElement;
            Element index;
            public SubscriptElement(Formula owner, Element baseElement, Element index)
                : base(owner)
            {
                this.baseElement = baseElement;
                this.index = index;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {

                        int width = baseElement.Image.Width + index.Image.Width;
                        // Same height rule as SuperscriptElement: the larger of the base height
                        // and about 1.5 times the index height.
                        int height = Math.Max(baseElement.Image.Height, index.Image.Height / 2 + Math.Max(index.Image.Height / 2, index.Image.Height));
                        bitmap = new Bitmap(width, height);
                        baseLine = baseElement.baseLine;
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(owner.bkColor);
                            g.DrawImage(baseElement.Image, 0, 0);
                            g.DrawImage(index.Image, baseElement.Image.Width, height - index.Image.Height);
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                return "[/" + baseElement + "/" + index + "/]";
            }
        }
        /// <summary>
        /// Base with upper and lower reduced parts stacked to its right. The base is centered
        /// vertically between them.
        /// </summary>
        class SubSuperscriptElement : Element
        {
            Element baseElement;
            Element upper;
            Element lower;
            public SubSuperscriptElement(Formula owner, Element baseElement, Element upper, Element lower)
                : base(owner)
            {
                this.baseElement = baseElement;
                this.upper = upper;
                this.lower = lower;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {
                        int width = baseElement.Image.Width + Math.Max(upper.Image.Width, lower.Image.Width);
                        // Each half is at least half the base height. Example: base 30, upper 16,
                        // lower 16 gives topHeight max(15, 16) = 16 and bottomHeight 16, so
                        // upHeight is 1 and the height is 32. The base is drawn 1 px down and its
                        // baseline moves down by the same 1.
                        int topHeight = Math.Max(baseElement.Image.Height / 2, upper.Image.Height);
                        int bottomHeight = Math.Max(baseElement.Image.Height / 2, lower.Image.Height);
                        int upHeight = topHeight - baseElement.Image.Height / 2;
                        int height = topHeight + bottomHeight;
                        bitmap = new Bitmap(width, height);
                        baseLine = baseElement.baseLine + upHeight;
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(owner.bkColor);
                            g.DrawImage(baseElement.Image, 0, upHeight);
                            g.DrawImage(upper.Image, baseElement.Image.Width, 0);
                            g.DrawImage(lower.Image, baseElement.Image.Width, height - lower.Image.Height);
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                return "[/" + baseElement + "/" + upper + "/" + lower + "/]";
            }
        }
        /// <summary>
        /// Vertical stack with top, a "×" sign, then bottom, all centered horizontally; the sign is
        /// an internal TextElement rendered at normal size.
        /// </summary>
        class StackedElement : Element
        {
            Element cross;
            Element top;
            Element bottom;
            public StackedElement(Formula owner, Element top, Element bottom)
                : base(owner)
            {
                cross = new TextElement(owner, "×");
                this.top = top;
                this.bottom = bottom;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {
                        int crossWidth = cross.Image.Width;
                        int crossHeight = cross.Image.Height;
                        int topWidth = top.Image.Width;
                        int topHeight = top.Image.Height;
                        int bottomWidth = bottom.Image.Width;
                        int bottomHeight = bottom.Image.Height;
                        // MathUti.Max is given the three widths to size the bitmap; each part is
                        // centered within that width.
                        int width = MathUti.Max<int>(crossWidth, topWidth, bottomWidth);
                        int height = crossHeight + topHeight + bottomHeight;
                        bitmap = new Bitmap(width, height);
                        // The result aligns with neighbours on the cross's own baseline, offset by
                        // the top part's height.
                        baseLine = topHeight + cross.baseLine;
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(owner.bkColor);
                            g.DrawImage(top.Image, (width - topWidth) / 2, 0);
                            g.DrawImage(bottom.Image, (width - bottomWidth) / 2, topHeight + crossHeight);
                            // The cross is drawn last, so it paints over any overlap with the
                            // other two images.
                            g.DrawImage(cross.Image, (width - crossWidth) / 2, topHeight);
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                return "(×" + top + "×" + bottom + "×)";
            }
        }
        /// <summary>
        /// Wraps its argument in round arcs whose width scales with the content height.
        /// </summary>
        class ParenthesesElement : Element
        {
            Element inner;
            public ParenthesesElement(Formula owner, Element inner)
                : base(owner)
            {
                this.inner = inner;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {
                        // Integer arc width is 15% of the inner height. Example: inner 40×60 gives
                        // arcWidth 9. With a 4 px stroke the bitmap width is 40 + 16.74 + 2 + 4,
                        // truncated to 62.
                        int arcWidth = 15 * inner.Image.Height / 100;
                        int overlap = 0;
                        int marginX = 1;
                        int marginY = 0;
                        bitmap = new Bitmap((int)(inner.Image.Width + 1.86 * arcWidth + 2 * marginX - 2 * overlap + owner.strokePen.Width), inner.Image.Height + 2 * marginY);
                        baseLine = inner.baseLine;
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(owner.bkColor);
                            g.DrawImage(inner.Image, arcWidth - overlap + marginX, marginY, inner.Image.Width, inner.Image.Height);
                            // The left arc is the left half (90° to 270°) of an ellipse 2·arcWidth
                            // wide and as tall as the bitmap. The right arc is the right half of a
                            // same-size ellipse, placed so it starts 1.2·arcWidth before the inner
                            // image ends. With the numbers above it starts at x 39.2.
                            g.DrawArc(owner.strokePen, marginX, marginY, 2 * arcWidth, bitmap.Height, 90, 180);
                            g.DrawArc(owner.strokePen, arcWidth - overlap + marginX + inner.Image.Width - overlap - (float)arcWidth * 1.2f, marginY, 2 * arcWidth, bitmap.Height, 270, 180);
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                return "(" + inner + ")";
            }
        }
        /// <summary>
        /// Draws curly braces as four Bezier strokes, each half the bitmap high. Their width comes
        /// from the current font size, not the content height.
        /// </summary>
        class BraceElement : Element
        {
            Element inner;
            public BraceElement(Formula owner, Element inner)
                : base(owner)
            {
                this.inner = inner;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {
                        // Example at 20 pt: w is 10 and v is 5. The bitmap is inner width + 18.6 +
                        // 2 + 10 wide, and the inner image starts at x 16.
                        float w = owner.fontSize * 0.5f;
                        float v = w / 2.0f;
                        int marginX = 1;
                        int marginY = 0;

                        bitmap = new Bitmap((int)(inner.Image.Width + 1.86 * w + 2 * marginX + 2f * v), inner.Image.Height + 2 * marginY);
                        baseLine = inner.baseLine;
                        int width = bitmap.Width;
                        int height = bitmap.Height;
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(owner.bkColor);
                            g.DrawImage(inner.Image, w + v + marginX, marginY, inner.Image.Width, inner.Image.Height);

                            // Each half runs through points at 0%, 30%, 60% and 100% of half the
                            // height, alternating between x 1 and x 1 + w. This zigzag gives the
                            // brace its point at mid-height; the right-hand pair mirrors the x
                            // values from the right edge.
                            g.DrawBezier(owner.strokePen, new PointF(1.0f + w, (float)(0.0 * height / 2.0)), new PointF(1.0f, (float)(0.3 * height / 2.0)), new PointF(1.0f + w, (float)(0.6 * height / 2.0)), new PointF(1.0f, (float)(1.0 * height / 2.0)));
                            g.DrawBezier(owner.strokePen, new PointF(1.0f, (float)(height / 2 + 0.0 * height / 2.0)), new PointF(1.0f + w, (float)(height / 2 + 0.3 * height / 2.0)), new PointF(1.0f, (float)(height / 2 + 0.6 * height / 2.0)), new PointF(1.0f + w, (float)(height / 2 + 1.0 * height / 2.0)));

                            g.DrawBezier(owner.strokePen, new PointF(width - 1.0f - w, (float)(0.0 * height / 2.0)), new PointF(width - 1.0f, (float)(0.3 * height / 2.0)), new PointF(width - 1.0f - w, (float)(0.6 * height / 2.0)), new PointF(width - 1.0f, (float)(1.0 * height / 2.0)));
                            g.DrawBezier(owner.strokePen, new PointF(width - 1.0f, (float)(height / 2 + 0.0 * height / 2.0)), new PointF(width - 1.0f - w, (float)(height / 2 + 0.3 * height / 2.0)), new PointF(width - 1.0f, (float)(height / 2 + 0.6 * height / 2.0)), new PointF(width - 1.0f - w, (float)(height / 2 + 1.0 * height / 2.0)));
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                return "(" + inner + ")";
            }
        }
        /// <summary>
        /// Square brackets drawn as straight lines around content padded 5 px on every side, with
        /// 10 px horizontal hooks at top and bottom.
        /// </summary>
        class BracketElement : Element
        {
            Element inner;
            public BracketElement(Formula owner, Element inner)
                : base(owner)
            {
                this.inner = inner;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {
                        int divHintWidth = 10;
                        int xGap = 5;
                        int yGap = 5;
                        bitmap = new Bitmap(inner.Image.Width + 2 * xGap, inner.Image.Height + 2 * yGap);
                        baseLine = inner.baseLine;
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(owner.bkColor);
                            g.DrawImage(inner.Image, xGap, yGap, inner.Image.Width, inner.Image.Height);
                            g.DrawLine(owner.strokePen, 0, 0, divHintWidth, 0);
                            // this.Image here returns the bitmap already assigned above, so the
                            // lines follow the bitmap's outer edges, inset by 1 px on the right
                            // and bottom.
                            g.DrawLine(owner.strokePen, 0, 0, 0, this.Image.Height - 1);
                            g.DrawLine(owner.strokePen, 0, this.Image.Height - 1, divHintWidth, this.Image.Height - 1);

                            g.DrawLine(owner.strokePen, this.Image.Width - 1, 0, this.Image.Width - divHintWidth, 0);
                            g.DrawLine(owner.strokePen, this.Image.Width - 1, 0, this.Image.Width - 1, this.Image.Height - 1);
                            g.DrawLine(owner.strokePen, this.Image.Width - 1, this.Image.Height - 1, this.Image.Width - divHintWidth, this.Image.Height - 1);
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                return "(" + inner + ")";
            }
        }
        /// <summary>
        /// Radical sign: a tick to the left of the content and an overline above it. The tick size
        /// is based on the font size, while the height follows the content.
        /// </summary>
        class RootElement : Element
        {
            Element inner;
            public RootElement(Formula owner, Element inner)
                : base(owner)
            {
                this.inner = inner;
            }
            public override Bitmap Image
            {
                get
                {
                    if (bitmap == null)
                    {
                        // Example at 20 pt: tickWidth is 8 and the gap is 1.6, so the content is
                        // drawn at x 9.6. The overline runs from x 8 to inner width + 8, and the
                        // bitmap is inner width + 16 wide.
                        float tickWidth = owner.fontSize * 0.4f;
                        float tickHeight = this.inner.Image.Height * 1.2f;

                        int marginX = 0;
                        int marginY = 0;

                        float gap = tickWidth * 0.2f;
                        float lineEnd = this.inner.Image.Width + tickWidth + 2 * marginX;
                        bitmap = new Bitmap((int)(this.inner.Image.Width + 2.0 * tickWidth + 2 * marginX), this.inner.Image.Height + 2 * marginY + 1);
                        baseLine = this.inner.baseLine;
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(owner.bkColor);
                            g.DrawImage(this.inner.Image, tickWidth + gap + marginX, marginY, this.inner.Image.Width, this.inner.Image.Height);
                            // The tick's low point is placed at 1.2 times the content height, and
                            // its upstroke ends at the top where the overline starts.
                            g.DrawLine(owner.strokePen, 0.0f, 0.3f * tickHeight, tickWidth / 2.0f, tickHeight);
                            g.DrawLine(owner.strokePen, tickWidth / 2.0f, tickHeight, tickWidth, 0.0f);
                            g.DrawLine(owner.strokePen, tickWidth, 0.0f, lineEnd, 0.0f);
                        }
                    }
                    return bitmap;
                }
            }
            public override string ToString()
            {
                return "[//" + inner + "//]";
            }
        }
        /// <summary>
        /// Scans the text left to right and always returns an ElementList. Spaces are dropped, and
        /// backslash commands and '^' build structured elements. Other characters pile up in the
        /// last TextElement when its size matches. Every element created here gets isSmall from the
        /// small argument.
        /// </summary>
        Element Parse(string text, bool small)
        {
            ElementList list = new ElementList(this);
            for (int x = 0; x < text.Length; x++)
            {
                char c = text[x];
                if (c == ' ')
                    continue;
                if (c == '\\')
                {
                    // ReadCommandName and ParseCommand leave x at the first unconsumed character.
                    // The decrement cancels the loop's x++ so that character is not skipped.
                    string command = ReadCommandName(text, ref x);
                    ParseCommand(command, list, text, ref x, small);
                    x--;
                    continue;
                }
                if (c == '^')
                {
                    x++;
                    // The exponent is always parsed small. The last list item is removed and
                    // replaced by a superscript built on the element GetRight returned. With an
                    // empty list there is nothing to remove, and RemoveAt throws.
                    Element baseElement = DaltaraUti.GetRight<Element>(list.items, 0);
                    Element exponent = ParseArgument(text, ref x, true);
                    list.items.RemoveAt(list.items.Count - 1);
                    list.items.Add(new SuperscriptElement(this, baseElement, exponent) { isSmall = small });
                    // ParseArgument also leaves x just past what it consumed, so the same
                    // decrement is needed here.
                    x--;
                    continue;
                }
                switch (c)
                {
                    // '*' is drawn as the bullet operator '∙' and '-' as the Unicode minus sign
                    // '−', for typographic output.
                    case '*':
                        c = '∙';
                        break;
                    case '-':
                        c = '−';
                        break;
                }
                // Merging keeps runs such as "ab" in one TextElement, so they are measured and
                // drawn as one string. A small run and a normal run are never merged.
                if (list.items.Count > 0)
                {
                    if (DaltaraUti.GetRight<Element>(list.items, 0) is TextElement)
                    {
                        if (DaltaraUti.GetRight<Element>(list.items, 0).isSmall == small)
                        {
                            (DaltaraUti.GetRight<Element>(list.items, 0) as TextElement).text += c.ToString();
                            continue;
                        }
                    }
                }
                list.items.Add(new TextElement(this, c.ToString()) { isSmall = small });
            }

            return list;
        }

        /// <summary>
        /// Same merge rule as the character loop in Parse: text joins the last TextElement only
        /// when both have the same size flag.
        /// </summary>
        void AppendText(ElementList list, string text, bool small)
        {
            if (list.items.Count > 0)
            {
                TextElement last = DaltaraUti.GetRight<Element>(list.items, 0) as TextElement;
                if (last != null && last.isSmall == small)
                {
                    last.text += text;
                    return;
                }
            }
            list.items.Add(new TextElement(this, text) { isSmall = small });
        }
        /// <summary>
        /// Matches the command name against a fixed set of names and appends one element to list.
        /// Some names take two arguments: fraction, the superscript form, subscript and stacked.
        /// Sub-superscript takes three. Brace, parentheses, bracket and root wrap one argument. The
        /// rest add a SymbolElement or plain text. Second and third arguments of the script forms
        /// are parsed small. Any name that matches none of them, including an empty one, throws
        /// with the name in the message.
        /// </summary>
        void ParseCommand(string command, ElementList list, string text, ref int pos, bool small)
        {
            if (command == AssemblySite.RebuildVector(10246))
            {
                Element numerator = ParseArgument(text, ref pos, small);
                Element denominator = ParseArgument(text, ref pos, small);
                list.items.Add(new FractionElement(this, numerator, denominator) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10255))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10761)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10264))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10764)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10273))
            {
                Element baseElement = ParseArgument(text, ref pos, small);
                Element exponent = ParseArgument(text, ref pos, true);
                list.items.Add(new SuperscriptElement(this, baseElement, exponent) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10282))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10707)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10293))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10710)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10304))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10719)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10315))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10722)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10326))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10737)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10337))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10740)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10348))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10743)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10359))
            {
                // Plain-text results go through AppendText so they merge with adjacent text of the
                // same size, unlike symbols, which always get their own element.
                AppendText(list, AssemblySite.RebuildVector(54), small);
                return;
            }
            if (command == AssemblySite.RebuildVector(10370))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10746)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10381))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10773)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10392))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10776)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10403))
            {
                AppendText(list, AssemblySite.RebuildVector(1866), small);
                return;
            }
            if (command == AssemblySite.RebuildVector(10414))
            {
                Element inner = ParseArgument(text, ref pos, small);
                list.items.Add(new BraceElement(this, inner) { isSmall = small });
                return;
            }
            // Two different command names give the same parenthesised element.
            if (command == AssemblySite.RebuildVector(10425) || command == AssemblySite.RebuildVector(10516))
            {
                Element inner = ParseArgument(text, ref pos, small);
                list.items.Add(new ParenthesesElement(this, inner) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10436))
            {
                Element baseElement = ParseArgument(text, ref pos, small);
                Element index = ParseArgument(text, ref pos, true);
                list.items.Add(new SubscriptElement(this, baseElement, index) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10447))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10713)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10460))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10716)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10473) || command == AssemblySite.RebuildVector(10531))
            {
                Element inner = ParseArgument(text, ref pos, small);
                list.items.Add(new BracketElement(this, inner) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10486))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10725)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10501))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10728)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10546))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10731)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10553))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10734)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10560))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10749)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10567))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10770)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10574))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10752)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10581))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10767)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10588))
            {
                Element top = ParseArgument(text, ref pos, small);
                Element bottom = ParseArgument(text, ref pos, small);
                list.items.Add(new StackedElement(this, top, bottom) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10595))
            {
                Element inner = ParseArgument(text, ref pos, small);
                list.items.Add(new RootElement(this, inner) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10602))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10755)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10607))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10758)) { isSmall = small });
                return;
            }
            // Each of these two pairs of names produces the same symbol.
            if (command == AssemblySite.RebuildVector(10612) || command == AssemblySite.RebuildVector(10617))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10779)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10622) || command == AssemblySite.RebuildVector(10627))
            {
                list.items.Add(new SymbolElement(this, AssemblySite.RebuildVector(10782)) { isSmall = small });
                return;
            }
            if (command == AssemblySite.RebuildVector(10632))
            {
                AppendText(list, AssemblySite.RebuildVector(10785), small);
                return;
            }
            if (command == AssemblySite.RebuildVector(10637))
            {
                AppendText(list, AssemblySite.RebuildVector(10791), small);
                return;
            }
            if (command == AssemblySite.RebuildVector(10642))
            {
                AppendText(list, AssemblySite.RebuildVector(10788), small);
                return;
            }
            if (command == AssemblySite.RebuildVector(10647))
            {
                AppendText(list, AssemblySite.RebuildVector(10794), small);
                return;
            }
            if (command == AssemblySite.RebuildVector(10652))
            {
                AppendText(list, AssemblySite.RebuildVector(10797), small);
                return;
            }
            if (command == AssemblySite.RebuildVector(10669))
            {
                AppendText(list, AssemblySite.RebuildVector(10800), small);
                return;
            }
            if (command == AssemblySite.RebuildVector(10688))
            {
                Element baseElement = ParseArgument(text, ref pos, small);
                Element upper = ParseArgument(text, ref pos, true);
                Element lower = ParseArgument(text, ref pos, true);
                list.items.Add(new SubSuperscriptElement(this, baseElement, upper, lower) { isSmall = small });
                return;
            }
            // An unrecognised name stops the whole parse, so the bmp getter fails rather than
            // rendering part of the formula.
            throw new Exception("veikNvd: " + command);
        }
        /// <summary>
        /// Reads one argument starting at pos: a single character, or a brace group that is parsed
        /// recursively with Parse. Only one leading space is skipped. If pos is already at the end
        /// of text, the indexing throws IndexOutOfRangeException.
        /// </summary>
        Element ParseArgument(string text, ref int pos, bool small)
        {
            char cTemp;
            cTemp = text[pos];
            if (cTemp == ' ')
                cTemp = text[++pos];
            // A bare character becomes its own TextElement without the '*' and '-' substitutions
            // that Parse applies.
            if (cTemp != '{')
            {
                ++pos;
                return new TextElement(this, cTemp.ToString()) { isSmall = small };
            }
            else
            {
                string expression = string.Empty;
                // Depth counts nested braces so that only the matching '}' ends the group.
                // Example: for "{a{b}c}d" the parsed text is "a{b}c" and pos ends on 'd'.
                int depth = 0;
                pos++;
                while (pos < text.Length)
                {
                    cTemp = text[pos];
                    if (cTemp == '{')
                    {
                        depth++;
                        expression += cTemp;
                    }
                    else if (cTemp == '}')
                    {
                        if (depth == 0)
                        {
                            pos++;
                            return Parse(expression, small);
                        }
                        depth--;
                        expression += cTemp;
                    }
                    else
                        expression += cTemp;
                    pos++;
                }
                // Reached when the text ends before the matching closing brace.
                throw new Exception(AssemblySite.RebuildVector(10836));
            }
        }
        /// <summary>
        /// pos starts on the backslash and is first moved past it. Letters are collected until the
        /// first non-letter or the end of text. Example: "\abc{x}" from pos 0 returns "abc" with
        /// pos 4 on '{'. A backslash followed by a non-letter gives an empty name.
        /// </summary>
        string ReadCommandName(string text, ref int pos)
        {
            string name = string.Empty;
            pos++;
            while (pos < text.Length)
            {
                char c = text[pos];
                if (!char.IsLetter(c))
                    break;
                name += c;
                pos++;
            }
            return name;
        }
        /// <summary>
        /// The pens and brush are null unless a bmp read is in progress, so normally only the two
        /// fonts are released here.
        /// </summary>
        public void Dispose()
        {
            if (linePen != null)
                linePen.Dispose();
            if (textBrush != null)
                textBrush.Dispose();
            if (normalFont != null)
                normalFont.Dispose();
            if (symbolFont != null)
                symbolFont.Dispose();
            if (strokePen != null)
                strokePen.Dispose();
        }
    }
}
