/*
 * Tag value object built either from a data-layer tag or from an id and a name. Every name
 * assignment, including the ones in both constructors, goes through ValidateName, so a stored name
 * is never null or blank and has passed through Left(50).
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Tagging;
using VELMELIA.GenUtils.Extensions;

namespace Ixvaro.EdaIntegration.Tagging
{
    public class Tag : ITag
    {
        private string _name;

        internal Tag(IXVARO.EdaData.Tagging.Tag tag)
        {
            Id = tag.ID;
            Name = tag.Name;
        }

        internal Tag(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// The private setter means the id is fixed by the constructor.
        /// </summary>
        public int Id { get; private set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = ValidateName(value);
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only names throw EdaApiException, and any other name is
        /// returned through Left(50).
        /// </summary>
        internal static string ValidateName(string tagName)
        {
            if (string.IsNullOrWhiteSpace(tagName))
            {
                throw new EdaApiException("The tag name provided is invalid.");
            }

            return tagName.Left(50);
        }
    }
}
