/*
 * Shows the machine identifier in a small NinjaTrader window. The constructor sets caption and
 * size, then puts one borderless, transparent, read-only TextBox in a Grid, so the text can be
 * selected and copied but not edited. The ID is fetched from EquipoIDManager once, while the
 * window is built, so opening it the first time also creates the ID file.
 */
#region Using declarations

using System.ComponentModel.DataAnnotations;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using NinjaTrader.NinjaScript;
using NinjaTrader.Data;
using TextRange = System.Windows.Documents.TextRange;
using TextElement = System.Windows.Documents.TextElement;
using System.Windows.Media.TextFormatting;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using NinjaTrader.Core;
using System.Windows.Documents;
using Newtonsoft.Json.Serialization;
#endregion
namespace NinjaTrader.Gui.NinjaScript
{
    public class EquipoIDManagerWindow : NTWindow
    {
        

        /// <summary>
        /// If ObtenerId throws, the exception leaves this constructor and no window is produced.
        /// </summary>
        public EquipoIDManagerWindow()
        {
            Caption = "Id Equipo";
            Width = 2000;
            Height = 250;

            // Layout principal
            var mainGrid = new System.Windows.Controls.Grid();
            
            // Texto con el ID del equipo
            var idTextBox = new System.Windows.Controls.TextBox
            {
                Text = $"ID del Equipo: {EquipoIDManager.ObtenerId()}",
                IsReadOnly = true,
                BorderThickness = new System.Windows.Thickness(0),
                Background = System.Windows.Media.Brushes.Transparent,
                FontSize = 16,
                Foreground = System.Windows.Media.Brushes.Gray,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The Grid defines no rows or columns, so the box sits in its single cell and the
            // centre alignments keep it in the middle.
            mainGrid.Children.Add(idTextBox);


            Content = mainGrid;
        }
   }
}
