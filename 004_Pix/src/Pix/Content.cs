using System;
using System.Drawing;
using Pix;

namespace Pix
{
	/// <summary>
	/// Factory interface for extracting PDB files from an aggregation of XML
	/// file and binary file.
	/// </summary>
	public interface XmlPDBFactory
	{
		PDB Create(ShaderId id);
	}

	/// <summary>
	/// Some constants to keep file and class clean
	/// </summary>
	public struct ThreadConstants
	{
		/// <summary>
		/// Padding value in pixels, shared by every user of these constants.
		/// </summary>
		public const int CellPadding = 3;  // in pixels...

		/// <summary>
		/// Consecutive indices from 0 to 8, one per column name; keep them distinct, since each
		/// constant selects exactly one slot.
		/// </summary>
		public const int EventColumn = 0;
		public const int CPUStartColumn = 1;
		public const int CPUEndColumn = 2;
		public const int CPUDurationColumn = 3;
		public const int ItemColumn = 4;
		public const int GPUStartColumn = 5;
		public const int GPUEndColumn = 6;
		public const int GPUDurationColumn = 7;
		public const int HWThreadColumn = 8;
        public const int GPUEventOffset = 9;   // For pushing the visual box for GPU tasks below CPU tasks

        public const int ParentRow = 10;

        public const string NullCursorLabel = "                ";

        public const int MaximumBitmapSize = 33177600;
	}
	/// <summary>
	/// Only the native types know about the struct
	/// </summary>
	public struct ViewportMapping
	{
		/// <summary>
		/// A struct uses sequential layout by default, so reordering or inserting fields changes
		/// the layout seen by any code that reads it by position.
		/// </summary>
		public float CenterX;
		public float CenterY;
		public float CenterZ;
		public float Extent;
		public bool IsViewport;
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public bool Centered;
	}

	public struct Vertex
	{
		public float X;
		public float Y;
		public float Z;
		public bool WNegative;
		public bool Reset;
	}

	/// <summary>
	/// How the timeline adjusts itself visually when clicking a zoom button
	/// </summary>
	public enum TimelineAdjustSize
	{
		TimelineReset,
		TimelineIn2X,
		TimelineOut2X,
		TimelineUpdate
	}

	public enum PixFileOpcode
	{
		Clear,
		DrawPrimitive,
		DrawPrimitiveUP,
		DrawIndexedPrimitive,
		DrawIndexedPrimitiveUP,
		Swap,
		VBlank,
		VBlankMissed,
		VBlankSwap,
		ActiveResourceLock,
		ResourceLock,
		BlockOnPrimaryRingBufferFull,
		BlockOnSecondaryRingBufferFull,
		BlockOnTime,
		BlockUntilIdle,
		BlockOnSwap,
		LockVertex,
		LockIndex,
		LockTexture,
		LockSurface,
		UserEvent,
		UserMarker,
		UserString,
		Resolve,
		/// <summary>
		/// Last is not the final member; later members keep counting upward from it.
		/// </summary>
		Last,
		Frequency,
		SingleR300,
		CModel,
		GpuFrame,
		GpuStatsColumn,
		GpuImage,
		GpuCompressedImage,
		GpuData,
		ClearF,
		GpuRenderData,
		GpuImageNative,
		GpuCompressedImageNative,
		XPS,
		BlockOnResourceRelease,
		BlockOnVertexBufferRelease,
		BlockOnIndexBufferRelease,
		BlockOnTextureRelease,
		BlockOnSurfaceRelease,
		BlockOnVertexShaderRelease,
		BlockOnPixelShaderRelease,
		BlockOnResourceLock,
		BlockOnVertexBufferLock,
		BlockOnIndexBufferLock,
		BlockOnTextureLock,
		BlockOnResourceBusy,
		SysMon,
		LockVolume,
		Gpu,
		DrawTessellatedVertices,
		DrawIndexedTessellatedVertices,
		GPUSync,
		Kickoff,
		Synchronize,
		BeginVertices,
		SyncToVBlank,
		GPUBegin,
		PIXOverhead,
		ThreadPage0,
		ThreadPage1,
		ThreadPage2,
		ThreadPage3,
		ThreadPage4,
		ThreadPage5,
		ThreadedTiming,
		ContextSwap,
		InitialThreads,
		XAMRender,
		Truncated,
		BeginIndexedVertices,
		ThreadName,
		BatchCommands,
		TimeStamp,
		ImageBufferHeader,
		ImageHeaderName,
		GameCertEdramClear,
		InsertCallback,
		SetRenderTarget,
		BeginTiling,
		EndTiling,
		BeginZPass,
		EndZPass,
		TileCount,
		BlockOnCommandBufferRelease,
		BlockOnCommandBufferLock,
		BlockOnConstantBufferRelease,
		BlockOnConstantBufferLock,
		LockConstantBuffer,
		OnePassTileCount,
		UpdbData,
		/// <summary>
		/// Members above are numbered implicitly from 0, so inserting one there shifts every later
		/// value; this group restarts at 0x10000 and the three after it take 0x10001 to 0x10003.
		/// </summary>
		XAudioEngineProcessFrame = 0x10000,
		XAudioVoiceStart,
		XAudioVoiceStop,
		XAudioVoiceProcess
	}

	public enum TreeGridColumnType
	{
		Tree = 0,
		String = 1,	// not sortable
		Integer = 2,
		Float0 = 3,
		Float = 4,
		Units = 5,
		Link = 6,
		Color = 7,
		RightString = 8
	}


	public enum TreeGridCalcType
	{
		None = 0,
		Min = 1,
		Max = 2,
		Duration = 3,
		Sum = 4,
		// these versions will "re-reset" the data
		// even if the parent is already set up
		// "NoOverwrite" means you are actually recording a span of time, so do the stats "locally"
		// so the enclosing parent doesn't report the "extents" -- i.e. don't compute global
		// max or min times (which would not be relevant anyway if you are computing true time stamps)
		MinNoOverwrite = 5,
		MaxNoOverwrite = 6,
		Custom = 7
	}

	public enum RegisterType
	{
		/// <summary>
		/// Values are explicit and contiguous from 0 to 18; keep existing numbers fixed when adding
		/// members.
		/// </summary>
		r = 0,
		prev = 1,
		gradh = 2,
		gradv = 3,
		lod = 4,
		a = 5,
		l = 6,
		ls = 7,
		p = 8,
		pk = 9,
		o = 10,
		cs = 11,
		lsp = 12,
		csp = 13,
		c = 14,
		i = 15,
		b = 16,
		tf = 17,
		vf = 18,
	}

	public enum RegisterFormat
	{
		/// <summary>
		/// Only Scalar is explicit; the rest follow as 1, 2 and 3.
		/// </summary>
		Scalar = 0,
		LoopCounter,
		Vector3,
		Vector4
	}
}
