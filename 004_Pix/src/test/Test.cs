using System;
using System.Xml;
using Microsoft.DirectX.Direct3D;
using XDevkit;
using System.Runtime.Remoting;

using GpuRegister = System.UInt32;


namespace Pix
{
class TestShader : IShader
{
    public ShaderId Id
    {
        get
        {
            byte[] hash = new byte[12];
            return new ShaderId(hash);
        }
    }

    public bool IsVertexShader
    {
        get
        {
            return false;
        }
    }

    public int Size
    {
        get
        {
            return 10;
        }
    }
}

/// <summary>
/// When reading an XML trace file from Beast or Caffeine, we receive the disassembly text, the PDB path
/// and PDB hint.  Use this object to parse it.
/// </summary>
public class XmlTrace
{
    /// <summary>
    /// Each field stays null when its element or attribute is absent from the trace.
    /// </summary>
    public string Disassembly = null;
    public string PdbPathHint = null;
    public string PdbHint = null;

    /// <summary>
    /// The format of the disassembly trace is as follows:
    /// 
    /// <note type="disassembly">
    ///   <disassembly>
    ///     <vs_3_0>
    ///       dcl_position v0
    ///       dcl_color v3
    ///       dcl_position o0
    ///       dcl_color o3
    ///       mov o0, v0
    ///       mov o3, v3
    ///       
    ///       // approximately 2 instruction slots used
    ///     </vs_3_0>
    ///   </disassembly>
    /// </note>
    /// <note type="shaderDebugPackage">
    ///   <shaderDebugPackage pdbPathHint="SampleProject.pdb" pdbHint="drop" pdbPath="SampleProject.pdb">
    ///     <![CDATA[
    ///     ]]>
    ///   </shaderDebugPackage>
    /// </note>
    /// </summary>
    /// <remarks>
    /// The CDATA includes a base64-encoded version of the program database that should normally
    /// be saved to disk.  We leave that processing to be done outside this Parse method.
    /// </remarks>
    /// <param name="reader"></param>
    public void Parse(XmlReader reader)
    {
        while (reader.Read())
        {
            switch (reader.NodeType)
            {
            case XmlNodeType.Element:
                // Elements are matched by name at any depth, so the enclosing note elements need
                // no handling. Other element names and node types are skipped.
                switch (reader.Name)
                {
                case "disassembly":
                    Disassembly = reader.ReadElementContentAsString();
                    break;
                case "shaderDebugPackage":
                    // Only the two hint attributes are read here. The pdbPath attribute and the
                    // CDATA payload are left to the caller.
                    if (reader.MoveToAttribute("pdbPathHint"))
                    {
                        // A repeated shaderDebugPackage element overwrites the hints read from
                        // earlier ones.
                        PdbPathHint = reader.Value;
                    }
                    if (reader.MoveToAttribute("pdbHint"))
                    {
                        PdbHint = reader.Value;
                    }
                    break;
                }
                break;
            }
        }
    }
}
}
