/*
 * Reports trading accounts and closed trades from the NinjaTrader host to an HTTP repository, next
 * to a block of localized resource-string lookups. When a connection comes up or an account status
 * changes, each account is subscribed to execution and account-item events and posted whole. Exit
 * executions patch that account's balances and post every trade not yet sent. Unrealized P&L
 * readings are cached as they arrive, and a five-second timer patches the latest one. The cached
 * reading, its account and its net liquidation are shared between host event threads and the timer
 * thread, so they are read and written together under _lock.
 */
#region Using declarations
using System;
using System.Timers;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using NinjaTrader.NinjaScript.Indicators;
#endregion

namespace NinjaTrader.Custom
{
	public partial class Resource
	{
		/// <summary>
		/// Each property in this block returns the localized string whose key equals the property
		/// name, looked up through ResourceManager for resourceCulture; ResourceManager.GetString
		/// returns null when no entry has that key.
		/// </summary>
		public static string TrendLinesNotVisible
		{
			get
			{
				return ResourceManager.GetString("TrendLinesNotVisible", resourceCulture);
			}
		}

		public static string TrendLinesTrendLineBroken
		{
			get
			{
				return ResourceManager.GetString("TrendLinesTrendLineBroken", resourceCulture);
			}
		}

		public static string TrendLinesTrendLineHigh
		{
			get
			{
				return ResourceManager.GetString("TrendLinesTrendLineHigh", resourceCulture);
			}
		}

		public static string TrendLinesTrendLineLow
		{
			get
			{
				return ResourceManager.GetString("TrendLinesTrendLineLow", resourceCulture);
			}
		}

		public static string TrendStrength
		{
			get
			{
				return ResourceManager.GetString("TrendStrength", resourceCulture);
			}
		}

		public static string TrendStrengthDescription
		{
			get
			{
				return ResourceManager.GetString("TrendStrengthDescription", resourceCulture);
			}
		}

		public static string TRIXSignal
		{
			get
			{
				return ResourceManager.GetString("TRIXSignal", resourceCulture);
			}
		}

		public static string TwitterAuthHeader
		{
			get
			{
				return ResourceManager.GetString("TwitterAuthHeader", resourceCulture);
			}
		}

		public static string TwitterAuthText1
		{
			get
			{
				return ResourceManager.GetString("TwitterAuthText1", resourceCulture);
			}
		}

		public static string TwitterAuthText2
		{
			get
			{
				return ResourceManager.GetString("TwitterAuthText2", resourceCulture);
			}
		}

		public static string TwitterServiceName
		{
			get
			{
				return ResourceManager.GetString("TwitterServiceName", resourceCulture);
			}
		}

		public static string TwitterSignature
		{
			get
			{
				return ResourceManager.GetString("TwitterSignature", resourceCulture);
			}
		}

		public static string Unit
		{
			get
			{
				return ResourceManager.GetString("Unit", resourceCulture);
			}
		}

		public static string UpBarColor
		{
			get
			{
				return ResourceManager.GetString("UpBarColor", resourceCulture);
			}
		}

		public static string UseHighLow
		{
			get
			{
				return ResourceManager.GetString("UseHighLow", resourceCulture);
			}
		}

		public static string UserDefinedClose
		{
			get
			{
				return ResourceManager.GetString("UserDefinedClose", resourceCulture);
			}
		}

		public static string UserDefinedHigh
		{
			get
			{
				return ResourceManager.GetString("UserDefinedHigh", resourceCulture);
			}
		}

		public static string UserDefinedLow
		{
			get
			{
				return ResourceManager.GetString("UserDefinedLow", resourceCulture);
			}
		}

		public static string VFactor
		{
			get
			{
				return ResourceManager.GetString("VFactor", resourceCulture);
			}
		}

		public static string VolatilityPeriod
		{
			get
			{
				return ResourceManager.GetString("VolatilityPeriod", resourceCulture);
			}
		}

		public static string VolumeCounterBarError
		{
			get
			{
				return ResourceManager.GetString("VolumeCounterBarError", resourceCulture);
			}
		}

		public static string VolumeCounterVolumeCount
		{
			get
			{
				return ResourceManager.GetString("VolumeCounterVolumeCount", resourceCulture);
			}
		}

		public static string VolumeCounterVolumeRemaining
		{
			get
			{
				return ResourceManager.GetString("VolumeCounterVolumeRemaining", resourceCulture);
			}
		}

		public static string VolumeDivisor
		{
			get
			{
				return ResourceManager.GetString("VolumeDivisor", resourceCulture);
			}
		}

		public static string VolumeDown
		{
			get
			{
				return ResourceManager.GetString("VolumeDown", resourceCulture);
			}
		}

		public static string VolumeDownColor
		{
			get
			{
				return ResourceManager.GetString("VolumeDownColor", resourceCulture);
			}
		}

		public static string VolumeNeutralColor
		{
			get
			{
				return ResourceManager.GetString("VolumeNeutralColor", resourceCulture);
			}
		}

		public static string VolumeUp
		{
			get
			{
				return ResourceManager.GetString("VolumeUp", resourceCulture);
			}
		}

		public static string VolumeUpColor
		{
			get
			{
				return ResourceManager.GetString("VolumeUpColor", resourceCulture);
			}
		}

		public static string VOLVolume
		{
			get
			{
				return ResourceManager.GetString("VOLVolume", resourceCulture);
			}
		}

		public static string Width
		{
			get
			{
				return ResourceManager.GetString("Width", resourceCulture);
			}
		}

		public static string WilliamsPercentR
		{
			get
			{
				return ResourceManager.GetString("WilliamsPercentR", resourceCulture);
			}
		}

		public static string ZigZagDeviationValueError
		{
			get
			{
				return ResourceManager.GetString("ZigZagDeviationValueError", resourceCulture);
			}
		}

		public static string ZigZagHighBarBarsAgoOutOfRange
		{
			get
			{
				return ResourceManager.GetString("ZigZagHighBarBarsAgoOutOfRange", resourceCulture);
			}
		}

		public static string ZigZagHighBarInstanceGreaterEqual
		{
			get
			{
				return ResourceManager.GetString("ZigZagHighBarInstanceGreaterEqual", resourceCulture);
			}
		}

		public static string ZigZagLowBarBarsAgoOutOfRange
		{
			get
			{
				return ResourceManager.GetString("ZigZagLowBarBarsAgoOutOfRange", resourceCulture);
			}
		}

		public static string ZigZagLowBarInstanceGreaterEqual
		{
			get
			{
				return ResourceManager.GetString("ZigZagLowBarInstanceGreaterEqual", resourceCulture);
			}
		}

		public static string ZigZigHighBarBarsAgoGreaterEqual
		{
			get
			{
				return ResourceManager.GetString("ZigZigHighBarBarsAgoGreaterEqual", resourceCulture);
			}
		}

		public static string ZigZigLowBarBarsAgoGreaterEqual
		{
			get
			{
				return ResourceManager.GetString("ZigZigLowBarBarsAgoGreaterEqual", resourceCulture);
			}
		}
	}
}

namespace NinjaTrader.NinjaScript.AddOns
{
	public class Mirovo : AddOnBase
	{
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread rather than on the host's
		/// event thread, which is why the values it reads are guarded by _lock.
		/// </summary>
		private System.Timers.Timer _dbSaveTimer;

		/// <summary>
		/// Keys of trades already posted by this instance. OnExecutionsUpdate rebuilds the whole
		/// trade list from all executions on every exit, so this set is what keeps an earlier trade
		/// from being posted again. It lives only in memory and starts empty for each new instance.
		/// </summary>
		private HashSet<string> tradesSet = new HashSet<string>();
		/// <summary>
		/// Latest unrealized P&amp;L in US dollars, rounded to 2 decimals; while it is 0 the timer
		/// sends nothing.
		/// </summary>
		private double _latestDataReceived = 0;
		/// <summary>
		/// Guards _latestDataReceived, actualAccount and actualNetLiquidation, which are written by
		/// OnAccountItemUpdate and read by OnDbSaveTimerElapsed.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Base URL for both repositories; the REPOSITORIO_URL environment variable replaces the
		/// built-in value when it is set.
		/// </summary>
		private string repositorio = Environment.GetEnvironmentVariable("REPOSITORIO_URL") ?? "http://203.0.113.10:8000";
		private double actualNetLiquidation;
		/// <summary>
		/// Set in the same locked block as _latestDataReceived, so whenever that value is non-zero
		/// this field is non-null.
		/// </summary>
		private Account actualAccount;

		public Mirovo()
		{
			VendorLicense("GardeLin", "IndicatorsPro", "www.vendor.example", "info@vendor.example");
		}

		/// <summary>
		/// SetDefaults wires the static Connection and Account events and starts the timer, and
		/// Terminated removes both handlers and disposes the timer.
		/// </summary>
		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Description = @"";
				Name = "Mirovo";
				// Inicializator EventHandler
				Connection.ConnectionStatusUpdate += OnConnectionUpdate;
				Account.AccountStatusUpdate += OnAccountStatusUpdate;


				// Inicializar el timer
				_dbSaveTimer = new System.Timers.Timer();
				_dbSaveTimer.Interval = 5000; // 5,000 ms = 5 segundos
				_dbSaveTimer.AutoReset = true; // Para que se repita cada 5 segundos
				_dbSaveTimer.Elapsed += OnDbSaveTimerElapsed;
				_dbSaveTimer.Start();
            }
			else if (State == State.Historical)
			{
								
			}
			else if (State == State.Configure)
			{

			}
			else if (State == State.Terminated)
			{
				// Los eventos del host son estáticos: se quitan para que la instancia terminada no siga registrada.
				Connection.ConnectionStatusUpdate -= OnConnectionUpdate;
				Account.AccountStatusUpdate -= OnAccountStatusUpdate;
				_dbSaveTimer.Dispose();
			}
		}

		//Al conectar se buscan todas las acountList y se agregan el evento update consultar cada vez que se agrega a una cuenta
		private void OnConnectionUpdate(object sender, ConnectionStatusEventArgs e)
		{
			//Obtiene el estatus de la coenxión.
			if (e.Status == ConnectionStatus.Connected){
				// Runs only on a Connected status. Each account is subscribed to ExecutionUpdate and
				// AccountItemUpdate once, even after a reconnection, and registered remotely.
				foreach (Account account in e.Connection.Accounts){
                    account.ExecutionUpdate -= OnExecutionsUpdate;
                    account.ExecutionUpdate += OnExecutionsUpdate;
                    account.AccountItemUpdate -= OnAccountItemUpdate;
                    account.AccountItemUpdate += OnAccountItemUpdate;
					// The remote key is machine id plus account name. The PATCH calls in
					// OnExecutionsUpdate and the timer build the same key, so all of them address
					// one record.
					AccountBD localAccount = new AccountBD();

					localAccount.MachineId = NinjaTrader.Gui.NinjaScript.EquipoIDManager.ObtenerId();
					localAccount.Name = account.Name;
					localAccount.MachineIdAccount = localAccount.MachineId + "-" + account.Name;
					localAccount.Currency = account.Denomination.ToString();
					// Values here are rounded to 5 decimals in the account's own denomination,
					// unlike the 2-decimal US dollar values sent by the other handlers.
					localAccount.NetLiquidationValueAmount = (decimal)Math.Round(account.GetAccountItem(AccountItem.NetLiquidation, account.Denomination).Value, 5);
					localAccount.UnrealizedPnLAmount = (decimal)Math.Round(account.GetAccountItem(AccountItem.UnrealizedProfitLoss, account.Denomination).Value, 5);
					// Total cash is derived rather than read: a net liquidation of 50000 with
					// unrealized P&L of 125.5 gives 50125.5.
					localAccount.TotalCashBalanceAmount = Math.Round(localAccount.NetLiquidationValueAmount + localAccount.UnrealizedPnLAmount, 5);

					RepositorioCuentas repInsert = new RepositorioCuentas(repositorio);

					
					// The POST runs on a thread-pool task, so the connection event is not held up;
					// a failure only prints its message, and the loop has already moved on to the
					// next account.
					Task.Run(async () => {
						try
						{
							await repInsert.GuardarCuenta(localAccount);
						}
						catch (Exception ex)
						{
							Print("Falló la operación: " + ex.Message);
						}
					});
				}
			}
		}
		//Event Handler para cuando es añadida al connection la cuenta debe añadir un event handler
		private void OnAccountStatusUpdate(object sender, AccountStatusEventArgs e)
		{
			// Removing before adding leaves one handler per account, even when status updates
			// repeat for the same account or OnConnectionUpdate has already wired it.
			e.Account.ExecutionUpdate -= OnExecutionsUpdate;
			e.Account.ExecutionUpdate += OnExecutionsUpdate;
			e.Account.AccountItemUpdate -= OnAccountItemUpdate;
			e.Account.AccountItemUpdate += OnAccountItemUpdate;
			AccountBD localAccount = new AccountBD();

			localAccount.MachineId = NinjaTrader.Gui.NinjaScript.EquipoIDManager.ObtenerId();
			localAccount.Name = e.Account.Name;
			localAccount.MachineIdAccount = localAccount.MachineId + "-" + localAccount.Name;
			localAccount.Currency = e.Account.Denomination.ToString();

			decimal totalCashBalance;
			// Each item is parsed from its string form; when decimal.TryParse cannot parse it, the
			// out value is 0 and that field is posted as 0.
			decimal.TryParse(e.Account.GetAccountItem(AccountItem.CashValue, e.Account.Denomination).ToString(), out totalCashBalance);
			decimal netLiquidationValue;
			decimal.TryParse(e.Account.GetAccountItem(AccountItem.NetLiquidation, e.Account.Denomination).ToString(), out netLiquidationValue);
			decimal unrealized;
			decimal.TryParse(e.Account.GetAccountItem(AccountItem.UnrealizedProfitLoss, e.Account.Denomination).ToString(), out unrealized);
			
			// Math.Round without a digit count rounds to a whole number with banker's rounding:
			// 1234.5 becomes 1234 and 1235.5 becomes 1236.
			localAccount.TotalCashBalanceAmount = Math.Round(totalCashBalance);
			localAccount.NetLiquidationValueAmount = Math.Round(netLiquidationValue);
			localAccount.UnrealizedPnLAmount = Math.Round(unrealized);
			RepositorioCuentas repInsert = new RepositorioCuentas(repositorio);

			// Posted in the background as in OnConnectionUpdate; errors are printed here and not
			// passed on.
			Task.Run(async () => {
				try
				{
					await repInsert.GuardarCuenta(localAccount);
				}
				catch (Exception ex)
				{
					Print("Falló la operación: " + ex.Message);
				}
			});

		}
		//Event handler para el accountItem actualiza desde UnrealizedPnL
		private void OnAccountItemUpdate(object sender, AccountItemEventArgs e)
		{
            //Se ejecuta si hay nuevos datos disponibles.
            if ((e.AccountItem == AccountItem.UnrealizedProfitLoss) && (e.Value != 0.0)){
                    // Only non-zero unrealized P&L events reach this point. The stored value is
                    // read again from the account in US dollars, not taken from e.Value. It can
                    // still round to 0, for example 0.004, and then the timer sends nothing.
                    lock (_lock)
                    {
                        _latestDataReceived = Math.Round(e.Account.GetAccountItem(AccountItem.UnrealizedProfitLoss, Currency.UsDollar).Value, 2);
                        // The last account to report wins, so with several accounts the timer
                        // reports only the one that updated most recently.
                        actualAccount = e.Account;
                        actualNetLiquidation = Math.Round(e.Account.GetAccountItem(AccountItem.NetLiquidation, Currency.UsDollar).Value, 2);
                    }
            }
        }
		//Event handler para el execution actualiza el trade en la bd.
		private void OnExecutionsUpdate(object sender, ExecutionEventArgs e)
		{
            // Only exit executions go on; entries return without any call to the server.
            if (!e.Execution.IsExit)
            {
                return;
            }

			RepositorioCuentas repositorioCuentas = new RepositorioCuentas(repositorio);
			//Actualizar Cuentas:

			Account account = e.Execution.Account;
            // The keys are AccountBD property names. The repository camel-cases them, so they
            // match the fields that GuardarCuenta posts.
            var dict = new Dictionary<string, object>
{
    { "TotalCashBalanceAmount", Math.Round(account.GetAccountItem(AccountItem.CashValue, Currency.UsDollar).Value, 2) },
    { "NetLiquidationValueAmount", Math.Round(account.GetAccountItem(AccountItem.NetLiquidation, Currency.UsDollar).Value, 2) },
    { "UnrealizedPnLAmount", Math.Round(account.GetAccountItem(AccountItem.UnrealizedProfitLoss, Currency.UsDollar).Value, 2) }
};

			// The returned task is not awaited, so the handler moves on to the trades without
			// waiting for the PATCH to finish.
			repositorioCuentas.ActualizarCampos(EquipoIDManager.ObtenerId() + "-" + account.Name, dict);

            // Obtener todos los trades de la cuenta
            TradeCollection allTrades = NinjaTrader.Cbi.SystemPerformance.Calculate(e.Execution.Account.Executions).AllTrades;

            RepositorioTrades insertTrades = new RepositorioTrades(this.repositorio);
                    
            foreach (Trade trade in allTrades)
            {
                // The key is the lowercase SHA-1 hex of the entry and exit execution ids joined by
                // '|'. The same round trip always gives the same 40-character key, so it is posted
                // at most once per instance.
                if(!tradesSet.Contains(IdGenerator.GenerarClaveUnica(trade.Entry.ExecutionId, trade.Exit.ExecutionId))){
                    TradeBD tradeBD = new TradeBD();
                    tradeBD.IdTrade = IdGenerator.GenerarClaveUnica(trade.Entry.ExecutionId, trade.Exit.ExecutionId);
                    tradeBD.MachineIdAccount = EquipoIDManager.ObtenerId() + "-" + account.Name;
                    tradeBD.EntryTime = trade.Entry.Time;
                    tradeBD.ExitTime = trade.Exit.Time;
                    tradeBD.NetProfit = (decimal)Math.Round(trade.ProfitCurrency, 2);
                    tradeBD.MAE = (decimal)Math.Round(trade.MaeCurrency, 2);
                    tradeBD.MFE = (decimal)Math.Round(trade.MfeCurrency, 2);
                    tradeBD.ETD = (decimal)Math.Round(trade.TotalEfficiency, 2);
                    tradeBD.Qti = trade.Quantity;
                    tradeBD.Asset = trade.Entry.Instrument.FullName;

                    // The key is recorded before the POST starts, so a trade whose POST fails is
                    // not sent again on later exits.
                    tradesSet.Add(tradeBD.IdTrade);

                    // GuardarTrade is also started without being awaited, so several trades from
                    // one exit can be in flight at once.
                    insertTrades.GuardarTrade(tradeBD);
                }
            }
		}

        private void OnDbSaveTimerElapsed(Object source, ElapsedEventArgs e)
        {
            double dataReceivedCopy;
            double netLiquidationCopy;
            Account accountCopy;
            // Copies the reading, its account and net liquidation under the lock so the zero
            // check and the payload use the same values.
            lock (_lock)
            {
                dataReceivedCopy = _latestDataReceived;
                netLiquidationCopy = actualNetLiquidation;
                accountCopy = actualAccount;
            }

            // Zero means no reading has been accepted yet, or the last one rounded to 0. Skipping
            // the send here also means accountCopy is never null below.
            if (dataReceivedCopy != 0)
            {
                RepositorioCuentas repositorioCuentas = new RepositorioCuentas(repositorio);
                
                // Total cash is unrealized plus net liquidation: a reading of -42.75 with net
                // liquidation 10000 sends 9957.25.
                var nuevosValores = new Dictionary<string, object>
{
    { "TotalCashBalanceAmount", dataReceivedCopy + netLiquidationCopy },
        { "NetLiquidationValueAmount", netLiquidationCopy },
        { "UnrealizedPnLAmount", dataReceivedCopy }
};

                // The PATCH is not awaited, so a slow server does not delay the next tick; each
                // tick builds a new RepositorioCuentas with its own HttpClient.
                repositorioCuentas.ActualizarCampos(
                    NinjaTrader.Gui.NinjaScript.EquipoIDManager.ObtenerId() + "-" + accountCopy.Name,
                    // Se pasa el diccionario con todos los campos que se desean actualizar
                    nuevosValores
                );
            }
        }
        
	}
}
