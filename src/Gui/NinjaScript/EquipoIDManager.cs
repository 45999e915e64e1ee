/*
 * Gives the machine a persistent identifier kept in equipo_id.xml, inside NinjaTrader
 * 8\bin\Custom\AddOns under the user's Personal special folder. The static constructor fixes that
 * path and creates the folder before any call. ObtenerId returns the stored ID, or on first use
 * generates a GUID, saves it with a UTC creation timestamp and returns it. Every failure is
 * wrapped in one InvalidOperationException.
 */
using System;
using System.IO;
using System.Xml.Linq;
#region Using declarations
using System.Windows;
using System.Windows.Controls;
using NinjaTrader.Gui.NinjaScript;
#endregion
namespace NinjaTrader.Gui.NinjaScript
{
   
    public static class EquipoIDManager
    {
        private static readonly string FilePath;
        private static readonly string FileName;

        static EquipoIDManager()
        {
            FileName = "equipo_id.xml";
            string pathUser = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\NinjaTrader 8\\bin\\Custom\\AddOns\\";
            // Does nothing if the folder already exists, so repeated loads are harmless.
            Directory.CreateDirectory(pathUser);
            FilePath = Path.Combine(pathUser, FileName);
        }

        public static string ObtenerId()
        {
            try
            {
                // Si el archivo existe, leemos el ID
                if (File.Exists(FilePath))
                {
                    XDocument doc = XDocument.Load(FilePath);
                    // A file with no ID element under its root throws here and ends in the catch
                    // below.
                    return doc.Root.Element("ID").Value;
                }
                else
                {
                    // Si no existe, lo creamos con un nuevo ID
                    string nuevoId = Guid.NewGuid().ToString("D");
                    XDocument doc = new XDocument(
                        new XElement("ConfiguracionEquipo",
                            new XElement("ID", nuevoId),
                            new XElement("FechaCreacion", DateTime.UtcNow.ToString("o"))
                        )
                    );
                    doc.Save(FilePath);
                    return nuevoId;
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("No se pudo obtener ni crear el ID del equipo.", ex);
            }
        }
    }
}
