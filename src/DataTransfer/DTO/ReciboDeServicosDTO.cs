/*
 * Describes one line of a services receipt and checks that its required fields are filled.
 */
using System;

namespace DataTransfer.DTO
{
    public class ReciboDeServicosDTO
    {
        public class Item
        {
            public int IdContaCredito { get; set; }
            public string NomeDaContaDeCredito { get; set; }
            public int IdUnidadeDeNegocio { get; set; }
            public string NomeDaUnidadeDeNegocio { get; set; }
            public string Descricao { get; set; }

            /// <summary>
            /// Throws on the first missing field, checked in the order credit account, business
            /// unit, then description. A zero id counts as missing, and so does blank or
            /// whitespace-only text.
            /// </summary>
            public void Valida()
            {
                if (IdContaCredito == 0)
                    throw new Exception("Conta de crédito não informada!");

                if (IdUnidadeDeNegocio == 0)
                    throw new Exception("Unidade de negócio não informada!");

                if (string.IsNullOrWhiteSpace(Descricao))
                    throw new Exception("Descrição não informada!");
            }
        }
    }
}
