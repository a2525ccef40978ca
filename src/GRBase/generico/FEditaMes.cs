/*
 * Dialog to choose a month and year, starting from the given date. OK stores the first day of the
 * chosen month in Data and closes with OK, so a value on the 17th gives day 1 of that month.
 */
using System;
using System.Windows.Forms;

namespace GRBase.generico
{
    /// <summary>
    /// Month picker; Data returns the first day of the chosen month.
    /// </summary>
    public class FEditaMes : GenericFormChild
    {
        private readonly DateTimePicker dtMes = new DateTimePicker { Dock = DockStyle.Top, Format = DateTimePickerFormat.Custom, CustomFormat = "MM/yyyy", ShowUpDown = true };

        public DateTime Data { get; set; }

        public FEditaMes(DateTime mes)
        {
            Text = "Mês de competência";
            ClientSize = new System.Drawing.Size(240, 70);
            dtMes.Value = mes;
            Controls.Add(dtMes);
            AdicionaBotoes(() =>
            {
                Data = new DateTime(dtMes.Value.Year, dtMes.Value.Month, 1);
                Fecha(true);
            });
        }
    }
}
