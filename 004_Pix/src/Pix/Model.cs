using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.DirectX.Direct3D;

namespace Pix
{
/// <summary>
/// Manages shader debugging state.
/// </summary>
public class Model
{
    // The shader running on the Xbox that we would like to debug.
    IShader shader;

    // Handle to the Xbox that is connected.
    Gpu gpu;

    // Program database, unstripped from original shader, corresponding to shader running on Xbox.
    PDB pdb;

    // Program database for shader running on Xbox.
    // We cache this instead of referencing the program database (pdb) because this shader
    // associated with this program database could be stripped, meaning that it corresponds
    // to the same shader running on the Xbox, with no line number or file information.
    PDB.Shader shaderPdb;

    // True when we are debugging, as opposed to just recompiling.
    bool debugging;

    // Mapping from variable names appearing in the source code to unique IDs for pixld.
    // It's used in the construction of breakpoint status requests.
    PDB.VariableMap variableMap = new PDB.VariableMap();

    // Events

    event EventHandler<ShaderStartStopEventArgs>      shaderStartStop;
    event EventHandler<SourceLocationChangeEventArgs> sourceLocationChange;
    event EventHandler<DebuggerStartStopEventArgs>    debuggerStartStop;
    event EventHandler<BreakpointChangeEventArgs>     breakpointChange;

    // Breakpoints

    // This is our master list of all the breakpoints.
    // It's sorted by source location.
    SortedList<SourceLocation, BreakpointList> breakpointsBySourceLocation = new SortedList<SourceLocation, BreakpointList>();

    // This is a cache of our breakpoints sorted by PC address.
    // It is an alternative to breakpointsBySourceLocation, and must be kept in sync with it.
    SortedList<int, BreakpointList> breakpointsByAddress = null;

    // This is a cache of our breakpoints sorted by file name.
    // It is an alternative to breakpointsBySourceLocation, and must be kept in sync with it.
    SortedList<string, BreakpointList> breakpointsByFile = null;

    // This is the old source location used in our PC change notification protocol.
    SourceLocation? oldSourceLocation;

    // This is a stand-in for when we have no breakpoints for a given address or source location.
    // This way, our BreakpointList-returning methods can always return non-null objects.
    BreakpointList emptyBreakpointList = new BreakpointList();

/// <summary>
/// Constructor for Pix.Model
/// </summary>
public Model()
{
}

/// <summary>
/// The shader running on the Xbox that we would like to debug.
/// </summary>
public IShader Shader
{
    get { return shader; }
    set { shader = value; }
}

/// <summary>
/// Handle to the Xbox that is connected.
/// </summary>
public Gpu Gpu
{
    get { return gpu; }
    set { gpu = value; }
}

/// <summary>
/// Program database, unstripped from original shader, corresponding to shader running on Xbox.
/// </summary>
public PDB Pdb
{
    get { return pdb; }
    set { pdb = value; }
}

/// <summary>
/// Shader program database.
/// </summary>
/// <remarks>
/// We cache this instead of referencing the program database (pdb) because this shader
/// associated with this program database could be stripped, meaning that it corresponds
/// to the same shader running on the Xbox, with no line number or file information.
/// </remarks>
public PDB.Shader ShaderPdb
{
    get { return shaderPdb; }
    set { shaderPdb = value; }
}

/// <summary>
/// Mapping from variable names appearing in the source code to unique IDs for pixld.
/// </summary>
/// <remarks>
/// The map is used in the construction of breakpoint status requests.
/// </remarks>
public PDB.VariableMap VariableMap
{
    get { return variableMap; }
}

/// <summary>
/// Are we debugging instead of just recompiling?
/// </summary>
public bool Debugging
{
    get { return debugging; }
    set { debugging = value; }
}

/// <summary>
/// If debugging, is the shader currently in a running state, or is it stopped?
/// </summary>
public bool Stopped
{
    get { return gpu.Stopped; }
}

/// <summary>
/// Control panel can retrieve a list of all files that have debugging info in the program database.
/// </summary>
public ICollection<string> SourceFiles
{
    get { return pdb.SourceFiles; }
}

/// <summary>
/// Control panel can retrieve some state to persist to the next session to make debugging easier.
/// </summary>
/// <returns>Some XML describing the Pix.Model's existing breakpoints.</returns>
public string GetPersistentState()
{
    // Breakpoints are written in source-location order, and each one's specified path and line are
    // saved, never the effective location. So a breakpoint moved by a #line directive is restored
    // at the line the user set.
    StringWriter stateBuffer = new StringWriter();
    XmlWriter writer = XmlWriter.Create(stateBuffer);
    writer.WriteStartElement("ShaderDebuggerModel");

    writer.WriteStartElement("breakpoints");
    foreach (BreakpointList list in breakpointsBySourceLocation.Values)
    {
        foreach (Breakpoint b in list)
        {
            writer.WriteStartElement("breakpoint");
            writer.WriteAttributeString("path", b.Specification.SourceLocation.FileName);
            writer.WriteAttributeString("line", b.Specification.SourceLocation.LineNumber.ToString());
            writer.WriteEndElement();
        }
    }
    writer.WriteEndElement();

    writer.WriteEndElement();
    writer.Flush();

    return stateBuffer.ToString();
}

/// <summary>
/// Control panel can give us some state from a previous session to make debugging easier.
/// </summary>
/// <param name="state">Some XML describing Pix.Model's breakpoints from a previous session.</param>
public void SetPersistentState(string state)
{
    // Loading replaces the current breakpoints rather than merging with them.
    breakpointsBySourceLocation.Clear();

    XmlReader reader = XmlReader.Create(new StringReader(state));
    while (reader.Read())
    {
        if (reader.NodeType != XmlNodeType.Element)
            continue;

        switch (reader.Name)
        {
        case "breakpoint":
            {
                string fileName = null;
                int line = 0;
                // An element missing either attribute, or with line "0", is skipped. A non-numeric
                // line makes Int32.Parse throw.
                if (reader.MoveToAttribute("path"))
                {
                    fileName = reader.Value;
                }
                if (reader.MoveToAttribute("line"))
                {
                    line = Int32.Parse(reader.Value, CultureInfo.InvariantCulture);
                }
                if (fileName != null && line != 0)
                {
                    // The Imp variant is used so the GPU is updated once, after every breakpoint
                    // is read, rather than once per element.
                    AddBreakpointImp(new BreakpointSpecification(fileName, line));
                }
            }
            break;
        }
    }

    // This also clears the address and file caches, which were built from the breakpoints
    // discarded above.
    SetBreakpointState();
    NotifyBreakpointChange();
}

/// <summary>
/// Whenever we make a change to our breakpoint lists, we need to clear the caches.
/// </summary>
void ClearBreakpointCaches()
{
    // The caches are dropped rather than emptied. A null cache is rebuilt from
    // breakpointsBySourceLocation on the next GetBreakpointsFor call.
    breakpointsByAddress = null;
    breakpointsByFile = null;
}

/// <summary>
/// Breakpoints are indexed by address when we set them.
/// </summary>
/// <remarks>
/// A cache of these indexes must then be kept for fast lookup when we hit a breakpoint.
/// </remarks>
void EnsureBreakpointsByAddress()
{
    // Addresses only mean something while debugging. Outside it, SetBreakpointState sets every
    // address to 0.
    if (!debugging)
        throw new ArgumentException("Can only call while debugging.");

    if (breakpointsByAddress == null)
    {
        breakpointsByAddress = new SortedList<int, BreakpointList>();
        foreach (BreakpointList list in breakpointsBySourceLocation.Values)
        {
            foreach (Breakpoint b in list)
            {
                BreakpointList sameAddressList;
                // Several breakpoints can resolve to the same PC, so each address maps to a list.
                // For example, two specified lines that resolve to one instruction share an entry.
                if (!breakpointsByAddress.TryGetValue(b.State.Address, out sameAddressList))
                {
                    sameAddressList = new BreakpointList();
                    breakpointsByAddress.Add(b.State.Address, sameAddressList);
                }
                sameAddressList.Add(b);
            }
        }
    }
}

/// <summary>
/// Breakpoints are indexed by file when they are viewed by source location.
/// </summary>
/// <remarks>
/// A cache of these indexes must then be kept for fast lookup.
/// </remarks>
void EnsureBreakpointsByFile()
{
    if (breakpointsByFile == null)
    {
        breakpointsByFile = new SortedList<string, BreakpointList>();
        foreach (BreakpointList list in breakpointsBySourceLocation.Values)
        {
            foreach (Breakpoint b in list)
            {
                SourceLocation? optEffectiveSourceLocation = b.State.EffectiveSourceLocation;
                // A breakpoint whose line has no PC (effective location null) is left out of the
                // file index, so the file view does not show it.
                if (!optEffectiveSourceLocation.HasValue)
                {
                    continue;
                }
                SourceLocation effectiveSourceLocation = optEffectiveSourceLocation.Value;
                
                // While debugging, breakpoints are filed under the file named by the effective
                // location, which a #line directive may change. Otherwise they are filed under the
                // file the user specified.
                string filePath = (debugging) ? effectiveSourceLocation.FileName : b.Specification.SourceLocation.FileName;

                BreakpointList sameFileList;
                if (!breakpointsByFile.TryGetValue(filePath, out sameFileList))
                {
                    sameFileList = new BreakpointList();
                    breakpointsByFile.Add(filePath, sameFileList);
                }
                sameFileList.Add(b);
            }
        }
    }
}

/// <summary>
/// Breakpoints can be affected by #line directives in the source code.
/// </summary>
/// <remarks>
/// When we debug the shader, we get a unique mapping between PC addresses and
/// source locations.  We can use this to figure out the "true" source location
/// for all breakpoint specifications.
/// </remarks>
/// <param name="breakpoint">The breakpoint for which we want the line number.</param>
/// <returns>The effective source line of the breakpoint.</returns>
public int GetEffectiveLineNumber(Breakpoint breakpoint)
{
    if (debugging)
    {
        // While debugging this is the line the breakpoint's PC maps back to, which can differ from
        // the line the user clicked.
        return breakpoint.State.EffectiveSourceLocation.Value.LineNumber;
    }
    return breakpoint.Specification.SourceLocation.LineNumber;
}

/// <summary>
/// The GUI wants a list of breakpoints to display for a given source line.
/// </summary>
/// <param name="sourceLocation">Which source line we are interested in.</param>
/// <returns>The breakpoints at that source line.</returns>
public BreakpointList GetBreakpointsFor(SourceLocation sourceLocation)
{
    BreakpointList list;
    if (breakpointsBySourceLocation.TryGetValue(sourceLocation, out list))
    {
        return list;
    }
    // Callers must not modify the returned list. The empty list is shared by every lookup, and the
    // other lists are the live index entries.
    return emptyBreakpointList;
}

/// <summary>
/// Whenever we hit a breakpoint at a given address, this method tells us which breakpoint(s) we hit. 
/// </summary>
/// <param name="address">PC address we hit while debugging.</param>
/// <returns>A list of all the breakpoints at that address.  Empty if there are none there.</returns>
public BreakpointList GetBreakpointsFor(int address)
{
    // This throws ArgumentException when not debugging.
    EnsureBreakpointsByAddress();

    BreakpointList list;
    if (breakpointsByAddress.TryGetValue(address, out list))
    {
        return list;
    }
    return emptyBreakpointList;
}

/// <summary>
/// When the GUI asks for a cached set of breakpoints by file, once we've built the cache, we can use it.
/// </summary>
/// <remarks>A speed optimization.</remarks>
/// <param name="path">Name of the file for which we want breakpoints. Directory must match!</param>
/// <returns>A list of breakpoints for the given file.</returns>
public BreakpointList GetBreakpointsFor(string path)
{
    // The path must match the stored key exactly as a string, including its directory.
    EnsureBreakpointsByFile();

    BreakpointList list;
    if (breakpointsByFile.TryGetValue(path, out list))
    {
        return list;
    }
    return emptyBreakpointList;
}

/// <summary>
/// Adds a breakpoint with respect to a given specification structure.
/// </summary>
/// <param name="specification">Source line for the breakpoint we want to add.</param>
void AddBreakpointImp(BreakpointSpecification specification)
{
    Breakpoint breakpoint = new Breakpoint();
    breakpoint.Specification = specification;
    breakpoint.State = new BreakpointState();

    BreakpointList list;
    // A second breakpoint at the same location is appended to the existing list, not rejected.
    if (!breakpointsBySourceLocation.TryGetValue(specification.SourceLocation, out list))
    {
        list = new BreakpointList();
        breakpointsBySourceLocation.Add(specification.SourceLocation, list);
    }
    list.Add(breakpoint);
}

/// <summary>
/// Adds a breakpoint at a given source line.
/// </summary>
/// <param name="specification">Source line for the breakpoint we want to add.</param>
public void AddBreakpoint(BreakpointSpecification specification)
{
    AddBreakpointImp(specification);
    SetBreakpointState();
    NotifyBreakpointChange();
}

/// <summary>
/// Removes an existing breakpoint.
/// </summary>
/// <param name="breakpoint">A breakpoint we want to remove.</param>
public void RemoveBreakpoint(Breakpoint breakpoint)
{
    BreakpointList list;
    SourceLocation sourceLocation = breakpoint.Specification.SourceLocation;
    // This throws when no breakpoint exists at the specified location.
    if (!breakpointsBySourceLocation.TryGetValue(sourceLocation, out list))
    {
        throw new ArgumentException("Couldn't find any breakpoints at location: " + sourceLocation);
    }
    list.Remove(breakpoint);
    // Empty lists are removed so that a hit in breakpointsBySourceLocation always has a list[0]
    // for ToggleBreakpoint.
    if (list.Count == 0)
    {
        breakpointsBySourceLocation.Remove(sourceLocation);
    }
    SetBreakpointState();
    NotifyBreakpointChange();
}

/// <summary>
/// Toggles a breakpoint at a source line, either "on" or "off," as appropriate.
/// </summary>
/// <param name="sourceLocation">A breakpoint to toggle one way or the other.</param>
public void ToggleBreakpoint(SourceLocation sourceLocation)
{
    BreakpointList list;

    // It's a bit weird to be changing the source location while a PC
    // is being pointed at and while debugging is active.
    // But it happens because of #line directives during shader compilations.
    if (debugging)
    {
        SourceLocation? failoverSourceLocation;
        // The clicked location is mapped to the location its PC actually reports.
        if (!shaderPdb.TryEffectiveSourceLocation(sourceLocation, out failoverSourceLocation))
        {
            // #line directives can result in an undefined source location.
            // We ignore the toggle breakpoint request in this case.
            return;
        }
 
        // #line directives can change the source location to a different one from the source pane.
        // We use that new source location instead once we're debugging.
        sourceLocation = failoverSourceLocation.Value;
    }

    // This calls down to the SortedList breakpointsBySourceLocation to try to find the source location.
    if (breakpointsBySourceLocation.TryGetValue(sourceLocation, out list) ||
        (debugging && TryFindByEffectiveLocation(sourceLocation, out list)))
    {
        // Only the first breakpoint at the location is removed. Any others there remain.
        RemoveBreakpoint(list[0]);
    }
    else
    {
        // While debugging, the new breakpoint is specified at the mapped location, not at the
        // clicked one.
        AddBreakpoint(new BreakpointSpecification(sourceLocation));
    }
}

/// <summary>
/// Finds the breakpoint list holding a breakpoint whose effective source location matches.
/// </summary>
bool TryFindByEffectiveLocation(SourceLocation sourceLocation, out BreakpointList found)
{
    found = null;
    // This is a linear scan over all breakpoints. The first match in source-location order wins.
    // It finds breakpoints that are stored under their specified location but shown at a different
    // effective one.
    foreach (BreakpointList candidate in breakpointsBySourceLocation.Values)
    {
        foreach (Breakpoint b in candidate)
        {
            if (b.State.EffectiveSourceLocation.HasValue &&
                b.State.EffectiveSourceLocation.Value.Equals(sourceLocation))
            {
                found = candidate;
                return true;
            }
        }
    }
    return false;
}

/// <summary>
/// Nukes all the breakpoints in the document.
/// </summary>
public void RemoveAllBreakpoints()
{
    breakpointsBySourceLocation.Clear();
    SetBreakpointState();
    NotifyBreakpointChange();
}

/// <summary>
/// Writes breakpoint values to the graphics chip.
/// </summary>
public void SetBreakpointState()
{
    // The caches are cleared first, because the addresses and effective locations below change
    // what they index.
    ClearBreakpointCaches();

    // GPU breakpoints are rebuilt from scratch. Disabled breakpoints still get an address and an
    // effective location but are never sent to the GPU. Hit counts restart at 0.
    gpu.ClearBreakpoints();

    foreach (BreakpointList list in breakpointsBySourceLocation.Values)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            Breakpoint b = list[i];
            if (debugging)
            {
                // Breakpoints can have multiple PC values!!!  We're only picking up the first one...
                if (shaderPdb.PCOf(b.Specification.SourceLocation, out b.State.Address))
                {
                    b.State.EffectiveSourceLocation = shaderPdb.SourceLocationOf(b.State.Address);
                    b.State.Hits = 0;
                    if (!b.Disabled) gpu.SetBreakpoint(b.State.Address, true);
                }
                else
                {
                    // We can get a source location with no PC address because of stripped debug info
                    // in the shader, or #line directives in the source code with bad line numbers.
                    b.State.EffectiveSourceLocation = null;
                }
            }
            else
            {
                // Outside debugging the effective location is simply the specified one, so every
                // breakpoint appears in the file index under its own file.
                b.State.Address = 0;
                b.State.Hits = 0;
                b.State.EffectiveSourceLocation = b.Specification.SourceLocation;
            }
        }
    }
    NotifyBreakpointChange();
}

/// <summary>
/// Notifies us as the shader is started and stopped.
/// </summary>
public event EventHandler<ShaderStartStopEventArgs> OnShaderStartStop
{
    // Synchronized add and remove lock on this Model instance. Raising the events does not take
    // that lock.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    add { shaderStartStop += value; }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    remove { shaderStartStop -= value; }
}

/// <summary>
/// Called when the debugging source location (corresponding to the PC) changes.
/// </summary>
public event EventHandler<SourceLocationChangeEventArgs> OnSourceLocationChange
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    add { sourceLocationChange += value; }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    remove { sourceLocationChange -= value; }
}

/// <summary>
/// This is the event which allows us to hook ourselves up to receive notifications about debugger start/stop events.
/// </summary>
public event EventHandler<DebuggerStartStopEventArgs> OnDebuggingStartStop
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    add { debuggerStartStop += value; }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    remove { debuggerStartStop -= value; }
}

/// <summary>
/// Called when our breakpoint lists or current breakpoint status has changed.
/// </summary>
public event EventHandler<BreakpointChangeEventArgs> OnBreakpointChange
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    add { breakpointChange += value; }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    remove { breakpointChange -= value; }
}

/// <summary>
/// Initialize the model.
/// </summary>
public void Init()
{
    // Gpu must be assigned before this is called. Each call adds another subscription to the GPU
    // events.
    gpu.OnShaderStartStop += new EventHandler<ShaderStartStopEventArgs>(HandleShaderStartStop);
    gpu.OnPCChange += new EventHandler<PCChangeEventArgs>(HandlePCChange);
    gpu.OnInternalStep += new EventHandler<PCChangeEventArgs>(HandleInternalStep);
}

/// <summary>
/// Grab the current source location from the shader program debug info.
/// </summary>
public SourceLocation PCSourceLocation
{
    get
    {
        return shaderPdb.SourceLocationOf(gpu.PC);
    }
}

/// <summary>
/// Respond to a shader start/stop event.
/// </summary>
/// <param name="eventArgs">What actually happened.</param>
void HandleShaderStartStop(object sender, ShaderStartStopEventArgs eventArgs)
{
    // There is no null check here, so a listener must be attached to OnShaderStartStop before the
    // GPU reports a start or stop. The same holds for the raises of sourceLocationChange and
    // debuggerStartStop.
    shaderStartStop(this, eventArgs);
}

/// <summary>
/// Respond to a PC change.
/// </summary>
/// <remarks>
/// This is only turned on when both debugging is running and
/// the GUI receives a "pause" command.
/// </remarks>
/// <param name="eventArgs">The new PC value.</param>
void HandlePCChange(object sender, PCChangeEventArgs eventArgs)
{
    // A PC that maps to no source line is ignored and leaves oldSourceLocation unchanged. The
    // event fires only when the line changes, so consecutive PCs on one line notify once.
    SourceLocation? newSourceLocation = shaderPdb.PossiblyUndefinedSourceLocation(eventArgs.PC);
    if (newSourceLocation.HasValue &&
        (!oldSourceLocation.HasValue || !(oldSourceLocation.Value.Equals(newSourceLocation.Value)))
       )
    {
        sourceLocationChange(this, new SourceLocationChangeEventArgs(newSourceLocation));
        oldSourceLocation = newSourceLocation;
    }
}

/// <summary>
/// Respond to an internal step.
/// </summary>
/// <remarks>
/// We track the PC during internal steps so that we can look up variable structure addresses
/// once we hit Go or Pause.
/// </remarks>
/// <param name="eventArgs">The new PC value.</param>
void HandleInternalStep(object sender, PCChangeEventArgs eventArgs)
{
    // Internal steps do not move the source view. They only let the variable map track addresses
    // that change over the first steps.
    variableMap.SetPC(eventArgs.PC, gpu);
}

/// <summary>
/// Notification method when breakpoints or their statuses change.
/// </summary>
void NotifyBreakpointChange()
{
    // It's okay not to send out this message.
    if (breakpointChange != null)
    {
        breakpointChange(this, new BreakpointChangeEventArgs());
    }
}

/// <summary>
/// Enters debugging mode.
/// </summary>
public void StartDebugging()
{
    // We go into debugging mode.
    debugging = true;
    // debugging is set first because SetBreakpointState branches on it. oldSourceLocation is reset
    // to a default SourceLocation rather than null, so the first real location that differs from
    // the default is announced.
    oldSourceLocation = new SourceLocation();
    
    // We stop the GPU, apply breakpoint state, and save the core state.
    // The breakpoint state is needed for step-into buttons.
    SetBreakpointState();

    // Load up all the variables which we will need to retrieve addresses for.
    // Variable structure addresses may change after the first few steps.
    variableMap = new PDB.VariableMap();
    // The map is rebuilt for each session from shaderPdb, so ShaderPdb must be set before
    // StartDebugging.
    variableMap.Init(shaderPdb.variableDebugInfo);

    gpu.StartDebugging();
    debuggerStartStop(this, new DebuggerStartStopEventArgs(true));
    // If the PC is on no source line, Step advances until it reaches one. Otherwise the current
    // line is announced directly.
    if (CurrentSourceLocation() == null)
    {
        Step();
    }
    else HandlePCChange(this, new PCChangeEventArgs(gpu.PC));
}

/// <summary>
/// Query the current source location using the Model.PDB and the PCs.
/// </summary>
/// <returns>The current source location, if we can find one, otherwise null.</returns>
SourceLocation? CurrentSourceLocation()
{
    return shaderPdb.PossiblyUndefinedSourceLocation(gpu.PC);
}

/// <summary>
/// There are situations in which we would like to continue single stepping the shader.
/// We check for those situations here.
/// </summary>
/// <param name="originalSourceLocation">The source location we stepped to after the step button was pressed.</param>
/// <returns></returns>
bool ShouldContinueStepping(SourceLocation? originalSourceLocation)
{
    // Not debugging?
    if (!debugging)
        return false;

    // Not stopped?
    if (!gpu.IsValid)
        return false;

    // We've run into a breakpoint.
    if (gpu.IsBreakpointEnabled(gpu.PC))
        return false;

    // Try to find the current source location and the original source location.
    SourceLocation? currentSourceLocation = CurrentSourceLocation();

    // If we weren't on a source line, continue stepping.
    if (!currentSourceLocation.HasValue)
        return true;

    // At this point, we have a source location, but no original source location
    if (!originalSourceLocation.HasValue)
        return false;

    // If the old source location and the new source location have the same value, try to step again.
    if (currentSourceLocation.Value.Equals(originalSourceLocation.Value))
        return true;

    // At this point, we have a new source location that is different from the old one.
    return false;
}

/// <summary>
/// Step one line of code.
/// </summary>
public void Step()
{
    if (debugging)
    {
        // Evaluate whether we should continue stepping after 
        SourceLocation? originalSourceLocation = CurrentSourceLocation();

        // The GPU is stepped at least once. Stepping repeats while the PC is on no source line or
        // still on the starting line. It stops at an enabled breakpoint, when the GPU is no longer
        // valid, or when debugging ends. If the start was on no line, the first defined line stops
        // it.
        do
        {
            gpu.Step();
        }
        while (ShouldContinueStepping(originalSourceLocation));
    }
}

/// <summary>
/// Step through the remainder of this line and stop on the next instruction in the code.
/// </summary>
public void StepOver()
{
    if (debugging)
    {
        SourceLocation? originalSourceLocation = CurrentSourceLocation();
        do
        {
            // This is the same loop as Step, so one StepOver may issue several GPU step-overs.
            gpu.StepOver();
        }
        while (ShouldContinueStepping(originalSourceLocation));
    }
}

/// <summary>
/// Step out of this function.
/// </summary>
public void StepOut()
{
    if (debugging)
    {
        SourceLocation? originalSourceLocation = CurrentSourceLocation();
        do
        {
            // This is the same loop as Step, so one StepOut may issue several GPU step-outs.
            gpu.StepOut();
        }
        while (ShouldContinueStepping(originalSourceLocation));
    }
}

/// <summary>
/// Continue running the shader till something else interrupts it.
/// </summary>
public void Go()
{
    if (debugging)
    {
        // Unlike the step commands, there is no follow-up stepping after Go.
        gpu.Go();
    }
}

/// <summary>
/// Exit debugging mode.
/// </summary>
public void StopDebugging()
{
    // Get out of debugging mode.
    if (debugging)
    {
        // The flag is cleared before SetBreakpointState so that breakpoints revert to their
        // specified locations with address 0 before the GPU leaves debugging.
        debugging = false;

        // Stop the gpu, apply breakpoint state, restore the saved core state.
        // We need to restore the breakpoint state to the non-debugging state.
        SetBreakpointState();

        gpu.StopDebugging();
        debuggerStartStop(this, new DebuggerStartStopEventArgs(false));
    }
}

/// <summary>
/// Get a list of source locations corresponding to the call stack.
/// </summary>
/// <returns>A top-down list of source locations corresponding to the call stack.</returns>
public IEnumerable<SourceLocation> CallStack
{
    // This is an iterator, so the PC and the registers are read when the sequence is enumerated,
    // not when the property is read.
    get
    {
        // We only need to evaluate the call stack if we are debugging.
        if (debugging)
        {
            // The location of where the stack stopped, e.g. the first entry of the stack.
            yield return shaderPdb.SourceLocationOf(gpu.PC);

            // The Xbdm shader debugger silently adds libraries to the top of the stack.
            // We use csp which contains the stack pointer.
            Register csp = gpu.GetRegister(new RegisterName(RegisterType.csp));
            // A csp with no value counts as an empty stack, so only the PC entry is produced.
            int cspValue = csp[0].HasValue ? (int)csp[0].Value : -1;

            // If there is no stack to unwind, return just the first stack entry and quit.
            if (cspValue < 0)
                yield break;

            // Otherwise, unwind the stack.
            // CS contains the next call stack entries going down.
            Register cs = gpu.GetRegister(new RegisterName(RegisterType.cs));
            // cs entries 0 through csp are read, which gives csp + 1 entries after the PC. For
            // example, csp = 0 yields the PC plus cs[0], two entries in all.
            for (int i = 0; i <= cspValue; ++i)
            {
                int pc = Gpu.FixedPointPCToIntegerPC(cs[i].Value);
                yield return shaderPdb.SourceLocationOf(pc);
            }

        }
    }
}

/// <summary>
/// Get an entry on the call stack.
/// </summary>
/// <param name="index">Which members of the call stack to retrieve.  0 is the top of the stack.</param>
/// <returns></returns>
internal SourceLocation GetCallStackEntry(int index)
{
    // The first entry of the stack is a copy of PC.
    if (index == 0)
    {
        return shaderPdb.SourceLocationOf(gpu.PC);
    }
    // The remainder of the stack follows from CS.
    else
    {
        // The Xbdm shader debugger silently adds libraries to the top of the stack.
        // We use csp which contains the stack pointer.

        Register csp = gpu.GetRegister(new RegisterName(RegisterType.csp));
        int cspValue = csp[0].HasValue ? (int)csp[0].Value : -1;

        // Index 0 is the PC. Index n from 1 to csp + 1 reads cs[n - 1]. For example, with csp = 2
        // the valid indices are 0 to 3, and index 3 reads cs[2].
        if (cspValue < 0 || cspValue < index - 1)
            throw new ArgumentException("index must be in range 0..csp + 1");

        // Otherwise, unwind the stack.
        // CS contains the next call stack entries going down.
        Register cs = gpu.GetRegister(new RegisterName(RegisterType.cs));
        // cs holds PCs in fixed point, so they are converted before the source lookup.
        int pc = Gpu.FixedPointPCToIntegerPC(cs[index - 1].Value);
        return shaderPdb.SourceLocationOf(pc);
    }
}

/// <summary>
/// Determine whether a text string corresponds to a register we can display to the user.
/// </summary>
/// <param name="text">A register name like "r00" or "pc," or something else.</param>
/// <returns>The evaluated string if text is a register name, otherwise null.</returns>
public string Evaluate(string text)
{
    // Tokenize the input string based on HLSL or VS.
    IEnumerator<CodeFormatter.Token>
        tokens = CodeFormatter.Tokenize(text, Pdb.IsHLSL).GetEnumerator();

    // Retrieve the first token, skipping spaces (this doesn't do anything
    // other than skip the spaces).
    CodeFormatter.Token firstToken = Next(tokens);

    RegisterName regName;
    Register reg;

    // Only the first significant token is examined and the rest of the text is ignored. Empty
    // text, text of only whitespace or comments, and non-register tokens all give null.
    if (firstToken == null || !IsRegister(firstToken.String, out regName, out reg))
        return null;

    return reg.ToString();
}

bool IsRegister(string regString, out RegisterName regName, out Register register)
{
    if (RegisterName.TryParse(regString, out regName))
    {
        // The register is read from the GPU on every call, so its value reflects the current stop.
        register = gpu.GetRegister(regName);
        return true;
    }
    else
    {
        register = null;
        return false;
    }
}

/// <summary>
/// Call the GetEnumerator, skipping irrelevant elements.
/// </summary>
/// <param name="tokens">An enumerator of tokens.</param>
/// <returns>The next token.</returns>
CodeFormatter.Token Next(IEnumerator<CodeFormatter.Token> tokens)
{
    CodeFormatter.Token token ;
    while (true)
    {
        // Comments, line ends and whitespace are skipped. Null means the tokens ran out before any
        // significant token.
        token = NextPrim(tokens);
        if (token == null)
        {
            break;
        }
        else if (token.Type == CodeFormatter.TokenType.Comment ||
                 token.Type == CodeFormatter.TokenType.EndOfLine ||
                 token.Type == CodeFormatter.TokenType.WhiteSpace
        )
        {
            continue;
        }
        else
        {
            break;
        }
    }

    return token;
}


/// <summary>
/// Call GetEnumerator, returning null if the sequence is empty.
/// </summary>
/// <param name="tokens">An enumerator of tokens.</param>
/// <returns>The next token.</returns>
CodeFormatter.Token NextPrim(IEnumerator<CodeFormatter.Token> tokens)
{
    if (tokens.MoveNext())
    {
        return tokens.Current;
    }
    else
    {
        return null;
    }
}

/// <summary>
/// Determine whether a text string corresponds to a register we can display to the user.
/// </summary>
/// <param name="text">A register name like "r00" or "pc," or something else.</param>
/// <param name="registerName">A RegisterName which we can use to retrieve variables.</param>
/// <param name="register">A Register which contains all 4-values.</param>
/// <returns>True if text was a register name, false if it was anything else.</returns>
internal bool Evaluate(string text, out RegisterName registerName, out Register register)
{
    // Tokenize the input string based on HLSL or VS.
    IEnumerator<CodeFormatter.Token>
        tokens = CodeFormatter.Tokenize(text, Pdb.IsHLSL).GetEnumerator();

    // Retrieve the first token, skipping spaces (this doesn't do anything
    // other than skip the spaces).
    CodeFormatter.Token firstToken = Next(tokens);

    if (firstToken == null)
    {
        // Out parameters must be assigned even when there is no token.
        registerName = default(RegisterName);
        register = null;
        return false;
    }

    return IsRegister(firstToken.String, out registerName, out register);
}

}
}
