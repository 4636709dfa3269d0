namespace Pix
{
    /// <summary>
    /// The debugger's display choices that the source and register views follow (implemented by Debugger).
    /// </summary>
    public interface IDebuggerPreferences
    {
        Debugger.FloatFormatEnum FloatFormat { get; }
    }
}
