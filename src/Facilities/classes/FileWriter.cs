using System.IO;

namespace Facilities.classes
{
    public static class FileWriter
    {
        /// <summary>
        /// Grava o PDF na pasta temporária com um nome tirado da data e hora; devolve o caminho.
        /// </summary>
        public static string Write(MemoryStream conteudo)
        {
            var caminho = Path.Combine(Path.GetTempPath(), FileNameFacilities.FileNameFromCurrentDateTime() + ".pdf");
            File.WriteAllBytes(caminho, conteudo.ToArray());
            return caminho;
        }

        /// <summary>
        /// A pasta chega terminada pelo separador; os chamadores usam "\", trocado pelo separador do sistema.
        /// </summary>
        public static void Write(MemoryStream conteudo, string pasta, string nomeDoArquivo)
        {
            File.WriteAllBytes(pasta.Replace('\\', Path.DirectorySeparatorChar) + nomeDoArquivo, conteudo.ToArray());
        }
    }
}
