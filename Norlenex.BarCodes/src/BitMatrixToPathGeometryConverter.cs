using System.Windows;
using System.Windows.Media;
using ZXing.Common;

namespace Norlenex.BarCodes
{
    /// <summary>
    /// 模块矩阵转换为几何图形，每个模块一个单位
    /// </summary>
    public class BitMatrixToPathGeometryConverter
    {
        /// <summary>
        /// 每行中连续的深色模块画成一个矩形
        /// </summary>
        public PathGeometry ToPathGeometry(BitMatrix matrix)
        {
            var geometry = new PathGeometry();
            for (int y = 0; y < matrix.Height; y++)
            {
                int x = 0;
                while (x < matrix.Width)
                {
                    if (!matrix[x, y])
                    {
                        x++;
                        continue;
                    }

                    int start = x;
                    // The run ends at the row edge or at the first light module, and x is left
                    // just past it, so the outer loop resumes there.
                    while (x < matrix.Width && matrix[x, y])
                    {
                        x++;
                    }

                    // Each run becomes a closed rectangle one module high from (start, y) to (x, y
                    // + 1). Dark modules 2 to 4 give start 2, x 5 and width 3.
                    var figure = new PathFigure() { StartPoint = new Point(start, y), IsClosed = true, IsFilled = true };
                    figure.Segments.Add(new PolyLineSegment(new[] { new Point(x, y), new Point(x, y + 1), new Point(start, y + 1) }, false));
                    geometry.Figures.Add(figure);
                }
            }
            return geometry;
        }
    }
}
