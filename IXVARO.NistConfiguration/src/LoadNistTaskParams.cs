/*
 * Carries one upload file's position in the load loop, the loop's total and its view model.
 */
namespace IXVARO.NistConfiguration
{
    internal class LoadNistTaskParams
    {
        public int Count { get; set; }

        public int Index { get; set; }

        public NistFile_ViewModel ViewModel { get; set; }
    }
}
