/*
 * Packs the fields that identify a GPU item into one 64-bit value, so that keys can be compared
 * with SameAs. Each static factory sets the type plus the fields of one layout, and these never
 * overlap within a layout. Fields from different layouts do share bits: ImageID and Vertex both
 * start at bit 24, X covers bits 20 to 31, and Surface lies inside Triangle.
 */
using System;

namespace Pix
{
    [CLSCompliant(false)]
    public class GpuKey
    {
        /// <summary>
        /// Starts at 0. Because every setter ORs its bits in, a field can only be replaced by
        /// calling Initialize and then setting all fields again.
        /// </summary>
        private UInt64 _Data;

        public GpuKey()
        {
            _Data = 0;
        }

        public void Initialize()
        {
            _Data = 0;
        }

        /// <summary>
        /// The eight values fit the 4-bit type field in bits 0 to 3.
        /// </summary>
        public enum ItemType { Image, Mesh, VertexShader, Column, PixelHistory, PixelShader, Warning, Overview };

        public ItemType Type
        {
            set { _Data |= (((UInt64)value) & 0xF); }
            get { return (ItemType)(_Data & 0xF); }
        }

        /// <summary>
        /// Bits 4 to 19. Values above 16 bits wrap, so 70000 is stored as 4464.
        /// </summary>
        public UInt32 Event
        {
            set { _Data |= (UInt64)((value & ((1UL<<16)-1)) << 4); }
            get { return (UInt32)((_Data >> 4) & ((1UL<<16)-1)); }
        }

        public UInt32 ImageID
        {
            set { _Data |= (UInt64)(value & ((1UL << 4) - 1)) << 24; }
            get { return (UInt32)((_Data >> 24) & ((1UL << 4) - 1)); }
        }

        public UInt32 Vertex
        {
            set { _Data |= ((UInt64)(value & ((1UL << 24) - 1)) << 24); }
            get {return (UInt32)((_Data >> 24) & ((1UL << 24) - 1)); }
        }

        /// <summary>
        /// Bits 20 to 31. A negative value keeps its low 12 bits, so -1 reads back as 4095.
        /// </summary>
        public Int32 X
        {
            set { _Data |= ((UInt64)value & ((1UL << 12) - 1)) << 20; }
            get {return (Int32)((_Data >> 20) & ((1 << 12) - 1)); }
        }

        public Int32 Y
        {
            set { _Data |= ((UInt64)value & ((1UL << 12) - 1)) << 32; }
            get { return (Int32)((_Data >> 32) & ((1 << 12) - 1)); }
        }

        public UInt32 Surface
        {
            set { _Data |= (UInt64)((value & ((1UL << 4) - 1)) << 56); }
            get { return (UInt32)((_Data >> 56) & ((1UL << 4) - 1)); }
        }

        public UInt32 Triangle
        {
            set { _Data |= (UInt64)(value & ((1UL << 20) - 1)) << 44; }
            get {return (UInt32)((_Data >> 44) & ((1UL << 20) - 1)); }
        }

        /// <summary>
        /// Compares the packed values. Keys of different types always differ, because the type
        /// lives in the low 4 bits.
        /// </summary>
        public bool SameAs(GpuKey compare)
        {
            return compare._Data == this._Data;
        }

        /// <summary>
        /// For imageID 2 and row 5, _Data becomes 0x2000050: the type Image is 0, the ImageID adds
        /// 2 &lt;&lt; 24 and the event adds 5 &lt;&lt; 4.
        /// </summary>
        public static GpuKey NewImageKey(Int32 imageID, Int32 row)
        {
            GpuKey key = new GpuKey();
            key.Type = GpuKey.ItemType.Image;
            key.ImageID = (UInt32)imageID;
            key.Event = (UInt32)row;
            return key;
        }

        public static GpuKey NewVertexShaderKey(Int32 vertex, Int32 row)
        {
            GpuKey key = new GpuKey();
            key.Type = GpuKey.ItemType.VertexShader;
            key.Vertex = (UInt32)vertex;
            key.Event = (UInt32)row;
            return key;
        }

        public static GpuKey NewMeshKey(Int32 row)
        {
            GpuKey key = new GpuKey();
            key.Type = GpuKey.ItemType.Mesh;
            key.Event = (UInt32)row;
            return key;
        }

        /// <summary>
        /// Stores the column number in the Event field.
        /// </summary>
        public static GpuKey NewColumnKey(Int32 column)
        {
            GpuKey key = new GpuKey();
            key.Type = GpuKey.ItemType.Column;
            key.Event = (UInt32)column;
            return key;
        }

        /// <summary>
        /// Uses Event, X in bits 20 to 31, Y in bits 32 to 43 and Surface in bits 56 to 59.
        /// </summary>
        public static GpuKey NewPixelHistoryKey(int eventID, int x, int y, int surface)
        {
            GpuKey key = new GpuKey();
            key.Type = GpuKey.ItemType.PixelHistory;
            key.Event = (UInt32)eventID;
            key.X = x;
            key.Y = y;
            key.Surface = (UInt32)surface;
            return key;
        }

        /// <summary>
        /// Uses the same Event, X and Y bits as a pixel history key, and puts the triangle in bits
        /// 44 to 63.
        /// </summary>
        public static GpuKey NewPixelShaderKey(int eventID, int triangle, int x, int y)
        {
            GpuKey key = new GpuKey();
            key.Type = GpuKey.ItemType.PixelShader;
            key.Event = (UInt32)eventID;
            key.X = x;
            key.Y = y;
            key.Triangle = (UInt32)triangle;
            return key;
        }

        /// <summary>
        /// Warning and overview keys carry only their type, so all keys of one kind compare equal.
        /// </summary>
        public static GpuKey NewWarningKey()
        {
            GpuKey key = new GpuKey();
            key.Type = GpuKey.ItemType.Warning;
            return key;
        }

        public static GpuKey NewOverviewKey()
        {
            GpuKey key = new GpuKey();
            key.Type = GpuKey.ItemType.Overview;
            return key;
        }
    }
}
