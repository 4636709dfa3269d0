using Xunit;

public class TraceReaderTests
{
    [Fact]
    public void Placeholder() { }
}
