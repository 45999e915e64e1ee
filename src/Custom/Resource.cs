using System.Globalization;
using System.Resources;

namespace NinjaTrader.Custom
{
	// La otra parte de Resource: los textos vienen de Resource.resx, incrustado con el nombre de esta clase.
	public partial class Resource
	{
		private static CultureInfo resourceCulture;

		private static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(Resource).FullName, typeof(Resource).Assembly);
	}
}
