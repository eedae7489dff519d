/*
 * Builds a data-store key for a template. The collection name is the template type's name with its
 * first letter lowercased, and the key is the template id's string form. The implicit conversion
 * lets a Template be passed wherever this key is expected.
 */
namespace DiscoveryPortal.Infrastructure.Templates
{
  using System.Runtime.CompilerServices;
  using DiscoveryPortal.Infrastructure.Store;
  using DiscoveryPortal.Infrastructure.Util;
  using DiscoveryPortal.Templates;

  internal sealed record TemplateDataStoreKey : IDataStoreKey
  {
    /// <summary>
    /// Leaves Collection and Key unset, so both stay null.
    /// </summary>
    public TemplateDataStoreKey() { }

    public TemplateDataStoreKey(TemplateId id, TemplateType type)
    {
      Collection = GetCollection(type);
      Key = $"{id}";
    }

    public string Collection { get; private set; }

    public string Key { get; private set; }

    public static implicit operator TemplateDataStoreKey(Template template) => new TemplateDataStoreKey(template.Id, template.Type);

    /// <summary>
    /// For example, a type named IxvaroToRelativity maps to the collection "ixvaroToRelativity".
    /// </summary>
    public static string GetCollection(TemplateType type) => type.ToString().ToLowerFirstChar();
  }
}
