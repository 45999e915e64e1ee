/*
 * Checks that Resource returns its embedded text and that IdGenerator keys are stable 40-character
 * lowercase hex that changes when characters move between the ids.
 */
using NinjaTrader.Custom;
using NinjaTrader.NinjaScript.AddOns;
using Xunit;

public class PartesTests
{
	[Fact]
	public void ResourceDevuelveElTextoIncrustado()
	{
		Assert.Equal("Trend lines not visible", Resource.TrendLinesNotVisible);
	}

	[Fact]
	public void ClaveUnicaEsEstableYSeparaLosIds()
	{
		string clave = IdGenerator.GenerarClaveUnica("ab", "c");
		Assert.Matches("^[0-9a-f]{40}$", clave);
		Assert.Equal(clave, IdGenerator.GenerarClaveUnica("ab", "c"));
		Assert.NotEqual(clave, IdGenerator.GenerarClaveUnica("a", "bc"));
	}
}
