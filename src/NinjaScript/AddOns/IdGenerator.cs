using System.Security.Cryptography;
using System.Text;

namespace NinjaTrader.NinjaScript.AddOns
{
    /// <summary>
    /// Builds the trade key from the entry and exit execution IDs. The same pair always gives the
    /// same 40-character lowercase hex string, because SHA-1 yields 20 bytes.
    /// </summary>
    public static class IdGenerator
    {
        /// <summary>
        /// Genera un hash consistente de IDs de ejecución.
        /// </summary>
        public static string GenerarClaveUnica(string id1, string id2)
        {
            // 1. Concatenar los ejecutores
            var textoConcatenado = $"{id1}|{id2}";
            
            // The "|" keeps ("ab","c") and ("a","bc") apart, as long as neither ID contains "|".
            using (var sha1 = SHA1.Create())
            {
                // 1. Calcular el hash SHA1 de la cadena concatenada
                byte[] hashBytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(textoConcatenado));

                // 2. Convertir el hash (array de bytes) a un string hexadecimal
                var sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("x2")); // "x2" para formato hexadecimal en minúsculas
                }

                return sb.ToString();
            }
            
        }
    }
}
