/*
 * Names the four value formats: string, boolean, date-time and number.
 */
namespace DiscoveryPortal.Api.Review;

public enum FieldFormats
{
  String,
  Boolean,
  DateTime,
  Number
}
