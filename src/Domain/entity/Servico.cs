/*
 * A service whose NomeEUnidade shows the name followed by the unit abbreviation in parentheses,
 * such as "Consulta (h)".
 */
namespace Domain.entity
{
    public class Servico
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string AbreviaturaDaUnidadeDeMedida { get; set; }
        public string NomeEUnidade => $"{Nome} ({AbreviaturaDaUnidadeDeMedida})";
    }
}
