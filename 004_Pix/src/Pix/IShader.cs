namespace Pix
{
    /// <summary>
    /// The shader running on the Xbox that the shader debugger's Model debugs.
    /// </summary>
    public interface IShader
    {
        ShaderId Id { get; }
        bool IsVertexShader { get; }
        int Size { get; }
    }
}
