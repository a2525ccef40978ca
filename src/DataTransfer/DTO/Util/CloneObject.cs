using System.Collections;
using Newtonsoft.Json;

namespace DataTransfer.DTO.Util
{
    /// <summary>
    /// Cópia profunda por JSON.
    /// </summary>
    public static class CloneObject<T>
    {
        public static T Clone(T origem) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(origem));

        // Copia o conteúdo da origem para o próprio objeto de destino, que outros podem referenciar
        public static void Clone(T origem, ref T destino)
        {
            (destino as IList)?.Clear();
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(origem), destino);
        }
    }
}
