namespace NinjaTrader.NinjaScript.AddOns
{
    /// <summary>
    /// Body sent when an account is registered. Names are camel-cased, so renaming a property
    /// renames the JSON field the service receives.
    /// </summary>
    public class AccountBD
    {
        //Id conformado con todos los datos de la máquina
        public string MachineId { get; set; }
        //Id conformado con el Id de la máquina y el nombre de la cuenta
        public string MachineIdAccount { get; set; }
        public string Name { get; set; }
        public decimal TotalCashBalanceAmount { get; set; }             //decimal = tipo numérico que puede almacenar muchos decimales
        public decimal NetLiquidationValueAmount { get; set; }          //decimal = tipo numérico que puede almacenar muchos decimales
        public decimal UnrealizedPnLAmount { get; set; }                //decimal = tipo numérico que puede almacenar muchos decimales
        public string Currency { get; set; } = "USD";                   // valor por defecto
    }
}
