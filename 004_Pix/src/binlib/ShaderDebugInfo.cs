using System;
using System.Runtime.InteropServices;

namespace Pix
{
    /// <summary>
    /// Most GPU complex items in binlib are used as IntPtr; however, images actually
    /// maintain a pointer to a D3DSURFACE_DESC structure, so that we can maintain
    /// some data returned from Direct3D, and not change data types throughout
    /// all of PIX.  Keep this data structure in sync with Direct3D's version.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
    [CLSCompliant(false)]
    public class RawImage
    {
        /// <summary>
        /// The layout is sequential: reordering, adding or resizing a field shifts every later
        /// native offset.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)] public Int32 Width;
        [MarshalAs(UnmanagedType.I4)] public Int32 Height;
        [MarshalAs(UnmanagedType.I4)] public UInt32 Format;
        /// <summary>
        /// IsEnabled is marshaled as four bytes but IsDepth as one, so the two bools are not
        /// interchangeable.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)] public bool IsEnabled;
        [MarshalAs(UnmanagedType.U1)] public bool IsDepth;
        /// <summary>
        /// A SAFEARRAY of 32-bit unsigned values, one per pixel, as CreateBitmap reads them.
        /// </summary>
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4)] public UInt32[] Buffer;
    }

    /// <summary>
    /// memory-mapped mesh export structure.  Keep in sync with D3D version in debugger
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class RawMesh
    {
        /// <summary>
        /// The same layout rule as RawImage applies: field order and sizes must match the native
        /// structure.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)] public Int32 MeshType;
        [MarshalAs(UnmanagedType.R4)] public float XOffset;
        [MarshalAs(UnmanagedType.R4)] public float YOffset;
        [MarshalAs(UnmanagedType.R4)] public float ZOffset;
        [MarshalAs(UnmanagedType.R4)] public float XScale;
        [MarshalAs(UnmanagedType.R4)] public float YScale;
        [MarshalAs(UnmanagedType.R4)] public float ZScale;
        [MarshalAs(UnmanagedType.I4)] public Int32 SurfaceLeft;
        [MarshalAs(UnmanagedType.I4)] public Int32 SurfaceTop;
        [MarshalAs(UnmanagedType.I4)] public Int32 SurfaceRight;
        [MarshalAs(UnmanagedType.I4)] public Int32 SurfaceBottom;
        [MarshalAs(UnmanagedType.I4)] public Int32 PrimitiveResetIndex;
        /// <summary>
        /// Three SAFEARRAYs follow the fixed fields: strings, 32-bit ints and 32-bit floats.
        /// </summary>
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] public string[] Columns;
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] public Int32[] Indices;
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R4)] public float[] Data;
    }
}
