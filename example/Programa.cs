// El ejemplo hace la parte del host, y nada más: crea cada add-on de src/ como lo haría el host, lleva
// por sus estados a los que la licencia no detiene, levanta una conexión con dos cuentas y entrega a
// los add-ons una ventana del Control Center.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;

static class Programa
{
	[STAThread]
	static void Main()
	{
		Type[] tipos;
		try
		{
			tipos = typeof(Mirovo).Assembly.GetTypes();
		}
		catch (ReflectionTypeLoadException ex)
		{
			// .NET no carga sin WPF las ventanas ni los add-ons que redefinen OnWindowCreated(Window).
			tipos = ex.Types.Where(t => t != null).ToArray();
			Console.WriteLine($"{ex.Types.Length - tipos.Length} clases de src/ necesitan WPF y no cargan aquí; sus add-ons arrancan donde WPF está.");
		}
		var addOns = new List<AddOnBase>();
		foreach (Type tipo in tipos.Where(t => t.IsSubclassOf(typeof(AddOnBase)) && !t.IsAbstract))
		{
			var addOn = (AddOnBase)Activator.CreateInstance(tipo);
			if (addOn.LicenseRefusal != null)
			{
				Console.WriteLine($"{tipo.Name}: licencia rechazada, queda sin iniciar.");
				continue;
			}
			foreach (State estado in new[] { State.SetDefaults, State.Configure, State.Active })
				addOn.SetState(estado);
			Console.WriteLine($"{tipo.Name} ({addOn.Name}): iniciado, estado {addOn.State}.");
			addOns.Add(addOn);
		}

		Connection.Connect(new Account("Sim101"), new Account("Sim102"));
		Console.WriteLine("Conexión levantada con las cuentas Sim101 y Sim102.");

		try
		{
			AddOnBase.OpenControlCenter(addOns);
		}
		catch (FileNotFoundException)
		{
			Console.WriteLine("WPF no está en esta máquina: no se abre el Control Center.");
		}
	}
}
