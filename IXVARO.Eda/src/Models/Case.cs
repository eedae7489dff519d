namespace IXVARO.Eda.Models
{
    /// <summary>
    /// The case an <see cref="IEdaCase"/> stands for.
    /// </summary>
    public class Case
    {
        public Case(IEdaCase edaCase)
        {
            EdaCase = edaCase;
        }

        public IEdaCase EdaCase { get; }
    }
}
