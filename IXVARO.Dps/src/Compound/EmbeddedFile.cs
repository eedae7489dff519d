/*
 * Carries one extracted embedded object: its bytes or the temp file it was written to, its title,
 * and how it was embedded.
 */
namespace IXVARO.Dps.Compound
{
    public class EmbeddedFile
    {
        public EmbeddingMethods EmbeddingMethod { get; set; }
        public byte[] Data { get; set; }
        public string TempFileName { get; set; }
        public string FileTitle { get; set; }

        public EmbeddedFile()
        {
            TempFileName = "";
            FileTitle = "";
        }
    }
}
