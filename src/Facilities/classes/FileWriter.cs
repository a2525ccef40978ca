using System.IO;

namespace Facilities.classes
{
    public static class FileWriter
    {
        /// <summary>
        /// Saves the PDF to the temp folder under a date-and-time name; returns the path.
        /// </summary>
        public static string Write(MemoryStream conteudo)
        {
            var caminho = Path.Combine(Path.GetTempPath(), FileNameFacilities.FileNameFromCurrentDateTime() + ".pdf");
            File.WriteAllBytes(caminho, conteudo.ToArray());
            return caminho;
        }

        /// <summary>
        /// The folder ends with a separator; callers use "\", replaced by the system's separator.
        /// </summary>
        public static void Write(MemoryStream conteudo, string pasta, string nomeDoArquivo)
        {
            File.WriteAllBytes(pasta.Replace('\\', Path.DirectorySeparatorChar) + nomeDoArquivo, conteudo.ToArray());
        }
    }
}
