using System.Collections;
using Newtonsoft.Json;

namespace DataTransfer.DTO.Util
{
    /// <summary>
    /// Deep copy through JSON.
    /// </summary>
    public static class CloneObject<T>
    {
        public static T Clone(T origem) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(origem));

        // Copies the source's content into the target object itself, which others may reference
        public static void Clone(T origem, ref T destino)
        {
            (destino as IList)?.Clear();
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(origem), destino);
        }
    }
}
