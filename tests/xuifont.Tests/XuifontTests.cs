using Xunit;

public class XuifontTests
{
    [Fact]
    public void Placeholder() { }
}
