// Sustituto del servicio REST al que habla el add-on: uno pequeño que funciona, con solo las llamadas
// que hace src/. Guarda cuentas y trades en memoria, escucha donde diga --urls e imprime cada
// petición y, tras ella, el registro guardado.
using System.Collections.Generic;
using System;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.Create(args);
var cuentas = new Dictionary<string, JsonObject>();
var trades = new Dictionary<string, JsonObject>();

app.Use((contexto, siguiente) =>
{
	Console.WriteLine($"{contexto.Request.Method} {contexto.Request.Path}");
	return siguiente(contexto);
});
app.MapPost("/accounts/{id}", (string id, JsonObject cuenta) => Guardar(cuentas, id, cuenta));
// Mezcla los campos enviados en la cuenta guardada.
app.MapPatch("/accounts/{id}", (string id, JsonObject campos) =>
{
	lock (cuentas)
	{
		if (!cuentas.TryGetValue(id, out JsonObject cuenta))
			return Results.NotFound();
		foreach (var (nombre, valor) in campos)
			cuenta[nombre] = valor?.DeepClone();
		return Guardar(cuentas, id, cuenta);
	}
});
app.MapPost("/trades/{id}", (string id, JsonObject trade) => Guardar(trades, id, trade));
app.Run();

IResult Guardar(Dictionary<string, JsonObject> registros, string id, JsonObject registro)
{
	lock (registros)
	{
		registros[id] = registro;
		Console.WriteLine("  guardado: " + registro.ToJsonString());
	}
	return Results.Ok();
}
