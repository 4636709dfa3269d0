/*
 * Declares two ushort-backed enumerations that name numeric platform and name identifier codes.
 */
using System;

namespace Microsoft.TV.Tools.FontParser {
	enum PlatformID : ushort {
		Unicode = 0,
		Macintosh = 1,
		ISO = 2,
		Microsoft = 3,
	}

	enum NameID : ushort {
		Copyright = 0,
		Family = 1,
		Subfamily = 2,
		UniqueName = 3,
		FullName = 4,
		Version = 5,
		Postscript = 6,
	}
}
