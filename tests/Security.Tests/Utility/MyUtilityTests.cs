using Utility;
using Xunit;

namespace Security.Tests.Utility
{
	public class MyUtilityTests
	{
		[Fact]
		public void ArgGetStringTakesTheTokenAfterAnExactFlag()
		{
			var args = new[] { "-workdirx", "a", "-WorkDir", "b" };
			Assert.Equal("b", MyUtility.ArgGetString(args, "-workdir", "def"));
			Assert.Equal("def", MyUtility.ArgGetString(new[] { "-workdir" }, "-workdir", "def"));
			Assert.False(MyUtility.ArgHave(new System.Collections.Generic.List<string> { "-workdirx" }, "-workdir"));
		}
	}
}
