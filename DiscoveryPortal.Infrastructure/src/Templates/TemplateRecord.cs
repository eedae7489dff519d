/*
 * Wraps a stored template with a soft-delete flag that defaults to false.
 */
namespace DiscoveryPortal.Infrastructure.Templates
{
  using DiscoveryPortal.Common;
  using DiscoveryPortal.Templates;

  internal sealed record TemplateRecord<T> where T : Template
  {
    public T Template { get; init; }
    public bool IsDeleted { get; init; } = false;
  }
}
