/*
 * Defines comparable keys and plain data holders for the shader debugger. It provides a shader
 * identifier ordered by its bytes and a file-and-line source location. It also holds event
 * argument types for location changes and for start and stop, plus breakpoint records that pair a
 * requested location with its resolved state.
 */
using System;
using System.Collections.Generic;

namespace Pix { 
	/// <summary>
	/// Orders ids byte by byte over the first 12 bytes only. Both arrays need at least 12 bytes,
	/// and ids that differ only after byte 12 compare equal.
	/// </summary>
	public class ShaderId : System.IComparable<ShaderId>{
		byte[] id;
		
		public ShaderId(byte[] id) {
			this.id = id;
		}
	
		public int CompareTo(ShaderId other) {
			for(int i=0; i<12; ++i) {
				byte c = id[i];
				byte o = other.id[i];
				
				if(c < o) return -1;
				if(c > o) return 1;
			}
			return 0;
		}
	}

	public struct SourceLocation: System.IComparable<SourceLocation>, System.IEquatable<SourceLocation> {
		string fileName;
		int lineNumber;

		public SourceLocation(string fileName, int lineNumber) {
			this.fileName = fileName;
			this.lineNumber = lineNumber;
		}
		
		public string FileName { get { return fileName; } set { fileName = value; } }
		public int LineNumber { get { return lineNumber; } set { lineNumber = value; } }

		/// <summary>
		/// Orders by file name first, then by line number, so ("a.hlsl", 9) sorts before ("b.hlsl",
		/// 1).
		/// </summary>
		public int CompareTo(SourceLocation other) {
			int order;
			if((order = fileName.CompareTo(other.fileName)) == 0) {
				order = lineNumber.CompareTo(other.lineNumber);
			}
			return order;
		}
		
		/// <summary>
		/// True only when both the line number and the file name match.
		/// </summary>
		public bool Equals(SourceLocation other) {
			return lineNumber.Equals(other.lineNumber) && fileName.Equals(other.fileName);
		}
		
		public override string ToString() {
			return fileName + "(" + LineNumber + ")";
		}
	}
	
	public class SourceLocationChangeEventArgs : EventArgs {
		SourceLocation? sourceLocation;

		public SourceLocationChangeEventArgs(SourceLocation? sourceLocation) {
			this.sourceLocation = sourceLocation;
		}
		
		public SourceLocation? SourceLocation { get { return sourceLocation; } set { sourceLocation = value; } }
	}
	
	public class DebuggerStartStopEventArgs : EventArgs {
		bool started;
		
		public DebuggerStartStopEventArgs(bool started) {
			this.started = started;
		}
		
		public bool Started { get { return started; } set { started = value; } }
	}
		
	public class BreakpointSpecification {
		public SourceLocation SourceLocation;
						
		public int Count;
		
		public BreakpointSpecification(string path, int lineNumber) {
			this.SourceLocation = new SourceLocation(path, lineNumber);			
		}
		public BreakpointSpecification(SourceLocation sourceLocation) {
			this.SourceLocation = sourceLocation;			
		}
	}
	
	/// <summary>
	/// The effective location is nullable and may be absent, while Address and Hits stay at zero
	/// until they are set.
	/// </summary>
	public class BreakpointState {
		public SourceLocation? EffectiveSourceLocation;
		public int Address;
		public int Hits;

		public BreakpointState() {
		}
	}
	
	/// <summary>
	/// Pairs what was requested, in Specification, with what resolved from it, in State; Disabled
	/// is kept separately from both.
	/// </summary>
	public class Breakpoint {
		public BreakpointSpecification Specification;
		public BreakpointState State;
		public bool Disabled;

		public Breakpoint() {
		}
	}
	
	public class BreakpointList : List<Breakpoint> {}

	
	public class BreakpointChangeEventArgs: EventArgs {
	}
}
