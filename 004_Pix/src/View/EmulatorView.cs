/*
 * Static P/Invoke declarations into pixcpp.dll, together with the delegate types the native side
 * calls back through. Most calls hand back their data by invoking a callback instead of returning
 * it. This covers event names and hierarchy, meshes, images, textures, statistics, state, shader
 * text and warnings. Each array callback has a separate size argument, named by SizeParamIndex, so
 * the marshaller knows how many elements to copy. The private constructor prevents instances, so
 * only static members are usable. Any delegate passed in must stay referenced from managed code
 * for as long as native code may call it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using XDevkit;

namespace Pix
{	
	// Marshals calls into the native emulator library
	public sealed class EmulatorInterface
	{
        /// <summary>
        /// Most imports use this constant, but GetAboutInfo and GetState name "pixcpp.Dll"
        /// directly. Windows treats file names case-insensitively, so both spellings load the same
        /// file.
        /// </summary>
        private const string DLL_NAME = "pixcpp.dll";

		private EmulatorInterface()
		{
		}

		#region DLLImports
		
		/// <summary>
		/// Nothing is returned; results arrive only through columnCB and meshCB.
		/// </summary>
		[DllImport( DLL_NAME )]
		public static extern void GetMesh( Int32 EventId, EventNameCallback columnCB, MeshCallback meshCB );	

		[DllImport( DLL_NAME )]
        [CLSCompliant(false)]
        public static extern UInt32 Ping();

		/// <summary>
		/// Array lengths are passed as separate counts because managed arrays are marshalled as
		/// bare pointers.
		/// </summary>
		[DllImport( DLL_NAME )]
		[CLSCompliant(false)]
        public static extern bool SetCaptureData(UInt32[] data, Int32 dwordCount, Int32 dwordOffset, UInt32[] renderData, Int32 renderDataCount);

        [DllImport(DLL_NAME)]
        [CLSCompliant(false)]
        public static extern bool SetRenderData(UInt32[] renderData, Int32 renderDataCount);

		[DllImport( DLL_NAME )]
        public static extern void GetEventNames(EventNameCallback eventCB, HierarchyCallback hierarchyCB);

        /// <summary>
        /// SizeParamIndex = 0 points at bufferSize, so buffer is marshalled with that many
        /// elements; for example, a bufferSize of 4 yields a four-element array.
        /// </summary>
        [CLSCompliant(false)]
        public delegate void PreLoadDataCallback(Int32 bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] UInt32[] buffer);

        [DllImport(DLL_NAME)]
        [CLSCompliant(false)]
        public static extern void GetPreLoadData(PreLoadDataCallback preLoadDataCallback);

		/// <summary>
		/// Takes four callbacks: images, statistics, per-event completion and final render data.
		/// The bool-returning callbacks pass a result back to native code.
		/// </summary>
		[DllImport( DLL_NAME )]
		[CLSCompliant(false)]
		public static extern void RenderEvents(ImageCallback imageCallback, StatCallback statCB, DoneCallback doneCB, RenderDoneCallback renderDoneCB);

		[DllImport( DLL_NAME )]
		[CLSCompliant(false)]
		public static extern void GetImmediateStatistics(StatCallback statCB);

		/// <summary>
		/// Each StringBuilder is marshalled as a fixed-size writable buffer, so callers must give
		/// it enough capacity before the call.
		/// </summary>
		[DllImport("pixcpp.Dll")]
		public static extern void GetAboutInfo(StringBuilder version, StringBuilder copyright, StringBuilder warning);

		[DllImport("pixcpp.Dll")]
		public static extern bool GetState(Int32 eventId, GetStateType type, StateCallback stateCB);

		[DllImport( DLL_NAME )]
		public static extern void GetShaderText(Int32 eventId, ShaderTextCallback shaderTextCallback, bool isRichText);
    
		[DllImport( DLL_NAME )]
		[CLSCompliant(false)]
		public static extern void GetImage(ImageCallback imageCallback, Int32 eventId);

		[DllImport( DLL_NAME )]
		[CLSCompliant(false)]
		public static extern bool GetTexture(Int32 eventId, bool pixelShader, UInt32 samplerIndex, UInt32 arrayIndex, UInt32 mipIndex, UInt32 flags, TextureCallback textureCallback);

		[DllImport( DLL_NAME )]
		[CLSCompliant(false)] 
		public static extern bool SaveTextureToDDS(Int32 eventId, bool pixelShader, UInt32 samplerIndex, UInt32 arrayIndex, UInt32 mipIndex, UInt32 flags, String filename);

		[DllImport( DLL_NAME )]
		[CLSCompliant(false)] 
		public static extern bool GetFrontBuffer(Int32 eventId, ImageCallback imageCallback, int scaleToWidth, int scaleToHeight, int videoWidth, int videoHeight, int forDevkit);
		
		[DllImport( DLL_NAME )]
		[CLSCompliant(false)]
		public static extern bool GetTextureDetails(Int32 eventId, bool pixelShader, UInt32 samplerIndex, UInt32 arrayIndex, UInt32 mipIndex, UInt32 flags, TextureDetailsCallback textureCallback);

		/// <summary>
		/// EntryPoint maps this managed name to the native export SaveAsRTL.
		/// </summary>
		[DllImport( DLL_NAME, EntryPoint = "SaveAsRTL" )]
		public static extern void SaveAsRichText(String fileName);

		[DllImport( DLL_NAME )]
		public static extern void GetWarnings(AsciiWarningCallback asciiWarningCallback, ResourceWarningCallback resourceWarningCallback);

        [DllImport(DLL_NAME)]
        public static extern void GetOverview(ResourceWarningCallback resourceWarningCallback);
        
		[DllImport( DLL_NAME )]
		[CLSCompliant(false)]
		public static extern void GetVertexShaderData(Int32 eventId, Int32 vertex, DebuggerDataCallback debuggerDataCallback);

		/// <summary>
		/// The caller must allocate dest. UInt32 arrays are blittable, so native writes land in it
		/// directly.
		/// </summary>
		[DllImport( DLL_NAME )]
		[CLSCompliant(false)]
		public static extern bool ConvertImageTo8888(Int32 width, Int32 height, UInt32 format, bool isDepthFormat, UInt32[] source, UInt32[] dest);

		[DllImport( DLL_NAME )]
		[CLSCompliant(false)]
		public static extern bool ConvertImageToFloatOrS8(Int32 width, Int32 height, UInt32 format, bool isDepthFormat, bool returnStencil, UInt32[] source, float[] dest);

		[DllImport( DLL_NAME )]
		public static extern float GetCounter(Int32 counterID, float invalidValue);

		/// <summary>
		/// u and v select a single pixel, and its four channels come back through the ref floats.
		/// </summary>
		[DllImport( DLL_NAME )]
		[CLSCompliant(false)]
        public static extern bool ConvertPixelToFloat(Int32 width, Int32 height, UInt32 format, bool isDepthFormat, UInt32[] source, Int32 u, Int32 v, ref float Alpha, ref float Red, ref float Green, ref float Blue);
		#endregion

		/// <summary>
		/// LPStr marshals the native string as ANSI text.
		/// </summary>
		public delegate void EventNameCallback([MarshalAs(UnmanagedType.LPStr)]String name);
		[CLSCompliant(false)]
		public delegate bool ImageCallback(Int32 eventId, UInt32 type, UInt32 format, Int32 width, Int32 height, Int32 bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=5)] UInt32[] buffer);
		public delegate void MeshCallback(Int32 meshType, Int32 bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] float[] buffer, float xOffset, float yOffset, float xScale, float yScale);
		[CLSCompliant(false)]
		public delegate bool StatCallback(Int32 eventId, UInt32 type, float value);
		public delegate void StateCallback([MarshalAs(UnmanagedType.LPStr)]String name, [MarshalAs(UnmanagedType.LPStr)]String value, [MarshalAs(UnmanagedType.LPStr)]String format);
		[CLSCompliant(false)]
		public delegate bool TextureCallback(Int32 eventId, UInt32 flags, Int32 width, Int32 height, Int32 stride, Int32 bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] UInt32[] buffer);		
		public delegate void ShaderTextCallback([MarshalAs(UnmanagedType.LPStr)]String shaderText, bool isRichText, bool isVertexShader);
		public delegate bool DoneCallback(Int32 eventId);
		public delegate void HierarchyCallback(bool IsBegin, [MarshalAs(UnmanagedType.LPStr)]String name);
		public delegate void AsciiWarningCallback(String warning, Int32 eventID, Int32 priority);
		public delegate void ResourceWarningCallback(String warningID, Int32 eventID, Int32 priority, float parameter0, float parameter1, float parameter2, float parameter3, float parameter4, float parameter5);
		[CLSCompliant(false)]
		public delegate void DebuggerDataCallback(Int32 bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] UInt32[] buffer);
		[CLSCompliant(false)]
		public delegate bool RenderDoneCallback(Int32 bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] UInt32[] buffer);
		[CLSCompliant(false)]
		public delegate bool TextureDetailsCallback(UInt32 uniqueness, UInt32 flags, Int32 type, [MarshalAs(UnmanagedType.LPStr)]String format, Int32 width, Int32 height, Int32 depth, Int32 minLevel, Int32 levelCount, UInt32 baseAddress, UInt32 mipAddress);
		/// <summary>
		/// Selects which kind of state GetState reports through its callback.
		/// </summary>
		public enum GetStateType { D3DState, GPUState, CommandDisassembly, D3DConstants, GPUConstants }
	}
}
