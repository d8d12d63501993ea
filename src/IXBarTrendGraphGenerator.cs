/*
 * Contract that renders XBarTrendGraphData into a System.Drawing image.
 */
using System.Drawing;

namespace Report
{
    public interface IXBarTrendGraphGenerator
    {
        Image GenerateXBarImage(XBarTrendGraphData data);
    }
}
