/*
 * Declares an enum of fourteen column identifiers and a class that pairs a drawing rectangle with
 * an untyped target object.
 */
using System.Windows.Forms;
using System.Drawing;
using XDevkit;

namespace PixGpu
{
    /// <summary>
    /// No values are assigned, so members number from zero in order: Event is 0 and GPUEvent is 13.
    /// </summary>
    public enum ColumnName
    {
        Event,
        Vertices,
        VertexVectors,
        Quads,
        PixelVectors,
        CommandBufferSize,
        Item,
        IdealFillrate,
        IdealVertexShaderDuration,
        IdealPixelShaderDuration,
        EstimateStart,
        EstimateDuration,
        MeasuredTime,
        GPUEvent,
    }

    public class LinkTarget
    {
        public Rectangle Bounds;
        /// <summary>
        /// Typed as object, so readers must cast or type-test it.
        /// </summary>
        public object Target;
    }
}
