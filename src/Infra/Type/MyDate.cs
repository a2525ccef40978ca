using System;

namespace Infra.Type
{
    public static class MyDate
    {
        /// <summary>
        /// O vencimento de tantos meses depois, no dia de vencimento limitado ao último dia do mês.
        /// </summary>
        public static DateTime ProximoVencimento(int diaDeVencimento, DateTime vencimentoAtual, int numeroDeMeses)
        {
            var mes = vencimentoAtual.AddMonths(numeroDeMeses);
            return new DateTime(mes.Year, mes.Month, Math.Min(diaDeVencimento, DateTime.DaysInMonth(mes.Year, mes.Month)));
        }
    }
}
