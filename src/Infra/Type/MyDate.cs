using System;

namespace Infra.Type
{
    public static class MyDate
    {
        /// <summary>
        /// The due date that many months later, on the due day capped at the month's last day.
        /// </summary>
        public static DateTime ProximoVencimento(int diaDeVencimento, DateTime vencimentoAtual, int numeroDeMeses)
        {
            var mes = vencimentoAtual.AddMonths(numeroDeMeses);
            return new DateTime(mes.Year, mes.Month, Math.Min(diaDeVencimento, DateTime.DaysInMonth(mes.Year, mes.Month)));
        }
    }
}
