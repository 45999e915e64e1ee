/*
 * Adds an "Id Equipo" entry to the NinjaTrader Control Center and opens the ID window when it is
 * clicked. NinjaTrader calls OnWindowCreated for each new window, but only a ControlCenter gets
 * the entry. It is placed under the menu found by the name ControlCenterMenuItemNew. Each click
 * queues a new EquipoIDManagerWindow on a dispatcher, so several copies can be open at once.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Media.TextFormatting;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.SuperDom;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
namespace NinjaTrader.Gui.NinjaScript
{
    public class EquipoIDManagerWindowManager : AddOnBase
    {
        private NTMenuItem equipoIDMenuItem;
        /// <summary>
        /// Both fields are overwritten each time a Control Center is created, so they refer to the
        /// latest one.
        /// </summary>
        private NTMenuItem existingMenuItemInControlCenter;

        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = @"";
                Name = "EquipoIDManagerWindow";
            }
        }

        protected override void OnWindowCreated(Window window)
        {
            // The cast yields null for every other window type, and those windows are left
            // untouched.
            ControlCenter controlCenter = window as ControlCenter;

            if (controlCenter != null)
            {
                // Buscar el elemento de menú de destino en el Control Center
                existingMenuItemInControlCenter = controlCenter.FindFirst("ControlCenterMenuItemNew") as NTMenuItem;

                // When the target menu is not found, no entry is added and nothing reports it.
                if (existingMenuItemInControlCenter != null)
                {
                    // Crear un nuevo elemento de menú
                    equipoIDMenuItem = new NTMenuItem
                    {
                        Header = "Id Equipo",
                        Style = Application.Current.TryFindResource("MainMenuItem") as Style
                    };

                    // Agregar el nuevo elemento al menú existente en el Control Center
                    existingMenuItemInControlCenter.Items.Add(equipoIDMenuItem);

                    // Manejar el evento de clic
                    equipoIDMenuItem.Click += OnMenuItemClick;

                }
            }


        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {

            // BeginInvoke returns at once, and the window is built and shown later on the thread
            // of Globals.RandomDispatcher.
            Globals.RandomDispatcher.BeginInvoke(new Action(()=> new EquipoIDManagerWindow().Show() ));

        }

    }
}
