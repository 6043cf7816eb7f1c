/*
 * Finds which edge or corner of a rectangle's border a point falls on and supplies the matching
 * resize cursor. It then rebuilds the rectangle when that edge or corner is dragged to a point.
 * Each handle value packs four 4-bit indexes, which MakeRectangle uses to take each edge from the
 * original rectangle or from the point.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Solveto.ClickRecorder;

namespace Solveto.Drawing
{
    public struct GrabHandle
    {
        public static readonly GrabHandle None = new GrabHandle(0);
        public static readonly GrabHandle LeftTop = new GrabHandle(ValueLeftTop);
        public static readonly GrabHandle RightTop = new GrabHandle(ValueRightTop);
        public static readonly GrabHandle LeftBottom = new GrabHandle(ValueLeftBottom);
        public static readonly GrabHandle RightBottom = new GrabHandle(ValueRightBottom);
        public static readonly GrabHandle Left = new GrabHandle(ValueLeft);
        public static readonly GrabHandle Right = new GrabHandle(ValueRight);
        public static readonly GrabHandle Top = new GrabHandle(ValueTop);
        public static readonly GrabHandle Bottom = new GrabHandle(ValueBottom);

        /// <summary>
        /// The border band reaches InflateInclude pixels outside the rectangle and Size minus
        /// InflateInclude, which is 3 pixels, inside it.
        /// </summary>
        public const int Size = 5;
        public const int InflateInclude = 2;
        public const int InflateExclude = Size - InflateInclude;





        private ushort _Value;

        private GrabHandle(ushort value )
        {
            this._Value = value;
        }

        public bool Equals(GrabHandle h)
        {
            return _Value == h._Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is GrabHandle)
                return Equals((GrabHandle)obj);
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return _Value.GetHashCode();
        }


        public override string ToString()
        {
            return string.Format("GrabHandle[{0:X4}]", _Value);
        }

        public Cursor Cursor
        {
            get
            {
                switch (_Value)
                {
                    case ValueTop:
                    case ValueBottom:
                        return Cursors.SizeNS;
                    case ValueLeft:
                    case ValueRight:
                        return Cursors.SizeWE;
                    case ValueLeftTop:
                    case ValueRightBottom:
                        return Cursors.SizeNWSE;
                    case ValueRightTop:
                    case ValueLeftBottom:
                        return Cursors.SizeNESW;
                    default:
                        return Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Example with bounds (0, 0, 100, 100): points outside (-2, -2, 104, 104) or inside (3, 3,
        /// 94, 94) give None. The point (50, 98) has X from 3 to 96 and Y of at least 97, so it is
        /// Bottom.
        /// </summary>
        public static GrabHandle GetGrabHandle(Rectangle bounds, Point pt)
        {
            bounds.Inflate(InflateInclude, InflateInclude);
            if (!bounds.Contains(pt))
            {
                return None;
            }
            bounds.Inflate(-Size, -Size);
            if (bounds.Contains(pt))
            {
                return None;
            }

            if (pt.X >= bounds.Left && pt.X < bounds.Right)
            {
                if (pt.Y >= bounds.Bottom) return Bottom;
                return Top;
            }
            else if (pt.Y >= bounds.Top && pt.Y < bounds.Bottom)
            {
                if (pt.X >= bounds.Right) return Right;
                return Left;
            }
            // Corners start from RightBottom, 0x0145. OR-ing 8192 gives 0x2145, which is
            // LeftBottom, and OR-ing 512 gives 0x0345, which is RightTop. The point (1, 1) in the
            // example gets both, 0x2345, which is LeftTop.
            ushort value = ValueRightBottom;
            if (pt.X < bounds.Left)
                value |= 8192;
            if (pt.Y < bounds.Top)
                value |= 512;
            return new GrabHandle(value);
        }


        // Each nibble, from the lowest, selects the source of top, left, bottom and right
        // out of { Left, Top, Right, Bottom, pt.X, pt.Y }.
        private const ushort ValueLeftTop = 0x2345;
        private const ushort ValueRightTop = 0x0345;
        private const ushort ValueLeftBottom = 0x2145;
        private const ushort ValueRightBottom = 0x0145;
        private const ushort ValueLeft = 0x2143;
        private const ushort ValueRight = 0x0143;
        private const ushort ValueTop = 0x0325;
        private const ushort ValueBottom = 0x0125;
        /// <summary>
        /// MakeRectangle requires the top and bottom nibbles to be odd, which means a Y source, and
        /// the left and right nibbles to be even, which means an X source. None, with value 0,
        /// fails this check and throws.
        /// </summary>
        private const ushort ValidMask = 0x1111;
        private const ushort ValidBits = 0x0101;

        public Rectangle MakeRectangle(Rectangle original, Point pt)
        {
            if ((_Value & ValidMask) != ValidBits)
            {
                throw new InvalidOperationException();
            }

            int[] items = { original.Left, original.Top, original.Right, original.Bottom, pt.X, pt.Y };
            ushort offset = _Value;
            int top, left, bottom, right;
            // Example: RightBottom (0x0145) with original (0, 0, 100, 100) and pt (150, 120) fills
            // top, left, bottom and right with 120, 150, 0 and 0. These are swapped against their
            // names, which is why the edges go to the any-order helper.
            top = items[offset&7]; offset >>= 4;
            left = items[offset & 7]; offset >>= 4;
            bottom = items[offset & 7]; offset >>= 4;
            right = items[offset & 7];
            return DrawingHelper.RectangleFromLTRBAnyOrder(left, top, right, bottom);
        }
    }
}
