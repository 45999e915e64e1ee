// Stand-in for the host's windows: only the members that the add-ons call, and a Control Center
// that holds the host's "New" menu item.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NinjaTrader.Gui.Tools;

namespace NinjaTrader.Gui
{
	public class NTWindow : Window
	{
		public string Caption { get => Title; set => Title = value; }
	}

	public class ControlCenter : NTWindow
	{
		public ControlCenter()
		{
			var menu = new Menu();
			menu.Items.Add(new NTMenuItem { Name = "ControlCenterMenuItemNew", Header = "New" });
			Content = menu;
		}

		// Finds a named element in the window's logical tree.
		public DependencyObject FindFirst(string name) => LogicalTreeHelper.FindLogicalNode(this, name);
	}
}

namespace NinjaTrader.Gui.Tools
{
	public class NTMenuItem : MenuItem { }
}

namespace NinjaTrader.Gui.Chart { internal static class Namespace { } }

namespace NinjaTrader.Gui.SuperDom { internal static class Namespace { } }

namespace NinjaTrader.Core
{
	public static class Globals
	{
		public static Dispatcher RandomDispatcher => Dispatcher.CurrentDispatcher;
	}
}
