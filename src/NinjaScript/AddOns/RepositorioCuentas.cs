/*
 * Sends account and trade records to an HTTP API as camel-cased JSON. RepositorioCuentas creates
 * an account with a POST to /accounts/{id} and changes selected fields with a PATCH to the same
 * path. RepositorioTrades posts each TradeBD to /trades/{id}. Each request turns a non-success
 * status into an HttpRequestException, writes its message to the console and rethrows it to the
 * caller.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace NinjaTrader.NinjaScript.AddOns
{
    public class RepositorioCuentas
    {
        private readonly HttpClient _httpClient;
        private readonly string _apiBaseUrl;

        public RepositorioCuentas(string apiBaseUrl)
        {
            _httpClient = new HttpClient();
            // Trailing slashes are trimmed, so a base URL ending in '/' still joins to a single
            // slash before "accounts".
            _apiBaseUrl = apiBaseUrl.TrimEnd('/');
        }

        public async Task GuardarCuenta(AccountBD cuenta)
        {
            var endpoint = $"{_apiBaseUrl}/accounts/{cuenta.MachineIdAccount}";
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            // Property names are camel-cased, so MachineIdAccount is sent as machineIdAccount.
            var json = JsonConvert.SerializeObject(cuenta, settings);

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            Console.Write(endpoint);

            Console.Write(content);

            try
            {
                var response = await _httpClient.PostAsync(endpoint, content);
                // EnsureSuccessStatusCode throws HttpRequestException on any non-2xx status, so
                // server rejections reach the same catch as network errors.
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error al llamar a la API: " + ex.Message);
                // The exception is rethrown after logging, so Mirovo's own try/catch can print it;
                // exceptions of other types pass through without this console line.
                throw;
            }
        }

        /// <summary>
        /// Wraps one field in a single-entry dictionary so it goes through the same PATCH as
        /// ActualizarCampos.
        /// </summary>
        public async Task ActualizarCampo(string machineIdAccount, string nombreCampo, object valor)
        {
            // Creamos un diccionario temporal con un único campo y lo pasamos al método general
            var campoActualizado = new Dictionary<string, object>
            {
                { nombreCampo, valor }
            };
            await ActualizarCampos(machineIdAccount, campoActualizado);
        }

        public async Task ActualizarCampos(string machineIdAccount, Dictionary<string, object> camposAActualizar)
        {
            // Si no hay nada que actualizar, retornamos temprano
            if (camposAActualizar == null || camposAActualizar.Count == 0)
                return;

            // Serializamos todo el diccionario y lo mandamos en un solo PATCH
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            string endpoint = $"{_apiBaseUrl}/accounts/{machineIdAccount}";
            // CamelCasePropertyNamesContractResolver camel-cases dictionary keys as well, so
            // "NetLiquidationValueAmount" is sent as "netLiquidationValueAmount", the same name
            // GuardarCuenta posts.
            var json = JsonConvert.SerializeObject(camposAActualizar, settings);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var request = new HttpRequestMessage(new HttpMethod("PATCH"), endpoint)
            {
                Content = content
            };

            try
            {
                var response = await _httpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error al actualizar campos: " + ex.Message);
                throw;
            }
        }
    }

    /// <summary>
    /// Payload for RepositorioTrades. Mirovo rounds the money and efficiency values to 2 decimals
    /// before filling it, and IdTrade doubles as the URL path segment.
    /// </summary>
    public class TradeBD
    {
        //Campos para la tabla:
        public string IdTrade { get; set; }
        public string MachineIdAccount { get; set; }
        public DateTime EntryTime { get; set; }
        public DateTime ExitTime { get; set; }
        public decimal NetProfit { get; set; }
        public decimal MAE { get; set; }
        public decimal MFE { get; set; }
        public decimal ETD { get; set; }
        public int Qti { get; set; }
        public string Asset { get; set; }

    }

    public class RepositorioTrades
    {
        private readonly HttpClient _httpClient;
        private readonly string _apiBaseUrl;
        private readonly JsonSerializerSettings _serializerSettings;

        public RepositorioTrades(string apiBaseUrl)
        {
            _httpClient = new HttpClient();
            _apiBaseUrl = apiBaseUrl.TrimEnd('/');
            _serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
        }

        public async Task GuardarTrade(TradeBD trade)
        {
            // The trade key appears twice: in the path and in the body as idTrade.
            string endpoint = $"{_apiBaseUrl}/trades/{trade.IdTrade}";
            var json = JsonConvert.SerializeObject(trade, _serializerSettings);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            try
            {
                // Failure handling matches the account calls: a non-2xx status throws, is logged,
                // and is rethrown.
                var response = await _httpClient.PostAsync(endpoint, content);
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error al guardar el trade vía API: " + ex.Message);
                throw;
            }
        }
    }
}
