/*
 * Tests how Mirovo reports accounts, trades and unrealized P&L to a REST service, using a local
 * HttpListener that records the method, path and JSON body of each request. Entorno is shared
 * through IClassFixture. It points HOME at a temp folder, picks a free loopback port, publishes it
 * in REPOSITORIO_URL and starts one Mirovo through SetDefaults before any test runs. Tests drive
 * accounts and fills through Connection and Account, then poll Esperar until the expected requests
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using Xunit;

// Un solo Mirovo y un servicio que graba lo que recibe, para todas las pruebas: los eventos del host son estáticos.
public class Entorno : IDisposable
{
	/// <summary>
	/// Becomes HOME below, so every file written under the personal folder lands here and Dispose
	/// removes it.
	/// </summary>
	public readonly string Carpeta = Directory.CreateTempSubdirectory().FullName;
	public readonly string Url;
	private readonly HttpListener servicio = new HttpListener();
	/// <summary>
	/// The listener loop and Esperar both use this list, so both access it only under lock.
	/// </summary>
	private readonly List<(string Metodo, string Ruta, JObject Cuerpo)> peticiones = new();

	public Entorno()
	{
		// La carpeta "Personal" de .NET en Linux es $HOME/Documents, y solo cuenta si existe.
		Environment.SetEnvironmentVariable("HOME", Carpeta);
		Directory.CreateDirectory(Path.Combine(Carpeta, "Documents"));
		// Binding port 0 lets the OS choose a free port, and stopping at once frees it for
		// HttpListener.
		var libre = new TcpListener(IPAddress.Loopback, 0);
		libre.Start();
		Url = $"http://127.0.0.1:{((IPEndPoint)libre.LocalEndpoint).Port}/";
		libre.Stop();
		servicio.Prefixes.Add(Url);
		servicio.Start();
		Task.Run(Atender);
		Environment.SetEnvironmentVariable("REPOSITORIO_URL", Url);
		// El servidor de licencias rechaza a Mirovo al construirlo; la prueba lo arranca como haría el host.
		var mirovo = new Mirovo();
		Assert.NotNull(mirovo.LicenseRefusal);
		mirovo.SetState(State.SetDefaults);
	}

	private async Task Atender()
	{
		while (servicio.IsListening)
		{
			HttpListenerContext contexto = await servicio.GetContextAsync();
			// The body is read before taking the lock, so the lock covers only the Add.
			string cuerpo = new StreamReader(contexto.Request.InputStream).ReadToEnd();
			lock (peticiones)
				peticiones.Add((contexto.Request.HttpMethod, contexto.Request.Url.AbsolutePath, JObject.Parse(cuerpo)));
			// Paths containing "inexistente" get 404, which the last test relies on; all others
			// get 200 with an empty body.
			contexto.Response.StatusCode = contexto.Request.Url.AbsolutePath.Contains("inexistente") ? 404 : 200;
			contexto.Response.Close();
		}
	}

	// Espera a que lleguen al menos n peticiones con ese método y esa ruta, y las devuelve todas.
	public JObject[] Esperar(string metodo, string ruta, int n)
	{
		// Polls every 100 ms, up to 150 times (about 15 seconds). The sleep runs as the loop step,
		// after the lock is released.
		for (int i = 0; i < 150; i++, Thread.Sleep(100))
			lock (peticiones)
			{
				// Returns every match so far, not just n, so callers can check that no extra
				// request arrived.
				JObject[] cuerpos = peticiones.Where(p => p.Metodo == metodo && p.Ruta == ruta).Select(p => p.Cuerpo).ToArray();
				if (cuerpos.Length >= n)
					return cuerpos;
			}
		throw new TimeoutException($"{metodo} {ruta}");
	}

	public void Dispose()
	{
		// Closing stops listening, which ends the loop in Atender.
		servicio.Close();
		Directory.Delete(Carpeta, true);
	}
}

public class MirovoTests : IClassFixture<Entorno>
{
	private readonly Entorno entorno;

	public MirovoTests(Entorno entorno) => this.entorno = entorno;

	/// <summary>
	/// Paths take the form "/accounts/&lt;id&gt;-&lt;name&gt;", so they depend on the id file
	/// staying unchanged across tests.
	/// </summary>
	private static string Cuenta(string nombre) => "/accounts/" + EquipoIDManager.ObtenerId() + "-" + nombre;

	[Fact]
	public void ConexionRegistraCadaCuenta()
	{
		var primera = new Account("C1");
		primera.SetAccountItem(AccountItem.NetLiquidation, 10000);
		primera.SetAccountItem(AccountItem.UnrealizedProfitLoss, -12.5);
		// El host crea instancias solo para leer sus valores y las termina: esas no registran nada.
		var otra = new Mirovo();
		otra.SetState(State.SetDefaults);
		otra.SetState(State.Terminated);
		Connection.Connect(primera, new Account("C2", Currency.Euro));

		entorno.Esperar("POST", Cuenta("C1"), 1);
		// After the first POST, waiting 500 ms and then requiring Single checks that no second
		// registration followed.
		Thread.Sleep(500);
		JObject cuerpo = entorno.Esperar("POST", Cuenta("C1"), 1).Single();
		Assert.Equal("C1", (string)cuerpo["name"]);
		Assert.Equal("UsDollar", (string)cuerpo["currency"]);
		Assert.Equal(10000m, (decimal)cuerpo["netLiquidationValueAmount"]);
		Assert.Equal(-12.5m, (decimal)cuerpo["unrealizedPnLAmount"]);
		// No CashValue is set, and the expected cash is 10000 + (-12.5) = 9987.5.
		Assert.Equal(9987.5m, (decimal)cuerpo["totalCashBalanceAmount"]);
		Assert.Equal("Euro", (string)entorno.Esperar("POST", Cuenta("C2"), 1).Single()["currency"]);
	}

	[Fact]
	public void CuentaAnadidaSeRegistraEnUnidadesEnteras()
	{
		var cuenta = new Account("A2");
		cuenta.SetAccountItem(AccountItem.CashValue, 1500.5);
		cuenta.SetAccountItem(AccountItem.NetLiquidation, 2001.5);
		cuenta.SetAccountItem(AccountItem.UnrealizedProfitLoss, -12.4);
		cuenta.AddTo(Connection.Connect());

		JObject cuerpo = entorno.Esperar("POST", Cuenta("A2"), 1).Single();
		// Halves go to the even neighbour: 1500.5 becomes 1500 and 2001.5 becomes 2002, while
		// -12.4 becomes -12.
		Assert.Equal(1500m, (decimal)cuerpo["totalCashBalanceAmount"]);
		Assert.Equal(2002m, (decimal)cuerpo["netLiquidationValueAmount"]);
		Assert.Equal(-12m, (decimal)cuerpo["unrealizedPnLAmount"]);
	}

	[Fact]
	public void SalidaActualizaLaCuentaYSubeSoloLosTradesNuevos()
	{
		var cuenta = new Account("A3");
		cuenta.SetAccountItem(AccountItem.CashValue, 9000);
		cuenta.SetAccountItem(AccountItem.NetLiquidation, 9100);
		cuenta.SetAccountItem(AccountItem.UnrealizedProfitLoss, 25);
		Connection.Connect(cuenta);
		var instrumento = new Instrument { FullName = "ES 03-27", PointValue = 50 };

		Execution entrada = cuenta.RecordFill(instrumento, 100, 2, DateTime.UtcNow);
		Execution salida = cuenta.RecordFill(instrumento, 101, -1, DateTime.UtcNow);
		// The trade path is keyed by the entry and exit ExecutionIds together.
		string primerTrade = "/trades/" + IdGenerator.GenerarClaveUnica(entrada.ExecutionId, salida.ExecutionId);
		JObject trade = entorno.Esperar("POST", primerTrade, 1).Single();
		// Buying 2 at 100 and selling 1 at 101 gives 1 point × 1 × PointValue 50 = 50.
		Assert.Equal(50m, (decimal)trade["netProfit"]);
		Assert.Equal(1, (int)trade["qti"]);
		Assert.Equal("ES 03-27", (string)trade["asset"]);
		JObject cuerpo = entorno.Esperar("PATCH", Cuenta("A3"), 1).Single();
		Assert.Equal(9000m, (decimal)cuerpo["totalCashBalanceAmount"]);
		Assert.Equal(9100m, (decimal)cuerpo["netLiquidationValueAmount"]);
		Assert.Equal(25m, (decimal)cuerpo["unrealizedPnLAmount"]);

		// The second exit closes the remaining contract against the same entry: (99 − 100) × 1 ×
		// 50 = −50.
		Execution segunda = cuenta.RecordFill(instrumento, 99, -1, DateTime.UtcNow);
		string segundoTrade = "/trades/" + IdGenerator.GenerarClaveUnica(entrada.ExecutionId, segunda.ExecutionId);
		Assert.Equal(-50m, (decimal)entorno.Esperar("POST", segundoTrade, 1).Single()["netProfit"]);
		// Each exit sends one PATCH, and the first trade is still posted only once.
		Assert.Equal(2, entorno.Esperar("PATCH", Cuenta("A3"), 2).Length);
		Assert.Single(entorno.Esperar("POST", primerTrade, 1));
	}

	[Fact]
	public void TemporizadorEnviaElUltimoNoRealizadoDistintoDeCero()
	{
		var cuenta = new Account("A4");
		cuenta.SetAccountItem(AccountItem.NetLiquidation, 10000);
		Connection.Connect(cuenta);
		cuenta.SetAccountItem(AccountItem.UnrealizedProfitLoss, -12.5);
		// The value returns to 0 after -12.5, yet the PATCH must carry -12.5, the last nonzero
		// value.
		cuenta.SetAccountItem(AccountItem.UnrealizedProfitLoss, 0);

		JObject cuerpo = entorno.Esperar("PATCH", Cuenta("A4"), 1)[0];
		Assert.Equal(-12.5m, (decimal)cuerpo["unrealizedPnLAmount"]);
		Assert.Equal(10000m, (decimal)cuerpo["netLiquidationValueAmount"]);
		Assert.Equal(9987.5m, (decimal)cuerpo["totalCashBalanceAmount"]);
	}

	[Fact]
	public void IdDelEquipoSeCreaUnaVezYSinElementoIdFalla()
	{
		EquipoIDManager.ObtenerId();
		// Single requires exactly one id file anywhere under the temp HOME.
		string archivo = Directory.GetFiles(entorno.Carpeta, "equipo_id.xml", SearchOption.AllDirectories).Single();
		File.Delete(archivo);
		string id = EquipoIDManager.ObtenerId();
		Assert.True(File.Exists(archivo));
		// The id must match its own Guid "D" form, which is lowercase with hyphens.
		Assert.Equal(id, Guid.Parse(id).ToString("D"));
		Assert.Equal(id, EquipoIDManager.ObtenerId());

		string contenido = File.ReadAllText(archivo);
		// A root without the id element must make ObtenerId throw. The finally block restores the
		// file so later account paths keep the same id.
		File.WriteAllText(archivo, "<ConfiguracionEquipo />");
		try
		{
			Assert.Throws<InvalidOperationException>(() => EquipoIDManager.ObtenerId());
		}
		finally
		{
			File.WriteAllText(archivo, contenido);
		}
	}

	[Fact]
	public async Task RepositorioCuentasEnviaPorPatchYDevuelveLosErrores()
	{
		var repositorio = new RepositorioCuentas(entorno.Url);
		await repositorio.ActualizarCampo("R1", "UnrealizedPnLAmount", 5);
		JProperty campo = entorno.Esperar("PATCH", "/accounts/R1", 1).Single().Properties().Single();
		// The body holds exactly one property, whose name is the field name with a lowercase first
		// letter.
		Assert.Equal("unrealizedPnLAmount", campo.Name);
		Assert.Equal(5, (int)campo.Value);

		// Sin campos no se envía nada, así que ni intenta conectar con un puerto cerrado.
		await new RepositorioCuentas("http://127.0.0.1:1").ActualizarCampos("R1", new Dictionary<string, object>());
		await Assert.ThrowsAsync<HttpRequestException>(() => repositorio.ActualizarCampo("inexistente", "Name", "x"));
	}
}
