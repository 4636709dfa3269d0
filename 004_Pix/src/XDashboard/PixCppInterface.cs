/*
 * Declares the managed side of the native pixcpp.dll library: delegate types for the callbacks it
 * invokes, and static extern entry points bound to its exports. Many queries return their results
 * by calling the supplied delegates during the call rather than through a return value. Data then
 * flows from native to managed code as arrays and strings marshaled into those callbacks. Arrays
 * passed in are pinned for the call, so anything the native side writes into them, or into
 * StringBuilder buffers, is visible to the caller afterwards. The class keeps no state and cannot
 * be instantiated.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Security;

namespace Pix
{
    public sealed class PixCppInterface
    {
        #region Delegates
        /// <summary>
        /// Non-CLS-compliant because the signature uses uint. SizeParamIndex counts parameters from
        /// zero, so index 5 takes the buffer length in elements from bufferSize (eventId 0 …
        /// bufferSize 5). For each invocation the marshaler copies that many uints into a new
        /// managed array, and the bool result goes back as a 4-byte Win32 BOOL.
        /// </summary>
        [CLSCompliant(false)]
        public delegate bool                ImageCallback
        (
            int eventId,
            uint type,
            uint format,
            int width,
            int height,
            int bufferSize,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=(5))] uint[] buffer
            // UInt32 because it wouldn't convert to UInt64 i.e. unsigned __int64
        );
        /// <summary>
        /// Strings marked LPStr arrive as null-terminated ANSI text and are copied into managed
        /// strings before the callback runs.
        /// </summary>
        public delegate void                HierarchyCallback
        (
            bool IsBegin,
            bool IsMarker,
            [MarshalAs(UnmanagedType.LPStr)] string name
        );
        public delegate void                EventNameCallback
        (
            [MarshalAs(UnmanagedType.LPStr)] string name
        );

        /// <summary>
        /// Takes and returns only int and bool, so it needs no CLSCompliant(false) marking, unlike
        /// the uint-based delegates.
        /// </summary>
        public delegate bool                DoneCallback(int eventId);
        [CLSCompliant(false)]
        public delegate bool                StatCallback
        (
            int eventId,
            uint type,
            float value
        );

        /// <summary>
        /// SizeParamIndex 0 points at bufferSize, the first parameter, as in the other two-argument
        /// buffer callbacks below.
        /// </summary>
        [CLSCompliant(false)]
        public delegate bool                RenderDoneCallback
        (
            int bufferSize,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=(0))] uint[] buffer
        );

        public delegate void                RenderDataCallback
        (
            int bufferSize,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=(0))] int[] buffer
        );

        /// <summary>
        /// Delivers a byte buffer, so the element count in bufferSize is also its byte count.
        /// </summary>
        public delegate void                GeneratePDBCallback
        (
            int bufferSize,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=(0))] byte[] pdbBytes
        );

        public delegate void                StateCallback
        (
            [MarshalAs(UnmanagedType.LPStr)] string name,
            [MarshalAs(UnmanagedType.LPStr)] string value,
            [MarshalAs(UnmanagedType.LPStr)] string format
        );

        public delegate void                ShaderTextCallback
        (
            [MarshalAs(UnmanagedType.LPStr)] string shaderText,
            bool isRichText,
            bool isVertexShader
        );

        /// <summary>
        /// SizeParamIndex 1 refers to bufferSize, the second parameter; the four trailing floats
        /// arrive by value beside the float buffer.
        /// </summary>
        public delegate void                MeshCallback
        (
            int meshType,
            int bufferSize,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=(1))] float[] buffer,
            float xOffset,
            float yOffset,
            float xScale,
            float yScale
        );

        [CLSCompliant(false)]
        public delegate void                PixcppImageCallback
        (
            int bufferSize,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=(0))] uint[] buffer,
            bool hasImage,
            bool enabled,
            int width,
            int height
        );
        [CLSCompliant(false)]
        public delegate void                DebuggerDataCallback
        (
            int bufferSize,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=(0))] uint[] buffer
        );

        /// <summary>
        /// Index 5 is bufferSize again, after eventId, flags, width, height and stride, so stride
        /// is only passed through and does not size the array.
        /// </summary>
        [CLSCompliant(false)]
        public delegate bool                TextureCallback
        (
            int eventId,
            uint flags,
            int width,
            int height,
            int stride,
            int bufferSize,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=(5))] uint[] buffer
        );

        /// <summary>
        /// Carries only scalars and one LPStr format string, so nothing here is sized by the
        /// marshaler.
        /// </summary>
        [CLSCompliant(false)]
        public delegate bool                TextureDetailsCallback
        (
            uint uniqueness, 
            uint flags, 
            int type,
            [MarshalAs(UnmanagedType.LPStr)] string format, 
            int width, 
            int height, 
            int depth, 
            int minLevel, 
            int levelCount, 
            uint baseAddress, 
            uint mipAddress
        );
        /// <summary>
        /// These two strings carry no MarshalAs, so they take the delegate's default string
        /// marshaling rather than an explicit LPStr.
        /// </summary>
        public delegate void                PixcppImageDetailsCallback
        (
            string property, 
            string value
        );

        [CLSCompliant(false)]
        public delegate void                PixcppHistogramCallback
        (
            int bufferSize, 
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=(0))] float[] buffer
        );
        public delegate void                ResourceWarningCallback
        (
            string warningID, 
            int eventID, 
            int priority,
            float parameter0,
            float parameter1,
            float parameter2,
            float parameter3,
            float parameter4,
            float parameter5
        );
        public delegate void                AsciiWarningCallback
        (
            string warning,
            int eventID,
            int priority, 
            bool fatalForAnalysis
        );
        [CLSCompliant(false)]
        public delegate void                PreLoadDataCallback
        (
            int bufferSize,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=(0))] uint[] buffer
        );
        #endregion Delegates

        /// <summary>
        /// Private so the class, which holds only static members, cannot be instantiated.
        /// </summary>
        private PixCppInterface()
        {
        }

        #region Functions
        /// <summary>
        /// Every import in this class binds to pixcpp.dll with the cdecl convention, so the caller
        /// pops the arguments. BestFitMapping=false makes characters with no ANSI form become '?'
        /// instead of a look-alike when strings are converted.
        /// </summary>
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void GetMesh
        (
            int EventId, 
            EventNameCallback columnCB, 
            MeshCallback meshCB
        );
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void GetUpdbPaths(
            EventNameCallback columnCB);
        [CLSCompliant(false), DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern uint   Ping();
        /// <summary>
        /// Blittable uint arrays are pinned and passed as pointers for the duration of the call;
        /// the counts and offset travel as plain ints beside them.
        /// </summary>
        [CLSCompliant(false),DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool   SetCaptureData
        (
            uint[] data, 
            int dwordCount, 
            int dwordOffset, 
            uint[] renderData, 
            int renderDataCount
        );
        /// <summary>
        /// Each delegate is marshaled as a function pointer that stays valid only while the managed
        /// delegate is reachable. A delegate created inline can be collected once the call returns,
        /// so the pointer must not be used after that.
        /// </summary>
        [CLSCompliant(false), DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void RenderEvents
        (
            ImageCallback imageCallback, 
            StatCallback statCB, 
            DoneCallback doneCB,
            RenderDoneCallback renderDoneCB
        );
        [CLSCompliant(false),DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void GetImmediateStatistics
        (
            StatCallback statCB
        );
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void GetEventNames
        (
            EventNameCallback eventCB, 
            HierarchyCallback hierarchyCB
        );
        [DllImport( "pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void GetRenderData
        (
            RenderDataCallback cb
        );
        /// <summary>
        /// Both SetRenderData overloads bind to the same export; only the managed element type of
        /// the array differs, and the native side receives a pointer either way.
        /// </summary>
        [CLSCompliant(false),DllImport( "pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool   SetRenderData
        (
            byte[] renderData, 
            int renderDataCount, 
            int offset
        );
        [ CLSCompliant( false ),DllImport( "pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool   SetRenderData
        (
            uint[] renderData, 
            int renderDataCount, 
            int offset
        );
        [DllImport( "pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool SetPixcppImage
        (
            byte[] data, 
            int dataByteCount
        );
        [CLSCompliant(false), DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool GetPixcppImage
        (
            PixcppImageCallback imageCB, 
            PixcppImageDetailsCallback detailsCB, 
            PixcppHistogramCallback histogramCB, 
            int type, 
            int eventNumber, 
            bool HistogramEnabled, 
            int Left, 
            int Right, 
            int Samples
        );
        /// <summary>
        /// Each StringBuilder is passed as a writable ANSI buffer sized by its Capacity and copied
        /// back after the call, so the caller sets enough capacity beforehand.
        /// </summary>
        [ DllImport( "pixcpp.Dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi)]
        public static extern void GetAboutInfo
        (
            StringBuilder version, 
            StringBuilder copyright, 
            StringBuilder warning
        );
        /// <summary>
        /// Passed to GetState as its underlying int, so member order fixes the numbers the library
        /// sees (D3DState 0 through GPUConstants 4); reordering changes them.
        /// </summary>
        public enum GetStateType
        {
            D3DState,
            GPUState,
            CommandDisassembly,
            D3DConstants,
            GPUConstants
        }
        /// <summary>
        /// The bool result is read as a 4-byte Win32 BOOL by default marshaling, as with every bool
        /// return in this class.
        /// </summary>
        [DllImport("pixcpp.Dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool   GetState(int eventId, GetStateType type, StateCallback stateCB);
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void   GetShaderText
        (
            int eventId, 
            ShaderTextCallback shaderTextCallback, 
            bool isRichText
        );
        [CLSCompliant(false), DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void   GetImage(ImageCallback imageCallback, int eventId);
        /// <summary>
        /// GetTexture, SaveTextureToDDS and GetTextureDetails take the same six leading arguments
        /// in the same order, so one set of values can be reused across the three calls.
        /// </summary>
        [CLSCompliant(false), DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool   GetTexture
        (
            int eventId, 
            bool pixelShader, 
            uint samplerIndex, 
            uint arrayIndex, 
            uint mipIndex, 
            uint flags, 
            TextureCallback textureCallback
        );
        [CLSCompliant(false), DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool   SaveTextureToDDS
        (
            int eventId, 
            bool pixelShader, 
            uint samplerIndex, 
            uint arrayIndex, 
            uint mipIndex, 
            uint flags, 
            string filename
        );
        /// <summary>
        /// Takes the file name as ANSI text only, so characters outside the ANSI code page cannot
        /// be passed unchanged.
        /// </summary>
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool   SaveImageToDDS(string filename);
        [CLSCompliant(false), DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool   GetFrontBuffer
        (
            int eventId, 
            PixcppImageCallback imageCB, 
            PixcppImageDetailsCallback detailsCB,
            int scaleToWidth, 
            int scaleToHeight,
            int videoWidth,
            int videoHeight
        );
        [CLSCompliant(false), DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool GetTextureDetails
        (
            int eventId, 
            bool pixelShader, 
            uint samplerIndex, 
            uint arrayIndex, 
            uint mipIndex, 
            uint flags, 
            TextureDetailsCallback textureCallback
        );
        /// <summary>
        /// EntryPoint maps this managed name to the export SaveAsRTL, so renaming the managed
        /// method does not change which export is bound.
        /// </summary>
        [DllImport("pixcpp.dll", 
            EntryPoint="SaveAsRTL",
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void SaveAsRichText(string fileName);
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void SaveAsXML(string fileName, string pixFileName);
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void GetWarnings(
            AsciiWarningCallback asciiWarningCallback, 
            ResourceWarningCallback resourceWarningCallback);
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void GetOverview(ResourceWarningCallback resourceWarningCallback);
        [CLSCompliant(false),DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void GetVertexShaderData(int eventId, int vertex, DebuggerDataCallback debuggerDataCallback);
        /// <summary>
        /// source and dest are both caller-allocated uint arrays pinned for the call; whatever the
        /// library writes into dest is visible in the managed array after return.
        /// </summary>
        [CLSCompliant(false),DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool ConvertImageTo8888(
            int width, 
            int height, 
            uint format, 
            bool isDepthFormat, 
            uint[] source, 
            uint[] dest);
        /// <summary>
        /// Same pattern with a float destination; the extra returnStencil bool is marshaled as a
        /// 4-byte BOOL.
        /// </summary>
        [CLSCompliant(false),DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool ConvertImageToFloatOrS8(
            int width, 
            int height, 
            uint format, 
            bool isDepthFormat, 
            bool returnStencil,
            uint[] source, 
            float[] dest);
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern float GetCounter(int counterID, float invalidValue);
        /// <summary>
        /// Each ref argument is passed as a pointer to the caller's variable, so values the library
        /// stores there show up after return; the ref bool uses the 4-byte BOOL form.
        /// </summary>
        [CLSCompliant(false),DllImport("pixcpp.dll", 
        CallingConvention=CallingConvention.Cdecl, 
                BestFitMapping=false, 
                CharSet=CharSet.Ansi )]
        public static extern bool ConvertPixelToFloat(int u, int v, ref float Alpha, ref float Red, ref float Green, ref float Blue, ref bool IsDepth, ref uint Format, bool Texture);
        /// <summary>
        /// Here the pixel arrives as a uint array, and the four channels go back through ref
        /// floats.
        /// </summary>
        [CLSCompliant(false),DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool ConvertPixelValueToFloat(uint[] value, bool IsDepth, uint Format, ref float Alpha, ref float Red, ref float Green, ref float Blue);
        [CLSCompliant(false),DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void GetPreLoadData(PreLoadDataCallback preLoadDataCallback);
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern void   GetCommandBuffer(EventNameCallback eventCB);
        /// <summary>
        /// Used only by ProcessCrashDump; the callback receives a single int.
        /// </summary>
        public delegate void ProgressCallback(int Value);
        /// <summary>
        /// Takes two input paths and a base name, plus two StringBuilder buffers the library can
        /// fill; their Capacity bounds how much text comes back.
        /// </summary>
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern bool ProcessCrashDump(ProgressCallback progressCB, string sourceFile, string destDirectory, string destBasename, StringBuilder miniOutput, StringBuilder fullOutput);
        /// <summary>
        /// Returns a plain int; any PDB bytes come back through pdbCB as a byte array sized by the
        /// callback's first argument.
        /// </summary>
        [DllImport("pixcpp.dll", 
            CallingConvention=CallingConvention.Cdecl, 
            BestFitMapping=false, 
            CharSet=CharSet.Ansi )]
        public static extern int GeneratePDBFromDisassembly(GeneratePDBCallback pdbCB, string disassembly);
        #endregion Functions
    }
}
