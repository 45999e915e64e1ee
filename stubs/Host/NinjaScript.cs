// Stand-in for the host's add-on base: only the members that the add-ons call, plus the host-side
// calls that move a script through its states and open the Control Center for the scripts.
using System;
using System.Collections.Generic;
using System.Windows;
using NinjaTrader.Gui;

namespace NinjaTrader.NinjaScript
{
	public enum State { SetDefaults, Configure, Historical, Active, Terminated }

	public abstract class AddOnBase
	{
		public State State { get; private set; }
		public string Name { get; set; }
		public string Description { get; set; }
		// Set when the licence server refuses the script: the host moves no such script past construction.
		public string LicenseRefusal { get; private set; }

		public void Print(string value) => Console.WriteLine(value);

		public void VendorLicense(string vendor, string product, string url, string email)
		{
			if (!LicenseServer.Verify(vendor, product))
			{
				LicenseRefusal = $"License refused for {vendor} {product} ({url}, {email})";
				Print(LicenseRefusal);
			}
		}

		protected virtual void OnStateChange() { }

		protected virtual void OnWindowCreated(Window window) { }

		// Host side: moves the script to a state.
		public void SetState(State state)
		{
			State = state;
			OnStateChange();
		}

		// Host side: opens the Control Center and hands it to each script.
		public static void OpenControlCenter(IEnumerable<AddOnBase> scripts)
		{
			var controlCenter = new ControlCenter();
			foreach (AddOnBase script in scripts)
				script.OnWindowCreated(controlCenter);
			controlCenter.Show();
		}
	}

	// Stand-in for the vendor's licence server: it always refuses.
	internal static class LicenseServer
	{
		public static bool Verify(string vendor, string product) => false;
	}
}

namespace NinjaTrader.NinjaScript.Indicators { internal static class Namespace { } }

namespace NinjaTrader.Data { internal static class Namespace { } }
