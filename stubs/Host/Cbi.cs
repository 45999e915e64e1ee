// Stand-in for the host's connections, accounts, fills and trades: only the members that the add-on
// calls, plus the host-side calls that drive them. It keeps no price history, so a trade's MAE, MFE
// and efficiency come from its entry and exit prices alone; and it converts no currency, so
// GetAccountItem gives the stored value whatever currency is asked for.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NinjaTrader.Cbi
{
	public enum ConnectionStatus { Connected, Disconnected }

	public enum AccountItem { CashValue, NetLiquidation, UnrealizedProfitLoss }

	public enum Currency { UsDollar, Euro }

	public class ConnectionStatusEventArgs : EventArgs
	{
		public Connection Connection { get; set; }
		public ConnectionStatus Status { get; set; }
	}

	public class AccountStatusEventArgs : EventArgs
	{
		public Account Account { get; set; }
	}

	public class AccountItemEventArgs : EventArgs
	{
		public Account Account { get; set; }
		public AccountItem AccountItem { get; set; }
		public double Value { get; set; }
	}

	public class ExecutionEventArgs : EventArgs
	{
		public Execution Execution { get; set; }
	}

	public class Connection
	{
		public static event EventHandler<ConnectionStatusEventArgs> ConnectionStatusUpdate;

		public List<Account> Accounts { get; } = new List<Account>();

		// Host side: brings a connection up with its accounts and raises Connected.
		public static Connection Connect(params Account[] accounts)
		{
			var connection = new Connection();
			connection.Accounts.AddRange(accounts);
			ConnectionStatusUpdate?.Invoke(connection, new ConnectionStatusEventArgs { Connection = connection, Status = ConnectionStatus.Connected });
			return connection;
		}
	}

	public class AccountItemValue
	{
		public double Value { get; set; }

		public override string ToString() => Value.ToString();
	}

	public class Account
	{
		public static event EventHandler<AccountStatusEventArgs> AccountStatusUpdate;
		public event EventHandler<ExecutionEventArgs> ExecutionUpdate;
		public event EventHandler<AccountItemEventArgs> AccountItemUpdate;

		private readonly Dictionary<AccountItem, double> items = new Dictionary<AccountItem, double>();

		public Account(string name, Currency denomination = Currency.UsDollar)
		{
			Name = name;
			Denomination = denomination;
		}

		public string Name { get; }
		public Currency Denomination { get; }
		public List<Execution> Executions { get; } = new List<Execution>();

		public AccountItemValue GetAccountItem(AccountItem item, Currency currency)
		{
			items.TryGetValue(item, out double value);
			return new AccountItemValue { Value = value };
		}

		// Host side: sets an account item and raises AccountItemUpdate.
		public void SetAccountItem(AccountItem item, double value)
		{
			items[item] = value;
			AccountItemUpdate?.Invoke(this, new AccountItemEventArgs { Account = this, AccountItem = item, Value = value });
		}

		// Host side: adds this account to a live connection and raises AccountStatusUpdate.
		public void AddTo(Connection connection)
		{
			connection.Accounts.Add(this);
			AccountStatusUpdate?.Invoke(this, new AccountStatusEventArgs { Account = this });
		}

		// Host side: records a fill, quantity positive to buy and negative to sell. The fill is an
		// exit when it goes against the open position in its instrument.
		public Execution RecordFill(Instrument instrument, double price, int quantity, DateTime time)
		{
			int position = Executions.Where(x => x.Instrument == instrument).Sum(x => x.Quantity);
			var execution = new Execution { ExecutionId = Guid.NewGuid().ToString("N"), Account = this, Instrument = instrument, Time = time, Price = price, Quantity = quantity, IsExit = position * quantity < 0 };
			Executions.Add(execution);
			ExecutionUpdate?.Invoke(this, new ExecutionEventArgs { Execution = execution });
			return execution;
		}
	}

	public class Execution
	{
		public string ExecutionId { get; set; }
		public Account Account { get; set; }
		public Instrument Instrument { get; set; }
		public DateTime Time { get; set; }
		public double Price { get; set; }
		// Positive for a buy, negative for a sell.
		public int Quantity { get; set; }
		public bool IsExit { get; set; }
	}

	public class Instrument
	{
		public string FullName { get; set; }
		public double PointValue { get; set; } = 1;
	}

	public class Trade
	{
		public Execution Entry { get; set; }
		public Execution Exit { get; set; }
		public int Quantity { get; set; }
		public double ProfitCurrency { get; set; }
		public double MaeCurrency { get; set; }
		public double MfeCurrency { get; set; }
		public double TotalEfficiency { get; set; }
	}

	public class TradeCollection : List<Trade> { }

	public class SystemPerformance
	{
		public TradeCollection AllTrades { get; } = new TradeCollection();

		// Pairs each exit with the oldest open entries in its instrument, splitting quantities.
		public static SystemPerformance Calculate(IEnumerable<Execution> executions)
		{
			var result = new SystemPerformance();
			var open = new List<Execution>();
			var left = new Dictionary<Execution, int>();
			foreach (Execution exit in executions)
			{
				int quantity = exit.Quantity;
				foreach (Execution entry in open.Where(x => x.Instrument == exit.Instrument && left[x] * quantity < 0).ToList())
				{
					// Signed like the entry: positive for a long trade, negative for a short one.
					int matched = Math.Min(Math.Abs(left[entry]), Math.Abs(quantity)) * Math.Sign(left[entry]);
					left[entry] -= matched;
					quantity += matched;
					if (left[entry] == 0)
						open.Remove(entry);
					double profit = (exit.Price - entry.Price) * matched * exit.Instrument.PointValue;
					result.AllTrades.Add(new Trade { Entry = entry, Exit = exit, Quantity = Math.Abs(matched), ProfitCurrency = profit,
						MaeCurrency = Math.Max(0, -profit), MfeCurrency = Math.Max(0, profit), TotalEfficiency = Math.Sign(profit) });
					if (quantity == 0)
						break;
				}
				if (quantity != 0)
				{
					open.Add(exit);
					left[exit] = quantity;
				}
			}
			return result;
		}
	}
}
