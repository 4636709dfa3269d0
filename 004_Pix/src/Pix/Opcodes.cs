namespace Pix
{
    /// <summary>
    /// The facility of a capture opcode (bits 16-19 of the opcode word).
    /// </summary>
    public enum PixFacility
    {
        Default
    }

    /// <summary>
    /// The first word of a request GpuDoc sends to Pixie; Pixie answers with the request's opcode with bit 30 set
    /// (SetGpuData also matches 0x40000004 statistics, 0x40000005 image, 0x40000014 warnings, 0x40000015 overview).
    /// </summary>
    public enum PixieOpcode : uint
    {
        LOOP = 1,
        STATISTICS = 4,
        IMAGE = 5,
        MESH = 6,
        VERTEX_DATA = 7,
        PIXEL_DATA = 8,
        PIXEL_HISTORY = 9,
        READ_WARNING = 0x14,
        READ_OVERVIEW = 0x15,
        RENDER_DATA_X = 0x40000011,
        MESH_X = 0x40000006,
        VERTEX_DATA_X = 0x40000007,
        PIXEL_DATA_X = 0x40000008,
        PIXEL_HISTORY_X = 0x40000009,
    }
}
