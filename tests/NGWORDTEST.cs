using talrinix;
using Xunit;

public class NGWORDTEST
{
	[Fact]
	public void strcuttail_trims()
	{
		Assert.Equal("abc", GENERAL.strcuttail("abc  ", null));
	}
}
