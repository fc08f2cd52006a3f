using Xunit;

public class MathExtensionClampTests
{
    [Fact]
    public void ClampsBothEndsInclusively()
    {
        Assert.Equal(0, MathExtensionClamp.Clamp(-5, 0, 10));
        Assert.Equal(10, MathExtensionClamp.Clamp(15, 0, 10));
        Assert.Equal(10, MathExtensionClamp.Clamp(10, 0, 10));
    }
}
