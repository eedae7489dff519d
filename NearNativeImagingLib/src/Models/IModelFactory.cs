/*
 * Exposes the imaging session model through one read-only property.
 */
namespace NearNativeImagingLib.Models
{
  public interface IModelFactory
  {
    IImagingSessionModel ImagingSessionModel { get; }
  }
}
